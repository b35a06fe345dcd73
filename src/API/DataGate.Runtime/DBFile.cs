using System.Collections.Generic;
using CYRIVO.DataGate.Client;

using DbColumnProperties = System.Collections.Generic.IDictionary<CYRIVO.DataGate.Client.DbFileColumnTag, string>;

namespace CYRIVO.VisualRPG.Runtime
{
  using FileAdapter = CYRIVO.DataGate.Client.FileAdapter;
}

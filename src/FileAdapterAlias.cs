using System.Collections.Generic;
using CYRIVO.DataGate.Client;


namespace CYRIVO.VisualRPG.Runtime
{
  using FileAdapter = CYRIVO.DataGate.Client.FileAdapter;
}

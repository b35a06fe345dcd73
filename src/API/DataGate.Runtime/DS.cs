using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
  using Symbols = CYRIVO.DataGate.Common.Symbols;
  using DataQueue = CYRIVO.DataGate.Client.DataQueue;
}

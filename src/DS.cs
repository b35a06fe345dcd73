using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
}

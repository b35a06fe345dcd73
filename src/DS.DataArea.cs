using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
}

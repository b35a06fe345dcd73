using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
  public enum FileShareType
  {
    /// <summary>
    /// Exclusive is 0, the default of an uninitialized FileShareType.
    /// </summary>
    Exclusive = 0,
    ExclusiveRead = 1,
    ShareUpdate = 2,
    ShareNoUpdate = 3,
    ShareRead = 4,
    File = 100  //special option for applications that may opt to share a file instance
  };
}

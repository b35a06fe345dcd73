/*
 * Exception with a fixed message reporting an invalid QryKeyFlds string format.
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class OpenSimpleQueryFileException : AvrException {
    public OpenSimpleQueryFileException()
      : base("An invalid QryKeyFlds string format has been entered") {

    }
  }
}

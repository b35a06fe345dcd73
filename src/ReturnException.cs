/*
 * Exception class named Return that carries the fixed message "RETURN".
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class Return : AvrException {
    public Return()
      : base("RETURN") {
    }
  }
}

/*
 * Exception with the fixed message "Windows Form RETURN" that carries any object in SourceObject.
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class FormReturnException : AvrException {
    public object SourceObject;
    public FormReturnException(object theObject)
      : base("Windows Form RETURN") {
      SourceObject = theObject;
    }
  }
}

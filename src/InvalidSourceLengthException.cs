/*
 * Exception with a fixed message saying the source is shorter than the data structure.
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class InvalidSourceLengthException : AvrException {
    public InvalidSourceLengthException()
      : base("Length of Source is Less than Length of Data Structure") {

    }
  }
}

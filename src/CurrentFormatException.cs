/*
 * Exception whose message names a format that is not the data set's current format.
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class CurrentFormatException : AvrException {
    public CurrentFormatException(string formatName)
      : base(formatName + " is not the current format in the data set") {
    }
  }
}

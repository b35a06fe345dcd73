/*
 * Runtime exception naming an invalid operation and the file; inside this namespace its name hides
 * System.InvalidOperationException.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class InvalidOperationException : AvrException {
    public InvalidOperationException(String Operation, String FileName)
      : base("Invalid Operation: " + Operation + " on file: " + FileName) {

    }
  }
}

/*
 * An exception type that carries a message and, if given, the exception that caused it, and is
 * hidden from editor member lists.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class AvrException : Exception {
    public AvrException(String message)
      : base(message) {
    }

    public AvrException(String message, Exception innerException)
      : base(message, innerException) {
    }
  }
}

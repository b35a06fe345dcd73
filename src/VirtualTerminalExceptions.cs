/*
 * Two exceptions that derive directly from System.Exception rather than AvrException: one names an
 * unsupported virtual terminal value through string.Format, the other reports that code page 0 is
 * invalid without server support.
 */
using System;
using System.ComponentModel;


namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class InvalidVirtualTerminalException : Exception {
    public InvalidVirtualTerminalException(VirtualTerminal mode) : base(string.Format("Virtual Terminal value '{0}' is not supported", mode)) { }
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class InvalidCodePageForVirtualTerminalException : Exception {
    public InvalidCodePageForVirtualTerminalException() : base(string.Format("Code page 0 is not valid when starting interactive job without server support")) { }
  }
}

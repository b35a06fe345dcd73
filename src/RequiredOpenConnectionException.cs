/*
 * Exception whose message reports an operation attempted on a database that has not been opened.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class RequiredOpenConnectionException : AvrException {
    public RequiredOpenConnectionException(String DBName)
      : base("Operation not available on unopened Database " + DBName) {
    }
  }
}

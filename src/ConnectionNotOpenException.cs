/*
 * Exception, derived from AvrException, reporting that a file cannot be opened because the
 * connection to its named database is not established.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class ConnectionNotOpenException : AvrException {
    public ConnectionNotOpenException(String FileName, String DBName)
      : base("File " + FileName + " cannot be opened because a connection to database " + DBName + " has not been established") {
    }

  }
}

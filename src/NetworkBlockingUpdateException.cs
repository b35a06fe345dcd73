/*
 * Exception whose message says network blocking is refused for the named file because it is opened
 * for update.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class NetworkBlockingUpdateException : AvrException {
    public NetworkBlockingUpdateException(String FileName)
      : base("Network Blocking is not allowed for " + FileName + " because it is opened for *UPDATE") {
    }
  }
}

/*
 * Exception whose message says network blocking on the named file is not allowed for output when
 * CacheWrites is *NO.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class NetworkBlockingOutputException : AvrException {
    public NetworkBlockingOutputException(String FileName)
      : base("Network Blocking is not allowed for *OUTPUT if CacheWrites is *NO on file " + FileName) {
    }
  }
}

/*
 * Exception, derived from AvrException, whose message reports that the named file is already open.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class FileAlreadyOpenException : AvrException {
    public FileAlreadyOpenException(String FileName)
      : base("File " + FileName + " is already open") {

    }
  }
}

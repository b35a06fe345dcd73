/*
 * Exception, derived from AvrException, whose message reports that the named file is not open.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class FileNotOpenException : AvrException {
    public FileNotOpenException(String FileName)
      : base("File " + FileName + " is not open") {

    }
  }
}

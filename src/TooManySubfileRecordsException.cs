/*
 * Exception whose message names the record number that does not fit, the subfile and the file.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class TooManySubfileRecordsException : AvrException {
    public TooManySubfileRecordsException(int rrn, String SubfileName, String FileName)
      : base("Record " + rrn.ToString() + " does not fit in subfile " + SubfileName + " on file " + FileName) {
    }
  }
}

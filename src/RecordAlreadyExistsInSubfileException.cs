/*
 * Exception whose message reports that a record already exists in the named subfile.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class RecordAlreadyExistsInSubfileException : AvrException {
    public RecordAlreadyExistsInSubfileException(String FileName)
      : base("Record already exists in subfile: " + FileName) {

    }
  }
}

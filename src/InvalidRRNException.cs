/*
 * Exception whose message gives the rejected relative record number and the file it was used on.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class InvalidRRNException : AvrException {
    public InvalidRRNException(int rrn, String FileName)
      : base("Invalid RRN Value: " + rrn.ToString() + " on file: " + FileName) {
    }
  }
}

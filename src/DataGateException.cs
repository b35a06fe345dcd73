/*
 * Wraps a dgException raised by an operation on a named file. It passes the dgException to
 * AvrException as the inner exception and puts the file name in front of both the message and the
 * ToString text.
 */
using System;
using System.ComponentModel;

using CYRIVO.DataGate;
using CYRIVO.DataGate.Common;

namespace CYRIVO.VisualRPG.Runtime {
  public class DataGateException : AvrException {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("CausingException has been deprecated, use InnerException instead")]
    public readonly dgException CausingException;
    public readonly string DclFileName;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public DataGateException(string FileName, dgException e)
      : base("Operation on file " + FileName + " caused " + e.Message, e) {
      this.DclFileName = FileName;
      this.CausingException = e;
    }

    public override string ToString() {
      // base.ToString already includes the message, so the file prefix appears twice in this text.
      return "Operation on file " + this.DclFileName + " caused " + base.ToString();
    }
  }
}

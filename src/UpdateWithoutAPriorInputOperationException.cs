/*
 * Exception for an update with no prior input operation on a subfile; the message includes the
 * one-based RRN only when it is greater than zero.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class UpdateWithoutAPriorInputOperationException : AvrException {
    public UpdateWithoutAPriorInputOperationException(String FileName, int baseOneRrn)
      : 
            base(baseOneRrn > 0
            ? $"Update record RRN:{baseOneRrn} without a prior input operation. Subfile:{FileName}"
            : $"Update record without a prior input operation. Subfile:{FileName}"
        ) { }
  }
}

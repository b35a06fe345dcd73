/*
 * Exception with a fixed message reporting that the transaction has not been started.
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class TransactionNotStartedException : AvrException {
    public TransactionNotStartedException()
      : base("The transaction has not been started") {
    }
  }
}

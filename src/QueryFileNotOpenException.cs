/*
 * Exception whose message reports that the named query file is not open.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class QueryFileNotOpenException : AvrException {
    public QueryFileNotOpenException(String FileName)
      : base("Query File " + FileName + " is not open") {

    }
  }
}

/*
 * Two exceptions for query key field strings: one for a string not made of value and order pairs,
 * one naming a usage token other than *ASCEND, *DESCEND or *ABSVAL.
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class QueryKeyFieldsLengthException : AvrException {
    public QueryKeyFieldsLengthException()
      : base("Expecting a string in the format: 'VALUE1 ORDER1 ... VALUEn ORDERn'") {

    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class QueryKeyFieldsUsageException : AvrException {
    public QueryKeyFieldsUsageException(string usage)
      : base(string.Format("Expecting: '*ASCEND', '*DESCEND' or '*ABSVAL' but found '{0}'", usage)) {

    }
  }
}

/*
 * Exception whose message lists, after a line break, the open attributes found inconsistent with a
 * query file.
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class InconsistentOpenAttributesException : AvrException {
    public InconsistentOpenAttributesException(string attribs)
      : base("The following OpenAttributes were inconsistent with the Query File: \n " + attribs) {
    }
  }

}

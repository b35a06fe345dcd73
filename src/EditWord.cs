/*
 * Passes the number and edit word string straight to CYRIVO.Common.EditWord.Apply and returns its
 * result.
 */
using System.ComponentModel;

using CYRIVO.Common;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class EditWord {
    public static string Apply(decimal numeric, string editwordString) {
      return CYRIVO.Common.EditWord.Apply(numeric, editwordString);
    }
  }
}

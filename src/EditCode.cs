/*
 * Forwards edit-code formatting of a number to CYRIVO.Common.EditCode after turning the first
 * character of the edit-code string into its enum value. One overload passes a currency symbol and
 * the other an integer asterisk-fill setting.
 */
using System.ComponentModel;

using CYRIVO.Common;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class EditCode {
    public static string Apply(decimal numeric, int decimals, int length, string editCode, string currencySymbol) {
      // Only editCode[0] is read, so an empty string throws IndexOutOfRangeException.
      CYRIVO.Common.EditCodes lEditCode = CYRIVO.Common.EditCode.GetEditCodeEnumFromChar(editCode[0]);
      return CYRIVO.Common.EditCode.Apply(numeric, decimals, length, lEditCode, currencySymbol);
    }

    public static string Apply(decimal numeric, int decimals, int length, string editCode, int isAsteriskFill) {
      CYRIVO.Common.EditCodes lEditCode = CYRIVO.Common.EditCode.GetEditCodeEnumFromChar(editCode[0]);
      return CYRIVO.Common.EditCode.Apply(numeric, decimals, length, lEditCode, isAsteriskFill);
    }
  }


}

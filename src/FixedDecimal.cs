/*
 * Fixed-precision decimal helpers that cut values to a given count of integral and decimal digits,
 * either by truncation or by half-adjust rounding, with an optional overflow check. Half-adjust
 * adds or subtracts a half unit of the last kept digit, taken from shiftedHalf, and then
 * truncates. The static constructor fills that table before any rounding. Full digit fixing is
 * passed to DataConversions.FixateDecimal.
 */
using System;
using System.Linq;
using System.ComponentModel;

using CYRIVO.Runtime;

namespace CYRIVO.VisualRPG.Runtime {
  [EditorBrowsable(EditorBrowsableState.Never)]
  public struct FixedDecimal {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum vxAdjust { vxAD_Truncate = 0, vxAD_RoundUp };
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum Limits { MaxDigits = 28, MaxIntegralDigits = 28, MaxDecimalDigits = 28 };
    /// <summary>
    /// The code below uses powersOfTen[n] as the bound for n integral digits and
    /// inversePowersOfTen[n] as the unit of the nth decimal place.
    /// </summary>
    internal static readonly decimal[] powersOfTen = DataConversions.PowersOfTen.ToArray();
    internal static readonly decimal[] inversePowersOfTen = DataConversions.InversePowersOfTen.ToArray();

    public static decimal Trim(decimal newValue, int integralCount, int decimalCount, vxAdjust AdjustParm, bool checkOverflow) {
      return trim(newValue, integralCount, decimalCount, AdjustParm == vxAdjust.vxAD_RoundUp, checkOverflow);
    }

    public static decimal RoundUp(decimal newValue, int integralCount, int decimalCount, bool checkOverflow) {
      return trim(newValue, integralCount, decimalCount, true, checkOverflow);
    }

    public static decimal Truncate(decimal newValue, int integralCount, int decimalCount, bool checkOverflow) {
      return trim(newValue, integralCount, decimalCount, false, checkOverflow);
    }

    public static decimal RoundUpDecimals(decimal newValue, int decimalCount) {
      return trimDecimals(newValue, decimalCount, true);
    }

    public static decimal TruncateDecimals(decimal newValue, int decimalCount) {
      return trimDecimals(newValue, decimalCount, false);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static decimal MakeHiVal(int length, int decimals) {
      return powersOfTen[length - decimals] - inversePowersOfTen[decimals];
    }

    /// <summary>
    /// shiftedHalf[n] is 0.5 * 10^-n (e.g. [2] = 0.005) for n from 0 to 28; a decimal count outside
    /// that range throws IndexOutOfRangeException.
    /// </summary>
    private static readonly decimal[] shiftedHalf;  // so we can do fast shifted half addition

    /// <summary>
    /// The quotient keeps resultDecimals places and leaves the other 28 - resultDecimals digits for
    /// the integral part. When truncating, the remainder is f1 minus the fixed quotient times f2,
    /// e.g. 0.01 for 10 / 3 fixed to 3.33. When rounding, the remainder is 0. A zero f2 throws
    /// DivideByZeroException.
    /// </summary>
    public static decimal Divide(decimal f1, decimal f2, out decimal globalRemainder, int resultDecimals, bool isRoundUp, bool checkOverflow) {
      decimal result = f1 / f2;

      if (isRoundUp) {
        if (result >= 0) result = result + shiftedHalf[resultDecimals];
        else result = result - shiftedHalf[resultDecimals];
      }

      decimal result2 = FixateDecimal((int)Limits.MaxDigits - resultDecimals, resultDecimals, result, checkOverflow);
      globalRemainder = (isRoundUp) ? 0 : f1 - (result2 * f2);
      return result2;
    }

    /// <summary>
    /// Sets exactly one flag: Eq for zero, Hi for positive, Lo for negative.
    /// </summary>
    public static void GetIndicators(decimal number, out bool HiIndicator, out bool LoIndicator, out bool EqIndicator) {
      HiIndicator = false;
      LoIndicator = false;
      EqIndicator = false;

      if (number == 0) {
        EqIndicator = true;
        return;
      }

      if (number > 0) {
        HiIndicator = true;
        return;
      }

      LoIndicator = true;
    }

    /// <summary>
    /// The overflow check looks at the value before rounding. Without the check, the remainder
    /// drops high digits and keeps the sign, so 12345.67 with 3 integral digits becomes 345.67.
    /// Decimals are then cut toward zero and decimal.Round reduces the scale: 2.345 half-adjusted
    /// to 2 places becomes 2.350 and then 2.35, and -2.345 becomes -2.35.
    /// </summary>
    private static decimal trim(decimal newValue, int integralCount, int decimalCount, bool halfAdjusted, bool checkOverflow) {
      decimal temp = newValue;

      if (checkOverflow && (Math.Abs(temp) / powersOfTen[integralCount]) >= 1) throw new System.OverflowException();

      if (halfAdjusted) {
        if (temp >= 0) temp = temp + shiftedHalf[decimalCount];
        else temp = temp - shiftedHalf[decimalCount];
      }

      // trim to integer digits

      temp = temp % powersOfTen[integralCount];

      // trim decimal digits

      temp = temp - (temp % inversePowersOfTen[decimalCount]);

      // rounding adjustments

      temp = decimal.Round(temp, decimalCount);

      return temp;
    }

    private static decimal trimDecimals(decimal newValue, int decimalCount, bool halfAdjusted) {
      decimal temp = newValue;

      if (halfAdjusted) {
        if (temp >= 0) temp = temp + shiftedHalf[decimalCount];
        else temp = temp - shiftedHalf[decimalCount];
      }

      temp = temp - (temp % inversePowersOfTen[decimalCount]);
      temp = decimal.Round(temp, decimalCount);

      return temp;
    }


    public static decimal FixateDecimal(int digits, int decimals, decimal number, bool checkOverflow) {
      return DataConversions.FixateDecimal(digits, decimals, number, checkOverflow);
    }

    public static decimal FixateI4(int digits, int decimals, int number, bool checkOverflow) {
      return FixateDecimal(digits, decimals, Convert.ToDecimal(number), checkOverflow);
    }

    /// <summary>
    /// Formats with "F" and the decimal count in the current culture. Only non-negative values are
    /// padded with leading zeros, to integrals + decimals plus one for the separator when decimals
    /// is nonzero, so 5.5 with 3 and 2 gives "005.50"; longer results are not cut.
    /// </summary>
    public static string ConvertToString(decimal number, int integrals, int decimals, bool zeroPad) {
      string pattern = "F" + decimals.ToString();

      string result = number.ToString(pattern);

      if (zeroPad && number >= 0) {
        int totalLength = integrals + decimals;
        if (decimals != 0) totalLength++; // mak space for the dot
        result = result.PadLeft(totalLength, '0');
      }

      return result;
    }


    static FixedDecimal() {
      shiftedHalf = new decimal[29];
      // This is 5 with scale 1, i.e. 0.5; each later entry is a tenth of the one before.
      shiftedHalf[0] = new decimal(5, 0, 0, false, 1);

      for (int i = 1; i <= 28; i++) {
        shiftedHalf[i] = shiftedHalf[i - 1] / 10;
      }
    }
  }
}

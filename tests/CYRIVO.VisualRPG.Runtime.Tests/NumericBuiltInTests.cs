/*
 * Checks the numeric built-in helpers: character-to-decimal and integer conversions with and
 * without rounding, float-to-string formats, and the parsing of typed numeric input into a plain
 * numeric string with an error kind. The constructor sets the invariant culture so that '.'
 * parsing and formatting do not depend on the machine running the tests.
 */
using System;
using System.Globalization;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // %DEC, %INT/%UNS and float to string; typed numeric input.
    public class NumericBuiltInTests
    {
        public NumericBuiltInTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void DecIntUnsAndFloatToString()
        {
            // With true the result is rounded (-12.345 to -12.35); with false it is truncated
            // (-12.34), and a trailing minus is accepted.
            Assert.Equal(-12.35m, HelperFunctions.DoBuiltInCharDec(" -12.345", 5, 2, true));
            Assert.Equal(-12.34m, HelperFunctions.DoBuiltInCharDec("12.345-", 5, 2, false));
            // True rounds 123.6 up to 124, false truncates -123.6 to -123, and -123.5 rounds away
            // from zero to -124.
            Assert.Equal(124, HelperFunctions.DoIntString("123.6", true));
            Assert.Equal(-123, HelperFunctions.DoIntDecimal(-123.6m, false));
            Assert.Equal(-124, HelperFunctions.DoIntDouble(-123.5, true));
            // For the unsigned conversion, the sign of "-5" is dropped.
            Assert.Equal(5, HelperFunctions.DoUnsString("-5", false));
            // True gives 6 fractional digits, false gives 15, and both use a signed three-digit
            // exponent.
            Assert.Equal("+1.500000e+000", HelperFunctions.ConvertDoubleToString(1.5, true));
            Assert.Equal("-2.500000000000000e-003", HelperFunctions.ConvertDoubleToString(-0.0025, false));
        }

        [Fact]
        public void DecRejectsBadCharactersAndIntOverflowsByDroppingTheHighDigit()
        {
            Assert.Throws<ArgumentException>(() => HelperFunctions.DoBuiltInCharDec("12a", 5, 2, false));
            // With length 3 and 1 decimal, the leading 1 of 1234.5 is dropped.
            Assert.Equal(234.5m, HelperFunctions.DoBuiltInCharDec("1234.5", 3, 1, false));
            // 2147483649 does not fit an int, so its leading digit is dropped; int.MinValue itself
            // parses exactly.
            Assert.Equal(147483649, HelperFunctions.DoIntString("2147483649", false));
            Assert.Equal(int.MinValue, HelperFunctions.DoIntString("-2147483648", false));
            // A blank string yields 0, while two decimal points throw.
            Assert.Equal(0, HelperFunctions.DoIntString("  ", false));
            Assert.Throws<FormatException>(() => HelperFunctions.DoIntString("1.2.3", false));
        }

        [Fact]
        public void TypedNumericInput()
        {
            // The arguments after the input are total digits, decimals, the null or empty option,
            // then decimal point, thousands separator, '/' and the currency symbol.
            ErrorType et = ErrorType.None;
            // Thousands separators are removed and the trailing minus becomes a leading one.
            Assert.Equal("-1234.50", NumericString.getNumericString(ref et, "1,234.50-", 7, 2, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.None, et);
            // Trailing zeros beyond the allowed decimals are trimmed, and "12.00" is accepted with
            // 0 decimals.
            Assert.Equal("1.23", NumericString.getNumericString(ref et, "1.230", 5, 2, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.None, et);
            Assert.Equal(12m, decimal.Parse(NumericString.getNumericString(ref et, "12.00", 5, 0, null, '.', ',', '/', "$"), CultureInfo.InvariantCulture));
            Assert.Equal(ErrorType.None, et);
            Assert.Equal("12345.50", NumericString.getNumericString(ref et, "12,345.50", 7, 2, null, '.', ',', '/', "$"));
            // A leading plus sign and the currency symbol are dropped.
            Assert.Equal("12.5", NumericString.getNumericString(ref et, "+$12.5", 3, 1, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.None, et);
            // A CR suffix makes the value negative.
            Assert.Equal("-12.50", NumericString.getNumericString(ref et, "12.50CR", 5, 2, "", '.', ',', '/', "$"));
            Assert.Equal(ErrorType.None, et);
        }

        [Fact]
        public void TypedNumericInputErrors()
        {
            // et is reset before each call, so an earlier error cannot be mistaken for the current
            // one.
            ErrorType et = ErrorType.None;
            // On error the result is "0"; only et tells it apart from a real zero, as the last
            // case shows.
            Assert.Equal("0", NumericString.getNumericString(ref et, "1.2.3", 5, 2, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.InvalidSymbol, et);
            et = ErrorType.None;
            Assert.Equal("0", NumericString.getNumericString(ref et, "12a4", 5, 0, "", '.', ',', '/', "$"));
            Assert.Equal(ErrorType.InvalidSymbol, et);
            et = ErrorType.None;
            // 1.234 has three significant decimals where 2 are allowed.
            Assert.Equal("0", NumericString.getNumericString(ref et, "1.234", 5, 2, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.DecimalLength, et);
            et = ErrorType.None;
            Assert.Equal("0", NumericString.getNumericString(ref et, "1,234.567", 7, 2, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.DecimalLength, et);
            et = ErrorType.None;
            // Six integer digits exceed the length of 5; 123.000 has 3 integer digits where 4 - 2
            // = 2 are allowed.
            Assert.Equal("0", NumericString.getNumericString(ref et, "123456", 5, 0, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.InvalidLength, et);
            et = ErrorType.None;
            Assert.Equal("0", NumericString.getNumericString(ref et, "123.000", 4, 2, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.InvalidLength, et);
            et = ErrorType.None;
            Assert.Equal("0", NumericString.getNumericString(ref et, "000", 5, 0, null, '.', ',', '/', "$"));
            Assert.Equal(ErrorType.None, et);
        }
    }
}

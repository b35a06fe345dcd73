/*
 * Converts decimals and integers to and from the runtime's character-encoded zoned, packed and
 * binary forms. Also checks the fixed-point helpers that trim, truncate, round, divide and format
 * values to a declared digit count. Every case asserts an exact output for a literal input,
 * including the exceptions raised when a length, offset or value does not fit.
 */
using System;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Zoned, packed and binary storage formats; fixed-point arithmetic.
    public class ConversionTests
    {
        [Fact]
        public void ZonedPackedAndBinaryRoundTrip()
        {
            // With 3 integer and 2 decimal digits, -12.34 takes five characters, one per digit
            // with a leading zero. The last position holds a sign-marked character in place of the
            // final 4. The reverse call restores the value.
            Assert.Equal("0123D", MemUnit.DecimalToMemUnits(-12.34m, 3, 2));
            Assert.Equal(-12.34m, MemUnit.MemUnitsToDecimal("0123D", 3, 2));
            Assert.Equal("0001B", MemUnit.Int2ToMemUnits(-12));
            Assert.Equal(-12, MemUnit.MemUnitsToInt2("0001B"));
            Assert.Equal(-1234567890, MemUnit.MemUnitsToInt4(MemUnit.Int4ToMemUnits(-1234567890)));
            Assert.Equal(-5L, MemUnit.MemUnitsToInt8(MemUnit.Int8ToMemUnitsSigned(-5)));

            char[] record = new char[12];
            // GetZoned writes 12.5 as the five digits "01250" at offset 0, and GetDecimalFromZoned
            // reads the same span back.
            HelperFunctions.GetZoned(12.5m, record, 0, 3, 2);
            Assert.Equal("01250", new string(record, 0, 5));
            Assert.Equal(12.5m, HelperFunctions.GetDecimalFromZoned(record, 0, 3, 2));

            // Packing puts two digits in each character plus a sign nibble, so 5 digits fill 3
            // characters from offset 5. Reading with 2 decimals applies an implied point to the
            // same digits, giving -123.45.
            HelperFunctions.GetPackedAsChars(-12345m, record, 5, 5);
            Assert.Equal(new[] { (char)0x12, (char)0x34, (char)0x5D }, new string(record, 5, 3).ToCharArray());
            Assert.Equal(-123.45m, HelperFunctions.GetPackedFromChars(record, 5, 5, 2));

            // A 4-digit binary value occupies 2 characters.
            string binary = HelperFunctions.MapFromBinary(-12.34m, 4, 2);
            Assert.Equal(2, binary.Length);
            Assert.Equal(-12.34m, HelperFunctions.MapToBinary(binary, 4, 2));

            // The result "12455" keeps "12", puts "45" where "34" stood, and keeps the final "5".
            // The substring call takes 3 digits from position 2, giving 234.
            Assert.Equal("12455", HelperFunctions.DoBuiltInDigitReplace(2, 3, 45m, "12345"));
            Assert.Equal(234m, HelperFunctions.DoBuiltInDigitSubSt("12345", 2, 3));
        }

        [Fact]
        public void StorageRulesAndErrors()
        {
            // Both calls keep only the low-order digits that fit. 12345 packed into 1 digit comes
            // back as 5, and 123 into 2 digits becomes "23".
            Assert.Equal(5m, HelperFunctions.MapToPacked(HelperFunctions.MapFromPacked(12345m, 1), 0));
            Assert.Equal("D", MemUnit.DecimalToMemUnitsSigned(-4m, 1, 0));
            Assert.Equal("23", MemUnit.DecimalToMemUnits(123m, 2, 0));
            // A 32-digit zoned field is rejected, a negative offset fails on indexing, and 40000
            // does not fit a 4-digit binary field.
            Assert.Throws<FormatException>(() => HelperFunctions.GetZoned(1m, new char[40], 0, 32, 0));
            Assert.Throws<IndexOutOfRangeException>(() => HelperFunctions.GetDecimalFromZoned(new char[5], -1, 3, 2));
            Assert.Throws<OverflowException>(() => HelperFunctions.MapFromBinary(40000m, 4, 0));
        }

        [Fact]
        public void FixedPointArithmetic()
        {
            // The value is first rounded to 2 decimals (1234.567 to 1234.57), then its high-order
            // digit is dropped to fit 3 integer digits, giving 234.57.
            Assert.Equal(234.57m, FixedDecimal.Trim(1234.567m, 3, 2, FixedDecimal.vxAdjust.vxAD_RoundUp, false));
            Assert.Equal(-1.23m, FixedDecimal.Truncate(-1.239m, 2, 2, false));
            // RoundUp rounds half away from zero, so -1.235 becomes -1.24. Truncate above simply
            // drops the extra digit of -1.239.
            Assert.Equal(-1.24m, FixedDecimal.RoundUp(-1.235m, 2, 2, false));
            Assert.Equal(2.5m, FixedDecimal.TruncateDecimals(2.59m, 1));
            Assert.Equal(999.99m, FixedDecimal.MakeHiVal(5, 2));

            decimal remainder;
            // 10/3 to 2 decimals gives 3.33 with remainder 10 - 3*3.33 = 0.01. 10.02/3 is exactly
            // 3.34, so its remainder is 0.
            Assert.Equal(3.33m, FixedDecimal.Divide(10m, 3m, out remainder, 2, false, false));
            Assert.Equal(0.01m, remainder);
            Assert.Equal(3.34m, FixedDecimal.Divide(10.02m, 3m, out remainder, 2, true, false));
            Assert.Equal(0m, remainder);

            bool hi, lo, eq;
            FixedDecimal.GetIndicators(-5m, out hi, out lo, out eq);
            Assert.Equal((false, true, false), (hi, lo, eq));
            FixedDecimal.GetIndicators(0m, out hi, out lo, out eq);
            Assert.Equal((false, false, true), (hi, lo, eq));
            // With the last flag true, the integer part is zero-filled to 3 digits: "007.50".
            Assert.Equal("007.50", FixedDecimal.ConvertToString(7.5m, 3, 2, true));
        }

        [Fact]
        public void FixationTruncatesHighOrderDigitsOrOverflows()
        {
            // Without the overflow flag, high-order digits are dropped and extra decimals
            // truncated: 1234.56 in 4 digits with 1 decimal becomes 234.5, and -1234 in 2 digits
            // keeps its sign as -34. With the flag true, the same loss throws for either sign.
            Assert.Equal(234.5m, FixedDecimal.FixateDecimal(4, 1, 1234.56m, false));
            Assert.Equal(-34m, FixedDecimal.FixateI4(2, 0, -1234, false));
            Assert.Throws<OverflowException>(() => FixedDecimal.FixateDecimal(4, 1, 1234.56m, true));
            Assert.Throws<OverflowException>(() => FixedDecimal.Trim(1234m, 3, 0, FixedDecimal.vxAdjust.vxAD_Truncate, true));
            Assert.Throws<OverflowException>(() => FixedDecimal.Trim(-1234m, 3, 0, FixedDecimal.vxAdjust.vxAD_Truncate, true));
        }
    }
}

/*
 * Formats decimals two ways: with edit codes, given decimal places, total digits, the code and a
 * currency string or fill value, and with edit words, whose template positions receive the digits.
 * Each case pairs one input with its exact output string, blanks included.
 */
using System;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Edit codes and edit words.
    public class EditTests
    {
        [Fact]
        public void EditCodeApply()
        {
            // Code J groups with commas, shows 2 decimals and prints the minus sign after the
            // number.
            Assert.Equal(" 1,234.50-", EditCode.Apply(-1234.5m, 2, 7, "J", ""));
        }

        [Fact]
        public void EditWordApply()
        {
            Assert.Equal("  1,234.50CR", EditWord.Apply(-1234.5m, "   ,  0.  CR"));
        }

        [Fact]
        public void EditCodeRules()
        {
            // Code "a" shows negatives with a trailing CR. "L" drops the commas and leaves a blank
            // where a sign would go. "N" puts the minus before the number.
            Assert.Equal(" 1,234.50CR", EditCode.Apply(-1234.5m, 2, 7, "a", ""));
            Assert.Equal(" 1234.50 ", EditCode.Apply(1234.5m, 2, 7, "L", ""));
            Assert.Equal(" -1,234.50", EditCode.Apply(-1234.5m, 2, 7, "N", ""));
            // Zero handling differs by code. "4" suppresses the integer zero but keeps the
            // decimals. "1" prints ".00". "3" with no decimals prints one 0. "2" and "K" blank the
            // whole field.
            Assert.Equal("     .05", EditCode.Apply(0.05m, 2, 7, "4", ""));
            Assert.Equal("      .00", EditCode.Apply(0m, 2, 7, "1", ""));
            Assert.Equal("    0", EditCode.Apply(0m, 0, 5, "3", ""));
            Assert.Equal("         ", EditCode.Apply(0m, 2, 7, "2", ""));
            Assert.Equal("          ", EditCode.Apply(0m, 2, 7, "K", ""));
            // An integer 1 in the last argument fills suppressed positions with asterisks, while
            // the string "$" floats a dollar sign before the first digit.
            Assert.Equal("****12.30", EditCode.Apply(12.3m, 2, 7, "1", 1));
            Assert.Equal(" $1,234.50", EditCode.Apply(1234.5m, 2, 7, "1", "$"));
            // Code Y inserts slashes as in a date. 6 digits give a blanked leading zero and
            // m/dd/yy; 8 digits give mm/dd/yyyy.
            Assert.Equal(" 1/05/24", EditCode.Apply(10524m, 0, 6, "Y", ""));
            Assert.Equal("12/31/2024", EditCode.Apply(12312024m, 0, 8, "Y", ""));
            // "Z" drops the sign and the decimal point, "X" returns the zoned form, and an unknown
            // code throws ArgumentException naming the code in quotes.
            Assert.Equal(" 123450", EditCode.Apply(-1234.5m, 2, 7, "Z", ""));
            Assert.Equal("0123D", EditCode.Apply(-12.34m, 2, 5, "X", ""));
            Assert.Contains("'W'", Assert.Throws<ArgumentException>(() => EditCode.Apply(1m, 0, 3, "W", "")).Message);
        }

        [Fact]
        public void EditWordRules()
        {
            // In an edit word, blanks take digits and the 0 ends zero suppression. The trailing
            // "-" prints only for negatives, so zero leaves it blank. A leading "*" fills with
            // asterisks, "$" before the 0 floats, and "&" becomes a blank.
            Assert.Equal("       .00 ", EditWord.Apply(0m, "   ,  0.  -"));
            Assert.Equal("       .50-", EditWord.Apply(-0.5m, "   ,  0.  -"));
            Assert.Equal("*12.50", EditWord.Apply(12.5m, "*  .  "));
            Assert.Equal("   $5.25", EditWord.Apply(5.25m, "   $0.  "));
            Assert.Equal(" (555)123-4567", EditWord.Apply(5551234567m, "0(   )   -    "));
            Assert.Equal("$  12 USD", EditWord.Apply(12m, "$    &USD"));
        }
    }
}

/*
 * Tests the string built-ins: substring read and assign, scan and check (forwards and backwards,
 * with single and array results), replace, translate, concatenation and the global %notfound flag.
 * Positions are 1-based, and array results fill unused slots with 0.
 */
using System;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // String built-ins.
    public class StringBuiltInTests
    {
        [Fact]
        public void SubstScanCheckReplaceXlateCatSubst()
        {
            Assert.Equal("World", HelperFunctions.DoBuiltInSubSt("Hello World", 7, 5));
            // The 5 characters at 7 are replaced by "RPG" padded to 5, left-justified with false
            // and right-justified with true, so the length stays 11.
            Assert.Equal("Hello RPG  ", HelperFunctions.DoBuiltInSubStAssign("Hello World", 7, 5, "RPG", false));
            Assert.Equal("Hello   RPG", HelperFunctions.DoBuiltInSubStAssign("Hello World", 7, 5, "RPG", true));

            // "o" is found first at position 5; the array form also finds position 8 and leaves
            // the third slot 0.
            Assert.Equal(5, HelperFunctions.DoScan("o", "Hello World", 0, 1));
            int[] found = new int[3];
            HelperFunctions.DoScanArrayResult("o", "Hello World", 0, 1, found);
            Assert.Equal(new[] { 5, 8, 0 }, found);

            int result = 0;
            // DoCheck returns the first position whose character is not in the set ("a" at 3);
            // DoCheckR searches from the right ("a" at 1).
            HelperFunctions.DoCheck(" ", "  ab", true, 0, ref result);
            Assert.Equal(3, result);
            HelperFunctions.DoCheckR("b", "abbb", true, 0, ref result);
            Assert.Equal(1, result);
            decimal[] misses = new decimal[3];
            HelperFunctions.DoCheckArrayResult("ab", "abxaby", true, 0, misses);
            // x and y are at 3 and 6; the backward form lists them in reverse order.
            Assert.Equal(new[] { 3m, 6m, 0m }, misses);
            HelperFunctions.DoCheckRArrayResult("ab", "abxaby", true, 0, misses);
            Assert.Equal(new[] { 6m, 3m, 0m }, misses);

            // The first argument is the length and the second the start: 3 characters from
            // position 1, "Bob", become "Jim".
            Assert.Equal("Jim Smith", HelperFunctions.DoBuiltInReplace(3, 1, "Jim", "Bob Smith"));
            // Translation starts at position 3, so the first "aa" stays unchanged.
            Assert.Equal("aaBBCC", HelperFunctions.DoXlate("abc", "ABC", "aabbcc", 3));
            // Trailing blanks of the first operand are trimmed before one blank is added; DoSubStr
            // takes length 5 from start 1.
            Assert.Equal("Hello World", HelperFunctions.DoConcat("Hello   ", "World", 1));
            Assert.Equal("Hello", HelperFunctions.DoSubStr("Hello World", 5, 1));
        }

        [Fact]
        public void NotFoundSetsTheFlagAndOutOfRangeThrows()
        {
            Assert.Equal(0, HelperFunctions.DoScan("z", "Hello", 0, 1));
            // %notfound is global state that DoScan and DoCheck set when nothing is found.
            Assert.True(GlobalFlags.GlobalFlag["%notfound"]);
            int result = 0;
            HelperFunctions.DoCheck("Helo", "Hello", true, 0, ref result);
            Assert.Equal(0, result);
            Assert.True(GlobalFlags.GlobalFlag["%notfound"]);

            // Start 2 with length 5 passes the end of "abc", start 0 is below 1, and a scan start
            // of 4 is past the length of 3.
            Assert.Throws<ArgumentOutOfRangeException>(() => HelperFunctions.DoBuiltInSubSt("abc", 2, 5));
            Assert.Throws<ArgumentOutOfRangeException>(() => HelperFunctions.DoBuiltInSubSt("abc", 0, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => HelperFunctions.DoScan("a", "abc", 0, 4));
            Assert.Throws<ArgumentOutOfRangeException>(() => HelperFunctions.DoBuiltInReplace(1, 5, "x", "abc"));
        }

        [Fact]
        public void ReplaceBeyondTheEndAndConcatWithoutTrim()
        {
            // A length past the end replaces through the end: "cd" becomes "XY"; start 5, just
            // past "abcd", with length 0 appends; start 5 on "abc" throws.
            Assert.Equal("abXY", HelperFunctions.DoBuiltInReplace(5, 3, "XY", "abcd"));
            Assert.Equal("abcdZ", HelperFunctions.DoBuiltInReplace(0, 5, "Z", "abcd"));
            // -1 keeps the first operand's trailing blanks, while 1 trims them and adds one blank.
            Assert.Equal("AB  C", HelperFunctions.DoConcat("AB  ", "C", -1));
            Assert.Equal("AB C", HelperFunctions.DoConcat("AB  ", "C", 1));
        }
    }
}

/*
 * Pins down the runtime's fixed-length string helpers, array lookups and sorts, MOVEA-style moves,
 * bit operations and result-indicator setters. Each test calls static helpers with small literal
 * inputs and asserts the exact result. The only shared state read is the global "%notfound" flag,
 * which Lookup sets as a side effect and the theory checks right after each call.
 */
using System;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Fixed-length strings; LOOKUP, MOVEA, SORTA; bits and result indicators.
    public class ArrayAndStringTests
    {
        [Fact]
        public void FixedLengthStrings()
        {
            // Merging keeps the target's length. "AB" merged left over "12345" replaces its first
            // two characters. Merged right it replaces the last two. A source longer than the
            // target keeps only its rightmost characters, so "ABCDEFG" into three places gives
            // "EFG".
            Assert.Equal("AB345", FixedString.MergeLeftString("AB", "12345"));
            Assert.Equal("123AB", FixedString.MergeRightString("AB", "12345"));
            Assert.Equal("EFG", FixedString.MergeRightString("ABCDEFG", "123"));
            // AdjustLeftLength right-justifies "abc" in the five-character length of "12345",
            // padding with two blanks on the left. AdjustRightLength with 2 keeps only the first
            // two characters.
            Assert.Equal("  abc", FixedString.AdjustLeftLength("abc", "12345"));
            Assert.Equal("ab", FixedString.AdjustRightLength("abc", 2));
            int length = 0;
            // VaryLength cuts "abcdef" to 3 characters within a capacity of 10 and reports the new
            // current length through the ref argument. SetVaryingLengthChar then resets the same
            // variable to 4.
            Assert.Equal("abc", FixedString.VaryLength(3, "abcdef", 10, ref length));
            Assert.Equal(3, length);
            Assert.Equal("abcd", FixedString.SetVaryingLengthChar("abcdef", 4, ref length));
            Assert.Equal(4, length);

            // SetArrayChars splits the char buffer into consecutive 2-character elements starting
            // at offset 0. GetArrayChars packs the same elements back, so the pair round-trips
            // "aabbcc".
            string[] elements = new string[3];
            FixedString.SetArrayChars(elements, "aabbcc".ToCharArray(), 0, 2);
            Assert.Equal(new[] { "aa", "bb", "cc" }, elements);
            char[] target = new char[6];
            FixedString.GetArrayChars(elements, target, 0, 2);
            Assert.Equal("aabbcc", new string(target));
            // The assertion expects only the copied characters "XY" back, not "ABCDE" with "XY"
            // laid over its start.
            Assert.Equal("XY", FixedString.SetChars("ABCDE", "XY".ToCharArray(), 0, 2));

            // GetIndices turns a flat row-major position into one index per dimension. Position 4
            // in a 2x3 array is row 4/3=1, column 4%3=1. Position 5 in a 2x2x2 array is 1*4 + 0*2
            // + 1, giving 1,0,1.
            Assert.Equal(new[] { 1, 1 }, FixedString.GetIndices(new int[2, 3], 4));
            Assert.Equal(new[] { 1, 0, 1 }, FixedString.GetIndices(new int[2, 2, 2], 5));

            // The four classes: digits only, blanks before the digits, blanks only, and a blank
            // between digits, which makes the value not numeric.
            Assert.Equal(FixedString.TestNumericValues.AllDigits, FixedString.TestNumeric("123"));
            Assert.Equal(FixedString.TestNumericValues.LeadingBlanks, FixedString.TestNumeric("  12"));
            Assert.Equal(FixedString.TestNumericValues.AllBlanks, FixedString.TestNumeric("   "));
            Assert.Equal(FixedString.TestNumericValues.NotNumeric, FixedString.TestNumeric("1 2"));
        }

        [Fact]
        public void LookupAndSorta()
        {
            // The plain lookup returns the zero-based index of an exact match, or -1 when there is
            // none. With this flag combination the XX variant returns 2 for 25, the first element
            // above it.
            int[] ascending = { 10, 20, 30, 40 };
            Assert.Equal(2, HelperFunctions.DoBuiltInLookup(30, ascending, 0, 0));
            Assert.Equal(-1, HelperFunctions.DoBuiltInLookup(25, ascending, 0, 0));
            Assert.Equal(2, HelperFunctions.DoBuiltInLookupXX(25, ascending, 0, 0, true, false, false));
            int table, altTable;
            // The table lookup reports success as its return value and writes the matching index
            // (1 for 20) to the first out argument. The alternate-table index is not checked.
            Assert.True(HelperFunctions.DoBuiltInTLookup(20, ascending, out table, out altTable));
            Assert.Equal(1, table);

            string[] names = { "b", "a", "c" };
            HelperFunctions.SortArr(names);
            Assert.Equal(new[] { "a", "b", "c" }, names);
            // The two arrays are reordered together. Here both orders agree (keys c,a,b pair with
            // 3,1,2), so the data alone does not show which array drives the sort.
            decimal[] amounts = { 3m, 1m, 2m };
            string[] keys = { "c", "a", "b" };
            HelperFunctions.SortNonContiguosArr(amounts, keys);
            Assert.Equal(new[] { "a", "b", "c" }, keys);
            Assert.Equal(new[] { 1m, 2m, 3m }, amounts);
        }

        /// <summary>
        /// On the ascending array, Hi for 25 finds index 2 (30, the nearest above) and Lo finds
        /// index 1 (20, the nearest below). HiEq for 30 reports the exact match as statusEq. Lo for
        /// 5 finds nothing and leaves status 0. On the descending array the neighbours swap places,
        /// so Hi gives index 1 and Lo gives index 2.
        /// </summary>
        [Theory]
        [InlineData(false, 25, HelperFunctions.LookupStatus.statusHi, true, 2, HelperFunctions.LookupStatus.statusHi)]
        [InlineData(false, 25, HelperFunctions.LookupStatus.statusLo, true, 1, HelperFunctions.LookupStatus.statusLo)]
        [InlineData(false, 30, HelperFunctions.LookupStatus.statusHiEq, true, 2, HelperFunctions.LookupStatus.statusEq)]
        [InlineData(false, 5, HelperFunctions.LookupStatus.statusLo, false, 0, (HelperFunctions.LookupStatus)0)]
        [InlineData(true, 25, HelperFunctions.LookupStatus.statusHi, true, 1, HelperFunctions.LookupStatus.statusHi)]
        [InlineData(true, 25, HelperFunctions.LookupStatus.statusLo, true, 2, HelperFunctions.LookupStatus.statusLo)]
        public void LookupHiLoEqOnAscendingAndDescendingArrays(bool descending, int value, HelperFunctions.LookupStatus mode,
                                                                bool expectFound, int expectIndex, HelperFunctions.LookupStatus expectStatus)
        {
            int[] array = descending ? new[] { 40, 30, 20, 10 } : new[] { 10, 20, 30, 40 };
            int found;
            HelperFunctions.LookupStatus status;
            Assert.Equal(expectFound, HelperFunctions.Lookup(value, array, 0, descending, mode, out found, out status));
            Assert.Equal(expectIndex, found);
            Assert.Equal(expectStatus, status);
            // Lookup sets the global "%notfound" flag to the opposite of its return value. The
            // flag must be read right after the call, before anything else sets it.
            Assert.Equal(!expectFound, GlobalFlags.GlobalFlag["%notfound"]);
        }

        [Fact]
        public void MoveaInAllItsForms()
        {
            bool blank = false;
            // Elements are concatenated into the target from offset 0. With the last flag false,
            // the target's remaining characters stay ("abcdxx"); with it true they are blanked
            // ("abcd  ").
            Assert.Equal("abcdxx", HelperFunctions.MoveArrayToString(ref blank, new[] { "ab", "cd" }, "xxxxxx", 0, false));
            Assert.Equal("abcd  ", HelperFunctions.MoveArrayToString(ref blank, new[] { "ab", "cd" }, "xxxxxx", 0, true));
            // Moving only blank characters sets the ref flag to true.
            HelperFunctions.MoveArrayToString(ref blank, new[] { "  ", " " }, "xx", 0, false);
            Assert.True(blank);

            // The string fills 2-character elements in order. The leftover "e" overwrites only the
            // first character of element 2, keeping its old "x". The next call starts at element 1
            // with padding on, so element 0 keeps "ab" and element 2 is blanked.
            string[] target = { "xx", "xx", "xx" };
            HelperFunctions.MoveStringToArray("abcde", target, 0, false);
            Assert.Equal(new[] { "ab", "cd", "ex" }, target);
            HelperFunctions.MoveStringToArray("ab", target, 1, true);
            Assert.Equal(new[] { "ab", "ab", "  " }, target);

            char[] chars = new char[4];
            // Characters of all elements are copied back to back until the 4-character buffer is
            // full, so 6 source characters yield "abcd".
            HelperFunctions.MoveComplexArray(new[] { "abc", "def" }, chars, 0, 0, false);
            Assert.Equal("abcd", new string(chars));

            string[] copy = { "x", "x", "x" };
            // With the pad flag true, target elements past the two source elements are set to a
            // blank.
            HelperFunctions.MoveArrayFromArray(new[] { "a", "b" }, copy, 0, 0, true);
            Assert.Equal(new[] { "a", "b", " " }, copy);

            decimal[] decimals = { 9m, 9m, 9m };
            // Moving into 3 digits with 1 decimal truncates rather than rounds: 1.55 becomes 1.5
            // and 2.25 becomes 2.2. The element with no source is set to 0.
            HelperFunctions.MoveArrayElemToElem(new[] { 1.55m, 2.25m }, decimals, 0, 0, true, true, 3, 1, false, 0, 0, false, null, false, null);
            Assert.Equal(new[] { 1.5m, 2.2m, 0m }, decimals);

            string[] dates = new string[1];
            // The same method formats a date element as text with the given pattern. It also
            // parses an 8-digit numeric element in that pattern back into a date.
            HelperFunctions.MoveArrayElemToElem(new[] { new System.DateTime(2024, 3, 5) }, dates, 0, 0, false, false, 0, 0, false, 0, 0, false, null, true, "yyyyMMdd");
            Assert.Equal("20240305", dates[0]);
            System.DateTime[] back = new System.DateTime[1];
            HelperFunctions.MoveArrayElemToElem(new[] { 20240305m }, back, 0, 0, false, false, 0, 0, true, 8, 0, true, "yyyyMMdd", false, null);
            Assert.Equal(new System.DateTime(2024, 3, 5), back[0]);

            int[] numbers = { 1, 2, 3 };
            // Starting at index 1 with the last flag true, that element and every later one become
            // 0, while element 0 keeps its 1.
            HelperFunctions.MoveFigurativeToElem(numbers, 1, 0, true);
            Assert.Equal(new[] { 1, 0, 0 }, numbers);
        }

        [Fact]
        public void BitsAndResultIndicators()
        {
            // Bit positions count from the high-order bit. "01" turns on 0x80 and 0x40, giving
            // 0xC0. "0" clears 0x80 from 0xFF, leaving 0x7F.
            Assert.Equal(0xC0, HelperFunctions.BitOn("01", 0x00));
            Assert.Equal(0x7F, HelperFunctions.BitOff("0", 0xFF));
            bool off = false, on = false, eq = false;
            // The three ref flags are overwritten on every call, and exactly one is set in each
            // case. The third flag is set when all named bits are on (0xC0), the second for a mix
            // (0x80), and the first when all are off (0x01).
            HelperFunctions.TestBits(0xC0, "01", ref off, ref on, ref eq);
            Assert.Equal((false, false, true), (off, on, eq));
            HelperFunctions.TestBits(0x80, "01", ref off, ref on, ref eq);
            Assert.Equal((false, true, false), (off, on, eq));
            HelperFunctions.TestBits(0x01, "01", ref off, ref on, ref eq);
            Assert.Equal((true, false, false), (off, on, eq));

            bool pos = false, neg = false, boz = false;
            // "-5" sets the negative flag and "0" sets the zero flag. With the last argument
            // false, an all-blank string also counts as zero. With it true, "12B" is expected to
            // read as negative.
            HelperFunctions.SetPosNegBoz("-5", ref pos, ref neg, ref boz, true);
            Assert.Equal((false, true, false), (pos, neg, boz));
            HelperFunctions.SetPosNegBoz("0", ref pos, ref neg, ref boz, true);
            Assert.Equal((false, false, true), (pos, neg, boz));
            HelperFunctions.SetPosNegBoz("   ", ref pos, ref neg, ref boz, false);
            Assert.Equal((false, false, true), (pos, neg, boz));
            HelperFunctions.SetPosNegBoz("12B", ref pos, ref neg, ref boz, true);
            Assert.Equal((false, true, false), (pos, neg, boz));
        }
    }
}

/*
 * Helpers for fixed-length and varying-length character fields. They pad or cut strings to a
 * length, overlay a source onto a target from either end, copy between strings and char buffers,
 * spread a char buffer across the elements of an array of any rank, and classify a string as
 * digits, blanks or neither. The array helpers visit elements in row-major order, turning each
 * linear position into per-dimension indices with GetIndices.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime {

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class FixedString {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum TestNumericValues {
      AllDigits = 0,
      AllBlanks = 1,
      LeadingBlanks = 2,
      NotNumeric = 3
    }

    /// <summary>
    /// The result has the target's length: the source overlays the target from the left and is cut
    /// if longer, so "AB" over "xyzw" gives "ABzw".
    /// </summary>
    public static string MergeLeftString(string sourceValue, string targetValue) {
      if (targetValue.Length == sourceValue.Length) {
        return sourceValue;
      }
      else if (targetValue.Length < sourceValue.Length) {
        return sourceValue.Substring(0, targetValue.Length);
      }
      else {
        int myLength;
        myLength = targetValue.Length - sourceValue.Length;
        return sourceValue + targetValue.Substring(sourceValue.Length, myLength);
      }
    }

    /// <summary>
    /// Overlays from the right: "AB" over "xyzw" gives "xyAB", and a longer source keeps its
    /// rightmost characters.
    /// </summary>
    public static string MergeRightString(string sourceValue, string targetValue) {
      if (targetValue.Length == sourceValue.Length) {
        return sourceValue;
      }
      else if (targetValue.Length < sourceValue.Length) {
        return sourceValue.Substring(sourceValue.Length - targetValue.Length);
      }
      else {
        int myLength;
        myLength = targetValue.Length - sourceValue.Length;
        return targetValue.Substring(0, myLength) + sourceValue;
      }
    }

    /// <summary>
    /// null is treated as empty and padded with spaces; cutting keeps the leftmost characters even
    /// when padLeft is true.
    /// </summary>
    public static string Adjust(string source, int length, bool padLeft) {
      if (source == null) {
        source = "";
      }
      if (source.Length == length) {
        return source;
      }
      else if (source.Length > length) {
        return source.Substring(0, length);
      }
      else if (padLeft == false) {
        return source.PadRight(length);
      }
      else {
        return source.PadLeft(length);
      }
    }

    public static string AdjustLeftLength(string source, string targetValue) {
      int length;
      length = targetValue.Length;
      return FixedString.Adjust(source, length, true);
    }

    public static string AdjustRightLength(string source, int targetLength) {
      return FixedString.Adjust(source, targetLength, false);
    }

    /// <summary>
    /// length is first clamped to maxLength, so length 10, maxLength 5 and "ABC" give "ABC  " with
    /// newLength 5.
    /// </summary>
    public static string VaryLength(int length, string source, int maxLength, ref int newLength) {
      if (length > maxLength) {
        length = maxLength;
      }
      if (source.Length < length) {
        source = source.PadRight(length);
      }
      else if (source.Length > length) {
        source = source.Substring(0, length);
      }
      newLength = length;
      return source;
    }

    /// <summary>
    /// Only cuts and never pads; length receives the resulting actual length.
    /// </summary>
    public static string SetVaryingLengthChar(string source, int maxLength, ref int length) {
      if (source.Length > maxLength) {
        source = source.Substring(0, maxLength);
      }
      length = source.Length;
      return source;
    }

    public static void SetLengthOfField(string source, ref int length) {
      length = source.Length;
    }

    /// <summary>
    /// Copies at most destinationLength characters and leaves the rest of destination as it was.
    /// </summary>
    public static void GetChars(string source, char[] destination, int destinationIndex, int destinationLength) {
      int ceiling = source.Length;
      if (destinationLength < ceiling) {
        ceiling = destinationLength;
      }
      System.Array.Copy(source.ToCharArray(), 0, destination, destinationIndex, ceiling);
    }

    /// <summary>
    /// destination only supplies the maximum length; the returned characters all come from source.
    /// </summary>
    public static string SetChars(string destination, char[] source, int sourceIndex, int sourceLength) {
      int ceiling = destination.Length;
      if (sourceLength < ceiling) {
        ceiling = sourceLength;
      }
      return new string(source, sourceIndex, ceiling);
    }

    /// <summary>
    /// Converts linear position i into indices with the last dimension varying fastest. ubo[x] is
    /// the product of the lengths of the last x dimensions, each taken as upper bound + 1, which
    /// assumes zero lower bounds. For a 2 by 3 array and i = 4, ubo is {1, 3}, giving 4 / 3 = 1 and
    /// then 1 / 1 = 1, so {1, 1}.
    /// </summary>
    public static int[] GetIndices(Array myArr, int i) {
      if (myArr.Rank == 1) {
        return new int[] { i };
      }
      int[] ubo = new int[myArr.Rank];
      ubo[0] = 1;
      int x;
      for (x = 1; x < myArr.Rank; x++) {
        ubo[x] = ((myArr.GetUpperBound(myArr.Rank - x)) + 1) * ubo[x - 1];
      }
      int[] result = new int[myArr.Rank];
      int r = myArr.Rank - 1;
      int e = i;
      do {
        int g = e % (ubo[r]);
        result[(myArr.Rank) - r - 1] = e / (ubo[r]);
        e = g;
        r--;
      } while (r >= 0);
      return result;
    }

    /// <summary>
    /// Each element receives the next charLength characters of source as a string.
    /// </summary>
    public static void SetArrayChars(Array array, char[] source, int sourceIndex, int charLength) {
      for (int i = 0; i < array.Length; i++) {
        string s = new string(source, sourceIndex, charLength);
        array.SetValue(s, FixedString.GetIndices(array, i));
        sourceIndex += charLength;
      }
    }

    public static void SetArrayOneChars(Array array, char[] source, int sourceIndex) {
      for (int i = 0; i < array.Length; i++) {
        array.SetValue(source[sourceIndex++], FixedString.GetIndices(array, i));
      }
    }

    /// <summary>
    /// The ToString of each element must supply at least charLength characters, or Array.Copy
    /// throws.
    /// </summary>
    public static void GetArrayChars(Array array, char[] target, int targetIndex, int charLength) {
      for (int i = 0; i < array.Length; i++) {
        string source = array.GetValue(FixedString.GetIndices(array, i)).ToString();
        Array.Copy(source.ToCharArray(), 0, target, targetIndex, charLength);
        targetIndex += charLength;
      }
    }

    /// <summary>
    /// Values are stored into a char[], so each element must be a char.
    /// </summary>
    public static void GetArrayOneChars(Array array, char[] target, int targetIndex) {
      for (int i = 0; i < array.Length; i++) {
        target.SetValue(array.GetValue(FixedString.GetIndices(array, i)), targetIndex++);
      }
    }

    /// <summary>
    /// Empty gives NotNumeric and all spaces give AllBlanks. Leading spaces are allowed, but from
    /// the first digit on every character must be a digit: "123" is AllDigits, "  12" is
    /// LeadingBlanks and "12 " is NotNumeric.
    /// </summary>
    public static FixedString.TestNumericValues TestNumeric(string candidate) {
      if (candidate.Length < 1) return TestNumericValues.NotNumeric;
      char[] candidateCa = candidate.ToCharArray();
      TestNumericValues returnValue = TestNumericValues.AllBlanks;

      int idx = 0;

      for (; idx < candidateCa.Length; idx++) {
        char ch = candidateCa[idx];
        if (ch == ' ') continue;

        if (!Char.IsDigit(ch)) return TestNumericValues.NotNumeric;
        if (idx == 0) {
          returnValue = TestNumericValues.AllDigits;
          break;
        }
        returnValue = TestNumericValues.LeadingBlanks;
        break;
      }

      // Steps past the first digit found; if the first loop ran off the end on blanks, idx passes
      // Length and the second loop does not run.
      idx++;
      for (; idx < candidateCa.Length; idx++) {
        if (!Char.IsDigit(candidateCa[idx])) return TestNumericValues.NotNumeric;
      }

      return returnValue;
    }

  }
}

/*
 * Converts between .NET values and fixed-width character strings in which a negative sign is
 * carried by shifting character codes. It also fits strings into fixed-length fields by padding,
 * truncating or merging with an existing value. MemUnit's methods are static and independent: the
 * integer encoders zero-pad to 5, 10 or 20 characters, and the matching decoders read back exactly
 * that many characters. Decimal conversion and per-character digit values are handed to
 * DataConversions. GlobalFlags and GlobalFlagProperty keep boolean flags in per-thread named data
 * slots keyed by the lowercased name, and AVRStringComparer exposes HelperFunctions.CompareStrings
 * as an IComparer<string>.
 */
using System;
using CYRIVO.Runtime;
using System.Threading;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
    #region MemUnit

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class MemUnit
    {

        /// <summary>
        /// Fits sourceValue into the length of targetValue, aligned right. A longer source loses
        /// its leftmost characters, and a shorter one is prefixed with the leading characters of
        /// targetValue. For example, source "12" into target "abcd" gives "ab12", and source
        /// "12345" into "abc" gives "345". Neither argument is checked for null.
        /// </summary>
        public static string MergeRight(string sourceValue, string targetValue) {
            if (targetValue.Length == sourceValue.Length) {
                return sourceValue;
            } else if (targetValue.Length < sourceValue.Length) {
                // need to disard leftmost positons of sourceValue
                return sourceValue.Substring(sourceValue.Length - targetValue.Length);
            } else {
                // pad targetValue on left with padding from sourceValue
                int sLen = targetValue.Length - sourceValue.Length;
                return targetValue.Substring(0, sLen) + sourceValue;
            }
        }
        /// <summary>
        /// Right-aligns source in a field of targetLength characters. It cuts from the left when
        /// the source is too long, and pads on the left with spaces, or with '0' when isNumeric.
        /// For example, "123" numeric to 5 gives "00123", and "12345" to 3 gives "345".
        /// </summary>
        public static string AdjustLeft(string source, bool isNumeric, int targetLength) {
            if (source.Length == targetLength) {
                return source;
            } else if (source.Length > targetLength) {
                // need to disard leftmost positons of sourceValue
                return source.Substring(source.Length - targetLength);
            } else {
                if (!isNumeric) {
                    return source.PadLeft(targetLength);
                } else {
                    return source.PadLeft(targetLength, '0');
                }
            }
        }
        /// <summary>
        /// Left-aligns source in a field of targetLength characters. It cuts from the right when
        /// the source is too long, and pads on the right with spaces, or with '0' when isNumeric.
        /// For example, "AB" non-numeric to 5 gives "AB   ", and "ABCDE" to 2 gives "AB".
        /// </summary>
        public static string AdjustRight(string source, bool isNumeric, int targetLength) {
            // A null source is treated as empty, so it comes back as targetLength pad characters;
            // AdjustLeft has no such guard.
            if (source == null) source = "";
            if (source.Length == targetLength) {
                return source;
            } else if (source.Length > targetLength) {
                // need to disard rightmost positons of source
                return source.Substring(0, targetLength);
            } else {
                if (!isNumeric) {
                    return source.PadRight(targetLength);
                } else {
                    return source.PadRight(targetLength, '0');
                }
            }
        }
        /// <summary>
        /// Left-aligned counterpart of MergeRight, and the result always has targetValue's length.
        /// Source "12" into "abcd" gives "12cd" because the tail of the target is kept, and source
        /// "12345" into "abc" gives "123".
        /// </summary>
        public static string MergeLeft(string sourceValue, string targetValue) {
            if (targetValue.Length == sourceValue.Length) {
                return sourceValue;
            } else if (targetValue.Length < sourceValue.Length) {
                // need to disard rightmost positons of sourceValue
                return sourceValue.Substring(0, targetValue.Length);
            } else {
                // pad sourceValue on right with the remainder of targetValue
                int sLen = targetValue.Length - sourceValue.Length;
                return sourceValue + targetValue.Substring(sourceValue.Length, sLen);
            }
        }
        /// <summary>
        /// For a string starting with '-', drops the sign and marks the last character instead. A
        /// non-space character's code is raised by 16 ('5' becomes 'E'), and a trailing space is
        /// raised by 32. At least one character must follow the sign, since the last character is
        /// indexed.
        /// </summary>
        public static string CharToMemUnitsSigned(string digits) {
            if (digits.StartsWith("-")) {
                digits = digits.Remove(0, 1);
                char lastChar = digits[digits.Length - 1];
                if (lastChar != ' ')
                    lastChar = Convert.ToChar(Convert.ToInt32(lastChar) + 16);
                else
                    lastChar = Convert.ToChar(Convert.ToInt32(lastChar) + 32);
                digits = digits.Remove(digits.Length - 1, 1);
                digits += lastChar.ToString();
            }
            // Only the first '.' is removed, after the sign step, so "-12.5" becomes "12.E" and
            // then "12E".
            int index = digits.IndexOf('.');
            if (index != -1)            //remove '.' if any from string
                digits = digits.Remove(index, 1);
            return digits;
        }


        /// <summary>
        /// Converts Int2 to MemUnits
        /// </summary>
        /// <param name="number">Int2 number, which is to be converted MemUnits.</param>
        /// <returns>A byte array that will be displayed as a string</returns>
        public static string Int2ToMemUnits(Int16 number) {
            bool negative = false;
            if (number < 0) {
                number = (Int16)(-number);
                negative = true;
            }
            // After the negation, digits holds only the magnitude, which is then zero-padded to
            // five characters.
            string digits = number.ToString();

            Int32 maxDigits = 5;        // Int16 is 99999
            if (digits.Length < maxDigits)
                digits = digits.PadLeft(maxDigits, '0');

            // Only the last of the five characters carries the sign: its code rises by 0x10, so
            // -42 becomes "00042" and then "0004B".
            if (negative) {
                Char lastchar = digits[maxDigits - 1];
                lastchar = Convert.ToChar(Convert.ToInt32(lastchar) + 0x10);
                digits = digits.Remove(maxDigits - 1, 1);
                digits += lastchar.ToString();
            }

            return digits;
        }

        public static string Int2ToMemUnitsSigned(Int16 number)
        {
            bool negative = number < 0 ? true : false;
            if (negative)
                number = (Int16)(-number);
            string digits = number.ToString();

            int maxDigits = 5;
            if (digits.Length < maxDigits)
                digits = digits.PadLeft(maxDigits, '0');

            if (negative) {
                Char[] d = new Char[maxDigits];
                for (int i = 0; i < maxDigits; i++)
                    d[i] = Convert.ToChar(Convert.ToInt32(digits[i]) + 0x10);
                digits = new String(d);
            }
            return digits;
        }

        /// <summary>
        /// Converts Int4 to MemUnits
        /// </summary>
        /// <param name="number">Int4 number, which is to be converted MemUnits.</param>
        /// <returns>A byte array that will be displayed as a string</returns>
        public static string Int4ToMemUnits(Int32 number) {
            bool negative = false;
            if (number < 0) {
                number = -number;
                negative = true;
            }
            string digits = number.ToString();

            // Ten characters cover any Int32 magnitude, and only the last one is shifted for a
            // negative value, so -7 comes out as "000000000G".
            Int32 maxDigits = 10;     // Int32 is 2147483647
            if (digits.Length < maxDigits)
                digits = digits.PadLeft(maxDigits, '0');

            if (negative) {
                char lastChar = digits[maxDigits - 1];
                lastChar = Convert.ToChar(Convert.ToInt32(lastChar) + 0x10);
                digits = digits.Remove(maxDigits - 1, 1);
                digits += lastChar.ToString();
            }
            return digits;
        }
        public static string Int4ToMemUnitsSigned(Int32 number)
        {
            bool negative = number < 0 ? true : false;
            if (negative)
                number = -number;
            string digits = number.ToString();

            int maxDigits = 10;
            if (digits.Length < maxDigits)
                digits = digits.PadLeft(maxDigits, '0');

            if (negative) {
                char[] d = new char[maxDigits];
                for (int i = 0; i < maxDigits; i++)
                    d[i] = Convert.ToChar(Convert.ToInt32(digits[i]) + 0x10);
                digits = new String(d);
            }
            return digits;
        }


        /// <summary>
        /// Converts Int8 to MemUnits
        /// </summary>
        /// <param name="number">Int8 number, which is to be converted MemUnits.</param>
        /// <returns>A byte array that will be displayed as a string</returns>
        public static string Int8ToMemUnits(Int64 number) {
            bool negative = false;
            if (number < 0) {
                number = -number;
                negative = true;
            }
            string digits = number.ToString();

            // Twenty characters are one more than the longest Int64 magnitude, so the padded
            // result always starts with at least one '0'.
            Int32 maxDigits = 20;     // Int64 is 9223372036854775807
            if (digits.Length < maxDigits)
                digits = digits.PadLeft(maxDigits, '0');

            if (negative) {
                char lastChar = digits[maxDigits - 1];
                lastChar = Convert.ToChar(Convert.ToInt32(lastChar) + 0x10);
                digits = digits.Remove(maxDigits - 1, 1);
                digits += lastChar.ToString();
            }

            return digits;
        }
        /// <summary>
        /// Applies the same whole-string shift as the other Signed encoders, over twenty
        /// characters.
        /// </summary>
        public static string Int8ToMemUnitsSigned(Int64 number)
        {
            bool negative = number < 0 ? true : false;
            if (negative)
                number = -number;
            string digits = number.ToString();

            int maxDigits = 20;
            if (digits.Length < maxDigits)
                digits = digits.PadLeft(maxDigits, '0');

            if (negative) {
                char[] d = new char[maxDigits];
                for (int i = 0; i < maxDigits; i++)
                    d[i] = Convert.ToChar(Convert.ToInt32(digits[i]) + 0x10);
                digits = new String(d);
            }
            return digits;
        }
        /// <summary>
        /// Decimal encoding and decoding are passed to DataConversions along with the field's
        /// integer and fraction digit counts.
        /// </summary>
        public static string DecimalToMemUnits(decimal number, int integrals, int decimals)
        {
            return DataConversions.DecimalToMemUnits(number, integrals, decimals);
        }
        public static string DecimalToMemUnitsSigned(decimal number, int integrals, int decimals)
        {
            return DataConversions.DecimalToMemUnitsSigned(number, integrals, decimals);
        }
        public static decimal MemUnitsToDecimal(string digits, int integrals, int decimals)
        {
            return DataConversions.MemUnitsToDecimal(digits, integrals, decimals);
        }
        /// <summary>
        /// Reads exactly the first five characters: a shorter string throws, and anything past
        /// position five is ignored. The value is negative when the fifth character sorts above
        /// '9'. That is true for a shifted digit from either Int2 encoder, because digit codes
        /// raised by 0x10 land above '9'.
        /// </summary>
        public static Int16 MemUnitsToInt2(string digits) {
            Char[] chr = digits.ToCharArray();
            Int32 decimals = 5;
            bool negative = chr[decimals - 1] > '9';
            Int16 ten = 10;
            Int16 number = 0;
            for (int i = 0; i < decimals; i++) {
                // Accumulates left to right, multiplying the running value by ten before adding
                // each character's value. How a shifted character maps to a digit is left to
                // getCharValue.
                number = (Int16)((number * ten) + getCharValueShort(chr[i]));
            }
            if (negative)
                number = (Int16)(-number);
            return number;
        }
        //MemUnit to Int32
        //Allows conversion of Digits into Int32 including Negative Creation
        public static Int32 MemUnitsToInt4(string digits) {
            // Ten-character counterpart of MemUnitsToInt2; the sign is read from the tenth
            // character.
            Char[] chr = digits.ToCharArray();
            Int32 decimals = 10;
            bool negative = chr[decimals - 1] > '9';
            Int32 ten = 10;
            Int32 number = 0;
            for (int i = 0; i < decimals; i++) {
                number = (number * ten) + getCharValue(chr[i]);
            }
            if (negative)
                number = -number;
            return number;
        }

        /// <summary>
        /// Twenty-character counterpart, accumulating in Int64, with the sign read from the
        /// twentieth character.
        /// </summary>
        public static Int64 MemUnitsToInt8(string digits) {
            Char[] chr = digits.ToCharArray();
            Int32 decimals = 20;
            bool negative = chr[decimals - 1] > '9';
            Int64 ten = 10;
            Int64 number = 0;
            for (int i = 0; i < decimals; i++) {
                number = (number * ten) + getCharValue(chr[i]);
            }
            if (negative)
                number = -number;
            return number;
        }
        /// <summary>
        /// Public wrapper around DataConversions.GetCharValue, used by all three integer decoders;
        /// getCharValueShort narrows its result for the Int16 decoder.
        /// </summary>
        public static Int32 getCharValue(Char c) {
            return DataConversions.GetCharValue(c);
        }
        private static Int16 getCharValueShort(Char c) {
            return (Int16)getCharValue(c);
        }

    }

    #endregion

    #region GlobalFlags
    /// <summary>
    /// Flags are kept in Thread named data slots, so a flag set on one thread is not visible on
    /// another.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GlobalFlags
    {
        /// <summary>
        /// This shared instance holds no state of its own; the values live in the calling thread's
        /// slots.
        /// </summary>
        public static GlobalFlagProperty GlobalFlag = new GlobalFlagProperty();
        public static void SetFlag(string name, object status)
        {
            // Names are lowercased, so lookups ignore case. Any object may be stored here, but the
            // indexer reads the slot back as bool, so a non-bool value makes that read throw
            // InvalidCastException.
            Thread.SetData(Thread.GetNamedDataSlot(name.ToLowerInvariant()), status);
        }
    }

    public class GlobalFlagProperty
    {
        public bool this[string name] {
            get {
                // An unset slot yields null, which reads as false.
                return (bool)(Thread.GetData(Thread.GetNamedDataSlot((name.ToLowerInvariant()))) ?? false);
            }
            set {
                // Uses the same lowercased slot as SetFlag, so both write the same flag.
                Thread.SetData(Thread.GetNamedDataSlot(name.ToLowerInvariant()), value);
            }
        }
    }
    #endregion

    #region AVRStringComparer
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class AVRStringComparer : System.Collections.Generic.IComparer<String>
    {
        /// <summary>
        /// Delegates ordering to HelperFunctions.CompareStrings, so anything sorted with this
        /// comparer follows that function's rules.
        /// </summary>
        public int Compare(String x, String y) {
            return CYRIVO.VisualRPG.Runtime.HelperFunctions.CompareStrings(x, y);
        }
    }
#endregion

}

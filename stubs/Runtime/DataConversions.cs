// Stand-in for CYRIVO.Runtime.DataConversions (the maker's CYRIVO.Runtime library cannot be had):
// zoned "mem units", packed decimal and decimal fixation, written from the runtime's callers.
using System;
using System.Globalization;
using System.Text;

namespace CYRIVO.Runtime
{
    public static class DataConversions
    {
        public static readonly decimal[] PowersOfTen = new decimal[29];
        public static readonly decimal[] InversePowersOfTen = new decimal[29];

        static DataConversions()
        {
            PowersOfTen[0] = 1m;
            InversePowersOfTen[0] = 1m;
            for (int i = 1; i <= 28; i++)
            {
                PowersOfTen[i] = PowersOfTen[i - 1] * 10m;
                InversePowersOfTen[i] = InversePowersOfTen[i - 1] / 10m;
            }
        }

        /// <summary>Digit value of a zoned character: '0'-'9', or a digit marked negative ('0' + 0x10 ...).</summary>
        public static int GetCharValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= '0' + 0x10 && c <= '9' + 0x10) return c - '0' - 0x10;
            return 0;
        }

        /// <summary>Keeps the low-order integral digits and the given decimals (truncating).</summary>
        public static decimal FixateDecimal(int digits, int decimals, decimal number, bool checkOverflow)
        {
            int integrals = Math.Max(digits - decimals, 0);
            decimal truncated = decimal.Round(number, decimals, MidpointRounding.ToZero);
            if (integrals <= 28 && Math.Abs(truncated) >= PowersOfTen[integrals])
            {
                if (checkOverflow) throw new OverflowException();
                truncated %= PowersOfTen[integrals];
            }
            return decimal.Round(truncated, decimals);
        }

        private static string digitsOf(decimal number, int integrals, int decimals)
        {
            decimal value = FixateDecimal(integrals + decimals, decimals, number, false);
            string text = Math.Abs(value).ToString("F" + decimals, CultureInfo.InvariantCulture).Replace(".", "");
            return text.PadLeft(integrals + decimals, '0');
        }

        /// <summary>Zoned digits; a negative number has its last digit marked.</summary>
        public static string DecimalToMemUnits(decimal number, int integrals, int decimals)
        {
            string digits = digitsOf(number, integrals, decimals);
            if (number >= 0 || digits.Length == 0) return digits;
            return digits.Substring(0, digits.Length - 1) + (char)(digits[digits.Length - 1] + 0x10);
        }

        /// <summary>Zoned digits; a negative number has every digit marked.</summary>
        public static string DecimalToMemUnitsSigned(decimal number, int integrals, int decimals)
        {
            string digits = digitsOf(number, integrals, decimals);
            if (number >= 0) return digits;
            StringBuilder sb = new StringBuilder(digits.Length);
            foreach (char c in digits) sb.Append((char)(c + 0x10));
            return sb.ToString();
        }

        public static decimal MemUnitsToDecimal(string digits, int integrals, int decimals)
        {
            decimal number = 0m;
            bool negative = false;
            foreach (char c in digits)
            {
                number = number * 10m + GetCharValue(c);
                if (c > '9') negative = true;
            }
            number *= InversePowersOfTen[decimals];
            return negative ? -number : number;
        }

        /// <summary>Reads a packed number: two digits a byte (one char each), the sign in the last half-byte.</summary>
        public static decimal MapToPacked(string baseString, int decimalCount)
        {
            decimal number = 0m;
            for (int i = 0; i < baseString.Length; i++)
            {
                int b = baseString[i] & 0xFF;
                number = number * 10m + (b >> 4);
                if (i < baseString.Length - 1) number = number * 10m + (b & 0x0F);
            }
            int sign = baseString.Length > 0 ? baseString[baseString.Length - 1] & 0x0F : 0x0F;
            number *= InversePowersOfTen[decimalCount];
            return (sign == 0x0D || sign == 0x0B) ? -number : number;
        }

        /// <summary>Writes a whole number (the value scaled by its decimals) packed in digits/2+1 bytes.</summary>
        public static string MapFromPacked(decimal number, int digits)
        {
            int length = digits / 2 + 1;
            string text = decimal.Truncate(Math.Abs(number)).ToString(CultureInfo.InvariantCulture);
            text = text.Length > length * 2 - 1 ? text.Substring(text.Length - (length * 2 - 1)) : text.PadLeft(length * 2 - 1, '0');
            char[] packed = new char[length];
            for (int i = 0; i < length; i++)
            {
                int high = text[2 * i] - '0';
                int low = i < length - 1 ? text[2 * i + 1] - '0' : (number < 0 ? 0x0D : 0x0C);
                packed[i] = (char)((high << 4) | low);
            }
            return new string(packed);
        }
    }
}

// Stand-in for CYRIVO.Common's edit codes and edit words (the maker's CYRIVO.Common library cannot be had),
// written from RPG's definition of edit codes 1-4, A-D, J-Q, X, Y, Z and of edit words.
using System;
using System.Globalization;
using System.Text;
using CYRIVO.Runtime;

namespace CYRIVO.Common
{
    public enum EditCodes
    {
        One, Two, Three, Four, A, B, C, D, J, K, L, M, N, O, P, Q, X, Y, Z
    }

    public static class EditCode
    {
        private const string codeChars = "1234ABCDJKLMNOPQXYZ";

        public static EditCodes GetEditCodeEnumFromChar(char code)
        {
            int index = codeChars.IndexOf(char.ToUpperInvariant(code));
            if (index < 0)
                throw new ArgumentException(string.Format("Invalid edit code '{0}'", code));
            return (EditCodes)index;
        }

        public static string Apply(decimal numeric, int decimals, int length, EditCodes editCode, string currencySymbol)
        {
            return apply(numeric, decimals, length, editCode, currencySymbol ?? "", false);
        }

        public static string Apply(decimal numeric, int decimals, int length, EditCodes editCode, int isAsteriskFill)
        {
            return apply(numeric, decimals, length, editCode, "", isAsteriskFill != 0);
        }

        // The digits of the field, without sign or point: length digits with decimals of them after the point.
        internal static string Digits(decimal numeric, int decimals, int length)
        {
            return DataConversions.DecimalToMemUnits(Math.Abs(numeric), length - decimals, decimals);
        }

        private static string apply(decimal numeric, int decimals, int length, EditCodes code, string currency, bool asteriskFill)
        {
            string digits = Digits(numeric, decimals, length);
            bool negative = numeric < 0 && digits.Trim('0').Length > 0;
            bool isZero = digits.Trim('0').Length == 0;

            switch (code)
            {
                case EditCodes.X:
                    return DataConversions.DecimalToMemUnits(numeric, length - decimals, decimals);
                case EditCodes.Y:
                    return dateEdit(digits);
                case EditCodes.Z:
                    string z = digits.TrimStart('0');
                    return new string(asteriskFill ? '*' : ' ', digits.Length - z.Length) + z;
            }

            int index = (int)code;                        // 1-4, A-D, J-M, N-Q come in rows of four
            bool commas = index % 4 < 2;                  // 1 2, A B, J K, N O
            bool blankZero = index % 2 == 1;              // 2 4, B D, K M, O Q
            string sign = index < 4 ? "" : index < 8 ? "CR" : "-";
            bool floatingMinus = index >= 12;

            // The body: integer part with commas, decimal point and decimals; leading zeros (and the commas among
            // them) are suppressed up to the decimal point or the first significant digit.
            int integrals = length - decimals;
            StringBuilder body = new StringBuilder();
            for (int i = 0; i < integrals; i++)
            {
                if (commas && i > 0 && (integrals - i) % 3 == 0) body.Append(',');
                body.Append(digits[i]);
            }
            int significant = body.ToString().IndexOfAny("123456789".ToCharArray());
            if (significant < 0) significant = body.Length;
            if (decimals > 0)
            {
                body.Append('.');
                body.Append(digits, integrals, decimals);
            }
            else if (significant == body.Length && body.Length > 0)
            {
                significant--;                            // a zero without decimals prints as 0
            }

            char fill = asteriskFill ? '*' : ' ';
            for (int i = 0; i < significant; i++) body[i] = fill;
            if (isZero && blankZero) body = new StringBuilder(new string(fill, body.Length));

            // The floating currency symbol and floating minus sit just left of the first printed character.
            string prefix = (floatingMinus ? (negative ? "-" : " ") : "") + currency;
            if (prefix.Length > 0 && !(isZero && blankZero))
            {
                string text = body.ToString();
                int first = 0;
                while (first < text.Length && text[first] == fill) first++;
                string floating = floatingMinus && !negative ? currency : prefix;
                body = new StringBuilder(new string(fill, first + prefix.Length - floating.Length) + floating + text.Substring(first));
            }
            else
            {
                body.Insert(0, new string(fill, prefix.Length));
            }

            if (!floatingMinus)
                body.Append(negative ? sign : new string(' ', sign.Length));
            return body.ToString();
        }

        // Y: slashes between the date parts (nn/n, nn/nn, nn/nn/n, nn/nn/nn, nnn/nn/nn, nn/nn/nnnn, nnn/nn/nnnn),
        // the leftmost zero of the first part suppressed.
        private static string dateEdit(string digits)
        {
            int[] parts;
            switch (digits.Length)
            {
                case 3: parts = new[] { 2, 1 }; break;
                case 4: parts = new[] { 2, 2 }; break;
                case 5: parts = new[] { 2, 2, 1 }; break;
                case 6: parts = new[] { 2, 2, 2 }; break;
                case 7: parts = new[] { 3, 2, 2 }; break;
                case 8: parts = new[] { 2, 2, 4 }; break;
                case 9: parts = new[] { 3, 2, 4 }; break;
                default: throw new ArgumentException(string.Format("Edit code Y cannot edit a field of {0} digits", digits.Length));
            }
            StringBuilder sb = new StringBuilder();
            int at = 0;
            foreach (int part in parts)
            {
                if (at > 0) sb.Append('/');
                sb.Append(digits, at, part);
                at += part;
            }
            for (int i = 0; i < parts[0] - 1 && sb[i] == '0'; i++) sb[i] = ' ';
            return sb.ToString();
        }
    }

    public static class EditWord
    {
        /// <summary>
        /// Places the number's digits into the edit word's body (its blanks, the zero-suppression 0 or asterisk-fill *,
        /// and a floating currency symbol just left of it), right to left; writes the status (CR or -) when the number
        /// is negative, and the expansion as it stands. The digits after the body's decimal point are the decimals.
        /// </summary>
        public static string Apply(decimal numeric, string editword)
        {
            // Status: the first CR, else a last '-' that no digit position follows; the body ends before it.
            int statusStart = editword.IndexOf("CR", StringComparison.Ordinal);
            int statusLength = 2;
            if (statusStart < 0)
            {
                statusStart = editword.LastIndexOf('-');
                statusLength = 1;
                if (statusStart >= 0 && editword.IndexOfAny(" 0*".ToCharArray(), statusStart) >= 0) statusStart = -1;
            }
            int bodyEnd = (statusStart < 0 ? editword : editword.Substring(0, statusStart)).LastIndexOfAny(" 0*".ToCharArray()) + 1;
            int statusEnd = statusStart < 0 ? bodyEnd : statusStart + statusLength;

            int stop = editword.IndexOfAny("0*".ToCharArray(), 0, bodyEnd);
            bool floatingCurrency = stop > 0 && editword[stop - 1] == '$';
            bool[] digitPosition = new bool[bodyEnd];
            int count = 0, decimals = 0;
            for (int i = 0; i < bodyEnd; i++)
            {
                digitPosition[i] = editword[i] == ' ' || i == stop || (floatingCurrency && i == stop - 1);
                if (digitPosition[i]) count++;
            }
            int point = editword.LastIndexOf('.', Math.Max(bodyEnd - 1, 0));
            if (point >= 0 && point < bodyEnd)
                for (int i = point + 1; i < bodyEnd; i++) if (digitPosition[i]) decimals++;

            string digits = decimal.Truncate(Math.Abs(numeric) * DataConversions.PowersOfTen[decimals]).ToString(CultureInfo.InvariantCulture);
            digits = digits.Length > count ? digits.Substring(digits.Length - count) : digits.PadLeft(count, '0');

            char fill = stop >= 0 && editword[stop] == '*' ? '*' : ' ';
            char[] result = editword.ToCharArray();
            bool suppressing = true;
            int next = 0, firstPrinted = bodyEnd;
            for (int i = 0; i < bodyEnd; i++)
            {
                if (digitPosition[i])
                {
                    char d = digits[next++];
                    if (suppressing && d == '0')
                    {
                        result[i] = fill;
                        if (i == stop) suppressing = false;
                        continue;
                    }
                    suppressing = false;
                    result[i] = d;
                }
                else if (suppressing)
                {
                    if (!(i == 0 && editword[i] == '$')) result[i] = fill;   // a fixed currency symbol stays
                    continue;
                }
                else if (editword[i] == '&')
                {
                    result[i] = ' ';
                }
                if (firstPrinted == bodyEnd) firstPrinted = i;
            }
            if (floatingCurrency && firstPrinted > 0)
                result[firstPrinted - 1] = '$';

            for (int i = bodyEnd; i < result.Length; i++)
            {
                if (i < statusEnd && numeric >= 0) result[i] = ' ';
                else if (result[i] == '&') result[i] = ' ';
            }
            return new string(result);
        }
    }
}

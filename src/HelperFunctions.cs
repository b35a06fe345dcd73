/*
 * Static runtime helpers for an RPG-style language: bit masking and testing of single bytes,
 * positive/negative/blank indicator setting, shell process launch, sequential array lookup,
 * element-wise and flattened moves between arrays and strings, and conversions between decimals or
 * dates and fixed-width character buffers (packed, binary, zoned and formatted dates). String
 * built-ins such as substring, scan, check, replace, translate and integer conversion take and
 * return one-based character positions. Several public entry points funnel into shared private
 * workers (replace, validateSubStArgs, doCheckBase, doCheckArrayBase, doIntString and
 * parseIntString) and into the worker Lookup overload. Lookup and the check and scan routines
 * report through named flags such as %notfound set with GlobalFlags.SetFlag, so callers read those
 * flags after the call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using System.Globalization;

using CYRIVO.DataGate.Common;
using CYRIVO.VisualRPG.Runtime;
using System.ComponentModel;
using System.Diagnostics;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// Marked EditorBrowsable(Never) so it is hidden from editor completion. The class keeps no
    /// instance state, only constants, a nested enum and static methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class HelperFunctions
    {
        // Zoned Maximum Numeric Precision
        public const Int32 MaxIntegrals = 31;
        /// <summary>
        /// GetZoned rejects any request with more integer digits than MaxIntegrals or more fraction
        /// digits than MaxDecimals, which caps a zoned field at 31 + 9 = 40 characters.
        /// </summary>
        public const Int32 MaxDecimals = 9;

        /// <summary>
        /// Clears the bits named in mask from b. Each character '0' to '7' names one bit, with '0'
        /// the most significant (0x80) and '7' the least (0x01). The inverse masks are ANDed
        /// together, so for mask "07" mask1 becomes 0x7F &amp; 0xFE = 0x7E, and b 0xFF comes back
        /// as 0x7E. An empty mask leaves mask1 at 0xFF and b unchanged, and a repeated digit has no
        /// extra effect.
        /// </summary>
        public static byte BitOff(string mask, byte b)
        {
            byte mask1 = 0xFF;
            char[] bits = mask.ToCharArray(0, mask.Length);
            char bitChar;
            for (int i = 0; i < bits.Length; i++)
            {
                bitChar = bits[i];
                byte bitMask = 0;
                switch (bitChar)
                {
                    case '0': bitMask = 0x7F; break;
                    case '1': bitMask = 0xBF; break;
                    case '2': bitMask = 0xDF; break;
                    case '3': bitMask = 0xEF; break;
                    case '4': bitMask = 0xF7; break;
                    case '5': bitMask = 0xFB; break;
                    case '6': bitMask = 0xFD; break;
                    case '7': bitMask = 0xFE; break;
                    // Any character outside '0' to '7', such as a blank, is skipped rather than
                    // rejected, so it neither clears nor keeps any bit.
                    default: continue;
                }
                mask1 &= bitMask;
            }
            b &= mask1;
            return b;
        }

        /// <summary>
        /// Sets the bits named in mask on b, using the same digit numbering as BitOff: '0' is 0x80
        /// down to '7' as 0x01. The single-bit masks are ORed, so "16" gives 0x40 | 0x02 = 0x42,
        /// and b 0x00 comes back as 0x42. An empty mask returns b unchanged.
        /// </summary>
        public static byte BitOn(string mask, byte b)
        {
            byte mask1 = 0;
            char[] bits = mask.ToCharArray(0, mask.Length);
            char bitChar;
            for (int i = 0; i < bits.Length; i++)
            {
                bitChar = bits[i];
                byte bitMask = 0;
                switch (bitChar)
                {
                    case '0': bitMask = 0x80; break;
                    case '1': bitMask = 0x40; break;
                    case '2': bitMask = 0x20; break;
                    case '3': bitMask = 0x10; break;
                    case '4': bitMask = 0x08; break;
                    case '5': bitMask = 0x04; break;
                    case '6': bitMask = 0x02; break;
                    case '7': bitMask = 0x01; break;
                    default: continue;
                }
                mask1 |= bitMask;
            }
            b |= mask1;
            return b;
        }

        /// <summary>
        /// Set Boolean values indicating whether the result was POSitive, NeGative or
        /// ZrOrBlank. Follows the IBM standard for RPG's indicators.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="pos"></param>
        /// <param name="neg"></param>
        /// <param name="boz"></param>
        /// <param name="isResultNumeric"></param>
        public static void SetPosNegBoz(string result, ref bool pos, ref bool neg, ref bool boz, bool isResultNumeric)
        {
            // All three indicators are cleared first, so at most one of them ends up true and
            // earlier values from the caller never survive.
            pos = false;
            neg = false;
            boz = false;
            // For a character result only blankness matters: text made only of whitespace sets
            // boz, and any other text leaves all three indicators false.
            if (!(isResultNumeric))
            {
                result = result.Trim();
                if (result.Length == 0)
                {
                    boz = true;
                }
                return;
            }

            try
            {
                // Convert.ToDecimal parses with the current culture, so "-12.5" sets neg, "0.00"
                // sets boz and "7" sets pos.
                decimal a1 = Convert.ToDecimal(result);
                if (a1 < 0)
                {
                    neg = true;
                }
                else if (a1 == 0)
                {
                    boz = true;
                }
                else
                {
                    pos = true;
                }
            }
            /* The above conversion will fail if the result has a trailing overpunch (X' 70' to X'79' or
             * x'D0' and x'D9'. This is done for old mainframe BAL code )*/
            catch (Exception)
            {
                // When parsing fails, a last character above '9' is read as a negative sign
                // carried in the final digit, so neg is set and the method stops without summing
                // the digits.
                if (result[result.Length - 1] > 0x39) // Checks the overpunch char.
                {
                    neg = true;
                    return;
                }

                // Otherwise the digits are summed by hand: leading zeros are removed, then each
                // character's MemUnit.getCharValue result is accumulated as sum * 10 + value, so
                // with values 4 and 2 for "0042" the sum is 42 and pos is set. A string of only
                // zeros trims to empty, the sum stays 0 and boz is set.
                result = result.TrimStart((new char[] { '0' }));
                decimal ten = (decimal)10.0;
                decimal sum = (decimal)0.0;
                for (int i = 0; i < result.Length; i++)
                {
                    sum = sum * ten + MemUnit.getCharValue(result[i]);
                }
                if (sum == 0)
                {
                    boz = true;
                }
                else
                {
                    pos = true;
                }
            }
        }

        /// <summary>
        /// Builds the same OR mask as BitOn from the digit string ('0' = 0x80 through '7' = 0x01,
        /// other characters skipped) and hands it to TestBitsWithByte, which reports through the
        /// three ref flags.
        /// </summary>
        public static void TestBits(byte b, string mask, ref bool off, ref bool on, ref bool eq)
        {
            byte mask1 = 0;
            char[] bits = mask.ToCharArray(0, mask.Length);
            char bitChar;
            for (int i = 0; i < bits.Length; i++)
            {
                bitChar = bits[i];
                byte bitMask = 0;
                switch (bitChar)
                {
                    case '0': bitMask = 0x80; break;
                    case '1': bitMask = 0x40; break;
                    case '2': bitMask = 0x20; break;
                    case '3': bitMask = 0x10; break;
                    case '4': bitMask = 0x08; break;
                    case '5': bitMask = 0x04; break;
                    case '6': bitMask = 0x02; break;
                    case '7': bitMask = 0x01; break;
                    default: continue;
                }
                mask1 |= bitMask;
            }
            TestBitsWithByte(b, mask1, ref off, ref on, ref eq);
        }

        /// <summary>
        /// Sets exactly one of off, on or eq, except when maskByte is 0, where all three stay
        /// false. off means none of the masked bits are set in b, eq means all of them are, and on
        /// means some but not all. Example: mask 0x0C with b 0x04 gives b &amp; mask = 0x04,
        /// neither 0 nor 0x0C, so on is set; with b 0x0F the result is 0x0C and eq is set.
        /// </summary>
        public static void TestBitsWithByte(byte b, byte maskByte, ref bool off, ref bool on, ref bool eq)
        {
            off = false;
            on = false;
            eq = false;
            if (maskByte == 0) { return; }
            if ((b & maskByte) == 0) { off = true; return; }
            if ((b & maskByte) == maskByte) { eq = true; return; }
            on = true;
        }

        /// <summary>
        /// Launches commandLine through the shell: GetFileNameAndParameters splits it into file
        /// name and arguments, windowStyle is cast straight to ProcessWindowStyle, and
        /// operationString becomes the shell verb. With wait set the call blocks until the process
        /// ends and exitCode receives its exit code; otherwise exitCode stays 0. A Win32Exception
        /// from the start puts its native error code in returnCode and is then rethrown, so the
        /// caller gets both the code and the exception.
        /// </summary>
        public static void OsExecWithExitCode(string commandLine, int windowStyle, string operationString, string directory, bool wait, ref int returnCode, ref int exitCode)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            string arguments = "";
            string fileName = GetFileNameAndParameters(commandLine, ref arguments);
            // A null or empty directory falls back to the folder of the running executable, not to
            // the current working directory.
            if (directory == null || directory.Length == 0)
            {
                directory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            }

            // Setup the process start information.
            startInfo.UseShellExecute = true;
            startInfo.FileName = fileName;
            startInfo.Arguments = arguments;
            startInfo.WindowStyle = (ProcessWindowStyle)windowStyle;
            // Verb and WindowStyle are honoured only because UseShellExecute was set to true
            // above.
            startInfo.Verb = operationString; // The shell command to be executed Here )
            startInfo.WorkingDirectory = directory;

            Process process = null;
            try
            {
                // Both outputs are reset just before the start attempt, so a call that does not
                // wait reports exitCode 0 and a successful start reports returnCode 0.
                exitCode = 0;
                returnCode = 0;
                process = Process.Start(startInfo);
                if (wait)
                {
                    // Process.Start returns null when no new process resource was started, for
                    // example when the shell hands the request to an existing process; then there
                    // is nothing to wait on and exitCode stays 0.
                    if (process != null)
                    {
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                returnCode = e.NativeErrorCode;
                throw;
            }
            finally
            {
                // Disposing releases only the Process handle held here; it does not end the
                // launched program, which keeps running when wait is false.
                if (process != null)
                    process.Dispose();
            }
        }

        /// <summary>
        /// Wrapper method that just calls OsExecWithExit with same parameters.
        /// </summary>
        /// <param name="commandLine"></param>
        /// <param name="windowStyle"></param>
        /// <param name="operationString"></param>
        /// <param name="directory"></param>
        /// <param name="wait"></param>
        /// <param name="returnCode"></param>
        public static void OsExec(string commandLine, int windowStyle, string operationString, string directory, bool wait, ref int returnCode)
        {
            // The exit code is collected into a local and dropped, so only returnCode reaches the
            // caller.
            int exitCode = 0;
            OsExecWithExitCode(commandLine, windowStyle, operationString, directory, wait, ref returnCode, ref exitCode);
        }

        // Returns Filename from [C:\ SomeDir\SomeFile.exe Some Args To File]
        public static string GetFileNameAndParameters(string commandLine, ref string arguments)
        {
            // Splits a command line into executable and argument text. A leading single or double
            // quote ends at the next matching quote and the arguments start two characters after
            // it, skipping one separator; otherwise the first space splits them. Example: "\"C:\a
            // b\x.exe\" -q" gives file C:\a b\x.exe and arguments "-q". Null or blank input
            // returns an empty file name, and an unclosed quote throws.
            arguments = "";
            string fileName = "";

            if ((commandLine == null) || (commandLine.TrimStart().Length == 0))
            {
                return fileName;    // return empty filename if nothing exists
            }

            commandLine = commandLine.TrimStart();
            if ((commandLine[0] == '\'') || (commandLine[0] == '"'))
            {
                char closingQuote = commandLine[0];
                int idx = commandLine.IndexOf(closingQuote, 1);
                if (idx == -1)
                {
                    throw new Exception("OSExec: Invalid Command Line( Didn't find closing Quote )");
                }
                fileName = commandLine.Substring(1, idx - 1);   // Remove the qoutes from the filename )
                // Arguments are taken only when at least one character follows the assumed
                // separator, so a quoted name followed by a single space leaves arguments empty.
                if ((idx + 2) < commandLine.Length)
                {
                    arguments = commandLine.Substring(idx + 2);
                }
                return fileName;
            }
            int ids = commandLine.IndexOf(" ");
            if (ids == -1)
            {
                // With no space the whole trimmed command line is the file name, and arguments
                // stay empty.
                return commandLine;
            }
            fileName = commandLine.Substring(0, ids);
            // In the unquoted case the arguments keep their leading space: "notepad a.txt" gives
            // file "notepad" and arguments " a.txt".
            arguments = commandLine.Substring(ids);
            return fileName;
        }

        /// <summary>
        /// Flag values for lookup conditions in which HiEq (5) and LoEq (3) are the ORs of their
        /// single-bit parts, so the first Lookup overload can test each bit of a combined value
        /// separately.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Flags]
        public enum LookupStatus { statusHi = 4, statusLo = 2, statusEq = 1, statusHiEq = 5, statusLoEq = 3 };

        /// <summary>
        /// Adapts a flag-based lookup to the worker overload: the array is searched from start to
        /// its end, isDescend becomes sequence -1 (otherwise 1), and each bit of testingMode
        /// switches on one of the Hi, Lo or Eq searches. Example: statusLoEq (3) gives searchLo and
        /// searchEq true and searchHi false.
        /// </summary>
        public static bool Lookup(object source, Array array, int start, bool isDescend, LookupStatus testingMode,
                                  out int found, out LookupStatus resultStatus)
        {
            return Lookup(source, array, start, array.Length, (isDescend ? -1 : 1),
                          (testingMode & LookupStatus.statusHi) != 0, (testingMode & LookupStatus.statusLo) != 0, (testingMode & LookupStatus.statusEq) != 0,
                          out found, out resultStatus);
        }

        /// <summary>
        /// Scans array from start, comparing each element with source through IComparable, and
        /// stops at the first element that settles a requested condition. An equal element answers
        /// an Eq search, the first element past source answers a Hi search, and a Lo search answers
        /// with the last element scanned before the stopping point. On success iFound is the
        /// zero-based index and resultStatus names the condition met; on a miss iFound is 0,
        /// resultStatus is 0 and false is returned.
        /// </summary>
        public static bool Lookup(object source, Array array, int start, int cElements, int seq, 
                                  bool searchHi, bool searchLo, bool searchEq,
                                  out int iFound, out LookupStatus resultStatus)
        {
            // A count equal to the full array length stands for the rest of the array, so it is
            // cut to the elements from start onward: length 10 and start 3 give 7 elements,
            // indexes 3 to 9. Any other count is used as given.
            if (cElements == array.Length)
            {
                cElements -= start;
            }
            resultStatus = 0;
            iFound = start;
            // Only a negative seq means descending; both 1 and 0, as the built-in callers pass,
            // scan in ascending order.
            bool isDescend = (seq < 0);
            bool isFound = false;

            // In a descending array the elements scanned before source are the larger ones, so a
            // hit on the Lo-style path is reported as statusHi and a hit on the Hi-style path as
            // statusLo.
            LookupStatus loStatus = isDescend ? LookupStatus.statusHi : LookupStatus.statusLo;
            LookupStatus hiStatus = isDescend ? LookupStatus.statusLo : LookupStatus.statusHi;

            // Swapping the requested flags lets the loop use a single set of rules: a Hi request
            // on a descending array needs the last element still greater than source, which is
            // exactly what the loop's Lo path finds, and loStatus reports it back as statusHi.
            if (isDescend)
            {
                // We just reverse for the sake 
                // of simplicity in the code.
                bool b = searchLo;
                searchLo = searchHi;
                searchHi = b;
            }

            try
            {
                // lastFound holds the index of the most recent element passed over without
                // stopping; -1 means none has been passed yet.
                int lastFound = -1;
                // cElements-- > 0 counts down the remaining elements while iFound advances, so
                // iFound is always the index of the element being compared.
                for (; cElements-- > 0; iFound++)
                {
                    int intCompare = (array.GetValue(iFound) as IComparable).CompareTo(source);
                    if (intCompare == 0)
                    {
                        if (searchEq)
                        {
                            resultStatus = LookupStatus.statusEq;
                            isFound = true;
                            return isFound;
                        }
                        // When Lo is wanted but Eq is not, an equal element ends the scan and the
                        // answer is the element just before it, or a miss when the match was the
                        // first element scanned. Example: ascending [1,3,5], source 3, Lo only: 1
                        // is passed at index 0, the 3 stops the scan, and iFound 0 is returned
                        // with statusLo.
                        if (searchLo)
                        {
                            if (lastFound == -1)
                            {
                                // A miss also leaves iFound at 0, the same value as a hit on index
                                // 0, so the return value, not iFound, separates the two.
                                iFound = 0;
                                return isFound;
                            }
                            iFound = lastFound;
                            resultStatus = loStatus;
                            isFound = true;
                            return isFound;
                        }
                    }
                    else if ((!isDescend && (intCompare > 0)) || (isDescend && (intCompare < 0)))
                    {
                        // Example: ascending [1,3,5], source 4, Hi requested: 1 and 3 are passed,
                        // 5 compares greater and is returned as index 2 with hiStatus.
                        if (searchHi)
                        {
                            resultStatus = hiStatus;
                            isFound = true;
                            return isFound;
                        }
                        if (searchLo)
                        {
                            if (lastFound == -1)
                            {
                                iFound = 0;
                                return isFound;
                            }
                            iFound = lastFound;
                            resultStatus = loStatus;
                            isFound = true;
                            return isFound;
                        }
                    }
                    lastFound = iFound;
                }
                // Reaching the end without stopping means, for a Lo search, that every scanned
                // element lay before source, so the last one is the answer: [1,3,5] with source 9
                // and Lo gives iFound 2 and statusLo.
                if (searchLo && (lastFound != -1))
                {
                    iFound = lastFound;
                    resultStatus = loStatus;
                    isFound = true;
                    return isFound;
                }
                iFound = 0;
                return isFound;
            }
            finally
            {
                // Running in finally, the flags are written on every exit, including an exception:
                // %notfound is the inverse of the result, and %equal is written only for Eq
                // searches and left untouched otherwise.
                GlobalFlags.SetFlag("%notfound", !(isFound));
                if (searchEq)
                {
                    GlobalFlags.SetFlag("%equal", resultStatus == LookupStatus.statusEq);
                }
            }
        }

        //This fn copies an array of complex values into a string
        public static void MoveComplexArray(Array source, Array target, int sourceStartAt, int targetStartAt, bool pad)
        {
            // Note : When called, even sourceStart&TargetStart would have been 0

            var targetType = target.GetType().GetElementType();
            // Joins the source elements from sourceStartAt into one string, then cuts it into
            // pieces sized by the current text length of each target element from targetStartAt
            // and stores them in order. isTargetType marks a char[] target, where only the first
            // character of each piece is stored. Example: source ["AB","CD"] into a target of
            // three one-character strings stores "A", "B", "C", and the "D" is not used.
            bool isTargetType = false;
            if (targetType == typeof(char))
            {
                isTargetType = true;
            }
            // The source array is assumed to be of only string type, as it is dumped from a file
            // The target array could have data types, which are mapped to string, e.g. integer[].
            // The big string is made by concatenating all the sub-strings of the source array.
            string bigSourceString = null;
            for (var iSource = sourceStartAt; iSource < source.Length; iSource++)
            {
                // Each element's ToString text is appended; concatenating onto the initial null
                // behaves like concatenating onto an empty string.
                bigSourceString += source.GetValue(FixedString.GetIndices(source, iSource)).ToString();
            }


            // Initial value is need in case, everything in the target gets filled up 
            // In this case, we need to break, However after the for loop is over 
            // we need to know what the value of is. Hence outside scope.
            int iBigSourceStr = 0;
            int iTarget = 0;
            for (iTarget = targetStartAt;
                    iTarget < target.Length; iTarget++)
            {
                // pick up the matching length substring from the big source string
                // and set the array element with it.
                string targetElemStr = target.GetValue(FixedString.GetIndices(target, iTarget)).ToString();

                // The length of the value already in the target element decides how much source is
                // taken, so target elements must hold text of their intended width before the
                // call.
                int toRetrieve = targetElemStr.Length;
                // Resetting the length if the length to retrieve is greater than 
                // length of remaining string.
                if (iBigSourceStr + toRetrieve > bigSourceString.Length)
                {
                    // Near the end of the source the piece shrinks to what is left; once nothing
                    // is left toRetrieve is 0 and the loop stops with iTarget on the first
                    // unfilled element.
                    toRetrieve = bigSourceString.Length - iBigSourceStr;
                }

                // Exit When 
                if (toRetrieve <= 0) break;

                string substring = bigSourceString.Substring(iBigSourceStr, toRetrieve);

                // Increment the index into the big source string
                iBigSourceStr += targetElemStr.Length;

                // pad the array elem string to make it's size the same as that of the substring. 
                // Padding is done only for some operations (VarYing : MOVEA(P) and XLATE)

                if (pad)
                {
                    // With pad the piece goes to FixedString.AdjustRightLength with the element
                    // width as a number; without pad it goes to FixedString.MergeLeftString
                    // together with the element's previous text.
                    substring = FixedString.AdjustRightLength(substring, targetElemStr.Length);
                }
                else
                {
                    substring = FixedString.MergeLeftString(substring, targetElemStr);
                }
                // For a char[] target only substring[0] is stored, so the piece must be non-empty
                // after the helper call.
                if (isTargetType == false)
                    target.SetValue(substring, FixedString.GetIndices(target, iTarget));
                else
                    target.SetValue(substring[0], FixedString.GetIndices(target, iTarget));
            }

            // if there is no more source data to copy then we need to pad it 
            // with blanks
            if ((iTarget < target.Length) && (pad))
            {
                // Padding after the source runs out takes its width from element 0's current text,
                // so every remaining element gets blanks of that width; in a char[] target that is
                // a single space.
                string targetStringPad = target.GetValue(FixedString.GetIndices(target, 0)).ToString();
                targetStringPad = new string(' ', targetStringPad.Length);
                for (; iTarget < target.Length; iTarget++)
                {
                    if (isTargetType == false)
                        target.SetValue(targetStringPad, FixedString.GetIndices(target, iTarget));
                    else
                        target.SetValue(targetStringPad[0], FixedString.GetIndices(target, iTarget));
                }
            }
        }

        // This methods copies from one array to another
        /* The following Code does MOVEA(P), from an array to another. 
         * MOVEA will Pad when the array is a target VARYING array. */
        public static void MoveArrayFromArray(Array source, Array target, int sourceStartAt, int targetStartAt, bool pad)
        {
            // Copies elements one to one with Array.Copy, as many as remain in both arrays after
            // their start positions: 5 source elements from index 1 (4 left) into 10 target
            // elements from index 2 (8 left) copies 4. Array.Copy applies its own widening
            // conversions between element types and throws for types it cannot convert.
            var isTargetCharArray = (target.GetType().GetElementType() == typeof(char));

            int sourceFromAfterStart = source.Length - sourceStartAt;
            int targetFromAfterStart = target.Length - targetStartAt;

            int toCopy = Math.Min(sourceFromAfterStart, targetFromAfterStart);
            // Actual Copy Op
            Array.Copy(source, sourceStartAt, target, targetStartAt, toCopy);

            // Padding applies only when pad is set and the source ran out before the target; when
            // both have the same number left, nothing is blanked.
            if (sourceFromAfterStart < targetFromAfterStart && pad)
            { // Pad the remaining elements with spaces
                string targetPadString = target.GetValue(FixedString.GetIndices(target, 0)).ToString();
                targetPadString = new string(' ', targetPadString.Length);
                // The blanking starts at the first target element after the copied range and uses
                // element 0's text length as the width.
                for (int i = targetStartAt + toCopy; i < target.Length; i++)
                {
                    target.SetValue((isTargetCharArray) ? targetPadString[0] : (object)targetPadString,
                                     FixedString.GetIndices(target, i));
                }
            }
        }

        // This function copies an array of complex values into a string
        public static string MoveArrayToString(ref bool boz, Array source, string target, int sourceStartAt, bool pad)
        {
            // Joins the source elements from sourceStartAt into one string, sets boz when that
            // text is blank, then fits it to the target: with pad it goes to AdjustRightLength at
            // the target's length, otherwise MergeLeftString combines it with the target.
            boz = false;
            /* The following code makes it a big string by concatenating the elements 
             * of the source array */
            string bigSourceString = null;
            for (int iSource = sourceStartAt; iSource < source.Length; iSource++)
            {
                bigSourceString += source.GetValue(FixedString.GetIndices(source, iSource)).ToString();
            }

            // Trim removes all whitespace, so a source whose elements hold only spaces counts as
            // blank.
            if (bigSourceString.Trim().Length == 0)
            {
                boz = true;
            }

            /* It's a big to target and the target is of string type, 
             * just take as much data as the target length permits */

            if (!pad)
            {
                return FixedString.MergeLeftString(bigSourceString, target);
            }
            else
            { // If pad flag is on, 
                // return the target variable adjusted to left and padded to the right length
                return FixedString.AdjustRightLength(bigSourceString, target.Length);
            }
        }

        public static void MoveStringToArray(string source, Array target, int targetStartAt, bool pad)
        {
            // Cuts source into consecutive pieces sized by each target element's current text
            // length, starting at targetStartAt, and stores them; char[] targets receive only the
            // first character of each piece. Example: source "ABCDE" into three elements of length
            // 2 stores "AB", "CD", then the short last piece "E".
            Type targetElemType = target.GetType().GetElementType();
            bool isTargetCharArray = false;
            if (targetElemType == typeof(char))
            {
                isTargetCharArray = true;
            }

            var sourceIndex = 0;
            var iTarget = 0;
            bool lastString = false;
            for (iTarget = targetStartAt; iTarget < target.Length; iTarget++)
            {
                string tar = target.GetValue(FixedString.GetIndices(target, iTarget)).ToString();
                string ss = null;
                // Check if there is enough of source string left to fill in an element of the array
                if ((sourceIndex + tar.Length) < source.Length)
                {
                    // Take Next String, the length of which is same as array elem
                    // in the target chararray
                    ss = source.Substring(sourceIndex, tar.Length);
                }
                else
                {
                    // If not take up all the remaining strings
                    // and have set lastString flag as this is the last string we are going to copy
                    ss = source.Substring(sourceIndex, source.Length - sourceIndex);
                    // The remainder branch is also taken when a piece would reach the end exactly,
                    // so with "ABCD" and elements of length 2 the second piece "CD" is marked as
                    // the last string.
                    lastString = true;
                }

                // sourceIndex can now pass source.Length; no later slice uses it, because
                // lastString ends the loop right after this element.
                sourceIndex += tar.Length;

                // if the padflag is not ON - we want to take as little of the source string as possible.
                if (pad)
                {
                    // return the ss variable adjusted to right and padded to the left
                    ss = FixedString.AdjustRightLength(ss, tar.Length);
                }
                else
                {
                    ss = FixedString.MergeLeftString(ss, tar);
                }

                if (isTargetCharArray == false)
                    target.SetValue(ss, FixedString.GetIndices(target, iTarget));
                else
                    target.SetValue(ss[0], FixedString.GetIndices(target, iTarget));

                if (lastString == true)
                {
                    // if we just did the last elem to be set then we have to 
                    // exit 
                    iTarget++;      // Increment it to have pad as a flag
                    // iTarget is advanced before the break so the padding step below starts at the
                    // element after the last one written.
                    break;
                }
            }
            // this case can happen either if the string was exhausted before the target chararray got filled up
            // then we need to pad the rest of it with spaces.
            if ((iTarget < target.Length) && (pad))
            {
                // Blanks take their width from element 0's text and are written to every element
                // not reached by the source.
                string targetStringPad = target.GetValue(FixedString.GetIndices(target, 0)).ToString();
                targetStringPad = new string(' ', targetStringPad.Length);

                for (; iTarget < target.Length; iTarget++)
                {
                    if (isTargetCharArray == false)
                        target.SetValue(targetStringPad, FixedString.GetIndices(target, iTarget));
                    else
                        target.SetValue(targetStringPad[0], FixedString.GetIndices(target, iTarget));
                }
            }
        }

        public static void MoveFigurativeToElem(Array target, int iTargetStart, object obj, bool isNumeric)
        {
            // Writes the same obj into every element from iTargetStart to the end. No conversion
            // happens here, so obj must already be assignable to the element type or
            // Array.SetValue throws InvalidCastException.
            int len = target.Length;
            // The following loop sets all the elems in the target array to the value of the figurative constant obj
            for (int i = iTargetStart; i < len; i++)
            {
                target.SetValue(obj, FixedString.GetIndices(target, i));
            }
        }

        /// <summary>
        /// The two packed mappers pass straight through to the runtime's DataConversions;
        /// GetPackedFromChars and GetPackedAsChars add the slicing of a char buffer around them.
        /// </summary>
        public static decimal MapToPacked(string baseString, int decimalCount)
        {
            return CYRIVO.Runtime.DataConversions.MapToPacked(baseString, decimalCount);
        }

        public static decimal GetPackedFromChars(char[] charArray, int offset, int length, int decimals)
        {
            // A negative offset is reported as IndexOutOfRangeException carrying the offset; other
            // out-of-range slices fail in the string constructor.
            if (offset < 0)
            {
                throw new IndexOutOfRangeException(offset.ToString());
            }

            // The slice read is length / 2 + 1 characters long, so 7 digits read 4 characters and
            // 8 digits read 5.
            return MapToPacked(new string(charArray, offset, (length / 2 + 1)), decimals);
        }

        public static string MapFromPacked(decimal number, int digits)
        {
            return CYRIVO.Runtime.DataConversions.MapFromPacked(number, digits);
        }

        public static void GetPackedAsChars(decimal number, char[] charArray, int offset, int digits)
        {
            // The whole mapped string is copied into charArray at offset; its length is whatever
            // MapFromPacked returns, and charArray must have room for it.
            string packStr = MapFromPacked(number, digits);
            Array.Copy(packStr.ToCharArray(), 0, charArray, offset, packStr.Length);
        }

        public static decimal MapToBinary(string baseString, int digits, int decimals)
        {
            // The string's characters are read as raw bytes from the first character on, with the
            // same digit-based width rule as GetBinaryFromChars.
            return GetBinaryFromChars(baseString.ToCharArray(), 0, digits, decimals);
        }

        public static decimal GetBinaryFromChars(char[] charArray, int offset, int digits, int decimals)
        {
            if (offset < 0)
            {
                throw new IndexOutOfRangeException(offset.ToString());
            }
            decimal binary;
            // Intializing Array to size bigger than what is required. 
            // Its only deterministic of value of (digits <= 4 ? 2 : ... ) below
            byte[] byteArray = new byte[(digits <= 4 ? 2 : (digits <= 9 ? 4 : 8))];
            for (int i = 0; i < byteArray.Length; i++)
            {
                // Each char is narrowed to its low byte, so the buffer must hold one byte value (0
                // to 255) per char; any higher bits are dropped.
                byteArray[i] = (byte)charArray[offset++];

            }

            // BitConverter reads in the platform's native byte order (see
            // BitConverter.IsLittleEndian), matching the order GetBinaryAsChars writes.
            if (digits <= 4)
            {
                binary = Convert.ToDecimal(BitConverter.ToInt16(byteArray, 0));
            }
            else if (digits <= 9)
            {
                binary = Convert.ToDecimal(BitConverter.ToInt32(byteArray, 0));
            }
            else
            {
                binary = Convert.ToDecimal(BitConverter.ToInt64(byteArray, 0));
            }

            // The integer is scaled by the inversePowersOfTen entry for decimals, the counterpart
            // of the powersOfTen scaling in GetBinaryAsChars, and FixateDecimal then receives the
            // digit and decimal counts.
            binary *= FixedDecimal.inversePowersOfTen[decimals];

            return FixedDecimal.FixateDecimal(digits, decimals, binary, false);
        }

        public static string MapFromBinary(decimal number, int digits, int decimals)
        {
            // The buffer is sized by the same 2, 4 or 8 rule as GetBinaryFromChars, filled by
            // GetBinaryAsChars and returned as a string holding one byte value per char.
            char[] number0 = new char[(digits <= 4 ? 2 : (digits <= 9 ? 4 : 8))];
            GetBinaryAsChars(number, number0, 0, digits, decimals);
            return new string(number0);
        }

        public static void GetBinaryAsChars(decimal number, char[] charArray, int offset, int digits, int decimals)
        {
            // The value is scaled by the powersOfTen entry for decimals and converted to a 16-,
            // 32- or 64-bit integer by digit count. Convert.ToInt16, ToInt32 and ToInt64 round to
            // the nearest integer with ties to even, and throw OverflowException when the scaled
            // value does not fit.
            number *= FixedDecimal.powersOfTen[decimals];

            byte[] bytes;

            if (digits <= 4)
            {
                bytes = BitConverter.GetBytes(Convert.ToInt16(number));
            }
            else if (digits <= 9)
            {
                bytes = BitConverter.GetBytes(Convert.ToInt32(number));
            }
            else
            {
                bytes = BitConverter.GetBytes(Convert.ToInt64(number));
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes one char of value 0 to 255 at consecutive positions from
                // offset, in BitConverter's native order, which is the layout GetBinaryFromChars
                // reads back.
                charArray[offset++] = (char)bytes[i];
            }
        }

        public static void MoveArrayElemToElem(Array source, Array target, int iSourceStart, int iTargetStart, bool pad,
            bool targetIsFixedDecimal, int targetIntegrals, int targetDecimals,
            bool sourceIsFixedDecimal, int sourceIntegrals, int sourceDecimals, bool targetIsDateTime,
            string targetDateFormat, bool sourceIsDateTime, string sourceDateFormat)
        {
            // Copies element by element from the two start positions until either array ends,
            // converting by the declared kinds: a date into a non-date goes through text in
            // sourceDateFormat, a non-date into a date is parsed with targetDateFormat,
            // fixed-decimal targets are truncated to their sizes, and all other pairs go through
            // Convert.ChangeType. With pad, target elements left after the loop get zero, false or
            // DateTime.MinValue according to element type.
            var targetType = target.GetType().GetElementType();
            var sourceType = source.GetType().GetElementType();

            int srcLen = source.Length;
            int trgLen = target.Length;

            // Both indexes advance together, so when the loop ends iTargetStart marks the first
            // target element not written.
            for (; (iSourceStart < srcLen) && (iTargetStart < trgLen); iTargetStart++, iSourceStart++)
            {
                object srcObj = source.GetValue(FixedString.GetIndices(source, iSourceStart));
                if (sourceIsDateTime && !targetIsDateTime)
                {
                    //Get the DateTime object from source array
                    System.DateTime dt = Convert.ToDateTime(srcObj);
                    string dtString = dt.ToString(sourceDateFormat);
                    if (targetIsFixedDecimal)
                    {
                        // The formatted date must read as a number for Convert.ToDecimal, so only
                        // formats made of digit fields suit a numeric target.
                        decimal a = Convert.ToDecimal(dtString);
                        a = FixedDecimal.Truncate(a, targetIntegrals, targetDecimals, false);
                        target.SetValue(a, FixedString.GetIndices(target, iTargetStart));
                    }
                    else
                    {
                        target.SetValue(Convert.ChangeType(dtString, targetType), FixedString.GetIndices(target, iTargetStart));
                    }
                }
                else if (targetIsDateTime && !sourceIsDateTime)
                {
                    // Convert string/numeric source to a datetime
                    // in the target. pad it with zeroes, if not of required size.                    
                    string inputStr = null;

                    if (sourceIsFixedDecimal)
                    {
                        // A numeric source is written with exactly sourceDecimals fraction digits
                        // before parsing, so 123 with 2 decimals becomes "123.00".
                        inputStr = Convert.ToDecimal(srcObj).ToString("F" + sourceDecimals.ToString());
                    }
                    else
                    {
                        inputStr = srcObj.ToString();
                    }

                    // Left-padding with zeros to the format's length restores leading zeros lost
                    // from numbers: 10203 against a six-character format becomes "010203".
                    // NoCurrentDateDefault gives the minimum date rather than today's date when
                    // the format has no date fields.
                    inputStr = inputStr.PadLeft(targetDateFormat.Length, '0');
                    System.DateTime dt = System.DateTime.ParseExact(inputStr, targetDateFormat, null, DateTimeStyles.NoCurrentDateDefault);
                    target.SetValue(dt, FixedString.GetIndices(target, iTargetStart));
                }
                else if (targetIsFixedDecimal)
                {
                    decimal a = Convert.ToDecimal(srcObj);
                    a = FixedDecimal.Truncate(a, targetIntegrals, targetDecimals, false);
                    target.SetValue(a, FixedString.GetIndices(target, iTargetStart));
                }
                else
                {
                    target.SetValue(Convert.ChangeType(srcObj, targetType), FixedString.GetIndices(target, iTargetStart));
                }
            }

            /* Pad it to the target array if pad is tue */
            if ((iTargetStart < trgLen) && pad)
            {
                // obj stays null for element types not listed, such as string, and those trailing
                // elements keep their existing values.
                object obj = null;
                if ((targetType == typeof(Int32) || targetType == typeof(Int16)
                        || targetType == typeof(Int64) || targetType == typeof(float)
                        || targetType == typeof(double) || targetType == typeof(decimal)))
                {
                    // The boxed int 0 is converted to the actual element type by
                    // Convert.ChangeType below, giving zero of the right numeric type.
                    obj = 0;
                }
                else if (targetType == typeof(bool))
                {
                    obj = false;
                }
                else if (targetType == typeof(System.DateTime))
                {
                    obj = System.DateTime.MinValue;
                }
                for (int iTarget = iTargetStart; iTarget < trgLen; iTarget++)
                {
                    if (obj != null)
                    {
                        target.SetValue(Convert.ChangeType(obj, targetType),
                                         FixedString.GetIndices(target, iTarget));
                    }
                }
            }
        }

        public static void GetZoned(decimal decNum, char[] charArray, int offset,
                                    int cIntegralsAvail, int cDecimalsAvail)
        {
            // Fields wider than MaxIntegrals or MaxDecimals are rejected before any formatting, so
            // a 32-digit integral part throws FormatException.
            if ((cIntegralsAvail > MaxIntegrals) || (cDecimalsAvail > MaxDecimals))
            {
                throw new System.FormatException("Integral/Decimal Range Error");
            }

            var sNumber = MemUnit.DecimalToMemUnits(decNum, cIntegralsAvail, cDecimalsAvail);
            var length = cIntegralsAvail + cDecimalsAvail;
            // Text longer than the field width cIntegralsAvail + cDecimalsAvail throws rather than
            // being cut, so the value must fit its field.
            if (sNumber.Length > length)
            {
                throw new ArgumentException("Precision Of Decimal Number Too Big");
            }

            // Covers the decnum0 :0 case as well
            sNumber = sNumber.PadLeft(length, '0');
            // Exactly cIntegralsAvail + cDecimalsAvail characters are written at offset; nothing
            // else in charArray changes.
            Array.Copy(sNumber.ToCharArray(), 0, charArray, offset, length);
        }

        public static decimal GetDecimalFromZoned(char[] charArray, int offset, int cIntegralsAvail, int cDecimalsAvail)
        {
            if (offset < 0)
            {
                throw new IndexOutOfRangeException(offset.ToString());
            }
            // Reads exactly cIntegralsAvail + cDecimalsAvail characters from offset and passes
            // them with the same sizes to MemUnit.MemUnitsToDecimal, the counterpart of the
            // DecimalToMemUnits call in GetZoned.
            return MemUnit.MemUnitsToDecimal(new string(charArray, offset, (cIntegralsAvail + cDecimalsAvail)),
                                                         cIntegralsAvail, cDecimalsAvail);
        }

        public static System.DateTime GetDate(char[] charArray, int offset, string formatString)
        {
            int len = 0;
            bool isJulian = false;
            // The field width is the format length minus one per backslash, because a backslash
            // escape in a .NET format produces no character of its own: "dd\.MM" has 6 characters
            // and 1 backslash, giving width 5.
            if (formatString != null)
            {
                var separatorString = formatString.Split('\\');
                var separatorCount = separatorString.Length - 1;
                len = formatString.Length - separatorCount;
            }
            else
            {
                // A null format selects the Julian form, read as a fixed six characters and
                // converted by the runtime's DateTime.ConvertStringToJulian with "/" as the
                // separator argument.
                len = 6;    // Julian
                isJulian = true;
            }

            string stringToBeParsed = new string(charArray, offset, len);

            if (!(isJulian))
            {
                return System.DateTime.ParseExact(stringToBeParsed, formatString, null, DateTimeStyles.NoCurrentDateDefault);
            }
            else
            {
                return DateTime.ConvertStringToJulian(stringToBeParsed, "/");
            }
        }

        public static void GetDateInCharArray(System.DateTime date, char[] charArray, int offset, string formatString)
        {
            // The number of characters written is whatever the format produces, so it equals
            // GetDate's width only for fixed-width fields. A null format uses
            // ConvertJulianToString, the counterpart of GetDate's Julian branch.
            string stringToBeCopied = null;
            if (formatString != null)
            {
                stringToBeCopied = date.ToString(formatString);
            }
            else
            {
                stringToBeCopied = DateTime.ConvertJulianToString(date, "/");
            }
            Array.Copy(stringToBeCopied.ToCharArray(), 0, charArray, offset, stringToBeCopied.Length);
        }

        internal static string GetFormatString(int subType, string kind)
        {
            // Maps a subtype code to a .NET format string by kind: "DATE" and "TIME", compared
            // after ToUpper so case does not matter, pick from the DateTimeFormat switch, and any
            // other kind gets the full timestamp pattern. A subtype with no case for its kind
            // returns an empty string.
            kind = kind.ToUpper();
            string dateString = "";
            if (string.Equals(kind, "DATE"))
            {
                switch ((CYRIVO.DataGate.Common.DateTimeFormat)subType)
                {
                    case DateTimeFormat.heISO:
                    case DateTimeFormat.heJIS:
                        dateString = "yyyy-MM-dd";
                        break;
                    case DateTimeFormat.heEUR:
                        dateString = "dd.MM.yyyy";
                        break;
                    case DateTimeFormat.heUSA:
                        dateString = "MM/dd/yyyy";
                        break;
                    case DateTimeFormat.heYMD:
                        dateString = "yy/MM/dd";
                        break;
                    case DateTimeFormat.heMDY:
                        dateString = "MM/dd/yy";
                        break;
                    case DateTimeFormat.heDMY:
                        dateString = "dd/MM/yy";
                        break;
                    default:
                        break;
                }
            }
            // heTime times
            else if (string.Equals(kind, "TIME"))
            {
                switch ((CYRIVO.DataGate.Common.DateTimeFormat)subType)
                {
                    case DateTimeFormat.heISO:
                    case DateTimeFormat.heEUR:
                        dateString = "HH.mm.ss";
                        break;
                    case DateTimeFormat.heUSA:
                        // hh with t\M gives a 12-hour clock ending in AM or PM: t writes the first
                        // letter of the culture's designator and the escaped M is a literal.
                        dateString = @"hh:mm t\M";
                        break;
                    case DateTimeFormat.heJIS:
                    case DateTimeFormat.heHMS:
                        dateString = "HH:mm:ss";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Any kind that is neither DATE nor TIME, including an empty one, is treated as a
                // timestamp with six fraction digits.
                dateString = "yyyy-MM-dd-HH.mm.ss.ffffff";
            }
            return dateString;
        }

        /// <summary>
        /// Both overloads forward unchanged to RecordAsBuffer's methods of the same name.
        /// </summary>
        internal static string GetDateFormatStringNoSeparator(DateTimeFormat dateFormat)
        {
            return CYRIVO.Runtime.RecordAsBuffer.GetDateFormatStringNoSeparator(dateFormat);
        }

        internal static string GetDateFormatStringNoSeparator(string dateFormat)
        {
            return CYRIVO.Runtime.RecordAsBuffer.GetDateFormatStringNoSeparator(dateFormat);
        }

        public static void SetArrayDecimals(Array array, char[] source, int sourceIndex, int cIntegrals, int cDecimals)
        {
            // Fills every array element from consecutive zoned fields in source, each cIntegrals +
            // cDecimals characters wide; with sizes 5 and 2 the fields start at sourceIndex,
            // sourceIndex + 7, sourceIndex + 14 and so on.
            for (int i = 0; i < array.Length; i++)
            {
                decimal decimalVal = GetDecimalFromZoned(source, sourceIndex, cIntegrals, cDecimals);
                array.SetValue(decimalVal, FixedString.GetIndices(array, i));
                sourceIndex += (cIntegrals + cDecimals);
            }
        }

        public static void SetArrayDates(Array array, char[] source, int sourceIndex, string formatString)
        {
            // Reads one date per element from consecutive fields of source, stepping by the width
            // GetDate uses: format length minus backslashes, or 6 for a null format.
            for (int i = 0; i < array.Length; i++)
            {
                System.DateTime dateVal = GetDate(source, sourceIndex, formatString);
                array.SetValue(dateVal, FixedString.GetIndices(array, i));
                var separatorString = (formatString ?? "").Split('\\');
                var separatorCount = separatorString.Length - 1;
                var len = formatString == null ? 6 : formatString.Length - separatorCount; // null: Julian, as GetDate
                sourceIndex += len;
            }
        }
        public static void GetDateArrayInCharArray(Array dateArray, char[] target, int targetIndex, string formatString)
        {
            // Writes each element, converted with Convert.ToDateTime, into target at consecutive
            // offsets; the step is the GetDate width rule, not the number of characters actually
            // written.
            for (int i = 0; i < dateArray.Length; i++)
            {
                GetDateInCharArray(Convert.ToDateTime(dateArray.GetValue(FixedString.GetIndices(dateArray, i))), target, targetIndex, formatString);
                var separatorString = (formatString ?? "").Split('\\');
                var separatorCount = separatorString.Length - 1;
                var len = formatString == null ? 6 : formatString.Length - separatorCount; // null: Julian, as GetDate
                targetIndex += len;
            }
        }

        public static void GetDecimalArrayInCharArray(Array decimalArray, char[] target, int targetIndex, int cIntegrals, int cDecimals)
        {
            // Zoned-encodes each element with GetZoned at steps of cIntegrals + cDecimals, so
            // target needs Length times that width from targetIndex; an element too large for its
            // field throws from GetZoned.
            for (int i = 0; i < decimalArray.Length; i++)
            {
                decimal decimalVal = Convert.ToDecimal(decimalArray.GetValue(FixedString.GetIndices(decimalArray, i)));
                HelperFunctions.GetZoned(decimalVal, target, targetIndex, cIntegrals, cDecimals);
                targetIndex += (cIntegrals + cDecimals);
            }
        }

        public static void LoadDumpNumericArray(Array decimalArray, ref string target, int cIntegrals, int cDecimals,
                                              int startPos, int length, bool isSet)
        {
            // Serialises the whole numeric array into one string of DecimalToMemUnits pieces.
            // Without isSet, target receives the one-based slice from startPos of length
            // characters. With isSet, target is sized to length and passed as the replacement text
            // into the serialised array at startPos, and the array is then reloaded from the
            // result as zoned fields from position 0.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < decimalArray.Length; i++)
            {
                decimal cElem = Convert.ToDecimal(decimalArray.GetValue(FixedString.GetIndices(decimalArray, i)));
                string numString = MemUnit.DecimalToMemUnits(cElem, cIntegrals, cDecimals);

                sb.Append(numString);
            }

            if (!isSet)
            {
                target = DoBuiltInSubSt(sb.ToString(), startPos, length);
            }
            else
            {
                target = FixedString.AdjustRightLength(target, length);
                target = DoBuiltInReplace(length, startPos, target, sb.ToString());
                SetArrayDecimals(decimalArray, target.ToCharArray(), 0, cIntegrals, cDecimals);
            }
        }

        /* The CYRIVO.Runtime.Compare statement does not work where there are nulls in the 
         * string, hence the reason for this wrapper.
         * string.Compare does not have an indicator flag e.g. %location to indicate that 
         * the search failed in the second string. Hence we write this routine.
         */
        static private int compareChars(char a, char b)
        {
            // Orders two characters with 0xFFFF above every other character and equal only to
            // itself; all other pairs go through culture-aware string.Compare on one-character
            // strings, so the order is linguistic rather than by code value.
            if (a == (char)(0xFFFF))
            {
                if (b == (char)(0xFFFF))
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (b == (char)(0xFFFF))
                {
                    return -1;
                }
                else
                {
                    return string.Compare(a.ToString(), b.ToString());
                }
            }
        }

        public static int CompareStrings(string sA, string sB)
        {
            // Null sorts before any non-null string and two nulls are equal. Non-null strings are
            // compared after the shorter one is padded with blanks, so "AB" and "AB  " are equal,
            // then character by character through compareChars, returning the first non-zero
            // result.
            if (sA == null && sB == null)
            {
                return 0;
            }

            if (sA == null)
            {
                return -1;
            }

            if (sB == null)
            {
                return 1;
            }
            // compare the strings a chacter at a time
            int sALen = sA.Length;
            int sBLen = sB.Length;

            // Pad a string to the bigger one
            if (sALen > sBLen)
            {
                sBLen = sALen;
                sB = sB.PadRight(sBLen, ' ');
            }
            else if (sALen < sBLen)
            {
                sALen = sBLen;
                sA = sA.PadRight(sALen, ' ');
            }

            char[] sAC = sA.ToCharArray();
            char[] sBC = sB.ToCharArray();

            // After padding both strings have the same length, so i stays in range for both
            // character arrays.
            for (int i = 0; i < sALen; i++)
            {
                int intCompare = compareChars(sAC[i], sBC[i]);
                if (intCompare != 0)
                {
                    return intCompare;
                }
            }

            return 0;
        }

        /* This function allows sorting of two arrays.
         * The array to be used for comparing is passed to the routine, 
         * for e,g, if descending sorting is to be done on an array
         * the baseArray will be the array decendingly sorted with 
         * another as the basearray.
         * */
        public static void SortNonContiguosArr(Array baseArray, Array arrayToSort)
        {
            // Sorts arrayToSort and reorders baseArray in step with it through Array.Sort's
            // keys-and-items overload: arrayToSort supplies the keys and baseArray the items.
            // String keys use AVRStringComparer and decimal keys their default ordering. Only
            // string[] and decimal[] combinations are handled; any other pair of types returns
            // without sorting. Array.Sort is not stable, so items with equal keys may change
            // order.
            var baseType = baseArray.GetType();
            var sortType = arrayToSort.GetType();

            #region Comparison Based on the two different types
            if (sortType == typeof(string[]))
            {
                AVRStringComparer stringComparer = new AVRStringComparer();
                if (baseType == typeof(string[]))
                {
                    Array.Sort(arrayToSort as string[], baseArray as string[],
                                stringComparer);
                }
                else if (baseType == typeof(decimal[]))
                {
                    Array.Sort(arrayToSort as string[], baseArray as decimal[],
                                stringComparer);
                }
            }
            else if (sortType == typeof(decimal[]))
            {
                if (baseType == typeof(string[]))
                {
                    Array.Sort(arrayToSort as decimal[], baseArray as string[]);
                }
                else if (baseType == typeof(decimal[]))
                {
                    Array.Sort(arrayToSort as decimal[], baseArray as decimal[]);
                }
            }
        }
        #endregion

        public static void SortArr(Array arrayToSort)
        {
            // string[] arrays are sorted with CompareStrings, so nulls come first and trailing
            // blanks do not affect the order; any other array uses Array.Sort's default
            // comparison, which needs IComparable elements.
            if (arrayToSort.GetType() == typeof(string[]))
            {
                Array.Sort((string[])arrayToSort, CompareStrings);
            }
            else
            {
                Array.Sort(arrayToSort);
            }
        }

        public static char ToChar(string sA)
        {
            // Null or empty input yields the character '0', not a blank or '\0'; otherwise the
            // first character is returned.
            if (sA == null || sA.Length == 0)
            {
                return '0';
            }
            return sA[0];
        }

        /* Searches the baseString  for the nth occurence ( StartPost ) 
         * of the search string a and replaces a with the b */

        private static string replace(int length, int startPos, string repString, string baseString)
        {
            // Replaces length characters of baseString at the one-based startPos with repString,
            // which may be shorter or longer, so the result length changes by the difference;
            // length -1 means repString's own length, and startPos one past the end appends.
            // Example: length 2, startPos 3, "XYZ" into "ABCDEF" removes "CD" and gives "ABXYZEF".
            if (startPos < 1 || startPos > baseString.Length + 1)
            {
                throw new ArgumentOutOfRangeException("startPos",
                    "The starting position must be between 1 and the length of the base string plus 1");
            }

            // 1. Compute the difference in the lengths of the replacement string
            // and the original length of the string replaced.
            if (length == -1)
            {
                length = repString.Length;
            }
            // 2. Decrement the start position by one, since memory position starts with
            // position 
            // 0.
            startPos--;
            // 3. Reset the length of the string in size of memory is exceeding the 
            // length of the base string
            if ((startPos + length) > baseString.Length)  // avr: yes this was <, should be if replace exceeds basestring length 
            {
                // A span running past the end is cut back to the end: startPos 5 and length 4 on a
                // 6-character string removes only 2 characters.
                length = baseString.Length - startPos;
            }

            // 4. If the length calculation moves into the negative (when length of memory
            // to replace is exceeding the space afte startPos)
            // just return the string without replacements
            if (length < 0)
            {
                // After the start check baseString.Length - startPos is never negative, so only a
                // caller's length below -1 reaches this early return, which leaves the string
                // unchanged.
                return baseString;
            }

            // 5. Create the time.
            if (length > 0)
            {
                // A zero length removes nothing, making the call a pure insertion at startPos.
                baseString = baseString.Remove(startPos, length);
            }
            baseString = baseString.Insert(startPos, repString);
            return baseString;

        }

        // We call the protected routine that works on strings.
        public static string DoBuiltInReplace(int length, int startPos, string repString, string baseString)
        {
            return replace(length, startPos, repString, baseString);
        }

        public static int DoBuiltInCheck(string cmpStr, string baseStr, int startPos)
        {
            // Returns the one-based position of the first character at or after startPos that does
            // not occur in cmpStr, or 0 when every remaining character is in the set or startPos
            // lies outside 1 to Length + 1. Example: cmpStr "0123456789", baseStr "12a4", startPos
            // 1: '1' and '2' are in the set, 'a' is not, so 3 is returned.
            startPos--;
            if (startPos < 0 || startPos > baseStr.Length)
            {
                return 0;
            }

            // 1 . Loop from the start position. (specified in base 1)
            for (int i = 0; i < baseStr.Length; i++)
            {
                // A start equal to Length passes the check above and ends here with 0, as does
                // walking past the last character.
                if (startPos == baseStr.Length)
                {
                    return 0;
                }
                if (baseStr[startPos].ToString().IndexOfAny(cmpStr.ToCharArray()) == -1)
                // not part of the set
                {
                    return startPos = startPos + 1;
                }
                startPos++;
            }
            return 0;
        }

        public static int DoBuiltInCheckR(string cmpStr, string baseStr, int startPos, bool isDefaultStartPos)
        {
            // Walks leftward from startPos, or from the last character when isDefaultStartPos is
            // set, and returns the one-based position of the first character not in cmpStr, or 0.
            // Example: set " " on "AB  ": positions 4 and 3 are blanks, so 'B' at position 2 is
            // returned.
            if (isDefaultStartPos)
            {
                startPos = baseStr.Length;
            }

            startPos--;
            if (startPos < 0 || startPos > baseStr.Length)
            {
                return 0;
            }

            // 1 . Loop from the start position. (specified in base 1)
            for (int i = 0; i < baseStr.Length; i++)
            {
                // startPos below 0 ends the leftward walk after the first character has been
                // checked, returning 0.
                if (startPos == baseStr.Length || startPos < 0)
                {
                    return 0;
                }
                if (baseStr[startPos].ToString().LastIndexOfAny(cmpStr.ToCharArray()) == -1)
                // not part of the set
                {
                    return startPos = startPos + 1;
                }
                startPos--;
            }
            return 0;
        }

        /* dectest is used to test if a supposed decimal value is decimal or not
         * Also used to set the precision */
        public static decimal DoBuiltInCharDec(string charFld, int integrals, int decimals, bool halfAdjust)
        {
            // Parses a character field as a decimal: blanks and '+' are removed, commas become the
            // decimal point, and a '-' at either end makes the value negative. The remaining text
            // must be digits with at most one point inside them, else ArgumentException; empty
            // text fails in decimal.Parse. FixedDecimal.Trim then fits the value to integrals and
            // decimals, rounding with halfAdjust and truncating otherwise. Example: " 12,5-"
            // becomes "12.5" and returns -12.5.
            string oldCharFld = charFld;
            // Replace a , with a ., in case we have a comma as the 
            // decimal separator
            charFld = charFld.Replace(" ", "").Replace(',', '.').Replace("+", "");
            bool neg = false;
            if (charFld.Length > 0)
            {
                if (charFld[0] == '-')
                {
                    neg = true;
                    charFld = charFld.Remove(0, 1);
                }
                else if (charFld[charFld.Length - 1] == '-')
                {
                    neg = true;
                    charFld = charFld.Remove(charFld.Length - 1);
                }
            }
            // Trimming digits from both ends leaves only what sits between them, so "1.000.5"
            // leaves ".000." and is rejected, while "12.5" leaves "." and passes.
            string emptyCharFld = charFld.Trim("0123456789".ToCharArray());
            if (emptyCharFld.Length > 0 && emptyCharFld != ".")
            {
                throw new ArgumentException("Invalid character expression for %DEC", oldCharFld);
            }
            decimal htest = decimal.Parse(charFld, System.Globalization.CultureInfo.InvariantCulture);

            if (neg)
            {
                htest = -htest;
            }

            return FixedDecimal.Trim(htest, integrals, decimals,
                                       (halfAdjust ? FixedDecimal.vxAdjust.vxAD_RoundUp : FixedDecimal.vxAdjust.vxAD_Truncate),
                                       false
                                      );
        }

        public static string DoBuiltInDigitReplace(int length, int startPos, decimal repDigits, string baseString)
        {
            string s = "";
            // The replacement value is fitted to length integer digits by FixateDecimal and
            // rendered as length characters by DecimalToMemUnits, which then replace length
            // characters of baseString at the one-based startPos. A start outside the accepted
            // range returns an empty string instead of throwing.
            string repDigitString = MemUnit.DecimalToMemUnits(FixedDecimal.FixateDecimal(length, 0, repDigits, false), length, 0);

            startPos--;
            if (startPos < 0 || startPos > baseString.Length + 1)
            {
                return s;
            }

            //2.  we now remove the string at the insertion points
            baseString = baseString.Remove(startPos, length);

            // 3. Insert the string
            return baseString.Insert(startPos, repDigitString);
        }

        public static int DoBuiltInScan(string cmpStr, string baseStr, int startPos)
        {
            // Finds cmpStr from the one-based startPos and returns its one-based position, or 0
            // when it is absent or startPos lies outside 1 to Length + 1: "lo" in "hello" gives 4.
            // IndexOf(string, int) compares with the current culture, and an empty cmpStr matches
            // at startPos itself.
            startPos--;
            if (startPos < 0 || startPos > baseStr.Length)
            {
                return 0;
            }

            int i = baseStr.IndexOf(cmpStr, startPos);
            if (i == -1)
            {
                return 0;
            }
            i++;
            return i;
        }

        /// <summary>
        /// Validation adjusts startPos and subLen by ref, so Substring receives the zero-based
        /// start and the resolved length: start 3 for 2 on "ABCDEF" gives "CD".
        /// </summary>
        public static string DoBuiltInSubSt(string baseStr, int startPos, int subLen)
        {
            validateSubStArgs(baseStr, ref startPos, ref subLen);
            return baseStr.Substring(startPos, subLen);
        }

        /// <summary>
        /// Turns startPos zero-based in place, resolves subLen -1 to the rest of the string, then
        /// throws ArgumentOutOfRangeException unless the span lies inside baseStr. Example:
        /// "ABCDEF" with startPos 3 and subLen -1 leaves startPos 2 and subLen 4, and 2 + 4 = 6
        /// fits.
        /// </summary>
        private static void validateSubStArgs(string baseStr, ref int startPos, ref int subLen)
        {
            startPos = startPos - 1;

            if (subLen == -1)
            {
                subLen = baseStr.Length - startPos;
            }

            if (subLen < 0 || startPos < 0
                || startPos + subLen > baseStr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        public static string DoBuiltInSubStAssign(string baseStr, int startPos, int subLen, string replaceStr, bool isRightAdjust)
        {
            // After validation startPos is zero-based, which is why replace below receives
            // startPos + 1. isRightAdjust selects MemUnit.AdjustLeft and otherwise AdjustRight,
            // each given subLen as the width.
            validateSubStArgs(baseStr, ref startPos, ref subLen);

            replaceStr = isRightAdjust
                                ? MemUnit.AdjustLeft(replaceStr, false, subLen)
                                : MemUnit.AdjustRight(replaceStr, false, subLen);

            return replace(subLen, startPos + 1, replaceStr, baseStr);
        }

        public static decimal DoBuiltInDigitSubSt(string baseStr, int startPos, int subLen)
        {
            validateSubStArgs(baseStr, ref startPos, ref subLen);

            // Convert.ToDecimal parses the slice with the current culture, so it must be numeric
            // text: "AB12CD" from 3 for 2 gives 12.
            return Convert.ToDecimal(baseStr.Substring(startPos, subLen));
        }

        public static int DoBuiltInLookup(object source, Array array, int startPos, int cElements)
        {
            // A count of 0 means the whole array length, which Lookup cuts to the elements from
            // startPos onward. Only an exact match counts (sequence 0 scans ascending, Eq only):
            // the zero-based index is returned, or -1 when absent, and Lookup sets %notfound and
            // %equal.
            if (cElements == 0)
            {
                cElements = array.Length;
            }
            int iFound;
            LookupStatus resultStatus;
            Lookup(source, array, startPos, cElements, 0, false, false, true, out iFound, out resultStatus);
            if (resultStatus == LookupStatus.statusEq)
            {
                return iFound;
            }
            else
            {
                return -1;
            }
        }

        public static int DoBuiltInLookupXX(object source, Array array, int startPos, int cElements,
                                            bool searchHi, bool searchLo, bool searchEq)
        {
            // Same defaulting as DoBuiltInLookup but with any mix of Hi, Lo and Eq; Lookup's
            // return value decides the result, so a Hi or Lo hit also returns its index.
            if (cElements == 0)
            {
                cElements = array.Length;
            }
            int iFound;
            LookupStatus resultStatus;
            if (Lookup(source, array, startPos, cElements, 0, searchHi, searchLo, searchEq,
                       out iFound, out resultStatus))
            {
                return iFound;
            }
            else
            {
                return -1;
            }
        }

        public static bool DoBuiltInTLookup(object source, Array array, out int tableIndex, out int altTableIndex)
        {
            // Searches the whole table for an exact match; on success both out indexes get the
            // same zero-based index, and on a miss both are 0 and false is returned.
            int start = 0;
            int cElements = array.Length;

            int iFound;
            LookupStatus resultStatus;
            Lookup(source, array, start, cElements, 0, false, false, true, out iFound, out resultStatus);

            tableIndex = 0;
            altTableIndex = 0;
            if (resultStatus != LookupStatus.statusEq)
            {
                return false;
            }

            tableIndex = iFound;
            altTableIndex = iFound;
            return true;
        }

        public static bool DoBuiltInTLookupXX(object source, Array array, out int tableIndex, out int altTableIndex,
                                              bool searchHi, bool searchLo, bool searchEq)
        {
            // Whole-table lookup with the requested conditions; both out indexes receive the found
            // zero-based index, or -1 when nothing matches.
            int start = 0;
            int cElements = array.Length;

            int iFound;
            LookupStatus resultStatus;
            Lookup(source, array, start, cElements, 0, searchHi, searchLo, searchEq, out iFound, out resultStatus);

            tableIndex = -1;
            altTableIndex = -1;

            if (!Lookup(source, array, start, cElements, 0, searchHi, searchLo, searchEq, out iFound, out resultStatus))
            {
                return false;
            }

            tableIndex = iFound;
            altTableIndex = iFound;
            return true;
        }

        public static string ConvertDoubleToString(double d, bool isFloat)
        {
            // Formats in scientific notation with 7 significant digits for float and 16 for
            // double, using the current culture's decimal separator: 1234.5 as float gives
            // "+1.234500e+003". Only values above zero get an explicit '+'; negatives carry
            // ToString's '-', and zero has no sign.
            string s = null;

            if (isFloat)
            {
                s = d.ToString("0.000000e+000");
            }
            else
            {
                s = d.ToString("0.000000000000000e+000");
            }

            if (d > 0)
            {
                s = "+" + s;
            }

            return s;
        }

        private static void doCheckBase(string cmpStr, int baseStrLen, int startPos, int endPos,
        int increment, char[] baseStrArray, ref int result)
        {
            // %notfound starts true and is cleared only when a character outside cmpStr turns up.
            // The walk goes from startPos towards endPos, exclusive, by increment (+1 forward, -1
            // backward) and stores the one-based position of the first character not in cmpStr, or
            // 0: digits set on "12a4" forward from 0 gives 3.
            GlobalFlags.SetFlag("%notfound", true);

            if (startPos < 0 || startPos > baseStrLen)
            {
                throw new ArgumentOutOfRangeException();
            }

            for (int i = startPos; i != endPos; i += increment)
            {
                if (cmpStr.IndexOf(baseStrArray[i]) == -1)
                {
                    GlobalFlags.SetFlag("%notfound", false);
                    result = i + 1;
                    return;
                }
            }
            result = 0;
        }


        public static void DoCheck(string cmpStr, string baseStr, bool isDefaultStartPos, int startPos, ref int result)
        {
            // Unlike DoBuiltInCheck, a bad start throws instead of returning 0, and a start equal
            // to the length is rejected too; doCheckBase then scans forward to the end and sets
            // %notfound.
            if (isDefaultStartPos)
            {
                startPos = 1;
            }

            startPos--;
            if (startPos < 0 || startPos >= baseStr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            doCheckBase(cmpStr, baseStr.Length, startPos, baseStr.Length, 1, baseStr.ToCharArray(0, baseStr.Length), ref result);
        }

        public static void DoCheckR(string cmpStr, string baseStr, bool isDefaultStartPos, int startPos, ref int result)
        {
            // Same rules as DoCheck but scanning backward down to index 0, starting at the last
            // character by default.
            if (isDefaultStartPos)
            {
                startPos = baseStr.Length;
            }

            startPos--;
            if (startPos < 0 || startPos >= baseStr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            doCheckBase(cmpStr, baseStr.Length, startPos, -1, -1, baseStr.ToCharArray(0, baseStr.Length), ref result);
        }

        private static void doCheckArrayBase(string cmpStr, int baseStrLen, int startPos, int endPos,
                            int increment, char[] baseStrArray, Array noMatchArray)
        {
            // Records every position not in cmpStr, not only the first, as one-based values
            // converted to noMatchArray's element type, and stops when the array is full; unused
            // slots are then set to 0. Example: cmpStr " " on "A B" forward gives 1, 3 and then
            // zeros.
            GlobalFlags.SetFlag("%notfound", true);
            if (startPos < 0 || startPos > baseStrLen)
            {
                throw new ArgumentOutOfRangeException();
            }

            int noMatchArrayIter = 0;
            Type noMatchArrayElemType = noMatchArray.GetType().GetElementType();
            for (int i = startPos; i != endPos; i += increment)
            {
                if (cmpStr.IndexOf(baseStrArray[i]) == -1)
                {
                    GlobalFlags.SetFlag("%notfound", false);
                    if (noMatchArray.Length == noMatchArrayIter)
                    {
                        break;      // No space left in the array to return values into, Exit
                    }
                    object mismatchIndex = Convert.ChangeType(i + 1, noMatchArrayElemType); // +1 cause we want to return base 1 values
                    noMatchArray.SetValue(mismatchIndex, FixedString.GetIndices(noMatchArray, noMatchArrayIter++));
                }
            }

            // move the zeroes into the remaining array elems
            while (noMatchArrayIter < noMatchArray.Length)
            {
                noMatchArray.SetValue(Convert.ChangeType(0, noMatchArrayElemType), FixedString.GetIndices(noMatchArray, noMatchArrayIter++));
            }
        }

        public static void DoCheckArrayResult(string cmpStr, string baseStr, bool isDefaultStartPos, int startPos, Array noMatchArray)
        {
            // Forward array form of DoCheck, with the same default start of 1 and the same range
            // check.
            if (isDefaultStartPos)
            {
                startPos = 1;
            }
            startPos--;
            if (startPos < 0 || startPos >= baseStr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            doCheckArrayBase(cmpStr, baseStr.Length, startPos, baseStr.Length, 1, baseStr.ToCharArray(0, baseStr.Length), noMatchArray);
        }

        public static void DoCheckRArrayResult(string cmpStr, string baseStr, bool isDefaultStartPos, int startPos, Array noMatchArray)
        {
            // Backward array form of DoCheckR, defaulting to the last character.
            if (isDefaultStartPos)
            {
                startPos = baseStr.Length;
            }
            startPos--;
            if (startPos < 0 || startPos >= baseStr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            doCheckArrayBase(cmpStr, baseStr.Length, startPos, -1, -1, baseStr.ToCharArray(0, baseStr.Length), noMatchArray);
        }

        /* This function concatenates two strings. The length of the operation 
         * is equivalent to the length of the prefix string.
         * A blanks value of 1 indicates that the prefix string has to be trimmed of
         * trailing blanks.
         * If the length is zero it indicates that there is no trimming to be done
         * */
        public static string DoConcat(string prefix, string suffix, int blanks)
        {
            // Any non-negative blanks trims trailing spaces from prefix and then adds exactly that
            // many spaces, so blanks 0 joins the strings with no gap; a negative value keeps
            // prefix as it is. Example: ("AB  ", "C", 1) gives "AB C".
            if (blanks >= 0)
            {
                prefix = prefix.TrimEnd(' ');
                prefix = prefix.PadRight(prefix.Length + blanks, ' ');
            }
            return prefix + suffix;
        }


        public static int DoIntDecimal(decimal theDecimal, bool isHalfAdjust)
        {
            // The value is turned into current-culture text, so its separators match the
            // NumberFormatInfo that doIntString reads.
            return DoIntString(theDecimal.ToString(System.Globalization.CultureInfo.CurrentCulture), isHalfAdjust);
        }

        public static int DoIntDouble(double theDouble, bool isHalfAdjust)
        {
            return DoIntString(theDouble.ToString(System.Globalization.CultureInfo.CurrentCulture), isHalfAdjust);
        }

        public static int DoIntString(string theString, bool isHalfAdjust)
        {
            return doIntString(theString, isHalfAdjust, true);
        }

        // The Unsigned Int functions return unsigned signed ints. 
        public static int DoUnsDecimal(decimal theDecimal, bool isHalfAdjust)
        {
            // The unsigned variants share the parser but pass useSign false, so a '-' sign is
            // stripped and the value is read as positive.
            return DoUnsString(theDecimal.ToString(System.Globalization.CultureInfo.CurrentCulture), isHalfAdjust);
        }

        public static int DoUnsDouble(double theDouble, bool isHalfAdjust)
        {
            return DoUnsString(theDouble.ToString(System.Globalization.CultureInfo.CurrentCulture), isHalfAdjust);
        }

        public static int DoUnsString(string theString, bool isHalfAdjust)
        {
            return doIntString(theString, isHalfAdjust, false);
        }


        /** This fn checjs the sign flags for 
         * signed integers (regular ints) and 
         * ignores them for unsigned ints (called thru %unsh and %unsc)
         * */
        private static int doIntString(string theString, bool isHalfAdjust, bool useSign)
        {
            // Remove the group seperator, since it will not 
            // a proper decimal tring otherwise

            System.Globalization.NumberFormatInfo nfi =
                                    System.Globalization.NumberFormatInfo.CurrentInfo;
            // Separators come from the current culture, the same culture the numeric callers
            // format with.
            string decimalPoint = nfi.NumberDecimalSeparator;
            string groupSeparator = nfi.NumberGroupSeparator;

            if (theString == null)
            {
                return 0;
            }

            // Spaces and group separators are removed wherever they appear, so in a culture whose
            // group separator is ',' both "1 234" and "1,234" read as 1234.
            theString = theString.Replace(" ", "");
            theString = theString.Replace(groupSeparator, "");

            // Blank theString returns 0
            if (theString == "")
            {
                return 0;
            }

            bool isNegative = false;
            char c = theString[0];

            // A sign is taken from the front, or failing that from the back, so "-12" and "12-"
            // are both negative; only one sign character is removed.
            if (c == '+' || c == '-')
            {
                isNegative = (c == '-');
                theString = theString.Remove(0, 1);
            }
            else
            {
                c = theString[theString.Length - 1];
                if (c == '+' || c == '-')
                {
                    isNegative = (c == '-');
                    theString = theString.Remove(theString.Length - 1, 1);
                }
            }

            /* The fn overflows just like VB6
             * where %int(-2147483649.21) = 2147483647 and
             * %int(-2147483649.61) = 2147483647 and
             * %int(-2147483649.5) = -2147483647 and
             * %int("-2147483648.29", true) == -2147483648 and 
             * %int("2147483649", true) == -2147483648 - 10
             * %int("2147483649", false) == 2147483649 - 10
             * but in this case we ignore the anomaly and just 
             * subtract out the significance bit thru truncation */
            return parseIntString(theString, isHalfAdjust, decimalPoint, (useSign ? isNegative : false));
        }

        private static int parseIntString(string theString, bool isHalfAdjust, string decimalPoint, bool isNegative)
        {
            // Maximum value. Remember only positive and will be made negative if isNegative
            string allOnes = isNegative ? "2147483648" : "2147483647";

            // Splits on the first character of the decimal separator; more than one separator in
            // the text throws FormatException. Only the first fraction digit matters, and only
            // with isHalfAdjust: 5 or more moves the result one further from zero, so "12.5" gives
            // 13 and a negative 12.5 gives -13.
            string[] wholeAndDecimal = theString.Split(decimalPoint.ToCharArray(0, 1));
            if (wholeAndDecimal.Length > 2)
            {
                throw new FormatException();
            }

            string whole = wholeAndDecimal[0];
            string decimalPart = wholeAndDecimal.Length > 1 ? wholeAndDecimal[1] : "";

            bool shouldRound = false;
            if (isHalfAdjust && decimalPart != "")
            {
                char firstDecimal = decimalPart[0];
                if (!Char.IsDigit(firstDecimal))
                {
                    throw new FormatException();
                }
                shouldRound = firstDecimal.CompareTo('5') >= 0;
            }

            // Truncate excess Digits
            if (whole.Length > 10)
            {
                // Only the last ten integer digits are kept: "12345678901" becomes "2345678901".
                whole = whole.Substring(whole.Length - 10, 10);
            }

            // If the last  digit is 8, i.e. 2147483648 
            // then it was overflowed  starting at 2147483648 
            // (throw away the last digit)
            if (whole.Length == 10 && whole.CompareTo(allOnes) > 0)
            {
                // A ten-digit value above the limit, 2147483647 or 2147483648 when negative, loses
                // its leading digit: "3000000000" becomes "000000000", which is 0.
                whole = whole.Remove(0, 1);
            }

            if (isNegative)
            {
                whole = '-' + whole;
            }

            // Convert it to an int ( throw away the last zero bit in the case of overflow )
            int result = Convert.ToInt32(whole);
            // Rounding is applied after the conversion by stepping one unit away from zero.
            if (shouldRound)
            {
                if (isNegative)
                {
                    result--;
                }
                else
                {
                    result++;
                }
            }
            return result;
        }

        /* For searching the rightformat for %scan
         * returns 0 if no matches are found
         * or the index (one based ) where it begin
         * the default start position is 1
         */

        public static int DoScan(string cmpStr, string baseStr, int cmpLen, int startPos)
        {

            // %notfound starts true and is cleared only on a match. Unlike DoBuiltInScan, a start
            // outside 1 to Length throws, and a non-zero cmpLen keeps only the first cmpLen
            // characters of cmpStr. The result is one-based, and IndexOf's -1 for no match becomes
            // 0 through the + 1.
            GlobalFlags.SetFlag("%notfound", true);
            startPos--;

            if (startPos < 0 || startPos >= baseStr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Compare lenght 0 means its not supplied and hence 
            // should be set to the comparison string $length
            if (cmpLen == 0)
            {
                cmpLen = cmpStr.Length;
            }
            else
            {
                cmpStr = cmpStr.Substring(0, cmpLen);
            }

            int index = baseStr.IndexOf(cmpStr, startPos);
            if (index != -1)
            {
                GlobalFlags.SetFlag("%notfound", false);
            }
            return (index + 1);
        }

        public static void DoScanArrayResult(string cmpStr, string baseStr, int cmpLen, int startPos, Array fndPosArray)
        {
            // Records every match position, one-based and converted to the array's element type,
            // stopping when the array is full; leftover slots get 0. Each search restarts one past
            // the previous match, so overlapping matches count: "aa" in "aaaa" gives 1, 2, 3.
            int lastFound = 0;

            GlobalFlags.SetFlag("%notfound", true);
            startPos--;

            if (startPos < 0 || startPos >= baseStr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Compare lenght 0 means its not supplied and hence 
            // should be set to the comparison string $length
            if (cmpLen == 0)
            {
                cmpLen = cmpStr.Length;
            }
            else
            {
                cmpStr = cmpStr.Substring(0, cmpLen);
            }
            lastFound = baseStr.IndexOf(cmpStr, startPos);

            int arrayIter = 0;
            Type arrayElemType = fndPosArray.GetType().GetElementType();
            while (lastFound != -1)
            {
                GlobalFlags.SetFlag("%notfound", false);
                // lastFound contains 
                if (fndPosArray.Length == arrayIter) // No space left in the array to record
                {
                    break;
                }

                object lastFoundIndex = Convert.ChangeType(lastFound + 1, arrayElemType);   // lastFound + 1, to make base 1
                fndPosArray.SetValue(lastFoundIndex, FixedString.GetIndices(fndPosArray, arrayIter++));
                lastFound = baseStr.IndexOf(cmpStr, lastFound + 1);
            }

            // move the zeroes into the remaining array elems
            while (arrayIter < fndPosArray.Length)
            {
                fndPosArray.SetValue(Convert.ChangeType(0, arrayElemType), FixedString.GetIndices(fndPosArray, arrayIter++));
            }
        }

        public static string DoSubStr(string baseStr, int subLen, int startPos)
        {
            // Takes subLen characters from the one-based startPos, or the rest of the string when
            // subLen is 0; note that length comes before start here, unlike DoBuiltInSubSt. A
            // start of 0, a negative length or a start one past the end throws here; other
            // out-of-range values throw from Substring.
            startPos--;
            if (startPos < 0 || startPos == baseStr.Length || subLen < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            string returnString;
            if (subLen > 0)
            {
                returnString = baseStr.Substring(startPos, subLen);
            }
            else
            {
                returnString = baseStr.Substring(startPos);
            }
            return returnString;
        }

        public static string DoXlate(string mapFrom, string mapTo, string baseStr, int startPos)
        {
            // Translates characters from the one-based startPos on: each character found in
            // mapFrom becomes the character at the same index in mapTo, or stays when mapTo is
            // shorter, and the first occurrence in mapFrom wins for duplicates. Earlier characters
            // and those not in mapFrom are copied unchanged. Example: mapFrom "abc", mapTo "xy",
            // "aXcb" from 1 gives "xXcy".
            startPos--;
            if (startPos < 0 || startPos >= baseStr.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            string returnValue = "";

            char[] baseString = baseStr.ToCharArray(0, baseStr.Length);
            char[] mapTobaseString = mapTo.ToCharArray(0, mapTo.Length);

            // iterate through the chars, replace
            for (int i = 0; i < baseStr.Length; i++)
            {
                // The two tests together add exactly one character per position: the first covers
                // copied characters, the second translated ones, so the result keeps baseStr's
                // length.
                if (i < startPos || (mapFrom.IndexOf(baseString[i]) < 0))
                {
                    returnValue += baseString[i];
                }
                if (i >= startPos)
                {
                    int result;
                    if ((result = mapFrom.IndexOf(baseString[i])) >= 0)
                    {
                        if (result < mapTobaseString.Length)
                        {
                            returnValue += mapTobaseString[result];
                        }
                        else
                        {
                            returnValue += baseString[i];
                        }
                    }
                }
            }
            return returnValue;
        }


        public static Image LoadPictureFromFile(string fileName)
        {
            // Reads the whole file into a byte array and builds the Bitmap from a MemoryStream;
            // closing the reader also closes the FileStream, so the file is released once read.
            // The MemoryStream is left open because a Bitmap created from a stream needs that
            // stream for the image's lifetime.
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            byte[] byteArray = br.ReadBytes((int)fs.Length);
            br.Close();

            MemoryStream ms = new MemoryStream(byteArray);

            return new Bitmap(ms);
        }
    }
}

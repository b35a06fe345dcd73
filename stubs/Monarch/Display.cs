// Stand-in for the Monarch web display framework (CYRIVO.Monarch in CYRIVO.Runtime.Monarch), the host that shows
// display files; it cannot be had. Program's class constructor (run by the runtime's ProcedureSupport) installs a
// text display: each Write shows the active formats on a TextWriter, each Read takes one answer line from a
// TextReader (the console by default): an AID key (ENTER, F1-F24, PAGEUP/ROLLDOWN, PAGEDOWN/ROLLUP, HELP, PRINT,
// CLEAR), then FIELD=value, FORMAT.FIELD=value, SUBFILE[rrn].FIELD=value ("quoted values" may hold blanks),
// @row,col for the cursor and @FIELD for the cursor field. An answer it cannot take is refused with its reason and
// read again; the end of the input throws EndOfStreamException.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CYRIVO.DataGate.Client;
using CYRIVO.VisualRPG.Runtime;
using Action = System.Action;

namespace CYRIVO.Monarch
{
    public static class Program
    {
        static Program()
        {
            WorkStnFile.DefaultWebDisplayFileProvider = new TextDisplayProvider();
        }
    }

    /// <summary>Hands out text display files; keeps the shared ones and the program message queues.</summary>
    public class TextDisplayProvider : IWebDisplayFileProvider
    {
        private readonly Dictionary<string, TextDisplayFile> shared = new Dictionary<string, TextDisplayFile>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<string>> queues = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public TextReader Input { get; set; } = Console.In;
        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>Queues a message for a program message queue ("*": the program's own).</summary>
        public void SendMessage(string programQueue, string text)
        {
            programQueue = programQueue.TrimEnd();
            if (!queues.TryGetValue(programQueue, out List<string> queue)) queues[programQueue] = queue = new List<string>();
            queue.Add(text);
        }

        // Queue names compare without trailing blanks (RPG holds them padded to the field's length).
        internal List<string> TakeMessages(string programQueue)
        {
            programQueue = (programQueue ?? "*").TrimEnd();
            if (!queues.TryGetValue(programQueue, out List<string> queue)) return new List<string>();
            queues.Remove(programQueue);
            return queue;
        }

        internal void Closed(TextDisplayFile file)
        {
            foreach (string name in shared.Where(s => s.Value == file).Select(s => s.Key).ToList()) shared.Remove(name);
        }

        public IDisplayFile GetSharedFile(string DclFileName)
        {
            return shared.TryGetValue(DclFileName, out TextDisplayFile file) ? file : null;
        }

        public AdgDataSet Attach(IDisplayFile webDisplayFile)
        {
            return ((TextDisplayFile)webDisplayFile).DataSet;
        }

        public IDisplayFile GetNewWebDisplayFile(string DclFileName, string FilePath, AdgDataSet dataSet, bool bShareOpenDataPath)
        {
            TextDisplayFile file = new TextDisplayFile(this, DclFileName, dataSet);
            if (bShareOpenDataPath) shared[DclFileName] = file;
            return file;
        }

        public int GetWRF(string filePath, int wrfOptions, int handlerType, out string formatProps, out string resolvedAspFilePath)
        {
            formatProps = "";
            resolvedAspFilePath = filePath;
            return 0;
        }
    }

    public class TextDisplayFile : IDisplayFile
    {
        private static readonly Dictionary<string, byte> aidCodes = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase)
        {
            { "ENTER", 0xF1 }, { "HELP", 0xF3 }, { "PAGEUP", 0xF4 }, { "ROLLDOWN", 0xF4 }, { "PAGEDOWN", 0xF5 }, { "ROLLUP", 0xF5 },
            { "PRINT", 0xF6 }, { "CLEAR", 0xBD }
        };

        private readonly TextDisplayProvider provider;
        private readonly List<string> active = new List<string>();
        private readonly HashSet<string> displayedSubfiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int> currentRows = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public readonly AdgDataSet DataSet;

        public TextDisplayFile(TextDisplayProvider provider, string name, AdgDataSet dataSet)
        {
            this.provider = provider;
            DataSet = dataSet;
        }

        private DataTable table(string format) { return ((DataSet)DataSet).Tables[format]; }

        private static int direction(DataColumn column)
        {
            return int.TryParse(column.ExtendedProperties["direction"] as string, out int d) ? d : 0;
        }

        private static bool isField(DataColumn column) { return !column.ColumnName.StartsWith("*"); }

        private bool isSubfile(string format) { return Convert.ToBoolean(table(format)?.ExtendedProperties["issubfile"] ?? false); }

        private string controlOf(string subfile)
        {
            return ((DataSet)DataSet).Tables.Cast<DataTable>().Where(t => subfile.Equals(t.ExtendedProperties["sflctl"] as string, StringComparison.OrdinalIgnoreCase)).Select(t => t.TableName).FirstOrDefault();
        }

        #region Formats on the screen

        private string lastFormatName;

        /// <summary>Set as each format is written; each write of a subfile control format says anew whether its subfile is shown (SFLDSP).</summary>
        public string LastFormatName
        {
            get { return lastFormatName; }
            set
            {
                lastFormatName = value;
                if (table(value)?.ExtendedProperties["sflctl"] is string subfile) displayedSubfiles.Remove(subfile);
            }
        }

        public bool IsActive(string formatName) { return active.Contains(formatName, StringComparer.OrdinalIgnoreCase); }

        public void SetActive(string formatName)
        {
            if (!IsActive(formatName)) active.Add(formatName.ToUpper());
        }

        /// <summary>Takes the named format (or *ALL) off the screen, but not the one being written.</summary>
        public void DeactivateFormats(string formatNames, string excludeFormatChildren)
        {
            active.RemoveAll(f => !f.Equals(excludeFormatChildren, StringComparison.OrdinalIgnoreCase) &&
                                  (formatNames.Equals("*ALL", StringComparison.OrdinalIgnoreCase) || f.Equals(formatNames, StringComparison.OrdinalIgnoreCase)));
        }

        public void ClearSubfile(string subfileName)
        {
            table(subfileName).Clear();
            currentRows[subfileName] = -1;
        }

        public void DisplaySubfileRecords(string subfileName) { displayedSubfiles.Add(subfileName); }

        /// <summary>Fills the message subfile from the messages queued for the program queue (the first field holds the text).</summary>
        public void InitMessageSubfile(string subfileName, string programQ, char[] optionIndicators)
        {
            DataTable subfile = table(subfileName);
            subfile.Clear();
            DataColumn text = subfile.Columns.Cast<DataColumn>().FirstOrDefault(c => isField(c) && c.DataType == typeof(string));
            foreach (string message in provider.TakeMessages(programQ))
            {
                DataRow row = DataSet.PrepareRow(subfileName);
                if (text != null) row[text] = message;
                row[WorkStnFile.StarDirFieldName] = WorkStnFile.StarDirectionOut;
                DataSet.AddRow(subfileName);
                row.AcceptChanges();
            }
            DisplayErrorMessages = subfile.Rows.Count > 0;
            displayedSubfiles.Add(subfileName);
        }

        public int GetCurrentRow(string formatName) { return currentRows.TryGetValue(formatName, out int row) ? row : -1; }

        public void SetCurrentRow(string formatName, int row) { currentRows[formatName] = row; }

        public bool DisplayErrorMessages { get; private set; }

        public Dictionary<string, List<short>> ResetKeyIndicators { get; set; } = new Dictionary<string, List<short>>();

        #endregion

        #region Feedback

        public byte FeedbackAID { get; set; }
        public short FeedbackCursor { get; set; }
        public short FeedbackActiveWindowCursor { get; set; }
        public string FeedbackField { get; set; }
        public short FeedbackFlags { get { return 0; } }
        public short FeedbackLowestSubfile { get; private set; }

        #endregion

        public void Open() { }

        public void Close() { provider.Closed(this); }

        /// <summary>Shows the active formats' rows, and the rows of their displayed subfiles.</summary>
        public void Write()
        {
            StringBuilder screen = new StringBuilder();
            foreach (string format in active)
            {
                DataTable t = table(format);
                if (t == null || isSubfile(format)) continue;
                foreach (DataRow row in t.Rows.Cast<DataRow>().Take(1))
                    screen.AppendLine(format + ": " + fields(row));
                string subfile = t.ExtendedProperties["sflctl"] as string;
                if (subfile != null && displayedSubfiles.Contains(subfile))
                {
                    DataTable s = table(subfile);
                    for (int i = 0; i < s.Rows.Count; i++)
                    {
                        string dir = Convert.ToString(s.Rows[i][WorkStnFile.StarDirFieldName]);
                        if (dir != WorkStnFile.StarDirectionVoid && dir != WorkStnFile.StarDirectionNotActive)
                            screen.AppendLine("  " + subfile.ToUpper() + "[" + (i + 1) + "]: " + fields(s.Rows[i]));
                    }
                    FeedbackLowestSubfile = (short)(s.Rows.Count > 0 ? 1 : 0);
                }
            }
            provider.Output.Write(screen.ToString());
            provider.Output.Flush();
        }

        public void Update() { Write(); }

        private static string fields(DataRow row)
        {
            return string.Join(" ", row.Table.Columns.Cast<DataColumn>().Where(c => isField(c) && (direction(c) & 6) != 0)
                                       .Select(c => c.ColumnName + "=" + Convert.ToString(row[c], CultureInfo.InvariantCulture)));
        }

        public void Read(char[] indicators) { Read(); }

        /// <summary>Takes one answer line: the AID key, then the fields typed into the formats and subfile rows on the screen.
        /// An answer that cannot be taken is refused with its reason and the next line is read.</summary>
        public void Read()
        {
            while (true)
            {
                string answer = provider.Input.ReadLine() ?? throw new EndOfStreamException("The display's input has ended");
                try
                {
                    take(answer);
                    return;
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException || e is InvalidCastException)
                {
                    provider.Output.WriteLine(e.Message);
                    provider.Output.Flush();
                }
            }
        }

        // Every token is checked before anything is taken, so a refused answer leaves the screen as it was.
        private void take(string answer)
        {
            List<string> tokens = Regex.Matches(answer, "(?:[^\\s\"]+|\"[^\"]*\")+").Cast<Match>().Select(m => m.Value).ToList();
            string key = tokens.Count > 0 && !tokens[0].Contains('=') && !tokens[0].StartsWith("@") ? tokens[0].ToUpper() : "ENTER";
            if (tokens.Count > 0 && tokens[0].ToUpper() == key) tokens.RemoveAt(0);
            FeedbackAID = aidOf(key);

            // The key as the formats on the screen declare it: CAnn returns no data, CFnn and others do; its response indicator.
            bool returnsData = true, enabled = false;
            Dictionary<string, int> keyIndicator = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string format in active)
            {
                foreach (Match m in Regex.Matches(table(format)?.ExtendedProperties["aidkeys"] as string ?? "", "[A-Za-z]+\\d*(\\([^)]*\\))?"))
                {
                    if (!WorkStnFile.parseAidKeyString(m.Value, out string declared, out string indicator, out string text) || !sameKey(declared, key)) continue;
                    enabled = true;
                    if (declared.StartsWith("CA")) returnsData = false;
                    int n = 0;
                    if (WorkStnFile.IsValidResponseIndicator(indicator, ref n)) keyIndicator[format] = n;
                }
            }

            if (!enabled && Regex.IsMatch(key, "^F\\d+$")) throw new ArgumentException("Function key not allowed");

            List<Action> typed = new List<Action>();
            foreach (string token in tokens)
            {
                if (token.StartsWith("@"))
                {
                    string[] rowCol = token.Substring(1).Split(',');
                    if (rowCol.Length == 2) FeedbackCursor = (short)((int.Parse(rowCol[0]) << 8) | int.Parse(rowCol[1]));
                    else FeedbackField = token.Substring(1).ToUpper();
                    continue;
                }
                if (returnsData) typed.Add(assign(token, keyIndicator));
            }

            foreach (string format in active.Where(f => !isSubfile(f) && table(f)?.Rows.Count > 0))
            {
                DataRow row = table(format).Rows[0];
                row[WorkStnFile.StarDirFieldName] = returnsData ? WorkStnFile.StarDirectionIn : WorkStnFile.StarDirectionInAttn;
                row[WorkStnFile.StarResponseIndFieldName] = responseIndicators(row, keyIndicator.TryGetValue(format, out int n) ? n : 0);
            }
            typed.ForEach(a => a());
        }

        private static bool sameKey(string declared, string key)
        {
            if (Regex.IsMatch(declared, "^C[AF]\\d\\d$")) return key == "F" + int.Parse(declared.Substring(2));
            return aidOf(declared) == aidOf(key);
        }

        private static byte aidOf(string key)
        {
            Match f = Regex.Match(key, "^F(\\d{1,2})$");
            if (f.Success)
            {
                int n = int.Parse(f.Groups[1].Value);
                if (n >= 1 && n <= 12) return (byte)(0x30 + n);
                if (n >= 13 && n <= 24) return (byte)(0xB0 + n - 12);
            }
            if (aidCodes.TryGetValue(key, out byte code)) return code;
            throw new ArgumentException("Unknown AID key " + key);
        }

        private static string responseIndicators(DataRow row, int pressed)
        {
            char[] template = (Convert.ToString(row[WorkStnFile.StarResponseIndFieldName]) ?? "").PadRight(100).ToCharArray();
            if (pressed > 0) template[pressed] = '1';
            return new string(template);
        }

        // FIELD=value, FORMAT.FIELD=value or SUBFILE[rrn].FIELD=value; checks the token and returns what takes it.
        private Action assign(string token, Dictionary<string, int> keyIndicator)
        {
            Match m = Regex.Match(token, "^(?:(?<format>[^.\\[=]+)(?:\\[(?<rrn>\\d+)\\])?\\.)?(?<field>[^=]+)=(?<value>.*)$");
            if (!m.Success) throw new ArgumentException("Cannot read the answer '" + token + "'");
            string field = m.Groups["field"].Value, value = m.Groups["value"].Value.Trim('"');
            DataRow row;
            Action inSubfile = () => { };
            if (m.Groups["rrn"].Success)
            {
                string subfile = m.Groups["format"].Value;
                int rrn = int.Parse(m.Groups["rrn"].Value);
                DataTable s = table(subfile);
                if (s == null || !displayedSubfiles.Contains(subfile) || rrn < 1 || rrn > s.Rows.Count)
                    throw new ArgumentException("Subfile record " + subfile + "[" + rrn + "] is not on the screen");
                row = s.Rows[rrn - 1];
                string control = controlOf(subfile);
                inSubfile = () =>
                {
                    row[WorkStnFile.StarDirFieldName] = WorkStnFile.StarDirectionIn;
                    row[WorkStnFile.StarResponseIndFieldName] = responseIndicators(row, control != null && keyIndicator.TryGetValue(control, out int n) ? n : 0);
                };
            }
            else
            {
                row = active.Where(f => !isSubfile(f) && table(f)?.Rows.Count > 0 && (!m.Groups["format"].Success || f.Equals(m.Groups["format"].Value, StringComparison.OrdinalIgnoreCase)))
                            .Select(f => table(f).Rows[0]).FirstOrDefault(r => r.Table.Columns.Contains(field) && (direction(r.Table.Columns[field]) & 2) != 0)
                      ?? throw new ArgumentException("No input field " + field + " on the screen");
            }
            DataColumn column = row.Table.Columns[field];
            if ((direction(column) & 2) == 0) throw new ArgumentException("Field " + field + " is not an input field");
            object converted = column.DataType == typeof(string) ? value : Convert.ChangeType(value, column.DataType, CultureInfo.InvariantCulture);
            return () =>
            {
                inSubfile();
                row[column] = converted;
                if (row.RowState == DataRowState.Unchanged) row.SetModified();
            };
        }
    }
}

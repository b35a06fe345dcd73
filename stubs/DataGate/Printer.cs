// Stand-in for the printer and its spooler behind the DataGate client's print files (a device, which cannot be
// had): it lays each report out as text, page by page, and writes it to a file (.txt): PrintToFileName when the
// program sets one, else a file named after the report in the folder the environment variable CYRIVO_PRINT_DIR
// names (default: the system temp folder).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using CYRIVO.DataGate.Common;

namespace CYRIVO.DataGate.Client
{
    internal class Report
    {
        public const int DefaultLength = 66, DefaultWidth = 132, OverflowMargin = 6;

        private static readonly Dictionary<string, Report> open = new Dictionary<string, Report>(StringComparer.OrdinalIgnoreCase);

        private readonly string path;
        private readonly StreamWriter writer;
        private readonly int length, width;
        private readonly List<char[]> page = new List<char[]>();
        private readonly Dictionary<string, PrintFormatProperties> properties = new Dictionary<string, PrintFormatProperties>(StringComparer.OrdinalIgnoreCase);
        private int cursorY, pageCount = 1;
        private bool viewing, closed;

        private Report(string path, int length, int width)
        {
            this.path = path;
            this.length = length;
            this.width = width;
            writer = new StreamWriter(path, false);
        }

        public static string PathOf(PrintFileOpenAttr attributes, string fileName)
        {
            string name = attributes?.PrintToFileName;
            if (string.IsNullOrWhiteSpace(name))
            {
                string report = string.IsNullOrWhiteSpace(attributes?.DocumentName) ? Store.SplitPath(fileName).LastOrDefault() ?? "REPORT" : attributes.DocumentName;
                name = Path.Combine(Environment.GetEnvironmentVariable("CYRIVO_PRINT_DIR") ?? Path.GetTempPath(), report);
            }
            return Path.GetFullPath(Path.HasExtension(name) ? name : name + ".txt");
        }

        /// <summary>Starts the report; one still open (or still being viewed after a preview) is a spool error.</summary>
        public static Report Open(string path, PrintDevAttr device)
        {
            lock (open)
            {
                if (open.TryGetValue(path, out Report running))
                    throw new dgException(running.viewing ? dgErrorNumber.SpoolFileNotClosed : dgErrorNumber.SpoolFileAlreadyOpen, "Report " + path + " is still open");
                Report report = new Report(path, device != null && device.Length > 0 ? device.Length : DefaultLength, device != null && device.Width > 0 ? device.Width : DefaultWidth);
                open[path] = report;
                return report;
            }
        }

        /// <summary>Closes the report left open under the path (the spooler's clean-up after a spool error).</summary>
        public static void CloseStale(string path)
        {
            Report stale;
            lock (open)
                if (!open.TryGetValue(path, out stale)) return;
            stale.Close(false);
        }

        public Hashtable ExtendedResults
        {
            get
            {
                return new Hashtable
                {
                    { "PrintableWidth", width }, { "PrintableLength", length }, { "CursorY", cursorY },
                    { "OverflowHeight", Math.Max(length - OverflowMargin, 1) }, { "PageCount", pageCount }
                };
            }
        }

        public PrintFormatProperties Properties(DataTable format)
        {
            if (!properties.TryGetValue(format.TableName, out PrintFormatProperties p))
                properties[format.TableName] = p = new PrintFormatProperties(format);
            return p;
        }

        public void ResetProperties(string formatName) { properties.Remove(formatName); }

        private static int number(DataTable format, string keyword)
        {
            return int.TryParse(format.ExtendedProperties[keyword] as string, out int n) ? n : 0;
        }

        private void newPage()
        {
            flushPage();
            writer.Write('\f');
            pageCount++;
            cursorY = 0;
        }

        private void flushPage()
        {
            foreach (char[] line in page) writer.WriteLine(new string(line).TrimEnd());
            page.Clear();
        }

        private void skipTo(int line)
        {
            if (line - 1 < cursorY) newPage();
            cursorY = line - 1;
        }

        /// <summary>Prints the format's row: SKIPB/SPACEB before, each field at its "col" (else one after another), SKIPA/SPACEA after (default: the next line).</summary>
        public void Print(DataTable format, DataRow row)
        {
            if (number(format, "skipb") > 0) skipTo(number(format, "skipb"));
            cursorY += number(format, "spaceb");
            if (cursorY >= length) newPage();

            while (page.Count <= cursorY) page.Add(new string(' ', width).ToCharArray());
            char[] line = page[cursorY];
            PrintFormatProperties p = Properties(format);
            int next = 0;
            foreach (DataColumn column in format.Columns)
            {
                if (!int.TryParse(Convert.ToString(p.GetValue(column.ColumnName, "direction")), out int direction) || (direction & 4) == 0) continue;
                string text = textOf(row[column], p, column.ColumnName);
                int at = int.TryParse(Convert.ToString(p.GetValue(column.ColumnName, "col")), out int col) && col > 0 ? col - 1 : next;
                for (int i = 0; i < text.Length && at + i < width; i++)
                    if (text[i] != ' ' || at + i >= next) line[at + i] = text[i];
                next = Math.Max(next, at + text.Length + 1);
            }

            if (format.ExtendedProperties["spacea"] != null) cursorY += number(format, "spacea");
            else if (number(format, "skipa") > 0) skipTo(number(format, "skipa"));
            else cursorY++;
        }

        // An unedited numeric field prints its digits to its precision, the sign in the zone of the last digit.
        private static string textOf(object value, PrintFormatProperties p, string field)
        {
            string s = value is DateTime d ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            if (value is decimal || value is int || value is long)
            {
                int.TryParse(Convert.ToString(p.GetValue(field, "precision")), out int precision);
                int.TryParse(Convert.ToString(p.GetValue(field, "scale")), out int scale);
                s = CYRIVO.Runtime.DataConversions.DecimalToMemUnits(Convert.ToDecimal(value), precision - scale, scale);
            }
            return int.TryParse(Convert.ToString(p.GetValue(field, "length")), out int n) && n > s.Length ? s.PadRight(n) : s;
        }

        /// <summary>Ends the current page.</summary>
        public void EndPage()
        {
            if (cursorY > 0 || page.Count > 0) newPage();
        }

        /// <summary>Finishes the report file; a preview stays registered for viewing until the spooler's clean-up.</summary>
        public void Close(bool preview)
        {
            lock (open)
            {
                if (closed) { open.Remove(path); return; }
                flushPage();
                writer.Close();
                closed = true;
                viewing = preview;
                if (!preview) open.Remove(path);
            }
        }
    }

    /// <summary>The print properties of a format's fields: a field's own ExtendedProperties, as changed by SetValue.</summary>
    public class PrintFormatProperties
    {
        private readonly DataTable format;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal PrintFormatProperties(DataTable format) { this.format = format; }

        public void SetValue(string fieldName, string propertyName, object value)
        {
            column(fieldName);
            values[fieldName + "." + propertyName] = value;
        }

        public object GetValue(string fieldName, string propertyName)
        {
            return values.TryGetValue(fieldName + "." + propertyName, out object value) ? value : column(fieldName).ExtendedProperties[propertyName];
        }

        private DataColumn column(string fieldName)
        {
            return format.Columns[fieldName] ?? throw new dgException(dgErrorNumber.RowNotFound, "Field " + fieldName + " is not in format " + format.TableName);
        }
    }
}

/*
 * Tests a display file against a text display provider that reads operator answers from a
 * TextReader and writes each rendered screen to a TextWriter. CUSTDSP builds its record formats as
 * DataTables whose extended properties carry the format keywords, and copies its public fields
 * into and out of the buffer's active row through populateBuffer and populateFields. The static
 * constructor loads the host assembly before any instance constructor casts the default provider.
 * Each test scripts answers through open(), turns indicators on in the shared IN array with set(),
 * and then checks the captured screen text, the fields and the feedback values.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using CYRIVO.DataGate.Client;
using CYRIVO.Monarch;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // A display file as a generated program declares it: a prompt, an order subfile with its control format,
    // a message subfile and a window that erases the prompt.
    public class CUSTDSP : WorkStnFile
    {
        /// <summary>
        /// Fields that share their names with buffer columns; MSG and PGMQ are only written out,
        /// since populateFields never reads them back.
        /// </summary>
        public decimal CUSTNO;
        public string MSG = "";
        public string OPT = "";
        public string ITEM = "";
        public string PGMQ = "";

        /// <summary>
        /// With share set, later opens reuse the first open's DataSet, as
        /// SharedOpenDataPathSharesTheScreen shows; infSR is counted on file errors in
        /// SubfileErrors.
        /// </summary>
        public CUSTDSP(bool share = false, Action infSR = null) : base("CUSTDSP", null, share, infSR) { }

        /// <summary>
        /// Every format gets the two string columns named by StarDirFieldName and
        /// StarOptionIndFieldName plus a default erase of *NONE; the keywords are applied
        /// afterwards, so an "erase" keyword such as HELPWIN's replaces that default.
        /// </summary>
        private static DataTable format(AdgDataSet ds, string name, params (string, object)[] keywords)
        {
            DataTable t = ds.Tables.Add(name);
            t.Columns.Add(StarDirFieldName, typeof(string)).ExtendedProperties["direction"] = "2";
            t.Columns.Add(StarOptionIndFieldName, typeof(string)).ExtendedProperties["direction"] = "2";
            t.ExtendedProperties["erase"] = "*NONE";
            foreach (var (keyword, value) in keywords) t.ExtendedProperties[keyword] = value;
            return t;
        }

        protected override AdgDataSet allocateBuffer()
        {
            AdgDataSet ds = new AdgDataSet();
            // Only CA03 and CF05 are allowed on the prompt, and they turn on indicators 03 and 05;
            // any other function key is refused and the answer is read again.
            DataTable prompt = format(ds, "PROMPT", ("aidkeys", "CA03(03 'Exit') CF05(05 'Refresh')"), ("responseinds", "03 05"));
            Gen.Column(prompt, "CUSTNO", typeof(decimal), "ZONED", 5, 5, 0, "6");
            // Direction "4" makes MSG output only: an answer that sets MSG is refused with "No
            // input field MSG on the screen", while CUSTNO with "6" accepts input.
            Gen.Column(prompt, "MSG", typeof(string), "CHAR", 20, direction: "4");
            DataTable sfl = format(ds, "ORDSFL", ("issubfile", "true"), ("sflnxtchg", "95"));
            Gen.Column(sfl, "OPT", typeof(string), "CHAR", 1, direction: "6");
            Gen.Column(sfl, "ITEM", typeof(string), "CHAR", 6, direction: "4");
            // ORDSFL is cleared when 90 or 89 is on, shown when 91 is on and 90 is off,
            // initialized when 88 is on, and holds at most three records; PAGEDOWN reports
            // indicator 25.
            format(ds, "ORDCTL", ("sflctl", "ORDSFL"), ("sflclr", "90 | 89"), ("sfldsp", "91 & !90"), ("sfldspctl", "*TRUE"), ("sflinz", "88"), ("sflrna", "true"),
                   ("sflpag", "3"), ("sflsiz", "3"), ("aidkeys", "CA03(03) PAGEDOWN(25)"), ("responseinds", "03 25"));
            Gen.Column(format(ds, "MSGSFL", ("issubfile", "true"), ("sflnxtchg", "*FALSE")), "MSGTXT", typeof(string), "CHAR", 40, direction: "4");
            // The message subfile is filled from the program queue whose name is in the PGMQ
            // column.
            DataTable msgctl = format(ds, "MSGCTL", ("sflctl", "MSGSFL"), ("sflinz", "*TRUE"), ("sflpgmq", "PGMQ"), ("sfldsp", "*TRUE"), ("sflclr", "*FALSE"), ("sfldspctl", "*FALSE"));
            Gen.Column(msgctl, "PGMQ", typeof(string), "CHAR", 10, direction: "4");
            // HELPWIN always erases PROMPT and erases ORDCTL only while indicator 80 is on; a read
            // of either afterwards fails.
            Gen.Column(format(ds, "HELPWIN", ("erase", "PROMPT, ORDCTL:80")), "LINES", typeof(decimal), "INT64", 4, 4, 0, "4");
            return ds;
        }

        /// <summary>
        /// Nothing is bound here; values move only through populateBuffer and populateFields.
        /// </summary>
        protected override void attachBuffer(AdgDataSet dataSet) { }

        /// <summary>
        /// The ChainRRN call without a data structure in the subfile test does not reach this
        /// override.
        /// </summary>
        protected override void chainRRN(string formatName, int rrn, bool noLock, IDS intoDs) { throw new NotSupportedException(); }

        /// <summary>
        /// For ORDCTL, HELPWIN and MSGSFL no field is copied into the row.
        /// </summary>
        protected override void populateBuffer(string formatName)
        {
            DataRow r = dataSet.ActiveRow;
            switch (formatName)
            {
                case "PROMPT": r["CUSTNO"] = CUSTNO; r["MSG"] = MSG; break;
                case "ORDSFL": r["OPT"] = OPT; r["ITEM"] = ITEM; break;
                case "MSGCTL": r["PGMQ"] = PGMQ; break;
            }
        }

        /// <summary>
        /// The switch keys on the active row's table, not on a passed name, so after a read of
        /// *FILE the format actually read decides which fields are filled.
        /// </summary>
        protected override void populateFields()
        {
            DataRow r = dataSet.ActiveRow;
            switch (r.Table.TableName)
            {
                case "PROMPT": CUSTNO = (decimal)r["CUSTNO"]; break;
                case "ORDSFL": OPT = (string)r["OPT"]; ITEM = (string)r["ITEM"]; break;
            }
        }
    }

    // Display files on the display host stand-in.
    public class WorkStnFileTests
    {
        private readonly TextDisplayProvider display;
        /// <summary>
        /// Collects all screen output; tests search it with Contains, and one clears it through
        /// GetStringBuilder.
        /// </summary>
        private readonly StringWriter screen = new StringWriter();
        /// <summary>
        /// Indicator n lives at IN[n]; the file sets response indicators in this same array, so the
        /// tests read the results from it.
        /// </summary>
        private readonly char[] IN = new string('0', 100).ToCharArray();

        static WorkStnFileTests()
        {
            // As the host starts: the runtime's ProcedureSupport runs the display host's Program when it is loaded.
            Assembly.Load("CYRIVO.Runtime.Monarch");
            ProcedureSupport.FindEntryMethod(typeof(WorkStnFileTests));
        }

        /// <summary>
        /// The provider is one default instance, so each test redirects its output to that test's
        /// own writer.
        /// </summary>
        public WorkStnFileTests()
        {
            display = (TextDisplayProvider)WorkStnFile.DefaultWebDisplayFileProvider;
            display.Output = screen;
        }

        /// <summary>
        /// Answers are consumed one line per screen read, and a refused line costs a line without
        /// ending the read.
        /// </summary>
        private CUSTDSP open(string answers, Action infSR = null)
        {
            display.Input = new StringReader(answers);
            CUSTDSP dsp = new CUSTDSP(infSR: infSR);
            dsp.Open();
            return dsp;
        }

        /// <summary>
        /// Turns every indicator off and then the listed ones on; set() with no arguments leaves
        /// all off, e.g. set(91, 90) leaves exactly IN[90] and IN[91] at '1'.
        /// </summary>
        private void set(params int[] on)
        {
            for (int i = 0; i < IN.Length; i++) IN[i] = '0';
            foreach (int i in on) IN[i] = '1';
        }

        [Fact]
        public void ExfmtWithInputFieldsAndFunctionKeys()
        {
            // Lines one to three satisfy the first three EXFMTs, except that F7 is refused before
            // F5 is accepted; the next five lines feed the fourth EXFMT, and none is left for the
            // fifth.
            CUSTDSP dsp = open("ENTER CUSTNO=42\nF3\nF7 CUSTNO=9\nF5 CUSTNO=7\nF5 CUSTNO=3 Silva\nF99\nCUSTNO=x\nMSG=Hi\nENTER CUSTNO=8\n");
            dsp.MSG = "Customer?";
            dsp.ExFmt("PROMPT", IN);
            // The screen is drawn before the answer is read, so it still shows CUSTNO's starting
            // value of 0.
            Assert.Contains("PROMPT: CUSTNO=0 MSG=Customer?", screen.ToString());
            Assert.Equal(42m, dsp.CUSTNO);
            // The Enter answer is expected to report 0xF1 as its AID.
            Assert.Equal(0xF1, dsp.FeedbackAID);
            Assert.False(dsp.INKC);

            dsp.ExFmt("PROMPT", IN);
            Assert.True(dsp.INKC);
            // The F3 answer carries no field values, so CUSTNO keeps 42.
            Assert.Equal(('1', '0'), (IN[3], IN[5]));
            Assert.Equal(42m, dsp.CUSTNO);

            dsp.ExFmt("PROMPT", IN);
            Assert.True(dsp.INKE);
            // Indicator 03 goes back to '0', so each read resets the response indicators before
            // setting the new one.
            Assert.Equal(('0', '1'), (IN[3], IN[5]));
            Assert.Equal(7m, dsp.CUSTNO);
            Assert.Contains("Function key not allowed", screen.ToString());

            // Refused answers leave the screen as it was and are read again; the end of the input ends the EXFMT.
            dsp.ExFmt("PROMPT", IN);
            // Only the last line, an Enter with CUSTNO=8, is accepted, which turns indicator 05
            // off again.
            Assert.Equal(('0', 8m), (IN[5], dsp.CUSTNO));
            foreach (string reason in new[] { "Cannot read the answer 'Silva'", "Unknown AID key F99", "No input field MSG on the screen" })
                Assert.Contains(reason, screen.ToString());
            Assert.Throws<EndOfStreamException>(() => dsp.ExFmt("PROMPT", IN));
            dsp.Close();
            Assert.False(dsp.IsOpen);
        }

        [Fact]
        public void WriteThenReadAndTheAnonymousRead()
        {
            // "@3,12 @CUSTNO" in the answer sets the cursor row, column and field feedback.
            CUSTDSP dsp = open("ENTER CUSTNO=5 @3,12 @CUSTNO\nENTER CUSTNO=6\n");
            dsp.Write("PROMPT", IN);
            dsp.Read("PROMPT", IN);
            Assert.Equal(5m, dsp.CUSTNO);
            Assert.Equal((3, 12, "CUSTNO"), (dsp.FeedbackCursorRow, dsp.FeedbackCursorCol, dsp.FeedbackField));

            dsp.Write("PROMPT", IN);
            // *FILE reads whichever format was last written, and FormatName reports it.
            dsp.Read("*FILE", IN);
            Assert.Equal(("PROMPT", 6m), (dsp.FormatName, dsp.CUSTNO));

            // A WRITE from a data structure in the server's buffer layout (a binary field of 4 digits) shows its values.
            dsp.Write("HELPWIN", IN, new BUFDS { Buffer = "\xFF\xFE" });
            Assert.Contains("HELPWIN: LINES=-2", screen.ToString());
        }

        /// <summary>
        /// A minimal IDS2 whose buffer and plain forms are the same string; Clear and the parameter
        /// methods do nothing.
        /// </summary>
        private class BUFDS : IDS2
        {
            public string Buffer = "";
            public void LoadFromBuffer(string source) { Buffer = source; }
            public string DumpToBuffer() { return Buffer; }
            public int BufferLength { get { return Buffer.Length; } }
            public void Load(string source) { Buffer = source; }
            public string Dump() { return Buffer; }
            public void Clear() { }
            public int Length { get { return Buffer.Length; } }
            public void ObjectToParm(As400Program program, int[] indices, int dim) { }
            public void ParmToObject(As400Program program, int[] indices, int dim) { }
        }

        private CUSTDSP loadedSubfile(string answers)
        {
            CUSTDSP dsp = open(answers);
            set(90);
            dsp.Write("ORDCTL", IN);
            set();
            foreach (int rrn in new[] { 1, 2, 3 })
            {
                dsp.ITEM = "ITEM" + rrn; dsp.OPT = "";
                dsp.WriteSubfile("ORDSFL", rrn, IN);
            }
            Assert.Equal(3, dsp.FeedbackSubfileRecords);
            return dsp;
        }

        [Fact]
        public void SubfileLoadReadChangedUpdateChainInsertDelete()
        {
            // The answer changes OPT on records 1 and 3 only.
            CUSTDSP dsp = loadedSubfile("ENTER ORDSFL[1].OPT=X ORDSFL[3].OPT=Y\n");
            set(91);
            dsp.ExFmt("ORDCTL", IN);
            Assert.Contains("ORDSFL[3]: OPT= ITEM=ITEM3", screen.ToString());

            // ReadNextChanged returns the RRN of the next changed record: 1, then 3, then 0 once
            // none is left, which also sets IsEof.
            Assert.Equal(1, dsp.ReadNextChanged("ORDSFL", 0, IN));
            Assert.Equal(("X", "ITEM1"), (dsp.OPT, dsp.ITEM));
            dsp.OPT = "";
            // The preceding ReadNextChanged is the input operation that this Update needs.
            dsp.Update("ORDSFL", IN);
            Assert.Equal(3, dsp.ReadNextChanged("ORDSFL", 0, IN));
            Assert.Equal("Y", dsp.OPT);
            Assert.Equal(0, dsp.ReadNextChanged("ORDSFL", 0, IN));
            Assert.True(dsp.IsEof);

            dsp.ChainRRN("ORDSFL", 2, IN);
            Assert.True(dsp.IsFound);
            Assert.Equal("ITEM2", dsp.ITEM);

            dsp.ITEM = "NEW"; dsp.OPT = "";
            // The inserted row goes to zero-based position 2, after the first two records, and it
            // is not marked as changed.
            dsp.Insert("ordsfl", 2); // a format name in any case
            Assert.Equal("NEW", ((DataSet)dsp.DataSet).Tables["ORDSFL"].Rows[2]["ITEM"]);
            Assert.Equal(0, dsp.ReadNextChanged("ORDSFL", 0, IN));
            // Deleting an existing RRN sets IsFound and drops the row count from 4 back to 3; an
            // RRN that is not loaded leaves IsFound false.
            dsp.DeleteByRRN("ORDSFL", 3);
            Assert.True(dsp.IsFound);
            Assert.Equal(3, ((DataSet)dsp.DataSet).Tables["ORDSFL"].Rows.Count);
            dsp.DeleteByRRN("ORDSFL", 9);
            Assert.False(dsp.IsFound);

            screen.GetStringBuilder().Clear();
            set();
            // With 91 off, writing the control format shows no subfile records.
            dsp.Write("ORDCTL", IN);
            Assert.DoesNotContain("ORDSFL[", screen.ToString());
        }

        [Fact]
        public void SubfileErrors()
        {
            int infsr = 0;
            CUSTDSP dsp = loadedSubfile("");
            dsp.ITEM = "ITEM4";
            // RRN 4 is past the subfile size of 3.
            Assert.Throws<TooManySubfileRecordsException>(() => dsp.WriteSubfile("ORDSFL", 4, IN));
            Assert.Equal(13, dsp.StatusCode);
            // RRN 1 is already loaded.
            Assert.Throws<RecordAlreadyExistsInSubfileException>(() => dsp.WriteSubfile("ORDSFL", 1, IN));
            Assert.Equal(1021, dsp.StatusCode);
            // No read has come before this Update, because loadedSubfile only writes.
            Assert.Throws<UpdateWithoutAPriorInputOperationException>(() => dsp.Update("ORDSFL", IN));
            Assert.Equal(1221, dsp.StatusCode);
            Assert.Throws<InvalidInputAttemptException>(() => dsp.Read("HELPWIN", IN));
            // Subfile formats are written through WriteSubfile and not through Write.
            Assert.Throws<InvalidOperationException>(() => dsp.Write("ORDSFL", IN));
            char err;
            // The overload with an error indicator reports the same failure as '1' instead of
            // throwing.
            dsp.Read("HELPWIN", IN, out err);
            Assert.Equal('1', err);

            CUSTDSP other = open("", () => infsr++);
            // A second Open of an open file throws and calls infSR once.
            Assert.Throws<FileAlreadyOpenException>(() => other.Open());
            Assert.Equal(1, infsr);
            other.Close();
            Assert.Throws<FileNotOpenException>(() => other.WriteSubfile("ORDSFL", 1));
            Assert.Equal(2, infsr);
            // The error-indicator form sets err but leaves the infSR count at 2.
            other.WriteSubfile("ORDSFL", 1, out err);
            Assert.Equal(('1', 2), (err, infsr));
        }

        [Fact]
        public void ControlConditionsInitializationEraseAndTheMessageSubfile()
        {
            CUSTDSP dsp = loadedSubfile("PAGEDOWN\nENTER\n");
            set(91, 90);
            dsp.ExFmt("ORDCTL", IN);
            Assert.DoesNotContain("ORDSFL[", screen.ToString());
            Assert.Equal(0, dsp.FeedbackSubfileRecords);
            // The PAGEDOWN answer turns on indicator 25, as responseinds maps it.
            Assert.Equal('1', IN[25]);

            set(88, 91);
            dsp.Write("ORDCTL", IN);
            Assert.Equal(3, ((DataSet)dsp.DataSet).Tables["ORDSFL"].Rows.Count);
            Assert.Equal(0, dsp.FeedbackSubfileRecords);
            set(95);
            dsp.ITEM = "NEXT";
            dsp.WriteSubfile("ordsfl", 2, IN);
            Assert.Contains("ORDSFL[2]: OPT= ITEM=NEXT", screen.ToString());
            Assert.Equal(2, dsp.ReadNextChanged("ORDSFL", 0, IN));
            Assert.Equal("NEXT", dsp.ITEM);

            dsp.Write("PROMPT", IN);
            set(80);
            // Indicator 80 makes HELPWIN erase ORDCTL as well as PROMPT.
            dsp.Write("HELPWIN", IN);
            Assert.Throws<InvalidInputAttemptException>(() => dsp.Read("PROMPT", IN));
            Assert.Throws<InvalidInputAttemptException>(() => dsp.Read("ORDCTL", IN));

            display.SendMessage("ORDPGM", "Customer not found");
            // The queue name padded with blanks to the column's 10 characters still matches the
            // ORDPGM queue.
            dsp.PGMQ = "ORDPGM    ";
            dsp.Write("MSGCTL", IN);
            Assert.Equal(1, dsp.FeedbackSubfileRecords);
            Assert.Equal("Customer not found", ((DataSet)dsp.DataSet).Tables["MSGSFL"].Rows[0]["MSGTXT"]);
        }

        [Fact]
        public void SharedOpenDataPathSharesTheScreen()
        {
            // The single answer is read by the second file, not by the first.
            display.Input = new StringReader("ENTER CUSTNO=9\n");
            CUSTDSP first = new CUSTDSP(true);
            first.Open();
            CUSTDSP second = new CUSTDSP(true);
            second.Open();
            Assert.Same(first.DataSet, second.DataSet);
            // Output through first and input through second use the one shared buffer.
            first.Write("PROMPT", IN);
            second.Read("PROMPT", IN);
            Assert.Equal(9m, second.CUSTNO);
            first.Close();
            CUSTDSP third = new CUSTDSP(true);
            third.Open();
            // After first closes, a new open gets a new DataSet even though second is still open.
            Assert.NotSame(first.DataSet, third.DataSet);
        }
    }
}

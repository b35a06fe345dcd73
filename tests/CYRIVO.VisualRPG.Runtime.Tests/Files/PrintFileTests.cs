using System;
using System.Data;
using System.IO;
using CYRIVO.DataGate.Client;
using CYRIVO.DataGate.Common;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // A printer file as a generated program declares it: a heading and a detail format.
    public class CUSTRPT : PrintFile
    {
        public string TITLE = "";
        public decimal CUSTNO;
        public string NAME = "";

        public CUSTRPT(Action infSR = null, FileShareType shareType = FileShareType.File) : base("CUSTRPT", "QSYSPRT", shareType, false, infSR) { }

        // The share types the open hands the printer.
        public ShareTypes OpenShareTypes { get { return file.OpenAttributes.ShareTypes; } }

        protected override AdgDataSet allocateBuffer()
        {
            AdgDataSet ds = new AdgDataSet();
            DataTable heading = ds.Tables.Add("HEADING");
            heading.ExtendedProperties["spacea"] = "2";
            // Column 10 places TITLE after nine spaces: "         CUSTOMERS".
            Gen.Column(heading, "TITLE", typeof(string), "CHAR", 20, direction: "4").ExtendedProperties["col"] = "10";
            DataTable detail = ds.Tables.Add("DETAIL");
            // CUSTNO at column 1 takes five digits and NAME at column 8 leaves two blanks between:
            // "00001  NAME1".
            Gen.Column(detail, "CUSTNO", typeof(decimal), "ZONED", 5, 5, 0, "4").ExtendedProperties["col"] = "1";
            Gen.Column(detail, "NAME", typeof(string), "CHAR", 10, direction: "4").ExtendedProperties["col"] = "8";
            return ds;
        }

        protected override void populateBuffer(string formatName)
        {
            // Any format other than HEADING is filled as DETAIL.
            if (formatName == "HEADING")
                dataSet.ActiveRow["TITLE"] = TITLE;
            else
            {
                dataSet.ActiveRow["CUSTNO"] = CUSTNO;
                dataSet.ActiveRow["NAME"] = NAME;
            }
        }

        /// <summary>
        /// Nothing is read back from the printer buffer into the fields.
        /// </summary>
        protected override void populateFields() { }
    }

    // Printer files.
    public class PrintFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own connection and
        /// output path.
        /// </summary>
        private readonly Database db = Gen.Connect();
        private readonly string path = Path.Combine(Path.GetTempPath(), "rpt" + Guid.NewGuid().ToString("N"));
        private readonly char[] IN = new string('0', 100).ToCharArray();

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so a test that printed nothing still
            // disposes.
            File.Delete(path + ".txt");
        }

        private CUSTRPT open(Action infSR = null)
        {
            CUSTRPT report = new CUSTRPT(infSR) { PrintToFileName = path, PaperLength = 10, PaperWidth = 40 };
            report.Open(db);
            return report;
        }

        [Fact]
        public void PrintsAHeadingAndDetailLinesAcrossPages()
        {
            CUSTRPT report = open();
            report.TITLE = "CUSTOMERS";
            report.Write("HEADING", IN);
            Assert.Equal((40, 10, 2), (report.PrintableWidth, report.PrintableLength, report.CursorY));
            bool overflowSeen = false;
            for (int i = 1; i <= 12; i++)
            {
                report.CUSTNO = i; report.NAME = "NAME" + i;
                report.Write("DETAIL", IN);
                if (i == 1) Assert.False(report.InOverflow);
                // With 10 lines and a FooterSize of 6, overflow is already on after the second
                // detail line.
                if (i == 2) overflowSeen = report.InOverflow;
            }
            Assert.True(overflowSeen);
            Assert.Equal(2, report.PageCount);
            Assert.Equal(6, report.FooterSize);
            report.Close();

            // Form feeds separate pages; page one holds the heading, a blank line and details 1 to
            // 8, ten lines in all, so page two starts with 9.
            string[] pages = File.ReadAllText(path + ".txt").Split('\f');
            Assert.Equal(2, pages.Length);
            string[] first = pages[0].Split(Environment.NewLine);
            Assert.Equal("         CUSTOMERS", first[0]);
            Assert.Equal("", first[1]);
            Assert.Equal("00001  NAME1", first[2]);
            Assert.Equal("00008  NAME8", first[9]);
            Assert.StartsWith("00009  NAME9", pages[1]);
        }

        [Fact]
        public void ClosedFileErrorsAndTheErrorIndicatorForm()
        {
            int infsr = 0;
            CUSTRPT report = new CUSTRPT(() => infsr++) { PrintToFileName = path };
            // A write on a closed file throws and calls the infSR action once; PageCount throws
            // too but leaves the counter at 1.
            Assert.Throws<FileNotOpenException>(() => report.Write("DETAIL", IN));
            Assert.Equal(1, infsr);
            Assert.Throws<FileNotOpenException>(() => report.PageCount);
            char err;
            // The out form sets '1' without throwing or calling infSR, since the counter only
            // reaches 2 on the unknown format below.
            report.Write("DETAIL", IN, out err);
            Assert.Equal('1', err);
            report.Open(db, out err);
            Assert.Equal('0', err);
            report.Write("DETAIL", IN, out err);
            Assert.Equal('0', err);
            // An unknown format name fails with RecordFormatInUse and calls infSR.
            Assert.Equal(dgErrorNumber.RecordFormatInUse, Assert.Throws<dgException>(() => report.Write("NOSUCH", IN)).Error);
            Assert.Equal(2, infsr);
            report.CUSTNO = -7;
            report.Write("DETAIL", IN);
            db.Close();
            report.Close();
            // The detail written with CUSTNO 0 prints as "00000" with trailing blanks dropped; -7
            // prints as four zeros and then the character '7' + 0x10, with no minus sign; closing
            // the Database first does not stop report.Close from writing.
            Assert.Equal(new[] { "00000", "0000" + (char)('7' + 0x10) }, File.ReadAllText(path + ".txt").Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            report.Open(Gen.Connect());
            report.Close();
        }

        [Fact]
        public void FeodFieldPropertiesAndSpoolErrors()
        {
            CUSTRPT report = open();
            report.CUSTNO = 1; report.NAME = "A";
            report.Write("DETAIL", IN);
            report.Feod("DETAIL", false);
            // Feod with false ends the page: PageCount goes to 2 and CursorY to 0.
            Assert.Equal((2, 0), (report.PageCount, report.CursorY));

            // A property set at run time reads back as the int 20; Feod with true brings back the
            // declared string "8".
            report.SetPrintFieldPropertyValue("DETAIL", "NAME", "col", 20);
            Assert.Equal(20, report.GetPrintFieldPropertyValue("DETAIL", "NAME", "col"));
            report.Write("DETAIL", IN);
            report.Feod("DETAIL", true);
            Assert.Equal("8", report.GetPrintFieldPropertyValue("DETAIL", "NAME", "col"));
            report.Write("DETAIL", IN);
            Assert.Throws<dgException>(() => report.GetPrintFieldPropertyValue("DETAIL", "NOSUCH", "col"));

            CUSTRPT second = new CUSTRPT() { PrintToFileName = path };
            // A second CUSTRPT on the same path while the first is open fails with
            // SpoolFileAlreadyOpen wrapped in DataGateException and stays closed.
            DataGateException spool = Assert.Throws<DataGateException>(() => second.Open(db));
            Assert.Equal(dgErrorNumber.SpoolFileAlreadyOpen, ((dgException)spool.InnerException).Error);
            Assert.False(second.IsOpen);
            string[] pages = File.ReadAllText(path + ".txt").Split('\f');
            Assert.Equal("00001  A", pages[0].TrimEnd());
            // Page two holds NAME at column 20, five digits and fourteen blanks before it, and
            // then back at column 8.
            Assert.Equal(new[] { "00001              A", "00001  A" }, pages[1].TrimEnd().Split(Environment.NewLine));
            // After the failed open, a second attempt on the same report is expected to succeed.
            second.Open(db);
            second.Close();
        }

        [Fact]
        public void PreviewKeepsTheReportForViewingUntilTheSpoolerCleansUp()
        {
            CUSTRPT report = new CUSTRPT(shareType: FileShareType.ShareRead) { PrintToFileName = path, Preview = AccessMode.PrintPreview };
            report.Open(db);
            Assert.Equal(ShareTypes.ShareRead, report.OpenShareTypes);
            report.Write("DETAIL", IN);
            report.Close();
            Assert.True(File.Exists(path + ".txt"));
            // After a preview close the file stays; the first reopen fails with SpoolFileNotClosed
            // and the next one opens.
            DataGateException viewing = Assert.Throws<DataGateException>(() => report.Open(db));
            Assert.Equal(dgErrorNumber.SpoolFileNotClosed, ((dgException)viewing.InnerException).Error);
            report.Open(db);
            Assert.True(report.IsOpen);
            report.Close();
        }
    }
}

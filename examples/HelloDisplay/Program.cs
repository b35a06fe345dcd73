// An example of a display program as Visual RPG generates it: a display file (a WorkStnFile subclass) with one
// record format, and a program whose entry shows the format with EXFMT until F3. Main does what the host does:
// it loads the Monarch display host and calls the program's entry through ProcedureSupport, whose joining
// installs the host's display (the stand-in's text display reads the answers from the console).
using System;
using System.Data;
using System.Reflection;
using CYRIVO.DataGate.Client;
using CYRIVO.VisualRPG.Runtime;

namespace HelloDisplay
{
    public class HELLODSP : WorkStnFile
    {
        public string NAME = "";
        public string GREETING = "";

        public HELLODSP() : base("HELLODSP", null, false) { }

        protected override AdgDataSet allocateBuffer()
        {
            AdgDataSet ds = new AdgDataSet();
            DataTable format = ds.Tables.Add("PROMPT");
            format.Columns.Add(StarDirFieldName, typeof(string));
            format.Columns.Add(StarOptionIndFieldName, typeof(string));
            format.ExtendedProperties["erase"] = "*NONE";
            format.ExtendedProperties["aidkeys"] = "CA03(03 'Exit')";
            format.ExtendedProperties["responseinds"] = "03";
            column(format, "NAME", 20, "6");
            column(format, "GREETING", 30, "4");
            return ds;
        }

        private static void column(DataTable format, string name, int length, string direction)
        {
            DataColumn c = format.Columns.Add(name, typeof(string));
            c.ExtendedProperties["direction"] = direction;
            c.ExtendedProperties["fieldType"] = "CHAR";
            c.ExtendedProperties["length"] = length.ToString();
        }

        protected override void attachBuffer(AdgDataSet dataSet) { }

        protected override void chainRRN(string formatName, int rrn, bool noLock, IDS intoDs) { throw new NotSupportedException(); }

        protected override void populateBuffer(string formatName)
        {
            dataSet.ActiveRow["NAME"] = NAME;
            dataSet.ActiveRow["GREETING"] = GREETING;
        }

        protected override void populateFields()
        {
            NAME = (string)dataSet.ActiveRow["NAME"];
        }
    }

    [ProgramEntry("Entry")]
    public class HELLOPGM
    {
        public static void Entry()
        {
            char[] IN = new string('0', 100).ToCharArray();
            HELLODSP display = new HELLODSP();
            display.Open();
            display.ExFmt("PROMPT", IN);
            while (IN[3] != '1')
            {
                display.GREETING = "Hello, " + display.NAME.Trim() + "!";
                display.ExFmt("PROMPT", IN);
            }
            display.Close();
        }
    }

    public static class Host
    {
        public delegate void EntryCall();

        public static void Main()
        {
            Assembly.Load("CYRIVO.Runtime.Monarch");
            EntryCall entry = (EntryCall)ProcedureSupport.GetProcedureDelegate(typeof(EntryCall), "HelloDisplay.HELLOPGM", typeof(Host).Assembly);
            entry();
        }
    }
}

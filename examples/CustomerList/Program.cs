// An example of a program as Visual RPG generates it: a customer file (a DBFile subclass), a Database,
// records written, one chained by key and all read back in key order.
using System;
using System.Data;
using System.IO;
using System.Xml;
using CYRIVO.DataGate.Client;
using CYRIVO.VisualRPG.Runtime;

namespace CustomerList
{
    /// <summary>
    /// Holds one record as public fields: populateBuffer copies CUSTNO, NAME and BALANCE into the
    /// data set's active row, and populateFields copies that row back into the fields.
    /// </summary>
    public class CUSTFILE : DBFile
    {
        public decimal CUSTNO;
        public string NAME = "";
        public decimal BALANCE;

        public CUSTFILE() : base("CUSTFILE", "SAMPLES/CUSTOMER", "*FIRST", 0, FileShareType.File, false, 0, "*NONE", "", "*NAME", false, true) { }

        protected override AdgDataSet allocateBuffer()
        {
            AdgDataSet ds = new AdgDataSet();
            DataTable format = ds.Tables.Add("CUSTREC");
            // Length, precision and scale are stored as strings in each column's extended
            // properties; BALANCE with precision 9 and scale 2 keeps seven integer digits, so
            // 300.50 and -10 fit.
            column(format, "CUSTNO", typeof(decimal), "ZONED", 5, 5, 0);
            column(format, "NAME", typeof(string), "CHAR", 20, 0, 0);
            column(format, "BALANCE", typeof(decimal), "PACKED", 5, 9, 2);
            return ds;
        }

        private static void column(DataTable format, string name, Type type, string fieldType, int length, int precision, int scale)
        {
            DataColumn c = format.Columns.Add(name, type);
            c.ExtendedProperties["direction"] = "6";
            c.ExtendedProperties["fieldType"] = fieldType;
            c.ExtendedProperties["length"] = length.ToString();
            c.ExtendedProperties["precision"] = precision.ToString();
            c.ExtendedProperties["scale"] = scale.ToString();
        }

        protected override void populateBuffer(string formatName)
        {
            dataSet.ActiveRow["CUSTNO"] = CUSTNO;
            dataSet.ActiveRow["NAME"] = NAME;
            dataSet.ActiveRow["BALANCE"] = BALANCE;
        }

        protected override void populateFields()
        {
            // The casts expect the row to hold a decimal and a string; a DBNull in any of these
            // columns would make the cast throw InvalidCastException.
            CUSTNO = (decimal)dataSet.ActiveRow["CUSTNO"];
            NAME = (string)dataSet.ActiveRow["NAME"];
            BALANCE = (decimal)dataSet.ActiveRow["BALANCE"];
        }
    }

    public static class Program
    {
        public static void Main()
        {
            // Indicator array of 100 characters, all '0', which each Write receives.
            char[] IN = new string('0', 100).ToCharArray();
            Database db = new Database("SAMPLEDB");
            db.Server = "example";
            db.Connect();

            using (XmlReader reader = XmlReader.Create(Path.Combine(AppContext.BaseDirectory, "CUSTOMER.xml")))
                AdgFactory.ReadXml(db.Connection, "SAMPLES", AdgObjectTypes.File, reader, XmlOptions.All);

            CUSTFILE customers = new CUSTFILE();
            customers.Open(db, AccessMode.Update, false, false, ServerCursors.Default);
            // Records are written with keys 30, 10, 20, so the sorted 10, 20, 30 output below
            // comes from reading by key rather than from write order.
            foreach (var (no, name, balance) in new[] { (30m, "Carla Rossi", 300.50m), (10m, "Anna Berg", -10m), (20m, "Bruno Lima", 200m) })
            {
                customers.CUSTNO = no; customers.NAME = name; customers.BALANCE = balance;
                customers.Write("CUSTREC", IN);
            }

            AdgKeyTable key = customers.GetKeyTable("CUSTREC");
            // Row 0 of the key table carries the search value; after ChainKey, IsFound tells
            // whether a record with CUSTNO 20 exists, and here it names Bruno Lima.
            key.DataTable.Rows[0]["CUSTNO"] = 20m;
            customers.ChainKey("CUSTREC", key, true);
            Console.WriteLine("CHAIN 20: " + (customers.IsFound ? customers.NAME.TrimEnd() : "not found"));

            // Zero lies below every written key, so positioning there lets the first read return
            // customer 10.
            key.DataTable.Rows[0]["CUSTNO"] = 0m;
            customers.SetLL("CUSTREC", key, (int)SeekMode.SetLL);
            // The loop reads first and tests IsEof before printing, so the read that hits end of
            // file prints nothing.
            for (customers.ReadSeq("CUSTREC", true, false); !customers.IsEof; customers.ReadSeq("CUSTREC", true, false))
                Console.WriteLine("{0} {1} {2}", customers.CUSTNO.ToString("00000"), customers.NAME, EditCode.Apply(customers.BALANCE, 2, 9, "J", ""));

            // The file is closed before the database it was opened against.
            customers.Close();
            db.Close();
        }
    }
}

/*
 * Builds the fixtures the file tests share: XML file descriptions, a connect helper, and a record
 * class and data structures in the shapes generated code would have. Gen.Create feeds an XML
 * description to AdgFactory.ReadXml on a connected Database to create the file and its member
 * records in a library. CUSTFILE then opens that file; its allocateBuffer must match the XML
 * format name, id and field names, because populateBuffer and populateFields move values between
 * its public fields and the active row by those names. CUSTDS and CUSTDS2 lay the same fields out
 * as flat strings for two buffer layouts.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using CYRIVO.DataGate.Client;
using CYRIVO.VisualRPG.Runtime;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Helpers that play what generated programs do: create and connect a Database, describe record formats.
    internal static class Gen
    {
        /// <summary>
        /// Keys are CITY then CUSTNO, so the four records read in keyed order come out as Lima 40,
        /// Oslo 10, Rome 20, Rome 30, as PrimaryFileOfTheCycle asserts.
        /// </summary>
        public const string Customers = @"<File name='CUSTOMER' type='PF' unique='true'>
  <Format name='CUSTREC' id='CUST01'>
    <Field name='CUSTNO' type='ZONED' precision='5' scale='0' />
    <Field name='NAME' type='CHAR' length='10' />
    <Field name='CITY' type='CHAR' length='8' />
    <Field name='BALANCE' type='PACKED' precision='9' scale='2' />
  </Format>
  <Key name='CITY' /><Key name='CUSTNO' />
  <Member name='CUSTOMER'>
    <Record><Value field='CUSTNO'>30</Value><Value field='NAME'>Carla</Value><Value field='CITY'>Rome</Value><Value field='BALANCE'>300.50</Value></Record>
    <Record><Value field='CUSTNO'>10</Value><Value field='NAME'>Anna</Value><Value field='CITY'>Oslo</Value><Value field='BALANCE'>-10</Value></Record>
    <Record><Value field='CUSTNO'>20</Value><Value field='NAME'>Bruno</Value><Value field='CITY'>Rome</Value><Value field='BALANCE'>200</Value></Record>
    <Record><Value field='CUSTNO'>40</Value><Value field='NAME'>Dora</Value><Value field='CITY'>Lima</Value><Value field='BALANCE'>0</Value></Record>
  </Member>
</File>";

        /// <summary>
        /// A logical file over CUSTOMER that reuses the CUSTREC format with NAME as its only key.
        /// </summary>
        public const string ByName = @"<File name='CUSTBYNAME' type='LF' base='CUSTOMER' unique='false'>
  <Format name='CUSTREC' />
  <Key name='NAME' />
</File>";

        /// <summary>A connected Database on a store of its own (a server name nobody else uses).</summary>
        public static int Count(Database db, string filePath, string memberName = "*FIRST")
        {
            // A separate CUSTFILE instance is opened read-only on the given member and closed
            // before returning, so each call leaves no file of its own open.
            CUSTFILE file = new CUSTFILE(filePath, memberName: memberName);
            file.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default);
            int count = (int)file.RecCount;
            file.Close();
            return count;
        }

        public static Database Connect(string server = null)
        {
            // Both names get a fresh GUID, so two calls without a server never share a server
            // name; pass a server to have two Databases use the same one.
            Database db = new Database("DB" + Guid.NewGuid().ToString("N"));
            db.Server = server ?? Guid.NewGuid().ToString("N");
            db.Connect();
            return db;
        }

        public static void Create(Database db, string library, string xml, XmlOptions options = XmlOptions.All)
        {
            // XmlReader.Create over a StringReader parses the constant text; the using block
            // disposes the reader once ReadXml returns or throws.
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                AdgFactory.ReadXml(db.Connection, library, AdgObjectTypes.File, reader, options);
        }

        public static DataColumn Column(DataTable table, string name, Type type, string fieldType, int length, int precision = 0, int scale = 0, string direction = "6")
        {
            // Every layout property is stored as a string, numbers through ToString; direction
            // defaults to "6" and the printer formats pass "4".
            DataColumn column = table.Columns.Add(name, type);
            column.ExtendedProperties["direction"] = direction;
            column.ExtendedProperties["fieldType"] = fieldType;
            column.ExtendedProperties["length"] = length.ToString();
            column.ExtendedProperties["precision"] = precision.ToString();
            column.ExtendedProperties["scale"] = scale.ToString();
            column.ExtendedProperties["subType"] = "0";
            // ZONED columns get print type INT32; any other type repeats fieldType.
            column.ExtendedProperties["printDataType"] = fieldType == "ZONED" ? "INT32" : fieldType;
            return column;
        }
    }

    // The customer file as a generated program declares it.
    public class CUSTFILE : DBFile
    {
        public decimal CUSTNO;
        public string NAME = "";
        public string CITY = "";
        public decimal BALANCE;

        public CUSTFILE(string filePath, bool isKeyed = true, string qrySelect = "*NONE", string qryKeyFlds = "", Action infSR = null, bool isFormatID = false, string memberName = "*FIRST")
            : base("CUSTFILE", filePath, memberName, 0, FileShareType.File, isFormatID, 0, qrySelect, qryKeyFlds, "*NAME", false, isKeyed, infSR)
        {
        }

        protected override AdgDataSet allocateBuffer()
        {
            AdgDataSet ds = new AdgDataSet();
            DataTable t = ds.Tables.Add("CUSTREC");
            // The table name and the formatid "CUST01" repeat the Format element of Gen.Customers.
            t.ExtendedProperties["formatid"] = "CUST01";
            Gen.Column(t, "CUSTNO", typeof(decimal), "ZONED", 5, 5, 0);
            Gen.Column(t, "NAME", typeof(string), "CHAR", 10);
            Gen.Column(t, "CITY", typeof(string), "CHAR", 8);
            // Packed 9 digits take (9 + 1) / 2 = 5 bytes, hence length 5 with precision 9 and
            // scale 2.
            Gen.Column(t, "BALANCE", typeof(decimal), "PACKED", 5, 9, 2);
            return ds;
        }

        protected override void populateBuffer(string formatName)
        {
            // Column names must equal the table's; the DataRow indexer throws for a name the table
            // lacks.
            DataRow r = dataSet.ActiveRow;
            r["CUSTNO"] = CUSTNO;
            r["NAME"] = NAME;
            r["CITY"] = CITY;
            r["BALANCE"] = BALANCE;
        }

        protected override void populateBufferWithFields(string formatName, string[] fieldNames)
        {
            // Copies only the listed fields by reflection; each name must be a public instance
            // field of this class, since GetField returns null for an unknown name and GetValue
            // then fails.
            foreach (string name in fieldNames)
                dataSet.ActiveRow[name] = GetType().GetField(name).GetValue(this);
        }

        protected override void populateFields()
        {
            DataRow r = dataSet.ActiveRow;
            // The unboxing casts need decimal and string values in the row; a DBNull column throws
            // InvalidCastException.
            CUSTNO = (decimal)r["CUSTNO"];
            NAME = (string)r["NAME"];
            CITY = (string)r["CITY"];
            BALANCE = (decimal)r["BALANCE"];
        }

        // A key list as generated code fills it; a second key of the same operation uses the alternate table.
        public AdgKeyTable Key(string city, decimal? custno = null, bool alternate = false)
        {
            // The plain and the alternate table each hold the key in row 0, so a second key of the
            // same operation doesn't overwrite the first.
            AdgKeyTable key = alternate ? GetAlternateKeyTable("CUSTREC") : GetKeyTable("CUSTREC");
            key.DataTable.Rows[0]["CITY"] = city;
            if (custno.HasValue) key.DataTable.Rows[0]["CUSTNO"] = custno.Value;
            // KeyPartCount gives how many leading key fields are set: 1 for CITY alone, 2 when
            // CUSTNO is given, as in Key("Oslo", 10).
            key.KeyPartCount = custno.HasValue ? 2 : 1;
            return key;
        }
    }

    // A data structure laid out like the customer record (zoned and character fields, as Dump/Load carry them).
    public class CUSTDS : IDS
    {
        public decimal CUSTNO;
        public string NAME;
        public string CITY;
        public decimal BALANCE;

        public void Load(string source)
        {
            // Offsets: CUSTNO 0-4, NAME 5-14, CITY 15-22, BALANCE from 23 for 9 characters; 23 + 9
            // = 32 is Length, and Substring throws on a shorter source.
            CUSTNO = MemUnit.MemUnitsToDecimal(source.Substring(0, 5), 5, 0);
            NAME = source.Substring(5, 10);
            CITY = source.Substring(15, 8);
            BALANCE = MemUnit.MemUnitsToDecimal(source.Substring(23, 9), 7, 2);
        }

        public string Dump()
        {
            // Fields go out in the order and widths Load reads; NAME and CITY have no initializer,
            // so both must be set before Dump, and PadRight does not cut longer strings.
            return MemUnit.DecimalToMemUnits(CUSTNO, 5, 0) + NAME.PadRight(10) + CITY.PadRight(8) + MemUnit.DecimalToMemUnits(BALANCE, 7, 2);
        }

        public void Clear() { }
        public int Length { get { return 32; } }
        public void ObjectToParm(As400Program program, int[] indices, int dim) { }
        public void ParmToObject(As400Program program, int[] indices, int dim) { }
    }

    // The same structure in the server's buffer layout (IDS2): zoned number, characters, packed balance.
    public class CUSTDS2 : CUSTDS, IDS2
    {
        public void LoadFromBuffer(string source)
        {
            // The first 23 characters match CUSTDS; only BALANCE differs, taking 5 characters in
            // packed form.
            CUSTNO = MemUnit.MemUnitsToDecimal(source.Substring(0, 5), 5, 0);
            NAME = source.Substring(5, 10);
            CITY = source.Substring(15, 8);
            BALANCE = HelperFunctions.MapToPacked(source.Substring(23, 5), 2);
        }

        public string DumpToBuffer()
        {
            // BALANCE is scaled by 100 to a whole number before packing into 9 digits, e.g. 300.50
            // becomes 30050; LoadFromBuffer passes scale 2 to MapToPacked to get the decimals
            // back.
            return MemUnit.DecimalToMemUnits(CUSTNO, 5, 0) + NAME.PadRight(10) + CITY.PadRight(8) + HelperFunctions.MapFromPacked(BALANCE * 100, 9);
        }

        /// <summary>
        /// 5 + 10 + 8 + 5 = 28, against 32 for the zoned layout in CUSTDS.
        /// </summary>
        public int BufferLength { get { return 28; } }
    }
}

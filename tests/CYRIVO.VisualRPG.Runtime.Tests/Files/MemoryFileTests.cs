/*
 * Tests record files that the runtime reads in the RPG cycle or holds in memory. CUSTPRIM opens
 * the Gen.Customers file as a cycle file, where LoadBuffer and ReadSeq step through the records in
 * key order. ORDSFL is a subfile opened without a Database; the loaded helper fills RRNs 1 to 3,
 * and the tests then chain, update, flag, delete and rewrite rows by RRN and check the rows
 * through GetFileData. Flags set with SetRecordChanged, and rows Update rewrites, decide what
 * ReadNextChanged returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CYRIVO.DataGate.Client;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // The customer file as the primary file of the RPG cycle.
    public class CUSTPRIM : CycleFile
    {
        public decimal CUSTNO;

        public CUSTPRIM() : base("CUSTPRIM", "APP/CUSTOMER", "*FIRST", 0, FileShareType.File, false, 0, "*NONE", "", "*NAME", false, true, true) { }

        /// <summary>
        /// Only CUSTNO gets a column, so populateBuffer and populateFields move that one field.
        /// </summary>
        protected override AdgDataSet allocateBuffer()
        {
            AdgDataSet ds = new AdgDataSet();
            Gen.Column(ds.Tables.Add("CUSTREC"), "CUSTNO", typeof(decimal), "ZONED", 5, 5, 0);
            return ds;
        }

        protected override void populateBuffer(string formatName) { dataSet.ActiveRow["CUSTNO"] = CUSTNO; }

        protected override void populateFields() { CUSTNO = (decimal)dataSet.ActiveRow["CUSTNO"]; }
    }

    // A subfile as a generated program declares it.
    public class ORDSFL : Subfile
    {
        public decimal LINE;
        public string ITEM = "";

        public ORDSFL() : base("ORDSFL") { }

        protected override AdgDataSet allocateBuffer()
        {
            AdgDataSet ds = new AdgDataSet();
            DataTable t = ds.Tables.Add("ORDLINE");
            Gen.Column(t, "LINE", typeof(decimal), "ZONED", 3, 3, 0);
            Gen.Column(t, "ITEM", typeof(string), "CHAR", 6);
            return ds;
        }

        protected override void populateBuffer(string formatName)
        {
            dataSet.ActiveRow["LINE"] = LINE;
            dataSet.ActiveRow["ITEM"] = ITEM;
        }

        protected override void populateBufferWithFields(string formatName, string[] fieldNames)
        {
            foreach (string name in fieldNames) dataSet.ActiveRow[name] = GetType().GetField(name).GetValue(this);
        }

        protected override void populateFields()
        {
            LINE = (decimal)dataSet.ActiveRow["LINE"];
            ITEM = (string)dataSet.ActiveRow["ITEM"];
        }

        /// <summary>
        /// Any call reaching these two overrides fails with NotSupportedException; the tests
        /// position the subfile through its public ChainRRN.
        /// </summary>
        protected override void chainKey(string formatName, AdgKeyTable key, bool noLock, IDS intoDs) { throw new NotSupportedException(); }
        protected override void chainRRN(string formatName, int rrn, bool noLock, IDS intoDs) { throw new NotSupportedException(); }
    }

    // The primary file of the cycle; in-memory files and subfiles.
    public class MemoryFileTests
    {
        [Fact]
        public void PrimaryFileOfTheCycle()
        {
            Database db = Gen.Connect();
            Gen.Create(db, "APP", Gen.Customers);
            CUSTPRIM primary = new CUSTPRIM();
            primary.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default);
            // Open alone leaves the fields untouched; LoadBuffer moves the current record into
            // CUSTNO.
            Assert.Equal(0m, primary.CUSTNO);
            primary.LoadBuffer();
            Assert.Equal(40m, primary.CUSTNO);
            Assert.Equal("CUSTREC", primary.DataSet.CurrentFormatName);
            List<decimal> cycle = new List<decimal>();
            // IsEof is tested before each LoadBuffer, then ReadSeq("*FILE") advances; keys CITY
            // then CUSTNO give Lima 40, Oslo 10, Rome 20, Rome 30.
            for (; !primary.IsEof; primary.ReadSeq("*FILE", true, false)) { primary.LoadBuffer(); cycle.Add(primary.CUSTNO); }
            Assert.Equal(new[] { 40m, 10m, 20m, 30m }, cycle);
        }

        private static ORDSFL loaded()
        {
            ORDSFL sfl = new ORDSFL();
            // Open takes no Database here; GetFileData exposes the rows as a DataTable.
            sfl.Open();
            foreach (int line in new[] { 1, 2, 3 })
            {
                sfl.LINE = line; sfl.ITEM = "ITEM" + line;
                // The RRN equals the line number, so row index line - 1 holds that line.
                sfl.WriteSubfile("ORDLINE", line);
            }
            return sfl;
        }

        [Fact]
        public void LoadChainUpdateReadChangedDelete()
        {
            ORDSFL sfl = loaded();
            Assert.Equal(3, sfl.GetFileData().Rows.Count);

            sfl.ChainRRN("ORDLINE", 2, false);
            Assert.Equal(("ITEM2", 2), (sfl.ITEM, sfl.SflRRN));
            sfl.ITEM = "NEW2";
            // Update rewrites the row of the chained RRN 2, so the new item shows in row index 1.
            sfl.Update("ORDLINE", (char[])null);
            // The asserts fit a zero-based row index here: flagging 2 marks RRN 3, which
            // ReadNextChanged returns after RRN 2 that Update marked; GetRecordChanged accepts
            // "*FILE" in place of the format name.
            sfl.SetRecordChanged("ORDLINE", 2, true);
            Assert.True(sfl.GetRecordChanged("*FILE", 2));
            Assert.Equal("NEW2", sfl.GetFileData("ORDLINE").Rows[1]["ITEM"]);

            // Starting from RRN 0, ReadNextChanged returns each changed RRN in turn, then 0 with
            // IsEof set.
            sfl.ChainRRN("ORDLINE", 0, false);
            Assert.Equal(2, sfl.ReadNextChanged("ORDLINE", 0));
            Assert.Equal("NEW2", sfl.ITEM);
            Assert.Equal(3, sfl.ReadNextChanged("ORDLINE", 0));
            Assert.Equal("ITEM3", sfl.ITEM);
            Assert.Equal(0, sfl.ReadNextChanged("ORDLINE", 0));
            Assert.True(sfl.IsEof);

            sfl.ChainRRN("ORDLINE", 3, false);
            // Deleting RRN 1 while on RRN 3 moves the current record to RRN 2, as the rows after
            // it close up.
            sfl.DeleteByRRN("ORDLINE", 1);
            Assert.Equal(2, sfl.SflRRN);
            Assert.Equal(2, sfl.GetFileData().Rows.Count);
            // An RRN past the end raises no exception: IsFound just turns false, as for ChainRRN
            // below.
            sfl.DeleteByRRN("ORDLINE", 9);
            Assert.False(sfl.IsFound);

            sfl.ChainRRN("ORDLINE", 9, false);
            Assert.False(sfl.IsFound);
            sfl.Close();
            // After Close, record operations throw FileNotOpenException.
            Assert.Throws<FileNotOpenException>(() => sfl.ChainRRN("ORDLINE", 1, false));
        }

        // A data structure laid out like the order line: LINE zoned(3,0), ITEM char(6).
        private class ORDDS : IDS
        {
            public string Value = "";
            public void Load(string source) { Value = source; }
            public string Dump() { return Value; }
            public void Clear() { }
            public int Length { get { return 9; } }
            public void ObjectToParm(As400Program program, int[] indices, int dim) { }
            public void ParmToObject(As400Program program, int[] indices, int dim) { }
        }

        [Fact]
        public void WriteDeleteByFileNameAndClear()
        {
            ORDSFL sfl = loaded();
            sfl.ChainRRN("ORDLINE", 2, false);
            sfl.LINE = 4; sfl.ITEM = "FOUR";
            // Write appends after the last row rather than replacing the chained RRN 2, so FOUR
            // lands at RRN 4.
            sfl.Write("ORDLINE");
            // With a data structure the record comes from its Dump text, not from LINE and ITEM.
            sfl.Write("ORDLINE", (char[])null, new ORDDS { Value = "005FIVE  " });
            DataTable data = sfl.GetFileData();
            Assert.Equal(5, data.Rows.Count);
            Assert.Equal(("ITEM2", "FOUR", "FIVE  "), (data.Rows[1]["ITEM"], data.Rows[3]["ITEM"], data.Rows[4]["ITEM"]));
            // Index 3 flags RRN 4; the appended rows were not marked by Write, so ReadNextChanged
            // yields 4 and then 0.
            sfl.SetRecordChanged("*FILE", 3, true);
            Assert.Equal(4, sfl.ReadNextChanged("ORDLINE", 0));
            Assert.Equal(0, sfl.ReadNextChanged("ORDLINE", 0));

            // "*FILE" stands in for the format name; 5 rows - 1 = 4.
            sfl.DeleteByRRN("*FILE", 5);
            Assert.Equal(4, data.Rows.Count);

            sfl.ChainRRN("ORDLINE", 2, false);
            // ClearFileData empties the rows; afterwards RRN 1 is written afresh and flag index 0
            // maps to RRN 1.
            sfl.ClearFileData();
            sfl.LINE = 1; sfl.ITEM = "NEW1";
            sfl.WriteSubfile("ORDLINE", 1);
            sfl.SetRecordChanged("ORDLINE", 0, true);
            Assert.Equal(1, sfl.ReadNextChanged("ORDLINE", 0));
        }

        [Fact]
        public void WritingPastTheEndFillsRowsAndReplacingKeepsTheCount()
        {
            ORDSFL sfl = loaded();
            sfl.LINE = 6; sfl.ITEM = "SIX";
            // Writing RRN 6 into three rows fills RRNs 4 and 5 as well, giving 6 rows.
            sfl.WriteSubfile("ORDLINE", 6);
            Assert.Equal(6, sfl.GetFileData().Rows.Count);
            sfl.LINE = 2; sfl.ITEM = "TWO";
            // Writing an existing RRN replaces that row in place: the count stays 6 and the row
            // state is Unchanged.
            sfl.WriteSubfile("ORDLINE", 2);
            Assert.Equal(6, sfl.GetFileData().Rows.Count);
            Assert.Equal("TWO", sfl.GetFileData().Rows[1]["ITEM"]);
            Assert.Equal(DataRowState.Unchanged, sfl.GetFileData().Rows[1].RowState);

            // RRN 0 throws InvalidRRNException; the out form reports -1 as '1' instead.
            Assert.Throws<InvalidRRNException>(() => sfl.WriteSubfile("ORDLINE", 0));
            char err;
            sfl.WriteSubfile("ORDLINE", -1, out err);
            Assert.Equal('1', err);
        }
    }
}

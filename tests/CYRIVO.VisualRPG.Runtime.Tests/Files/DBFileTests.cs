/*
 * Drives the generated CUSTFILE record access against a customer file recreated in APP for each
 * test instance. Covers connecting, random and sequential reads, positioning, writes, updates and
 * deletes, status codes and the INFSR callback, data-structure buffers, query selection, level
 * checks and shared open data paths. Most tests walk one cursor, so each read continues from where
 * the previous call left it and the order of calls matters. Keyed order runs 40,10,20,30, arrival
 * order 30,10,20,40.
 */
using System;
using System.Collections.Generic;
using CYRIVO.DataGate.Client;
using CYRIVO.DataGate.Common;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Connect and close; database files.
    public class DBFileTests
    {
        private readonly Database db = Gen.Connect();
        /// <summary>
        /// The 100-position indicator array, every position '0', passed to writes and updates.
        /// </summary>
        private readonly char[] IN = new string('0', 100).ToCharArray();

        public DBFileTests()
        {
            Gen.Create(db, "APP", Gen.Customers);
        }

        /// <summary>
        /// Opens with update access and keyed order unless told otherwise, and attaches the
        /// optional INFSR delegate.
        /// </summary>
        private CUSTFILE open(AccessMode mode = AccessMode.Update, bool isKeyed = true, Action infSR = null)
        {
            CUSTFILE file = new CUSTFILE("APP/CUSTOMER", isKeyed, infSR: infSR);
            file.Open(db, mode, false, false, ServerCursors.Default);
            return file;
        }

        [Fact]
        public void ConnectAndClose()
        {
            // An unresolvable database name is recorded in InitialException rather than thrown.
            // Connect then throws, and setting Server clears the error and lets the connection
            // open. Close also clears Connection.
            Database other = new Database("NOSUCHNAME");
            Assert.Equal(dgErrorNumber.NoTCPHostNameFromDatabaseName, other.InitialException.Error);
            Assert.Throws<dgException>(() => other.Connect());
            other.Server = "ANYSERVER";
            Assert.Null(other.InitialException);
            other.Connect();
            Assert.True(other.IsOpen);
            other.Close();
            Assert.False(other.IsOpen);
            Assert.Null(other.Connection);
        }

        [Fact]
        public void RandomAccess()
        {
            CUSTFILE file = open(AccessMode.ReadOnly);
            Assert.Equal(4, file.RecCount);
            Assert.Equal("APP", file.LibraryName);

            // The key is city then number. With the true flag the chain reads without taking a
            // record lock, as the lock test below relies on. NAME comes back blank-padded to 10
            // characters. The record sits at relative record 3.
            file.ChainKey("CUSTREC", file.Key("Rome", 20), true);
            Assert.True(file.IsFound);
            Assert.Equal("Bruno     ", file.NAME);
            Assert.Equal(200m, file.BALANCE);
            Assert.Equal(3, file.RecNum);

            CUSTDS ds = new CUSTDS();
            // Passing a data structure fills it instead of the file fields. Relative record 1 is
            // customer 30.
            file.ChainRRN("CUSTREC", 1, true, ds);
            Assert.Equal(30m, ds.CUSTNO);
            Assert.Equal(300.50m, ds.BALANCE);

            // CheckKey reports whether a full key exists, so a wrong number on an existing city
            // fails.
            Assert.True(file.CheckKey("CUSTREC", file.Key("Lima", 40)));
            Assert.False(file.CheckKey("CUSTREC", file.Key("Lima", 41)));
            file.Close();
            Assert.False(file.IsOpen);
        }

        private static List<decimal> readAll(CUSTFILE file, bool previous = false)
        {
            List<decimal> numbers = new List<decimal>();
            // The first read runs before the IsEof check. The list therefore holds the records
            // from the current position to end of file, read backward when previous is true.
            for (file.ReadSeq("CUSTREC", true, previous); !file.IsEof; file.ReadSeq("CUSTREC", true, previous))
                numbers.Add(file.CUSTNO);
            return numbers;
        }

        [Fact]
        public void SequentialAccess()
        {
            CUSTFILE file = open(AccessMode.ReadOnly);
            Assert.Equal(new[] { 40m, 10m, 20m, 30m }, readAll(file));
            // Reading past the end sets the global "%eof" flag and status 11. A backward read from
            // there returns the last record, 30.
            Assert.True(GlobalFlags.GlobalFlag["%eof"]);
            Assert.Equal(11, file.StatusCode);
            file.ReadSeq("CUSTREC", true, true);
            Assert.Equal(30m, file.CUSTNO);

            // SetLL on an existing partial key sets IsEqual. Each ReadEqualKey then returns the
            // next Rome record, 20 then 30, and sets IsEof after them.
            file.SetLL("CUSTREC", file.Key("Rome"), (int)SeekMode.SetLL);
            Assert.True(file.IsEqual);
            file.ReadEqualKey("CUSTREC", file.Key("Rome"), true, false);
            Assert.Equal(20m, file.CUSTNO);
            file.ReadEqualKey("CUSTREC", file.Key("Rome"), true, false);
            Assert.Equal(30m, file.CUSTNO);
            file.ReadEqualKey("CUSTREC", file.Key("Rome"), true, false);
            Assert.True(file.IsEof);

            // SetGT positions past every Oslo record, so IsEqual is false, and a backward
            // equal-key read returns the Oslo record 10.
            file.SetGT("CUSTREC", file.Key("Oslo"), (int)SeekMode.SetGT);
            Assert.False(file.IsEqual);
            file.ReadEqualKey("CUSTREC", file.Key("Oslo"), true, true);
            Assert.Equal(10m, file.CUSTNO);

            // With these flags the range read returns 10 first and then only 20. The SetRange
            // below, with its flags, yields only 10.
            file.ReadRange("CUSTREC", file.Key("Oslo"), file.Key("Rome", 20, true), false, true, 0, true);
            Assert.Equal(10m, file.CUSTNO);
            Assert.Equal(new[] { 20m }, readAll(file));

            file.SetRange("CUSTREC", file.Key("Lima"), file.Key("Oslo", null, true), false, false, 0);
            Assert.Equal(new[] { 10m }, readAll(file));

            // The first RRN read fills the data structure with record 3, customer 20. A second
            // forward read finds no further match and sets IsEof. Reading backward finds it again,
            // then sets IsEof.
            file.SeekRRN("CUSTREC", 3, (int)SeekMode.SetLL);
            CUSTDS ds = new CUSTDS();
            file.ReadEqualRRN("CUSTREC", 3, true, false, ds);
            Assert.Equal(20m, ds.CUSTNO);
            file.ReadEqualRRN("CUSTREC", 3, true, false);
            Assert.True(file.IsEof);
            file.ReadEqualRRN("CUSTREC", 3, true, true);
            Assert.Equal(20m, file.CUSTNO);
            file.ReadEqualRRN("CUSTREC", 3, true, true);
            Assert.True(file.IsEof);

            file.SetLL("CUSTREC", file.Key("Lima"), (int)SeekMode.SetLL);
            // A key with no key parts leaves the "Li" prefix to do the matching: Lima 40 is read,
            // then IsEof. With the full key Rome,20, the prefix "1" finds nothing.
            AdgKeyTable none = file.Key("", null, true);
            none.KeyPartCount = 0;
            file.ReadEqualIncompleteKey("CUSTREC", none, "Li", true, false);
            Assert.Equal(40m, file.CUSTNO);
            file.ReadEqualIncompleteKey("CUSTREC", none, "Li", true, false);
            Assert.True(file.IsEof);
            file.SetLL("CUSTREC", file.Key("Rome", 20), (int)SeekMode.SetLL);
            file.ReadEqualIncompleteKey("CUSTREC", file.Key("Rome", 20), "1", true, false);
            Assert.True(file.IsEof);

            // Seeking an existing relative record sets IsEqual. Feod then makes the next forward
            // read hit end of file.
            file.SeekRRN("CUSTREC", 2, (int)SeekMode.SetLL);
            Assert.True(file.IsEqual);
            file.Feod("CUSTREC");
            file.ReadSeq("CUSTREC", true, false);
            Assert.True(file.IsEof);
        }

        [Fact]
        public void ArrivalSequenceAndLogicalFileOrder()
        {
            // A non-keyed open reads arrival order 30,10,20,40, while the logical file reads
            // 10,20,30,40.
            Assert.Equal(new[] { 30m, 10m, 20m, 40m }, readAll(open(AccessMode.ReadOnly, isKeyed: false)));
            Gen.Create(db, "APP", Gen.ByName);
            CUSTFILE byName = new CUSTFILE("APP/CUSTBYNAME");
            byName.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default);
            Assert.Equal(new[] { 10m, 20m, 30m, 40m }, readAll(byName));
        }

        [Fact]
        public void Maintenance()
        {
            CUSTFILE file = open();
            file.CUSTNO = 50; file.NAME = "Emil"; file.CITY = "Paris"; file.BALANCE = 5.5m;
            // The second write reuses the field values with a new number and no indicator array,
            // taking the count from 4 to 6.
            file.Write("CUSTREC", IN);
            file.CUSTNO = 51;
            file.Write("CUSTREC");
            Assert.Equal(6, file.RecCount);

            // A chain with false takes the record for update. Update rewrites every field, while
            // UpdateFlds writes only NAME, so the 999 balance is dropped and -10 stays.
            file.ChainKey("CUSTREC", file.Key("Paris", 50), false);
            file.BALANCE = 7.25m;
            file.Update("CUSTREC", IN);
            file.ChainKey("CUSTREC", file.Key("Oslo", 10), false);
            file.NAME = "Anne"; file.BALANCE = 999m;
            file.UpdateFlds("CUSTREC", new[] { "NAME" });
            file.ChainKey("CUSTREC", file.Key("Paris", 50), true);
            Assert.Equal(7.25m, file.BALANCE);
            file.ChainKey("CUSTREC", file.Key("Oslo", 10), true);
            Assert.Equal(("Anne      ", -10m), (file.NAME, file.BALANCE));

            // Deleting by key, by relative record and the current record leaves 2. The range
            // delete over every Rome record removes the rest. Deleting a missing record clears
            // IsFound without throwing.
            file.DeleteByKey("CUSTREC", file.Key("Paris", 50));
            file.DeleteByKey("CUSTREC", file.Key("Paris", 51));
            file.DeleteByRRN("CUSTREC", 4);
            file.ChainKey("CUSTREC", file.Key("Oslo", 10), false);
            file.DeleteCurrent("CUSTREC");
            Assert.Equal(2, file.RecCount);
            file.DeleteRange("CUSTREC", file.Key("Rome"), file.Key("Rome", null, true), true, 0);
            Assert.Equal(0, file.RecCount);
            file.DeleteByRRN("CUSTREC", 1);
            Assert.False(file.IsFound);
        }

        [Fact]
        public void StatusCodesAndInfsr()
        {
            int infsr = 0;
            CUSTFILE file = open(infSR: () => infsr++);

            // A missed chain sets IsFound false, "%notfound" and status 12 without an exception.
            // It does not reach INFSR, since the count is only 1 after the duplicate write below.
            file.ChainKey("CUSTREC", file.Key("Nowhere", 1), true);
            Assert.False(file.IsFound);
            Assert.True(GlobalFlags.GlobalFlag["%notfound"]);
            Assert.Equal(12, file.StatusCode);

            file.CUSTNO = 10; file.NAME = "Dup"; file.CITY = "Oslo";
            // The duplicate key surfaces as a DataGateException wrapping RecordAlreadyExist, sets
            // status 1021 and calls INFSR once. The err overload reports the same failure as '1'.
            DataGateException duplicate = Assert.Throws<DataGateException>(() => file.Write("CUSTREC", IN));
            Assert.Equal(dgErrorNumber.RecordAlreadyExist, ((dgException)duplicate.InnerException).Error);
            Assert.Equal(1021, file.StatusCode);
            Assert.Equal(1, infsr);
            char err;
            file.Write("CUSTREC", IN, out err);
            Assert.Equal('1', err);
            file.CUSTNO = 11;
            // A write with the new number 11 succeeds and resets StatusCode to 0.
            file.Write("CUSTREC", IN);
            Assert.Equal(0, file.StatusCode);

            // Update right after a write, with no record read for update, throws and sets 1221.
            Assert.Throws<DataGateException>(() => file.Update("CUSTREC", IN));
            Assert.Equal(1221, file.StatusCode);

            CUSTFILE other = open();
            // While file holds Lima 40 for update, a locking chain by other throws with 1218, but
            // a non-locking chain still reads it. After Unlock, other's locking chain succeeds.
            file.ChainKey("CUSTREC", file.Key("Lima", 40), false);
            Assert.Throws<DataGateException>(() => other.ChainKey("CUSTREC", other.Key("Lima", 40), false));
            Assert.Equal(1218, other.StatusCode);
            other.ChainKey("CUSTREC", other.Key("Lima", 40), true);
            Assert.Equal(40m, other.CUSTNO);
            file.Unlock();
            other.ChainKey("CUSTREC", other.Key("Lima", 40), false);
            Assert.True(other.IsFound);

            // Opening an already open file throws, and the exception is kept in LastException.
            Assert.Throws<FileAlreadyOpenException>(() => file.Open(db, AccessMode.Update, false, false, ServerCursors.Default));
            Assert.IsType<FileAlreadyOpenException>(file.LastException);
            file.Close();
            // After Close, reads throw FileNotOpenException with 1211, or report '1' through the
            // err overload.
            Assert.Throws<FileNotOpenException>(() => file.ReadSeq("CUSTREC", true, false));
            Assert.Equal(1211, file.StatusCode);
            file.ReadSeq("CUSTREC", true, false, out err);
            Assert.Equal('1', err);
            // The count of 4 covers failures on file only; other was opened without INFSR.
            Assert.Equal(4, infsr);
        }

        [Fact]
        public void WriteFromAndChainIntoBufferDataStructures()
        {
            CUSTFILE file = open();
            CUSTDS2 ds = new CUSTDS2 { CUSTNO = 77, NAME = "Zoe", CITY = "Kyiv", BALANCE = -12.34m };
            // Writing from one data structure and chaining into another round-trips every field,
            // with NAME and CITY blank-padded to 10 and 8 characters.
            file.Write("CUSTREC", IN, ds);
            CUSTDS2 back = new CUSTDS2();
            file.ChainKey("CUSTREC", file.Key("Kyiv", 77), true, back);
            Assert.Equal((77m, "Zoe       ", "Kyiv    ", -12.34m), (back.CUSTNO, back.NAME, back.CITY, back.BALANCE));
        }

        [Fact]
        public void InfsrReturnPoints()
        {
            // When INFSR throws with Return, the original DataGateException still reaches the
            // caller. When it throws with "*GETIN", the write throws that InfSrException, with the
            // text mapped to StarGetIn.
            CUSTFILE returning = open(infSR: () => { throw new InfSrException(InfSrReturnPoint.Return); });
            returning.CUSTNO = 10; returning.CITY = "Oslo";
            Assert.Throws<DataGateException>(() => returning.Write("CUSTREC", IN));
            CUSTFILE getin = open(infSR: () => { throw new InfSrException("*GETIN"); });
            getin.CUSTNO = 10; getin.CITY = "Oslo";
            Assert.Equal(InfSrReturnPoint.StarGetIn, Assert.Throws<InfSrException>(() => getin.Write("CUSTREC", IN)).ReturnPoint);
        }

        [Fact]
        public void InputOnlyOpenRefusesChanges()
        {
            CUSTFILE file = open(AccessMode.ReadOnly);
            file.ChainKey("CUSTREC", file.Key("Nowhere", 1), true);
            file.CUSTNO = 60; file.CITY = "Bern";
            // On a read-only open, a write fails with FileOpenedReadOnly inside the
            // DataGateException and sets status 1299.
            Assert.Equal(dgErrorNumber.FileOpenedReadOnly, ((dgException)Assert.Throws<DataGateException>(() => file.Write("CUSTREC", IN)).InnerException).Error);
            Assert.Equal(1299, file.StatusCode);
        }

        [Fact]
        public void QueryWithSelectionAndDescendingKey()
        {
            // Selecting positive balances and keying on descending balance gives 30 then 20, and
            // RecCount counts only the selected records.
            CUSTFILE file = new CUSTFILE("APP/CUSTOMER", true, "BALANCE > 0", "BALANCE *DESCEND");
            file.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default);
            Assert.Equal(new[] { 30m, 20m }, readAll(file));
            Assert.Equal(2, file.RecCount);

            CUSTFILE bad = new CUSTFILE("APP/CUSTOMER", true, "*NONE", "BALANCE *UP");
            // *NONE selection with a "*UP" key spec fails at Open with 1217, and a selection
            // naming an unknown field also fails at Open.
            Assert.Throws<QueryKeyFieldsUsageException>(() => bad.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default));
            Assert.Equal(1217, bad.StatusCode);
            CUSTFILE badSelect = new CUSTFILE("APP/CUSTOMER", true, "NOSUCH > 1", "*FILE *ASCEND");
            Assert.Throws<DataGateException>(() => badSelect.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default));
        }

        [Fact]
        public void LevelCheckAndMissingFile()
        {
            // This copy has CUST01 replaced by CUST00 in its definition. With isFormatID true,
            // opening it fails with LevelCheck, while the unchanged APP file opens.
            Gen.Create(db, "OLD", Gen.Customers.Replace("CUST01", "CUST00"));
            CUSTFILE file = new CUSTFILE("OLD/CUSTOMER", isFormatID: true);
            DataGateException level = Assert.Throws<DataGateException>(() => file.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default));
            Assert.Equal(dgErrorNumber.LevelCheck, ((dgException)level.InnerException).Error);
            new CUSTFILE("APP/CUSTOMER", isFormatID: true).Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default);

            char err;
            // A missing file opened through the err overload reports '1' rather than throwing.
            new CUSTFILE("APP/NOSUCH").Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default, out err);
            Assert.Equal('1', err);
        }

        // What the host hands a file for a shared open data path: one adapter per declared name, counted.
        private class SharedFiles : IDBFileOverrider
        {
            /// <summary>
            /// Maps each declared file name to its single shared adapter. users counts how many
            /// opens hold that adapter.
            /// </summary>
            private readonly Dictionary<string, FileAdapter> files = new Dictionary<string, FileAdapter>();
            private readonly Dictionary<string, int> users = new Dictionary<string, int>();

            /// <summary>
            /// Every file passed in is switched to share its open data path.
            /// </summary>
            public void ApplyOverrides(string fileName, DBFile file) { file.shareOpenDataPath = true; }

            /// <summary>
            /// Returns null when nothing was saved under the name, leaving the caller to open its
            /// own path. Otherwise it counts one more user before returning the shared adapter.
            /// </summary>
            public FileAdapter GetSharedFile(string fileName)
            {
                if (!files.TryGetValue(fileName, out FileAdapter adapter)) return null;
                users[fileName]++;
                return adapter;
            }

            /// <summary>
            /// Saving stores the adapter and starts its user count at 1. GetSharedFile relies on
            /// both dictionaries gaining the name together.
            /// </summary>
            public void SaveSharedFile(FileAdapter file, string dclFileName) { files[dclFileName] = file; users[dclFileName] = 1; }

            /// <summary>
            /// True only when the last user closes, telling the caller the path itself can be
            /// closed.
            /// </summary>
            public bool CloseSharedFile(string dclFileName) { return --users[dclFileName] == 0; }
        }

        [Fact]
        public void SharedOpenDataPath()
        {
            // Both files share one adapter and so one cursor: first reads 40, then second reads
            // 10. Closing second leaves the path open, and first continues with 20. A third open
            // in update mode with a different flag throws InconsistentOpenAttributesException.
            SharedFiles shared = new SharedFiles();
            CUSTFILE first = new CUSTFILE("APP/CUSTOMER") { Overrider = shared };
            CUSTFILE second = new CUSTFILE("APP/CUSTOMER") { Overrider = shared };
            first.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default);
            second.Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default);
            first.ReadSeq("CUSTREC", true, false);
            second.ReadSeq("CUSTREC", true, false);
            Assert.Equal((40m, 10m), (first.CUSTNO, second.CUSTNO));
            second.Close();
            first.ReadSeq("CUSTREC", true, false);
            Assert.Equal(20m, first.CUSTNO);

            CUSTFILE third = new CUSTFILE("APP/CUSTOMER") { Overrider = shared };
            Assert.Throws<InconsistentOpenAttributesException>(() => third.Open(db, AccessMode.Update, false, true, ServerCursors.Default));
        }
    }
}

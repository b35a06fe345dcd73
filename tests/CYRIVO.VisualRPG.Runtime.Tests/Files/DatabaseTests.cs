/*
 * Tests how a Database keeps named connection settings, how commitment control groups record
 * changes, and how an interactive connection settles its code page. Named settings are written
 * with CreateName or UpdateName, read back by constructing a Database or assigning DBName, listed
 * by GetNames and removed by DeleteName. The commitment tests open the customer file built by
 * Gen.Create from Gen.Customers, which starts with four records, so each expected count is four
 * plus the writes that survive. GUID-suffixed names keep registrations and servers from colliding
 * between tests.
 */
using System;
using System.Linq;
using CYRIVO.DataGate.Client;
using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.Providers;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Database names and settings, commitment control and the interactive connection.
    public class DatabaseTests
    {
        /// <summary>
        /// Appends a 32-digit GUID with no hyphens ("N" format), so each call yields a name no
        /// earlier call produced.
        /// </summary>
        private static string unique(string prefix) { return prefix + Guid.NewGuid().ToString("N"); }

        [Fact]
        public void RegisteredNameBringsItsSettingsBack()
        {
            string name = unique("*Public/SALES");
            // The instance is built under a throwaway name; CreateName below registers its current
            // settings under the public name.
            Database db = new Database(unique("NEW"));
            db.Server = "salesserver";
            db.User = "CLERK";
            db.Port = 8471;
            db.Label = "Sales";
            db.Text = "Sales database";
            db.PlatformAttribute = "IBMi";
            db.PoolingTimeout = 5;
            db.InitialLibraryList = new[] { "SALES", "COMMON" };
            db.SslOptions = SslOptions.Ssl;
            db.SslCertificateName = "salescert";
            db.CreateName(name);
            Assert.Equal(name, db.DBName);

            Database again = new Database(name);
            // A registered name loads without error, so InitialException stays null; an unknown
            // name leaves the failure there instead of throwing, as the last assert shows.
            Assert.Null(again.InitialException);
            Assert.Equal(("salesserver", "CLERK", 8471, "Sales", "Sales database", "IBMi", 5),
                         (again.Server, again.User, again.Port, again.Label, again.Text, again.PlatformAttribute, again.PoolingTimeout));
            Assert.Equal(new[] { "SALES", "COMMON" }, again.InitialLibraryList);
            Assert.Equal((SslOptions.Ssl, "salescert"), (again.SslOptions, again.SslCertificateName));

            // UpdateName stores the changed settings under the name this instance was loaded from,
            // so a fresh Database reads port 9000.
            again.Port = 9000;
            again.UpdateName();
            Assert.Equal(9000, new Database(name).Port);

            // The name with the "*Public/" prefix is listed by GetNames(true) but not
            // GetNames(false); the plain name in the next test shows up in GetNames(false).
            Assert.Contains(name, Database.GetNames(true));
            Assert.DoesNotContain(name, Database.GetNames(false));
            Database.DeleteName(name);
            Assert.Equal(dgErrorNumber.NoTCPHostNameFromDatabaseName, new Database(name).InitialException.Error);
        }

        [Fact]
        public void NameRulesAndTheLibraryList()
        {
            string name = unique("PRIVATE");
            Database db = new Database(unique("NEW")) { Server = unique("S") };
            db.CreateName(name);
            Assert.Contains(name, Database.GetNames(false));
            // Registering an existing name throws DataGateException with a dgException carrying
            // the error number as its inner exception, whereas UpdateName on an unknown name below
            // throws dgException directly.
            DataGateException twice = Assert.Throws<DataGateException>(() => new Database(unique("NEW")).CreateName(name));
            Assert.Equal(dgErrorNumber.DataGateNameAlreadyRegistered, ((dgException)twice.InnerException).Error);

            Database unknown = new Database(unique("UNKNOWN"));
            Assert.Throws<dgException>(() => unknown.UpdateName());
            // Assigning DBName loads the registered settings into an existing instance and clears
            // the earlier failure.
            unknown.DBName = name;
            Assert.Null(unknown.InitialException);
            Assert.Equal(db.Server, unknown.Server);

            unknown.InitialLibraryList = new[] { "APP" };
            unknown.Connect();
            Gen.Create(unknown, "APP", Gen.Customers);
            // The path has no library, so the file is found through the library list {"APP"}; the
            // four records of Gen.Customers give RecCount 4.
            CUSTFILE file = new CUSTFILE("CUSTOMER");
            file.Open(unknown, AccessMode.ReadOnly, false, false, ServerCursors.Default);
            Assert.Equal(4, file.RecCount);
        }

        /// <summary>
        /// 100 '0' characters, passed as the indicator array of each Write.
        /// </summary>
        private static char[] IN = new string('0', 100).ToCharArray();

        private static void add(CUSTFILE file, decimal custno)
        {
            file.CUSTNO = custno; file.NAME = "N" + custno; file.CITY = "Bern";
            file.Write("CUSTREC", IN);
        }

        [Fact]
        public void CommitmentControl()
        {
            Database db = Gen.Connect();
            Gen.Create(db, "APP", Gen.Customers);
            CUSTFILE file = new CUSTFILE("APP/CUSTOMER");
            // The fourth Open argument is true here; CommitmentControlRules passes false and sees
            // the write survive a rollback.
            file.Open(db, AccessMode.Update, false, true, ServerCursors.Default);

            db.StartTpm(1, "orders", "");
            add(file, 61);
            // Commit makes record 61 permanent: 4 + 1 = 5 records.
            db.Commit("batch 1");
            add(file, 62);
            file.ChainKey("CUSTREC", file.Key("Oslo", 10), false);
            file.DeleteCurrent("CUSTREC");
            // Rollback undoes both the write of 62 and the delete of Oslo 10 made since the
            // commit, so the count stays 5 and Oslo 10 is still found.
            db.Rollback();
            Assert.Equal(5, file.RecCount);
            file.ChainKey("CUSTREC", file.Key("Bern", 62), true);
            Assert.False(file.IsFound);
            file.ChainKey("CUSTREC", file.Key("Oslo", 10), true);
            Assert.True(file.IsFound);

            add(file, 63);
            // EndTpm is expected to drop the uncommitted write of 63, leaving 5; afterwards Commit
            // and Rollback throw because no transaction is running.
            db.EndTpm();
            Assert.Equal(5, file.RecCount);
            Assert.Throws<TransactionNotStartedException>(() => db.Commit(""));
            Assert.Throws<TransactionNotStartedException>(() => db.Rollback());
        }

        [Fact]
        public void CommitmentControlRules()
        {
            Database db = Gen.Connect();
            Assert.Throws<TransactionNotStartedException>(() => db.Commit(""));
            char err;
            // The out form reports the same missing-transaction error as '1' instead of throwing.
            db.Rollback(out err);
            Assert.Equal('1', err);

            Gen.Create(db, "APP", Gen.Customers);
            CUSTFILE plain = new CUSTFILE("APP/CUSTOMER");
            // Opened with the fourth argument false, the write of 70 is expected to outlive the
            // rollback: 4 + 1 = 5.
            plain.Open(db, AccessMode.Update, false, false, ServerCursors.Default);
            db.StartTpm(1, "", "");
            add(plain, 70);
            db.Rollback();
            Assert.Equal(5, plain.RecCount);
        }

        [Fact]
        public void InteractiveConnection()
        {
            Database db = new Database(unique("INTER"), VirtualTerminal.MonarchWeb, OpenAccessDspF.Create) { Server = unique("S") };
            db.Connect();
            Assert.True(db.IsOpen && db.IsInteractive);
            // With the server started, both the connection and OpenAccessRpg report code page 500.
            Assert.Equal(500, db.Connection.GetPeerAltCodePageID());
            Assert.Equal(500, db.Connection.OpenAccessRpg.CodePage);
            Assert.NotNull(db.Connection.OpenAccessRpg.ProtoLevel);

            // With ServerSupport.DoNotStart and OpenAccessDspF.Unspecified there is no code page
            // until DefaultJobCodePageID is set, so the first Connect throws and the second uses
            // 37 with no OpenAccessRpg.
            Database noServer = new Database(unique("INTER"), VirtualTerminal.MonarchWeb, OpenAccessDspF.Unspecified) { Server = "S", ServerSupport = ServerSupport.DoNotStart };
            Assert.Throws<InvalidCodePageForVirtualTerminalException>(() => noServer.Connect());
            noServer.DefaultJobCodePageID = 37;
            noServer.Connect();
            Assert.Equal(37, noServer.Connection.GetPeerAltCodePageID());
            Assert.Null(noServer.Connection.OpenAccessRpg);

            // The cast value 7 is expected to be rejected at Connect, not when the constructor
            // runs.
            Database odd = new Database(unique("INTER"), (VirtualTerminal)7, OpenAccessDspF.Unspecified) { Server = "S" };
            Assert.Throws<InvalidVirtualTerminalException>(() => odd.Connect());
        }
    }
}

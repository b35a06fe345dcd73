/*
 * Runs the database administration calls on a connection from Gen: directories, members, files,
 * library-list resolution, logical files tied to a base file, and copying files to another
 * database. xUnit builds a new instance per test, so the constructor recreates the four-record
 * customer file in APP before each one. The names helper returns a file's customer numbers in the
 * order it reads them.
 */
using System;
using System.Collections.Generic;
using CYRIVO.DataGate.Client;
using CYRIVO.DataGate.Common;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Database administration; copying files and logical files.
    public class AdministrationTests
    {
        private readonly Database db = Gen.Connect();

        public AdministrationTests()
        {
            Gen.Create(db, "APP", Gen.Customers);
        }

        /// <summary>
        /// The first ReadSeq runs before the IsEof check, so an empty file returns an empty list.
        /// </summary>
        private static List<decimal> names(Database database, string path)
        {
            CUSTFILE file = new CUSTFILE(path);
            file.Open(database, AccessMode.ReadOnly, false, false, ServerCursors.Default);
            List<decimal> numbers = new List<decimal>();
            for (file.ReadSeq("CUSTREC", true, false); !file.IsEof; file.ReadSeq("CUSTREC", true, false)) numbers.Add(file.CUSTNO);
            return numbers;
        }

        [Fact]
        public void DirectoriesMembersFilesAndLibraryList()
        {
            db.CreateDirectory("ARCHIVE");
            // This copy turns the key's unique attribute off before the member steps below.
            Gen.Create(db, "ARCHIVE", Gen.Customers.Replace("unique='true'", "unique='false'"));
            // A new member starts empty, initializing adds 3 records, renaming keeps them, and
            // clearing empties them. ClearMember without a member name then clears the file's
            // remaining member.
            db.AddMember("ARCHIVE/CUSTOMER", "Y2025");
            Assert.Equal(0, Gen.Count(db, "ARCHIVE/CUSTOMER", "Y2025"));
            db.InitializeMember("ARCHIVE/CUSTOMER", "Y2025", 3);
            Assert.Equal(3, Gen.Count(db, "ARCHIVE/CUSTOMER", "Y2025"));
            db.RenameMember("ARCHIVE/CUSTOMER", "Y2025", "OLD");
            Assert.Equal(3, Gen.Count(db, "ARCHIVE/CUSTOMER", "OLD"));
            db.ClearMember("ARCHIVE/CUSTOMER", "OLD");
            Assert.Equal(0, Gen.Count(db, "ARCHIVE/CUSTOMER", "OLD"));
            db.RemoveMember("ARCHIVE/CUSTOMER", "OLD");
            db.ClearMember("ARCHIVE/CUSTOMER");
            Assert.Equal(0, Gen.Count(db, "ARCHIVE/CUSTOMER"));

            // With ARCHIVE as the only library, an unqualified name and "*LIBL/" both resolve to
            // ARCHIVE's empty file rather than APP's four records.
            db.CurrentUserLibl = new[] { "ARCHIVE" };
            Assert.Equal(0, Gen.Count(db, "CUSTOMER"));
            Assert.Equal(0, Gen.Count(db, "*LIBL/CUSTOMER"));

            db.RenameFile("ARCHIVE/CUSTOMER", "CUSTOLD");
            Assert.Equal(0, Gen.Count(db, "ARCHIVE/CUSTOLD"));
            db.DeleteFile("ARCHIVE/CUSTOLD");
            db.RemoveDirectory("ARCHIVE");
            char err;
            // After the file and directory are gone, the err overload of Open reports '1' instead
            // of throwing.
            new CUSTFILE("ARCHIVE/CUSTOLD").Open(db, AccessMode.ReadOnly, false, false, ServerCursors.Default, out err);
            Assert.Equal('1', err);
        }

        [Fact]
        public void AdministrationErrors()
        {
            // Each failing call throws a dgException with a specific error number, such as
            // removing a directory that still holds a file. Counting through an unqualified name
            // with no library list set surfaces as a DataGateException.
            Assert.Equal(dgErrorNumber.NoSuchFileObject, Assert.Throws<dgException>(() => db.DeleteFile("APP/NOSUCH")).Error);
            Assert.Equal(dgErrorNumber.NoSuchFileObject, Assert.Throws<dgException>(() => db.RemoveMember("APP/CUSTOMER", "NOSUCH")).Error);
            Assert.Equal(dgErrorNumber.ObjectAlreadyExists, Assert.Throws<dgException>(() => db.CreateDirectory("APP")).Error);
            Assert.Equal(dgErrorNumber.ObjectAlreadyExists, Assert.Throws<dgException>(() => db.AddMember("APP/CUSTOMER", "CUSTOMER")).Error);
            Assert.Equal(dgErrorNumber.ObjectAlreadyExists, Assert.Throws<dgException>(() => Gen.Create(db, "APP", Gen.Customers, XmlOptions.Definition)).Error);
            Assert.Equal(dgErrorNumber.DirectoryNotEmpty, Assert.Throws<dgException>(() => db.RemoveDirectory("APP")).Error);
            Assert.Throws<DataGateException>(() => Gen.Count(db, "CUSTOMER"));

            // A Database that was never connected refuses administration, library-list changes and
            // serving as a copy target.
            Database closed = new Database("CLOSED") { Server = "S" };
            Assert.Throws<RequiredOpenConnectionException>(() => closed.CreateDirectory("X"));
            Assert.Throws<RequiredOpenConnectionException>(() => closed.CurrentUserLibl = new[] { "X" });
            Assert.Throws<RequiredOpenConnectionException>(() => db.CopyFileToDb("APP/CUSTOMER", closed, "X", true));
        }

        [Fact]
        public void LogicalFilesFollowTheirBaseFile()
        {
            // Once the logical file exists, the base file cannot be deleted. After the base file
            // is renamed, the logical file still reads in name order 10,20,30,40. Only after the
            // logical file is deleted can the base file go.
            Gen.Create(db, "APP", Gen.ByName);
            Assert.Equal(dgErrorNumber.FileHasDependents, Assert.Throws<dgException>(() => db.DeleteFile("APP/CUSTOMER")).Error);
            Assert.Equal(dgErrorNumber.NoSuchFileObject, Assert.Throws<dgException>(() => db.ClearMember("APP/CUSTBYNAME", "NOSUCH")).Error);
            Assert.Equal(4, Gen.Count(db, "APP/CUSTOMER"));
            db.RenameFile("APP/CUSTOMER", "CUSTMAST");
            Assert.Equal(new[] { 10m, 20m, 30m, 40m }, names(db, "APP/CUSTBYNAME"));
            db.DeleteFile("APP/CUSTBYNAME");
            db.DeleteFile("APP/CUSTMAST");
        }

        [Fact]
        public void CopyFilesToAnotherDatabase()
        {
            Database target = Gen.Connect();
            // With true, the records come along in the same 40,10,20,30 read order as the source.
            // With false, only an empty file is created.
            db.CopyFileToDb("APP/CUSTOMER", target, "COPY", true);
            Assert.Equal(new[] { 40m, 10m, 20m, 30m }, names(target, "COPY/CUSTOMER"));
            db.CopyFileToDb("APP/CUSTOMER", target, "EMPTY", false);
            Assert.Equal(0, Gen.Count(target, "EMPTY/CUSTOMER"));

            Gen.Create(db, "APP", Gen.ByName);
            // Copying the logical file to a library that lacks its base file also brings the base
            // file over, with its 4 records, under APP.
            db.CopyLogicalFileToDb("APP/CUSTBYNAME", target, "VIEWS", false, true);
            Assert.Equal(new[] { 10m, 20m, 30m, 40m }, names(target, "VIEWS/CUSTBYNAME"));
            Assert.Equal(4, Gen.Count(target, "APP/CUSTOMER"));
        }

        [Fact]
        public void LogicalCopyRules()
        {
            Database target = Gen.Connect();
            Gen.Create(db, "APP", Gen.ByName);
            // The target already holds an empty APP/CUSTOMER from the definition-only create, so a
            // logical copy without data reads nothing. Copying again with the fourth argument true
            // brings the 4 records.
            Gen.Create(target, "APP", Gen.Customers, XmlOptions.Definition | XmlOptions.CreateLibraries);

            db.CopyLogicalFileToDb("APP/CUSTBYNAME", target, "VIEWS", false, true);
            Assert.Empty(names(target, "VIEWS/CUSTBYNAME"));
            target.DeleteFile("VIEWS/CUSTBYNAME");
            db.CopyLogicalFileToDb("APP/CUSTBYNAME", target, "VIEWS", true, true);
            Assert.Equal(4, names(target, "VIEWS/CUSTBYNAME").Count);

            // Copying into the same database is accepted, both into APP and into OTHER, where the
            // logical file reads in name order.
            db.CopyLogicalFileToDb("APP/CUSTBYNAME", db, "APP", false, true);
            db.CopyLogicalFileToDb("APP/CUSTBYNAME", db, "OTHER", false, true);
            Assert.Equal(new[] { 10m, 20m, 30m, 40m }, names(db, "OTHER/CUSTBYNAME"));
            Database sameServer = Gen.Connect(db.Server);
            // A copy to another connection on the same server, with data, leaves the source base
            // file at 4 records.
            db.CopyLogicalFileToDb("APP/CUSTBYNAME", sameServer, "MORE", true, true);
            Assert.Equal(4, Gen.Count(db, "APP/CUSTOMER"));
            Assert.Equal(4, names(sameServer, "MORE/CUSTBYNAME").Count);
            // CUSTOMER is not a logical file, and copying it as one throws ArgumentException.
            Assert.Throws<ArgumentException>(() => db.CopyLogicalFileToDb("APP/CUSTOMER", target, "VIEWS", false, false));
        }
    }
}

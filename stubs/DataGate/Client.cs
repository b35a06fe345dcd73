// Stand-in for the DataGate client (CYRIVO.DataGate.Client): the connection to the in-process store of
// Store.cs, commitment control and the database objects (directories, members, files, library list).
// The maker's library and its server cannot be had.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.DataLink;
using CYRIVO.DataGate.Providers;

namespace CYRIVO.DataGate.Client
{
    public interface IAdgTransaction : IDisposable
    {
        void Commit(string boundary);
        void Rollback();
    }

    /// <summary>
    /// A connection to the in-process store named by the source profile's Server. The stand-in is no sign-in
    /// service: it accepts the user and password it is given.
    /// </summary>
    public class AdgConnection : IDisposable
    {
        internal readonly Store Store;
        internal readonly SourceProfile Profile;
        internal readonly IExchange5250 Exchange;
        internal string[] CurrentUserLibraries = new string[0];
        internal Transaction Transaction;
        internal readonly List<FileAdapter> Reports = new List<FileAdapter>();

        public AdgConnection(SourceProfile sp) : this(sp, null) { }

        public AdgConnection(SourceProfile sp, IExchange5250 exchange)
        {
            Profile = sp.Copy();
            Exchange = exchange;
            Store = Store.ForServer(Profile.Server);
        }

        public AdgConnectionState State { get; private set; }
        public OpenAccessRpg OpenAccessRpg { get; set; }
        public string TerminalDeviceName { get; set; }

        /// <summary>The initial library list, then the current user libraries.</summary>
        internal IEnumerable<string> LibraryList
        {
            get { return (Profile.InitialLibraryList ?? new string[0]).Concat(CurrentUserLibraries); }
        }

        /// <summary>
        /// In this stub Open only sets State and ignores the options, because the store was already
        /// picked in the constructor; the client it imitates opens the connection to its database
        /// server here.
        /// </summary>
        public void Open(OpenOptions options) { State = AdgConnectionState.Open; }

        public void Close()
        {
            if (Transaction != null) Transaction.Dispose();
            foreach (FileAdapter report in Reports.ToArray()) report.Close(); // finishes the reports opened on it
            State = AdgConnectionState.Closed;
        }

        public void Dispose() { Close(); }

        /// <summary>The protocol level of the peer (the IBM i host, which the stand-in has not: level 0).</summary>
        public ProtoLevel GetPeerVersion() { return new ProtoLevel(); }

        /// <summary>The alternative code page of the interactive job: the exchange's.</summary>
        public int GetPeerAltCodePageID() { return Exchange?.CodePage ?? 0; }

        public IAdgTransaction BeginAutoTransaction(TransactionLevel level, string text, string extraParms)
        {
            if (Transaction != null) Transaction.Dispose();
            return Transaction = new Transaction(this);
        }
    }

    /// <summary>Commitment control: changes made through files opened under it are undone by Rollback back to the last Commit.</summary>
    internal class Transaction : IAdgTransaction
    {
        private readonly AdgConnection connection;
        private readonly List<Action> undo = new List<Action>();

        public Transaction(AdgConnection connection) { this.connection = connection; }

        public void Log(Action undoChange) { undo.Add(undoChange); }

        public void Commit(string boundary)
        {
            lock (connection.Store) undo.Clear();
        }

        public void Rollback()
        {
            lock (connection.Store)
            {
                for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
                undo.Clear();
            }
        }

        /// <summary>Ends commitment control, dropping what was not committed.</summary>
        public void Dispose()
        {
            Rollback();
            if (connection.Transaction == this) connection.Transaction = null;
        }
    }

    public class OpenAttributes
    {
        public string[] FormatIDs { get; set; }
        public ShareTypes ShareTypes { get; set; }
        public ServerCursors ServerCursor { get; set; }
        public int BlockingFactor { get; set; }
        public FileLocks FileLocks { get; set; }
        public int WaitForRecord { get; set; }
    }

    public interface IDirectory : IDisposable
    {
        void Create();
        void Remove();
    }

    public interface IMember : IDisposable
    {
        void Create();
        void Clear();
        void Initialize(InitMemberOptions options, int recordCount);
        void Remove();
        void Rename(string newName);
    }

    public interface IFileObject : IDisposable
    {
        IEnumerable<string> BaseObjects { get; }
        AdgSubTypes AdgSubType { get; }
        void Remove();
        void Rename(string newName);
        void WriteXml(XmlWriter writer, XmlOptions options);
    }

    public interface ILibraryList
    {
        string[] CurrentUserLibraries { get; set; }
    }

    public static class AdgFactory
    {
        public static IDirectory NewDirectory(AdgConnection connection, string name) { return new DirectoryObject(connection, name); }

        /// <summary>A member named as FILE/MEMBER or LIB/FILE/MEMBER.</summary>
        public static IMember NewMember(AdgConnection connection, string path) { return new MemberObject(connection, path); }

        public static IFileObject NewFile(AdgConnection connection, string path) { return new FileObject(connection, path); }

        public static ILibraryList NewLibraryList(AdgConnection connection) { return new LibraryList(connection); }

        /// <summary>Creates a file in the directory from the XML that IFileObject.WriteXml writes (with its records when options hold Data).</summary>
        public static void ReadXml(AdgConnection connection, string directory, AdgObjectTypes type, XmlReader reader, XmlOptions options)
        {
            Store store = connection.Store;
            lock (store)
            {
                if (!store.Libraries.TryGetValue(directory ?? "", out Library library))
                {
                    if ((options & XmlOptions.CreateLibraries) == 0) throw Store.NotFound("Library " + directory);
                    store.Libraries[directory] = library = new Library { Name = directory };
                }
                FileDef file = FileDef.ReadXml(store, library, reader, options);
                if (library.Files.ContainsKey(file.Name) && (options & XmlOptions.Replace) == 0)
                    throw new dgException(dgErrorNumber.ObjectAlreadyExists, "File " + library.Name + "/" + file.Name + " already exists");
                library.Files[file.Name] = file;
            }
        }

        private class DirectoryObject : IDirectory
        {
            private readonly Store store;
            private readonly string name;

            public DirectoryObject(AdgConnection connection, string name) { store = connection.Store; this.name = name; }

            public void Create()
            {
                lock (store)
                {
                    if (store.Libraries.ContainsKey(name)) throw new dgException(dgErrorNumber.ObjectAlreadyExists, "Library " + name + " already exists");
                    store.Libraries[name] = new Library { Name = name };
                }
            }

            public void Remove()
            {
                lock (store)
                {
                    if (store.GetLibrary(name).Files.Count > 0) throw new dgException(dgErrorNumber.DirectoryNotEmpty, "Library " + name + " still holds files");
                    store.Libraries.Remove(name);
                }
            }

            public void Dispose() { }
        }

        private class MemberObject : IMember
        {
            private readonly AdgConnection connection;
            private readonly string filePath, name;

            public MemberObject(AdgConnection connection, string path)
            {
                this.connection = connection;
                string[] parts = Store.SplitPath(path);
                name = parts[parts.Length - 1];
                filePath = string.Join("/", parts.Take(parts.Length - 1));
            }

            private FileDef file { get { return connection.Store.FindFile(filePath, connection.LibraryList); } }

            private Member member { get { return file.GetMember(connection.Store, name); } }

            public void Create()
            {
                lock (connection.Store)
                {
                    FileDef f = file;
                    if (f.Logical) throw new dgException(dgErrorNumber.ObjectAlreadyExists, "Members of logical file " + f.Path + " are its base file's");
                    if (f.OwnMembers.Any(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) throw new dgException(dgErrorNumber.ObjectAlreadyExists, "Member " + name + " already exists");
                    f.OwnMembers.Add(new Member { Name = name });
                }
            }

            public void Clear()
            {
                lock (connection.Store) member.Records.Clear();
            }

            /// <summary>Clears the member, then adds recordCount records holding each field's default value.</summary>
            public void Initialize(InitMemberOptions options, int recordCount)
            {
                lock (connection.Store)
                {
                    Member m = member;
                    if (options == InitMemberOptions.ClearMember) m.Records.Clear();
                    for (int i = 0; i < recordCount; i++) m.Records.Add(file.NewRecord(connection.Store));
                }
            }

            public void Remove()
            {
                lock (connection.Store) file.OwnMembers.Remove(member);
            }

            public void Rename(string newName)
            {
                lock (connection.Store)
                {
                    Member m = member;
                    if (file.OwnMembers.Any(o => o != m && o.Name.Equals(newName, StringComparison.OrdinalIgnoreCase))) throw new dgException(dgErrorNumber.ObjectAlreadyExists, "Member " + newName + " already exists");
                    m.Name = newName;
                }
            }

            public void Dispose() { }
        }

        private class FileObject : IFileObject
        {
            private readonly AdgConnection connection;
            private readonly string path;

            public FileObject(AdgConnection connection, string path) { this.connection = connection; this.path = path; }

            private FileDef file { get { lock (connection.Store) return connection.Store.FindFile(path, connection.LibraryList); } }

            public IEnumerable<string> BaseObjects
            {
                get { FileDef f = file; return f.Logical ? new[] { f.Base(connection.Store).Path } : new string[0]; }
            }

            public AdgSubTypes AdgSubType { get { return file.Logical ? AdgSubTypes.LogicalFile : AdgSubTypes.PhysicalFile; } }

            public void Remove()
            {
                lock (connection.Store)
                {
                    FileDef f = file;
                    if (connection.Store.LogicalFilesOver(f).Count > 0) throw new dgException(dgErrorNumber.FileHasDependents, "File " + f.Path + " has dependent logical files");
                    f.Library.Files.Remove(f.Name);
                }
            }

            public void Rename(string newName)
            {
                lock (connection.Store)
                {
                    FileDef f = file;
                    if (f.Library.Files.ContainsKey(newName)) throw new dgException(dgErrorNumber.ObjectAlreadyExists, "File " + f.Library.Name + "/" + newName + " already exists");
                    List<FileDef> logicals = connection.Store.LogicalFilesOver(f);
                    f.Library.Files.Remove(f.Name);
                    f.Name = newName;
                    f.Library.Files[newName] = f;
                    foreach (FileDef logical in logicals) logical.BasePath = f.Path;
                }
            }

            public void WriteXml(XmlWriter writer, XmlOptions options)
            {
                lock (connection.Store) file.WriteXml(connection.Store, writer, options);
            }

            public void Dispose() { }
        }

        private class LibraryList : ILibraryList
        {
            private readonly AdgConnection connection;

            public LibraryList(AdgConnection connection) { this.connection = connection; }

            public string[] CurrentUserLibraries
            {
                get { return connection.CurrentUserLibraries; }
                set { connection.CurrentUserLibraries = value ?? new string[0]; }
            }
        }
    }

    public enum PaperOrientation { Portrait = 0, Landscape }

    public enum PrintTrueType { Default = 0 }

    public class PrintDevAttr
    {
        public string PrinterName { get; set; }
        public PaperOrientation Orientation { get; set; }
        public System.Drawing.Printing.PaperKind Size { get; set; }
        public System.Drawing.Printing.PaperSourceKind DefaultSource { get; set; }
        public int Length { get; set; }
        public int Width { get; set; }
        public int Scale { get; set; }
        public int Copies { get; set; }
        public System.Drawing.Printing.PrinterResolutionKind Quality { get; set; }
        public bool Color { get; set; }
        public System.Drawing.Printing.Duplex Duplex { get; set; }
        public int YResolution { get; set; }
        public PrintTrueType TTOption { get; set; }
        public bool Collate { get; set; }
        public string FormName { get; set; }
    }

    public class PrintFileOpenAttr : OpenAttributes
    {
        public PrintDevAttr DevAttr { get; set; }
        public bool Prompt { get; set; }
        public string DocumentName { get; set; }
        public string PrintToFileName { get; set; }
        public string FormType { get; set; }
        public bool SaveAfter { get; set; }
        public string UserData { get; set; }
        public bool ProcessMacros { get; set; }
    }
}

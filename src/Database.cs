/*
 * Wraps one named DataGate database. The name is parsed into a source profile, which is held in
 * serialized form, and each connection setting is read or written by deserializing a fresh
 * SourceProfile. Connect and Open build an AdgConnection, which is interactive through a 5250
 * exchange for MonarchWeb or plain otherwise. They may attach an Open Access RPG handler and then
 * open the connection, and Close resets that state. Commit, Rollback and EndTpm need a transaction
 * started by StartTpm. The file, member and directory operations need a non-null connection, and
 * file copies travel through a temporary XML file. Each `out char err` overload reports '0' on
 * success and '1' on any exception.
 */
#region Directives.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
using CYRIVO.DataGate.Client;
using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.Providers;
using System.ComponentModel;
using System.IO;

#endregion

namespace CYRIVO.VisualRPG.Runtime
{
    ///<summary>Provides the connection to all database file resources</summary>
    public class Database
    {
        #region Fields.

        /// <summary>
        /// The database name last given to the constructor, the DBName setter or CreateName; the
        /// profile settings can later be changed without touching it.
        /// </summary>
        private string databaseNameId;
        /// <summary>
        /// Serialized snapshot of the connection settings; readers deserialize a new SourceProfile
        /// from it, and writers replace it with a fresh snapshot.
        /// </summary>
        private UserSerializedSourceProfile sourceProfile;
        /// <summary>
        /// Null until Connect succeeds; set back to null by Close and by a failed Connect.
        /// </summary>
        private AdgConnection connection;
        /// <summary>
        /// Set by StartTpm and cleared only by EndTpm; Commit and Rollback keep using the same
        /// transaction.
        /// </summary>
        private IAdgTransaction transaction;

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected dgException initialException;

        /// <summary>
        /// Backing field for IsOpen.
        /// </summary>
        private bool isOpen;

        #endregion

        #region Internal Stuff.

        // For use in Factory() implementation.
        internal static I400Factory the400Factory = new Default400Factory();

        #endregion

        #region IsInteractive Property.

        /// <summary>Returns value indicating whether this Database is interactive or not</summary>
        ///<exclude/>
        public bool IsInteractive { get; private set; }

        #endregion

        #region VirtualTerminal property.

        /// <summary>Returns the virtual terminal used by this Database</summary>
        public VirtualTerminal VirtualTerminal { get; private set; }

        #endregion

        #region DefaultJobCodePageID property.

        /// <summary>Default alternative codepage for 5250 (blanks when not yet set) - Required for interactive</summary>
        public int DefaultJobCodePageID { get; set; }

        #endregion

        #region ServerSupport property.

        /// <summary>Specifies when IBM i host server will be started.</summary>
        public ServerSupport ServerSupport { get; set; }

        #endregion

        #region TerminalDeviceName property.

        /// <summary>
        /// Name of the terminal device used for the connection
        /// </summary>
        public string TerminalDeviceName { get; set; }

        #endregion

        #region OpenAccessDspF property.

        /// <summary>
        /// Fixed at construction; Connect attaches an Open Access RPG handler only when this is
        /// Create or Replace.
        /// </summary>
        private OpenAccessDspF openAccessDspF { get; set; }

        #endregion

        #region IsOpen property.

        /// <summary>
        /// Becomes true only at the end of a successful Connect. It stays false after the tolerated
        /// DoNotStart case, so callers must check it rather than assume Connect opened anything.
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
            private set { isOpen = value; }
        }

        #endregion

        #region InitialException property.

        /// <summary>Returns any exception thrown during Database initialization.  Value is null if no exception occurred.</summary>
        public dgException InitialException { get { return initialException; } }

        #endregion

        #region Connection Property.

        ///<exclude/>
        public AdgConnection Connection { [EditorBrowsable(EditorBrowsableState.Never)] get { return connection; } }

        #endregion

        #region DBName property.

        /// <summary>
        /// Name of the database
        /// </summary>
        /// <remarks>
        /// While the DBName property can also be set, a more common technique is to instantiate with DBName as the constructor argument.
        /// </remarks>
        public string DBName
        {
            get { return databaseNameId; }
            // Mirrors the constructor. A name with no TCP host is accepted: the error is kept in
            // initialException, an empty profile is used, and Connect rethrows that error later.
            // Any other parse error is thrown here, and name and profile stay unchanged.
            set
            {
                SourceProfile newSp;
                try
                {
                    initialException = null;  // We're going to try this DBName, so reset any exceptions set from a prior DBName.
                    newSp = DatabaseName.ToSourceProfile(value);
                }
                catch (dgException x)
                {
                    initialException = x;
                    // Only the missing-host case is tolerated. A name can therefore be assigned
                    // before it resolves and filled in through Server and the other setters.
                    if (x.Error != dgErrorNumber.NoTCPHostNameFromDatabaseName)
                        throw initialException;
                    newSp = new SourceProfile();
                }

                // The temporary profile is disposed once serialized; only the snapshot is kept.
                using (newSp)
                    sourceProfile = new UserSerializedSourceProfile(newSp);

                // Assigned last, so a name that failed to parse never replaces the current one.
                databaseNameId = value;
            }
        }

        #endregion

        #region GetSpProp/SetSpProp methods.

        /// <summary>
        /// Each read deserializes a new SourceProfile, applies the getter and disposes the profile,
        /// so every property get costs one deserialization.
        /// </summary>
        private T GetSpProp<T>(Func<SourceProfile, T> getter)
        {
            using (SourceProfile sp = sourceProfile.GetNew())
                return getter(sp);
        }

        /// <summary>
        /// Read-modify-write: the setter runs on a fresh copy, and that copy is re-serialized into
        /// the field before it is disposed. Without the reassignment the change would be lost with
        /// the temporary profile.
        /// </summary>
        private void SetSpProp(Action<SourceProfile> setter)
        {
            using (SourceProfile sp = sourceProfile.GetNew())
            {
                setter(sp);
                sourceProfile = new UserSerializedSourceProfile(sp);
            }
        }

        #endregion

        #region Properties that get and set information within the DBNameId.

        public string PlatformAttribute { get { return GetSpProp(sp => sp.PlatformAttribute); } set { SetSpProp(sp => sp.PlatformAttribute = value); } }
        /// <summary>
        /// Only this setter clears initialException, so supplying a server can make a name that
        /// lacked a host connectable again.
        /// </summary>
        public string Server { get { return GetSpProp(sp => sp.Server); } set { initialException = null; SetSpProp(sp => sp.Server = value); } }
        public string Label { get { return GetSpProp(sp => sp.Label); } set { SetSpProp(sp => sp.Label = value); } }
        /// <summary>
        /// The value is narrowed to byte. In the default unchecked context, values above 255 wrap;
        /// for example 300 is stored as 44.
        /// </summary>
        public int PoolingTimeout { get { return GetSpProp(sp => sp.PoolingTimeout); } set { SetSpProp(sp => sp.PoolingTimeout = (byte)value); } }
        public int Port { get { return GetSpProp(sp => sp.Port); } set { SetSpProp(sp => sp.Port = value); } }
        /// <summary>
        /// Reads null when the credential is not a UserPasswordCredential. In that case the setter
        /// changes nothing but still re-serializes the profile.
        /// </summary>
        public string User { get { return GetSpProp(sp => sp.Credential is UserPasswordCredential upc ? upc.User : null); } set { SetSpProp(sp => { if (sp.Credential is UserPasswordCredential upc) upc.User = value; }); } }
        /// <summary>
        /// Getter copies the list into a new array; the setter passes the array through as the
        /// enumerable.
        /// </summary>
        [Obsolete("Please use InitialLibraryList property instead.")] public string[] InitialLibl { get { return InitialLibraryList.ToArray(); } set { InitialLibraryList = value; } }
        public IEnumerable<string> InitialLibraryList { get { return GetSpProp(sp => sp.InitialLibraryList); } set { SetSpProp(sp => sp.InitialLibraryList = value); } }
        public string Text { get { return GetSpProp(sp => sp.Text); } set { SetSpProp(sp => sp.Text = value); } }

        /// <summary>
        /// User's password.
        /// </summary>
        /// <remarks>
        /// Be advised that there are special considerations when setting password.
        /// See any published remarks regarding P2.SetPassword in the CYRIVO.DataGate.Providers namespace.
        /// </remarks>
        [Obsolete("Use of this property increases the risk of exposing user credential secrets in your application. Consider using SecurePassword property instead.")]
        public string Password { set { SetSpProp(sp => sp.Password = value); } }
        /// <summary>
        /// Write-only. The password is stored only when the credential is a UserPasswordCredential;
        /// otherwise it is silently ignored.
        /// </summary>
        public SecureString SecurePassword { set { SetSpProp(sp => { if (sp.Credential is UserPasswordCredential upc) upc.Password = value; }); } }
        public SslOptions SslOptions { get { return GetSpProp(sp => sp.SslOptions); } set { SetSpProp(sp => sp.SslOptions = value); } }
        public string SslCertificateName { get { return GetSpProp(sp => sp.SslCertificateName); } set { SetSpProp(sp => sp.SslCertificateName = value); } }

        #endregion

        #region Constructors.


        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Database(string dbName) : this(dbName, VirtualTerminal.None, OpenAccessDspF.Unspecified) { }

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Database(string dbName, VirtualTerminal virtualTerminal, OpenAccessDspF openAccessDspF)
        {
            // Same parsing rule as the DBName setter: a missing TCP host is deferred to Connect,
            // and any other parse error aborts construction.
            SourceProfile sp;
            try
            {
                sp = DatabaseName.ToSourceProfile(dbName);
            }
            catch (dgException x)
            {
                initialException = x;
                if (x.Error != dgErrorNumber.NoTCPHostNameFromDatabaseName)
                    throw initialException;
                sp = new SourceProfile();
            }
            // The parsed profile is disposed after serialization.
            using (sp)
                sourceProfile = new UserSerializedSourceProfile(sp);

            databaseNameId = dbName;
            // Any terminal other than None marks the database interactive, although Connect
            // accepts only MonarchWeb.
            IsInteractive = virtualTerminal != VirtualTerminal.None;
            VirtualTerminal = virtualTerminal;
            this.openAccessDspF = openAccessDspF;
            // With the default Start mode, Connect ignores DefaultJobCodePageID. A code page is
            // required only for the other ServerSupport modes.
            ServerSupport = ServerSupport.Start;
            DefaultJobCodePageID = 0;
            IsOpen = false;
        }

        #endregion

        #region Public Methods.

        #region Close.

        /// <summary>Closes the DataGate connection.</summary>
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Close()
        {
            // Does nothing when there is neither a connection nor an open flag, so calling Close
            // twice is harmless.
            if (connection == null && !IsOpen) return;

            // The finally block resets state even if closing fails; the exception still reaches
            // the caller, or becomes '1' in the out overload.
            try
            {
                connection.Close();
            }
            finally
            {
                connection = null;
                IsOpen = false;
            }
        }

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Close(out char err)
        {
            // Any exception is mapped to '1' and discarded, not only DataGate errors.
            try { this.Close(); err = '0'; }
            catch { err = '1'; }
        }

        #endregion

        #region Commit.

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Commit(string boundary)
        {
            // Requires StartTpm first. The transaction stays active afterwards, so several commits
            // can follow.
            if (transaction != null)
                transaction.Commit(boundary);
            else
                throw new TransactionNotStartedException();
        }

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Commit(string boundary, out char err)
        {
            // Same '0'/'1' mapping as the other out overloads.
            try { this.Commit(boundary); err = '0'; }
            catch { err = '1'; }
        }

        #endregion

        #region Connect.

        /// <summary>
        /// Open connection - Throws an exception if we can't connect.
        /// </summary>
        /// <remarks>
        /// Once a connection has been opened, it remains open until Close() is called.<br/>
        /// In other words, this method does not also connect and disconnect a connection.<br/>
        /// Note that more traditional RPG calls OPEN (not Connect) to open a database connection.
        /// </remarks>
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Connect()
        {
            // A deferred initialization error, such as a name with no TCP host, is rethrown on
            // every call. This continues until DBName is reassigned or Server is set.
            if (initialException != null)
                throw initialException;

            // If already connected, don't reconnect.
            if (IsOpen && connection != null) return;

            #region Create AdgConnection as interactive or non-interactive.

            // Stays None except on the interactive path when ServerSupport is not Start.
            OpenOptions openOptions = OpenOptions.None;

            if (IsInteractive)
            {
                // MonarchWeb is the only interactive terminal Connect can build; any other
                // non-None value throws InvalidVirtualTerminalException.
                if (VirtualTerminal == VirtualTerminal.MonarchWeb)
                {
                    IExchange5250 exchange;

                    // In Start mode the exchange is created with its flag true, and openOptions
                    // remains None.
                    if (ServerSupport == ServerSupport.Start)
                    {
                        exchange = the400Factory.GetExchange5250(500, true);
                    }
                    else
                    {
                        // DoNotStart and StartIfUnlimitedUser map to matching open options; any
                        // other value leaves None.
                        if (ServerSupport == ServerSupport.DoNotStart) 
                            openOptions = OpenOptions.DoNotStart;
                        else if (ServerSupport == ServerSupport.StartIfUnlimitedUser)
                            openOptions = OpenOptions.StartIfUnlimitedUser;

                        // Zero is the constructor default, so a non-Start mode fails here unless
                        // the caller set a code page first.
                        if (DefaultJobCodePageID == 0)  // Either not supported server side, or user has not set this property.
                            throw new InvalidCodePageForVirtualTerminalException();

                        exchange = the400Factory.GetExchange5250(DefaultJobCodePageID, false);
                    }

                    // A fresh profile copy is used to construct the connection and is disposed
                    // right after.
                    using (SourceProfile sp = sourceProfile.GetNew())
                        connection = new AdgConnection(sp, exchange);
                }
                else
                    throw new InvalidVirtualTerminalException(VirtualTerminal);
            }
            else
            {
                using (SourceProfile sp = sourceProfile.GetNew())
                    connection = new AdgConnection(sp);
            }

            #endregion

            #region Optionally set OpenAccessRpgHandler.

            // Handler setup, Open and SetEnvironment share one try. A failure in any of them
            // disposes the connection and leaves the object closed.
            try
            {
                IOarHandlerProvider handlerProvider = null;
                // Unspecified, or any value other than Create or Replace, leaves the connection
                // without an Open Access RPG handler.
                if (openAccessDspF == OpenAccessDspF.Create || openAccessDspF == OpenAccessDspF.Replace)
                {
                    handlerProvider = the400Factory.GetOarHandlerProvider(openAccessDspF);
                    connection.OpenAccessRpg = handlerProvider.GetOpenAccessRpgHandler();
                }

                // Copied on each Connect, so changes to TerminalDeviceName apply only to later
                // connections; it may be null.
                connection.TerminalDeviceName = TerminalDeviceName;
                connection.Open(openOptions);

                // Runs after Open because the peer version and peer alternate code page are read
                // from the open connection.
                if (handlerProvider != null)
                    handlerProvider.SetEnvironment(connection.GetPeerVersion(), connection.GetPeerAltCodePageID());
            }
            catch (Exception x)
            {
                // The partial connection is disposed and dropped, so a later Connect or Open
                // starts from scratch.
                if (connection != null) connection.Dispose();
                connection = null;
                IsOpen = false;
                // With ServerSupport DoNotStart, this specific error ends Connect without
                // throwing. Connection is null and IsOpen false afterwards; every other failure is
                // rethrown.
                if (x as dgException != null && (x as dgException).Error == dgErrorNumber.DoNotStartUnlimitedUsersServerFound && ServerSupport == ServerSupport.DoNotStart)
                    return;
                else
                    throw;
            }
            #endregion

            // Reached only when Open and any handler setup completed.
            IsOpen = true;
        }

        #endregion

        #region EndTpm.

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void EndTpm()
        {
            // Ending the transaction disposes it and clears the field, so StartTpm must run again
            // before the next Commit or Rollback.
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }
            else
                throw new TransactionNotStartedException();
        }

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void EndTpm(out char err)
        {
            // Same '0'/'1' mapping as the other out overloads.
            try { this.EndTpm(); err = '0'; }
            catch { err = '1'; }
        }

        #endregion

        #region Open.

        /// <summary>
        /// Open connection - Error char indicates success of failure
        /// </summary>
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Open()
        {
            // Tests only the connection, so after the silent DoNotStart return, the next Open
            // tries Connect again.
            if (connection == null)
                Connect();
        }

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Open(out char err)
        {
            // Also reports '1' for a deferred initialization error or an invalid terminal raised
            // by Connect.
            try { Open(); err = '0'; }
            catch { err = '1'; }
        }

        #endregion

        #region Rollback.

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Rollback()
        {
            // Requires StartTpm first; the transaction remains active after rolling back.
            if (transaction != null)
                transaction.Rollback();
            else
                throw new TransactionNotStartedException();
        }

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Rollback(out char err)
        {
            // Same '0'/'1' mapping as the other out overloads.
            try { this.Rollback(); err = '0'; }
            catch { err = '1'; }
        }

        #endregion

        #region StartTpm.

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void StartTpm(int level, string text, string extraParms)
        {
            try
            {
                // The integer level is cast to TransactionLevel unchecked. The connection must
                // already exist, because calling through a null field throws
                // NullReferenceException.
                transaction = connection.BeginAutoTransaction((TransactionLevel)level, text, extraParms);
            }
            catch (dgException)
            {
                throw;
            }
        }

        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void StartTpm(int level, string text, string extraParms, out char err)
        {
            // Any failure, including a missing connection, becomes '1'.
            try { this.StartTpm(level, text, extraParms); err = '0'; }
            catch { err = '1'; }
        }

        #endregion

        #region Register/Unregister (CreateName/DeleteName).

        /// <summary>
        /// Registers the named database
        /// </summary>
        public void CreateName(string NewName)
        {
            #region Validate.

            // Validation inverts the usual parse. If the name parses, it is already registered:
            // the thrown dgException is caught just below and wrapped in a DataGateException. Only
            // the missing-host error lets registration continue; any other parse error is also
            // wrapped and thrown.
            try
            {
                SourceProfile sp = DatabaseName.ToSourceProfile(NewName);
                sp.Dispose();
                // If we get here, that means we can parse the DBNAME into a SourceProfile.

                throw new dgException(dgErrorNumber.DataGateNameAlreadyRegistered);
            }
            catch (dgException x)
            {
                if (x.Error != dgErrorNumber.NoTCPHostNameFromDatabaseName)
                    throw new DataGateException(NewName, x);
            }

            #endregion

            #region Register.
            // Registers the current settings under the new name and disposes the returned object
            // at once. The stored profile is left as it was.
            using (SourceProfile sp = sourceProfile.GetNew())
                using (DatabaseName.Register(sp, NewName)) { }

            // Only the name changes; initialException is not cleared here, but Server and DBName
            // clear it.
            databaseNameId = NewName;

            #endregion
        }

        /// <summary>
        /// Unregister
        /// </summary>
        public static void DeleteName(string ExistingName)
        {
            #region Unregister.

            // Static and independent of any connection; it works purely on the registered name.
            DatabaseName.Unregister(ExistingName);

            #endregion
        }

        #endregion

        #region UpdateName.

        /// <summary>
        /// Registers with current name
        /// </summary>
        public void UpdateName()
        {
            #region Update registration

            // Parsing the current name first makes UpdateName throw for a name that is not
            // resolvable, before Register rewrites it with the current settings.
            using (DatabaseName.ToSourceProfile(databaseNameId))
            using (SourceProfile sp = sourceProfile.GetNew())
                using (DatabaseName.Register(sp, databaseNameId)) { }

            #endregion
        }

        #endregion

        #region GetNames.

        /// <summary>
        /// Get names of databases in database
        /// </summary>
        ///<exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string[] GetNames(bool publicDBs)
        {
            // Static; lists registered names, with publicDBs passed through unchanged.
            return DatabaseName.GetNames(publicDBs);
        }

        #endregion

        #region CurrentUserLibl.
        /// <summary>
        /// Write-only. It needs a connection object, which is tested by null rather than by IsOpen,
        /// and applies the list through a library-list wrapper on that connection.
        /// </summary>
        public string[] CurrentUserLibl
        {
            set
            {
                if (connection == null) throw new RequiredOpenConnectionException(this.databaseNameId);

                var adgLibraryList = AdgFactory.NewLibraryList(connection);
                adgLibraryList.CurrentUserLibraries = value;
            }
        }

        #endregion

        #region AddMember


        /// <summary>
        /// Member paths are the file path plus "/" plus the member; "LIB/FILE" with "MBR" becomes
        /// "LIB/FILE/MBR".
        /// </summary>
        public void AddMember(string filePath, string memberName)
        {
            testOpenConnection();

            using (IMember memberObject = AdgFactory.NewMember(connection, filePath + "/" + memberName))
                memberObject.Create();
        }

        #endregion

        #region ClearMember

        /// <summary>
        /// Without a member name, "*FIRST" is used as the member segment.
        /// </summary>
        public void ClearMember(string filePath, string memberName = "*FIRST")
        {
            testOpenConnection();

            using (IMember memberObject = AdgFactory.NewMember(connection, filePath + "/" + memberName))
                memberObject.Clear();
        }

        #endregion

        #region CopyFileToDb/CopyLogicalFileToDb and Helper methods.

        #region CopyFileToDb
        /// <summary>
        /// The source side omits CreateLibraries while the target side keeps all options, and
        /// copyData false strips Data from both. copyFile checks both connections, and passing true
        /// lets any file type be copied.
        /// </summary>
        public void CopyFileToDb(string filePath, Database toDb, string toDirectory, bool copyData)
        {
            XmlOptions fromOptions = XmlOptions.All & ~XmlOptions.CreateLibraries;
            XmlOptions toOptions = XmlOptions.All;

            if (!copyData)
            {
                fromOptions &= ~XmlOptions.Data;
                toOptions &= ~XmlOptions.Data;
            }

            copyFile(filePath, toDb, toDirectory, fromOptions, toOptions, true);
        }
        #endregion

        #region CopyLogicalFileToDb.
        /// <summary>
        /// Copies a logical file and, unless source and target count as the same database, the base
        /// files it depends on.
        /// </summary>
        public void CopyLogicalFileToDb(string filePath, Database toDb, string toDirectory, bool replaceBaseFiles, bool copyData)
        {
            testOpenConnection();
            toDb.testOpenConnection();

            #region If Same AS/400, ignore because AS/400 allows duplicate objects in different directories.
            // Compares the two snapshots with ==. When they match and the source directory equals
            // toDirectory ignoring case, nothing is copied; for example "LIB1/LF1" copied to
            // "lib1" returns here. A matching database with a different directory skips the base
            // files and copies only the logical file.
            if (sourceProfile == toDb.sourceProfile)
            {
                var leftDirectory = Path.GetDirectoryName(filePath);
                if (leftDirectory.Equals(toDirectory, StringComparison.CurrentCultureIgnoreCase))
                    return;
            }
            #endregion
            else
            {
            #region Else Copy Base Files First (which creates any PFs that don't exist or replaces current PF if replaceBaseFiles is true).

            /* Some rules.
               ===========
               1) If source and target are the same DB, AS/400, do not replace any file under any circumstance. 
                  When the source and target have the same object name, AS/400 creates a new object under the new directory. Doing so will replace any object under the same directory however. Ok.
               2) If replaceBaseFiles is true, replace all base files.
               3) If replaceBaseFiles is false, copy base file only if it does not exist on the "to" Database, otherwise, ignore it.
            */
            XmlOptions fromOptions = XmlOptions.All & ~XmlOptions.CreateLibraries;
            // Same option rules as CopyFileToDb: the source side omits CreateLibraries, and
            // copyData false strips Data from both sides.
            XmlOptions toOptions = XmlOptions.All;

            if (!copyData)
            {
                fromOptions &= ~XmlOptions.Data;
                toOptions &= ~XmlOptions.Data;
            }

            // Each base object named by the source logical file is considered in turn.
            using (IFileObject rootFileObject = AdgFactory.NewFile(connection, filePath))
            {
                foreach (string baseObjectName in rootFileObject.BaseObjects)
                {
                    #region Validate if base file exists on the "To" computer, if so honor the CopyParameter

                    using IFileObject toLogicalFileObject = AdgFactory.NewFile(toDb.Connection, baseObjectName);
                    // An existing physical file on the target is removed when replaceBaseFiles is
                    // true; otherwise it is left in place and not copied. A NoSuchFileObject error
                    // means the target has no such file, so the copy goes ahead.
                    if (toLogicalFileObject != null)
                    {
                        try
                        {
                            if (toLogicalFileObject.AdgSubType == AdgSubTypes.PhysicalFile)
                            {
                                if (replaceBaseFiles)
                                    toLogicalFileObject.Remove();
                                else
                                    continue;
                            }
                        }
                        catch (dgException e)
                        {
                            if (e.Error != dgErrorNumber.NoSuchFileObject)
                                throw;
                        }
                    }
                    #endregion

                    // Each base file goes to the directory part of its own name on the target, not
                    // to toDirectory.
                    string toSQLSchemaName = Path.GetDirectoryName(baseObjectName);
                    copyFile(baseObjectName, toDb, toSQLSchemaName, fromOptions, toOptions, true);
                }
            }
            #endregion
            }

            #region Copy/Replace logical file in the "FROM" computer to the "TO" computer.

            // Rule : Always replace the Logical file in the "To" computer if it exists, even when replaceBaseFiles = false. 

            copyFile(filePath, toDb, toDirectory, (XmlOptions)0x100000A, (XmlOptions)0x1000A, false);

            #endregion
        }
        #endregion

        /// <summary>
        /// Exports the source file to XML in a temporary file, then imports that XML into toDb
        /// under toDirectory. The export uses fromOptions and the import uses toOptions.
        /// </summary>
        private void copyFile(string filePath, Database toDb, string toDirectory, XmlOptions fromOptions, XmlOptions toOptions, bool isPhysical)
        {
            testOpenConnection();
            toDb.testOpenConnection();

            // GetTempFileName creates the file on disk; the finally block deletes it whether the
            // copy succeeds or fails.
            string tempFile = Path.GetTempFileName();
            try
            {
                // Write fromFile contents to the temporary file.
                using (IFileObject fileObject = AdgFactory.NewFile(connection, filePath))
                {
                    // With isPhysical false, only non-physical files may be copied; the
                    // logical-file copy relies on this check.
                    if (!isPhysical && fileObject.AdgSubType == AdgSubTypes.PhysicalFile)
                        throw new ArgumentException("File must not be a physical file");

                    // The writer is disposed before the reader opens the file, so the XML is
                    // complete when it is read back.
                    using (XmlWriter writer = XmlWriter.Create(tempFile))
                        fileObject.WriteXml(writer, fromOptions);

                    // Read contents of temporary file and create on the endpoint computer.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
                    // DTDs are ignored while reading the exported XML back.
                    using (XmlReader reader = XmlReader.Create(tempFile, readerSettings))
                        AdgFactory.ReadXml(toDb.Connection, toDirectory, AdgObjectTypes.File, reader, toOptions);
                }
            }
            finally
            {
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
        }

        #endregion

        #region CreateDirectory.

        /// <summary>
        /// Needs a connection; the directory object is disposed after creation.
        /// </summary>
        public void CreateDirectory(string directoryName)
        {
            testOpenConnection();

            using (IDirectory d = AdgFactory.NewDirectory(connection, directoryName))
                d.Create();
        }

        #endregion

        #region DeleteFile.

        /// <summary>
        /// Needs a connection; removes the named file through a disposable file object.
        /// </summary>
        public void DeleteFile(string filePath)
        {
            testOpenConnection();

            using (IFileObject f = AdgFactory.NewFile(connection, filePath))
                f.Remove();
        }

        #endregion

        #region InitializeMember

        /// <summary>
        /// Clears the member and passes recordCount to Initialize.
        /// </summary>
        public void InitializeMember(string filePath, string memberName, int recordCount)
        {
            testOpenConnection();

            using (IMember memberObject = AdgFactory.NewMember(connection, filePath + "/" + memberName))
                memberObject.Initialize(InitMemberOptions.ClearMember, recordCount);
        }

        #endregion

        #region RemoveDirectory.

        /// <summary>
        /// Needs a connection; removes the named directory through a disposable directory object.
        /// </summary>
        public void RemoveDirectory(string directoryName)
        {
            testOpenConnection();

            using (IDirectory d = AdgFactory.NewDirectory(connection, directoryName))
                d.Remove();
        }

        #endregion

        #region RemoveMember

        /// <summary>
        /// Same "file/member" path form as AddMember.
        /// </summary>
        public void RemoveMember(string filePath, string memberName)
        {
            testOpenConnection();

            using (IMember memberObject = AdgFactory.NewMember(connection, filePath + "/" + memberName))
                memberObject.Remove();
        }

        #endregion

        #region RenameFile.

        /// <summary>
        /// Needs a connection; renames the file to newName.
        /// </summary>
        public void RenameFile(string filePath, string newName)
        {
            testOpenConnection();

            using (IFileObject f = AdgFactory.NewFile(connection, filePath))
                f.Rename(newName);
        }

        #endregion

        #region RenameMember

        /// <summary>
        /// Needs a connection; renames the member addressed by the same "file/member" path to
        /// newName.
        /// </summary>
        public void RenameMember(string filePath, string memberName, string newName)
        {
            testOpenConnection();

            using (IMember memberObject = AdgFactory.NewMember(connection, filePath + "/" + memberName))
                memberObject.Rename(newName);
        }

        #endregion

        #endregion

        #region Helper methods.

        private void closeIfNeeded(bool hasConnection)
        {
            if (!hasConnection) Close();
        }

        /// <summary>
        /// Tests only that a connection object exists, not IsOpen, and reports the current DBName
        /// when it does not.
        /// </summary>
        private void testOpenConnection()
        {
            if (Connection == null) throw new RequiredOpenConnectionException(DBName);
        }

        #endregion
    }
}

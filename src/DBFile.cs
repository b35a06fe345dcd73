using CYRIVO.DataGate.Client;
using CYRIVO.DataGate.Common;
using CYRIVO.Runtime;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

#if RPGFRAMEWORK
using CYRIVO.VisualRPG.Runtime;
using IAvrDataSet = CYRIVO.VisualRPG.Runtime.IDS;
#else
using CYRIVO.QSys.Runtime;
using IAvrDataSet = CYRIVO.QSys.Runtime.IDS;
#endif

#if RPGFRAMEWORK
namespace CYRIVO.VisualRPG.Runtime
#else
namespace CYRIVO.QSys.Runtime
#endif
{
  public abstract class DBFile : RpgFile
  {
    public long RecCount { get { if (!IsOpen) { FileNotOpenException ex = new FileNotOpenException(DclFileName); LastException = ex; throw ex; } return fileAdapter.RecordCount; } }
    public long RecNum { get { return fileAdapter.RRN + 1; } }

    private IDBFileOverrider overrider;

    public IDBFileOverrider Overrider
    {
      [EditorBrowsable(EditorBrowsableState.Never)]
      get { return overrider; }
      [EditorBrowsable(EditorBrowsableState.Never)]
      set { overrider = value; }
    }


    public string FilePath;
    public string MemberName;
    public string ShareType;
    public string QrySelect;
    public string QryKeyFlds;
    protected string[] queryKeys;
    protected KeyUsages[] queryUsages;
    public string QryFileName;
    public int BlockingFactor;
    protected const int StarFile = -2;
    public int WaitRec;
    public bool IsFormatID;
    public bool IsDefaultRFN;
    public bool IsKeyed;

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected FileAdapter fileAdapter { get; private set; }

    public bool shareOpenDataPath = false;

    private FileShareType dbShareType;
    
    private Dictionary<int, AdgKeyTable> formatToKeyTable; // cache key table for each format index
    private Dictionary<int, AdgKeyTable> alternateFormatToKeyTable; // cache a second key table for each format index - needed when a I/O operation uses two different keys
    public string FormatName
    {
      get
      {
        if (dataSet.CurrentFormatIndex >= 0)
          return dataSet.GetFormatName(dataSet.CurrentFormatIndex);
        if (fileAdapter.CurrentFormatIndex < 0)
          return "";
        return dataSet.GetFormatName(fileAdapter.CurrentFormatIndex);
      }
    }
    public string LibraryName { get { if (!IsOpen) { FileNotOpenException ex = new FileNotOpenException(DclFileName); LastException = ex; throw ex; } return fileAdapter.LibraryName; } }

    #region Constructor

    private DBFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName, bool isDefaultRFN, bool isKeyed, Action infSR)
      : base(dclDiskFileName, infSR)
    {
      FilePath = filePath;
      MemberName = memberName;
      BlockingFactor = blockingFactor;
      IsFormatID = isFormatID;
      WaitRec = waitRec;
      QrySelect = qrySelect;
      QryKeyFlds = qryKeyFlds;
      QryFileName = qryFileName;
      IsDefaultRFN = isDefaultRFN;
      IsKeyed = isKeyed;
      IsOpen = false;
      dataSet = allocateBuffer();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public DBFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, string shareType, bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName, bool isDefaultRFN, bool isKeyed)
      : this(dclDiskFileName, filePath, memberName, blockingFactor, shareType, isFormatID, waitRec, qrySelect, qryKeyFlds, qryFileName, isDefaultRFN, isKeyed, null)
    { }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public DBFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, string shareType, bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName, bool isDefaultRFN, bool isKeyed, Action infSR)
      : this(dclDiskFileName, filePath, memberName, blockingFactor, isFormatID, waitRec, qrySelect, qryKeyFlds, qryFileName, isDefaultRFN, isKeyed, infSR)
    {
      ShareType = shareType;
      convertShareType(shareType);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public DBFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, FileShareType shareType, bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName, bool isDefaultRFN, bool isKeyed)
      : this(dclDiskFileName, filePath, memberName, blockingFactor, shareType, isFormatID, waitRec, qrySelect, qryKeyFlds, qryFileName, isDefaultRFN, isKeyed, null)
    { }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public DBFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, FileShareType shareType, bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName, bool isDefaultRFN, bool isKeyed, Action infSR)
      : this(dclDiskFileName, filePath, memberName, blockingFactor, isFormatID, waitRec, qrySelect, qryKeyFlds, qryFileName, isDefaultRFN, isKeyed, infSR)
    {
      switch (shareType)
      {
        case FileShareType.Exclusive: ShareType = "*EXCLUSIVE"; break;
        case FileShareType.ExclusiveRead: ShareType = "*EXCLUSIVEREAD"; break;
        case FileShareType.ShareUpdate: ShareType = "*SHAREEXCLUSIVE"; break;
        case FileShareType.ShareNoUpdate: ShareType = "*SHARENOUPDATE"; break;
        case FileShareType.ShareRead: ShareType = "*SHAREREAD"; break;
        default: ShareType = "*FILE"; break;
      }
      dbShareType = shareType;
    }

    #endregion

    #region ConvertShareType

    private void convertShareType(string shareType)
    {
      switch (shareType.ToUpper())
      {
        case "*EXCLUSIVE": dbShareType = FileShareType.Exclusive; break;
        case "*EXCLUSIVEREAD": dbShareType = FileShareType.ExclusiveRead; break;
        case "*SHAREEXCLUSIVE": dbShareType = FileShareType.ShareUpdate; break;
        case "*SHARENOUPDATE": dbShareType = FileShareType.ShareNoUpdate; break;
        case "*SHAREREAD": dbShareType = FileShareType.ShareRead; break;
        default: dbShareType = FileShareType.File; break;
      }
    }

    #endregion

    #region Open, ensureOpenAttributes, setOpenAttributes

    protected virtual void open(Database database, AccessMode accessMode, bool isCacheWrite, bool isCommit, ServerCursors serverCursor)
    {
      if (IsOpen)
      {
        FileAlreadyOpenException ex = new FileAlreadyOpenException(DclFileName); LastException = ex; throw ex;
      }
      if (database.Connection == null)
      {
        ConnectionNotOpenException ex = new ConnectionNotOpenException(DclFileName, database.DBName); LastException = ex; throw ex;
      }
      LastException = null;

      if(overrider != null)
      {
        overrider.ApplyOverrides(DclFileName, this);
        if (shareOpenDataPath)
        {
          fileAdapter = overrider.GetSharedFile(DclFileName);
          if (fileAdapter != null)
            IsOpen = fileAdapter.Status == FileAdapter.AdapterStatus.File_Opened && dataSet != null;
        }
      }

      convertShareType(ShareType);

      if (fileAdapter != null && shareOpenDataPath)
      {
        validateSharedFile(accessMode, isCacheWrite, isCommit, serverCursor);
        return;
      }

      fileAdapter = new FileAdapter();
      setOpenAttributes(accessMode, isCacheWrite, isCommit, serverCursor);
      int qryKeyFieldsCount = 0;
      QryKeyFlds = QryKeyFlds.Trim();
      if (!QryKeyFlds.Equals("") && !QryKeyFlds.Equals("*NONE"))
      {
        qryKeyFieldsCount = parseQueryKeyFields(QryKeyFlds);
      }

			if (!IsKeyed && qryKeyFieldsCount == 0) // Unkeyed physical files (1:N, unkeyed N:N) get *SEQONLY semantics (since v9.1)
				fileAdapter.AccessMode |= AccessMode.SequentialOnly;

			try
      {
        fileAdapter.Connection = database.Connection;

        if (dataSet == null)
          dataSet = allocateBuffer();

        dataSet.Clear();
        if (IsFormatID)
        {
          fileAdapter.OpenAttributes.FormatIDs = dataSet.FormatIdentifiers.Any() ? dataSet.FormatIdentifiers.ToArray() : null;
        }
        if (qryKeyFieldsCount == 0 && string.Compare(QrySelect, "*NONE", true) == 0)
        {

          fileAdapter.Open(dataSet);
        }
        else
        {
          if (string.Equals(QryFileName, "*NAME", StringComparison.InvariantCultureIgnoreCase))
          {
            char[] delimiters = "/\\".ToCharArray();
            int pos = FilePath.LastIndexOfAny(delimiters);
            QryFileName = FilePath.Substring(pos+1);
          }
          if (string.Equals(QrySelect, "*NONE", StringComparison.InvariantCultureIgnoreCase))
          {
            QrySelect = "";
          }
          AdgDataSet adgDataSet = null;
          if (queryKeys == null)
          {
            queryKeys = new string[] { "*FILE" };
            queryUsages = new KeyUsages[1];
          }
          fileAdapter.OpenSimpleQuery(ref adgDataSet, QryFileName, QrySelect, queryKeys, queryUsages);
        }

        if (shareOpenDataPath)
        {
          overrider.SaveSharedFile(fileAdapter, DclFileName);
        }
        IsOpen = true;
      }
      catch (dgException ex)
      {
        fileAdapter = null;
        LastException = new DataGateException(DclFileName, ex);
        throw LastException;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private void validateSharedFile(AccessMode accessMode, bool isCacheWrite, bool isCommit, ServerCursors serverCursor)
    {
      if (fileAdapter.Status != FileAdapter.AdapterStatus.File_Opened || dataSet == null)
      {
        QueryFileNotOpenException ex = new QueryFileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      try
      {
        ensureOpenAttributes(accessMode, isCacheWrite, isCommit, serverCursor);
      }
      catch (AvrException e)
      {
        throw LastException = e;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Open(Database database, AccessMode accessMode, bool isCacheWrite, bool isCommit, ServerCursors serverCursor)
    {
      try
      {
        open(database, accessMode, isCacheWrite, isCommit, serverCursor);
      }
      catch
      {
        StatusCode = 1217; // CPF1217: "Device cannot be acquired or file could not be opened."
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Open(Database database, AccessMode accessMode, bool isCacheWrite, bool isCommit, ServerCursors serverCursor, out char err)
    {
      try
      {
        open(database, accessMode, isCacheWrite, isCommit, serverCursor);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use version with ServerCursors parameter")]
    public void Open(Database database, AccessMode accessMode, bool isCacheWrite, bool isCommit, bool isCursorServerStatic)
    {
      Open(database, accessMode, isCacheWrite, isCommit, isCursorServerStatic ? ServerCursors.Static : ServerCursors.Default);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use version with ServerCursors parameter")]
    public void Open(Database database, AccessMode accessMode, bool isCacheWrite, bool isCommit, bool isCursorServerStatic, out char err)
    {
      Open(database, accessMode, isCacheWrite, isCommit, isCursorServerStatic ? ServerCursors.Static : ServerCursors.Default, out err);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use version with AccessMode and ServerCursor parameter")]
    public void Open(Database database, int accessMode, bool isCacheWrite, bool isCommit, bool isCursorServerStatic)
    {
      Open(database, (AccessMode)accessMode, isCacheWrite, isCommit, isCursorServerStatic ? ServerCursors.Static : ServerCursors.Default);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private void ensureOpenAttributes(AccessMode accessMode, bool isCacheWrite, bool isCommit, ServerCursors serverCursor)
    {
      List<string> messages = new List<string>();
      if (string.Compare(fileAdapter.MemberName, MemberName, true) != 0)
        messages.Add(string.Format("Expecting MemberName '{0}' but found '{1}'", fileAdapter.MemberName, MemberName));

      if ((fileAdapter.AccessMode & accessMode) != accessMode)
        messages.Add(string.Format("Expecting AccessMode '{0}' but found '{1}'", fileAdapter.AccessMode.ToString(), accessMode.ToString()));

      if (isCacheWrite && (fileAdapter.AccessMode & AccessMode.CacheWrites) != AccessMode.CacheWrites)
        messages.Add(string.Format("Expecting CacheWrites 'enabled' but found 'disabled'"));
      else if (!isCacheWrite && (fileAdapter.AccessMode & AccessMode.CacheWrites) == AccessMode.CacheWrites)
        messages.Add(string.Format("Expecting CacheWrites 'disabled' but found Cachewrites 'enabled'"));

      if (isCommit && (fileAdapter.AccessMode & AccessMode.CommitmentControl) != AccessMode.CommitmentControl)
        messages.Add(string.Format("Expecting CommitmentControl 'enabled' but found 'disabled'"));
      else if (!isCommit && (fileAdapter.AccessMode & AccessMode.CommitmentControl) == AccessMode.CommitmentControl)
        messages.Add(string.Format("Expecting CommitmentControl 'disabled' but found 'enabled'"));

      if ((fileAdapter.OpenAttributes.ServerCursor & serverCursor) != serverCursor)
        messages.Add(string.Format("Expecting ServerCursor '{0}' but found '{1}'",
                                    fileAdapter.OpenAttributes.ServerCursor.ToString(), serverCursor.ToString()));

      if (fileAdapter.OpenAttributes.BlockingFactor != BlockingFactor)
        messages.Add(string.Format("Expecting BlockingFactor '{0}' but found '{1}'",
                                    fileAdapter.OpenAttributes.BlockingFactor.ToString(), BlockingFactor.ToString()));

      switch (dbShareType)
      {
        case FileShareType.Exclusive:
          ShareTypes attr = fileAdapter.OpenAttributes.ShareTypes;
          if (attr != ShareTypes.ExclusiveUpdate)
            messages.Add(string.Format("Expecting ShareType '*EXCLUSIVE' but found '{0}'", attr.ToString()));
          break;
        case FileShareType.ExclusiveRead: attr = fileAdapter.OpenAttributes.ShareTypes;
          if (attr != ShareTypes.ExclusiveRead)
            messages.Add(string.Format("Expecting ShareType '*EXCLUSIVEREAD' but found '{0}'", attr.ToString()));
          break;
        case FileShareType.ShareUpdate:
          attr = fileAdapter.OpenAttributes.ShareTypes;
          if (attr != ShareTypes.ShareUpdate)
            messages.Add(string.Format("Expecting ShareType '*SHAREUPDATE' but found '{0}'", attr.ToString()));
          break;
        case FileShareType.ShareNoUpdate:
          attr = fileAdapter.OpenAttributes.ShareTypes;
          if (attr != ShareTypes.ShareNoUpdate)
            messages.Add(string.Format("Expecting ShareType '*SHARENOUPDATE' but found '{0}'", attr.ToString()));
          break;
        case FileShareType.ShareRead:
          attr = fileAdapter.OpenAttributes.ShareTypes;
          if (attr != ShareTypes.ShareRead)
            messages.Add(string.Format("Expecting ShareType '*SHAREREAD' but found '{0}'", attr.ToString()));
          break;
      }
      if (WaitRec != StarFile && fileAdapter.OpenAttributes.WaitForRecord != WaitRec)
        messages.Add(string.Format("Expecting WaitRec '{0}' but found '{1}'",
                                    fileAdapter.OpenAttributes.WaitForRecord, WaitRec));

      if (messages.Count > 0)
      {
        string msg = string.Empty;
        foreach (string s in messages)
        {
          msg += "\n" + s;
        }
        msg = msg.Substring(1);
        throw new InconsistentOpenAttributesException(msg);
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private void setOpenAttributes(AccessMode accessMode, bool isCacheWrite, bool isCommit, ServerCursors serverCursor)
    {
      fileAdapter.FileName = FilePath;
      fileAdapter.MemberName = MemberName;

      fileAdapter.AccessMode = accessMode;
      if (isCacheWrite)
        fileAdapter.AccessMode |= AccessMode.CacheWrites;
      if (isCommit)
        fileAdapter.AccessMode |= AccessMode.CommitmentControl;

      fileAdapter.OpenAttributes.ServerCursor = serverCursor;

      if (BlockingFactor != 0)
      {
        switch (accessMode)
        {
          case AccessMode.ReadOnly:
          case AccessMode.Update:
            // blocking factor not applicable for other access modes.
            fileAdapter.OpenAttributes.BlockingFactor = BlockingFactor;
            break;
          case AccessMode.SequentialOnly:
            if (BlockingFactor > 0)
            {
              NetworkBlockingUpdateException ex = new NetworkBlockingUpdateException(DclFileName); LastException = ex;
              throw ex;
            }
            else if (BlockingFactor == -1)
              fileAdapter.OpenAttributes.BlockingFactor = 0; // no blocking.
            break;
        }
      }

      if (dbShareType != FileShareType.File) // FileShare type may have been provided in OP or via RCLRSC
        fileAdapter.OpenAttributes.ShareTypes = (ShareTypes)dbShareType;

      fileAdapter.OpenAttributes.FileLocks = FileLocks.No;
      if (accessMode == AccessMode.Delete)
        fileAdapter.OpenAttributes.FileLocks = FileLocks.Shared;

      if (WaitRec != StarFile) // STARFILE, means from RCLRSC, the OP "WaitRec" value would be '-2'
        fileAdapter.OpenAttributes.WaitForRecord = WaitRec;
    }

    #endregion

    #region Chain

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override void chainKey(string formatName, AdgKeyTable key, bool noLock)
    {
      chainKey(formatName, key, noLock, populateFields);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override void chainKey(string formatName, AdgKeyTable key, bool noLock, IDS intoDS)
    {
      chainKey(formatName, key, noLock, () =>
      {
        if (intoDS is IDS2)
          (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
        else
          intoDS.Load(dumpRecord(false));
      });
    }

    private void chainKey(string formatName, AdgKeyTable key, bool noLock, Action populate)
    {
      GlobalFlags.SetFlag("%notfound", false);
      IsFound = true;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        LockRequest lockReq = noLock ? LockRequest.NoLock : LockRequest.NoWait;
        setAndClearFormat(formatName);
        fileAdapter.ReadRandomKey(dataSet, ReadRandomMode.ExactKey, lockReq, key);

        populate();
        IsEof = false;
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;
      }
    }

    private bool checkKey(string formatName, AdgKeyTable key)
    {
      GlobalFlags.SetFlag("%notfound", false);
      IsFound = true;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        if (isStarFile(formatName))
          fileAdapter.ResetFormat();
        else if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);

        if (dataSet.CurrentFormatIndex >= 0)
          dataSet.Tables[dataSet.CurrentFormatIndex].Clear();
        fileAdapter.CheckKey(key);
        IsEof = false;
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;
      }
      return IsFound;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool CheckKey(string formatName, AdgKeyTable key, out char err)
    {
      try
      {
        err = '0';
        return checkKey(formatName, key);
      }
      catch
      {
        err = '1';
      }
      return false;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool CheckKey(string formatName, AdgKeyTable key)
    {
      try
      {
        return checkKey(formatName, key);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override void chainRRN(string formatName, int rrn, bool noLock)
    {
      chainRRN(formatName, rrn, noLock, populateFields);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override void chainRRN(string formatName, int rrn, bool noLock, IDS intoDS)
    {
      chainRRN(formatName, rrn, noLock, () =>
      {
        if (intoDS is IDS2)
          (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
        else
          intoDS.Load(dumpRecord(false));
      });
    }

    private void chainRRN(string formatName, int rrn, bool noLock, Action populate)
    {
      GlobalFlags.SetFlag("%notfound", false);
      IsFound = true;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        LockRequest lockReq = noLock ? LockRequest.NoLock : LockRequest.NoWait;
        setAndClearFormat(formatName);
        fileAdapter.ReadRandomRRN(dataSet, ReadRandomMode.ExactKey, lockReq, (uint)(rrn - 1));

        populate();
        IsEof = false;
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;
      }
    }
    
    #endregion

    protected override void close()
    {
      if (!IsOpen)
        return;

      if(fileAdapter == null)
      {
        IsOpen = false;
        return;
      }

      bool isLastSharedFile = true;
      if (shareOpenDataPath)
      {
        isLastSharedFile = overrider.CloseSharedFile(DclFileName);
      }
      if (isLastSharedFile)
      {
        if (fileAdapter != null && fileAdapter.Connection.State != AdgConnectionState.Closed)
          fileAdapter.Close();
      }

      fileAdapter = null;
      IsOpen = false;
    }

    #region Delete

    private void deleteByKey(string formatName, AdgKeyTable key)
    {
      GlobalFlags.SetFlag("%notfound", false);
      IsFound = true;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);
        fileAdapter.DeleteKey(key);
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void DeleteByKey(string formatName, AdgKeyTable key, out char err)
    {
      try
      {
        deleteByKey(formatName, key);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void DeleteByKey(string formatName, AdgKeyTable key)
    {
      try
      {
        deleteByKey(formatName, key);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    protected override void deleteByRRN(string formatName, int rrn)
    {
      GlobalFlags.SetFlag("%notfound", false);
      IsFound = true;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);
        fileAdapter.DeleteRRN((uint)(rrn - 1));
      }
      catch (dgException ex)
      {
        if (ex.Error == dgErrorNumber.Err_RecordNotFound || ex.Error == dgErrorNumber.Err_RecordDeleted)
        {
          GlobalFlags.SetFlag("%notfound", true);
          IsFound = false;
        }
        else
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
      }
    }

    private void deleteCurrent(string formatName)
    {
      GlobalFlags.SetFlag("%notfound", false);
      IsFound = true;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        if (isStarFile(formatName))
          formatName = dataSet.CurrentFormatName;
        else if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else if (formatName != dataSet.CurrentFormatName)
          throw new CurrentFormatException(formatName);

        if (dataSet.Formats > 1 && !IsDefaultRFN)
          fileAdapter.SetFormat(formatName);
        fileAdapter.DeleteCurrent();
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void DeleteCurrent(string formatName, out char err)
    {
      try
      {
        deleteCurrent(formatName);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void DeleteCurrent(string formatName)
    {
      try
      {
        deleteCurrent(formatName);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    private void deleteRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool includeFirstKey, int includeLastKey)
    {
      bool notAllDeleted = false;
      deleteRange(formatName, firstKey, lastKey, includeFirstKey, includeLastKey, ref notAllDeleted);
    }

    private void deleteRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool includeFirstKey, int includeLastKey, ref bool notAllDeleted)
    {
      GlobalFlags.SetFlag("%notfound", false);
      notAllDeleted = false;
      IsFound = true;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        RangeFirst rangeFirst = RangeFirst.StartHere;
        if (!includeFirstKey) rangeFirst = RangeFirst.StartAfter;

        RangeLast rangeLast = RangeLast.EndHere;
        if(includeLastKey == 1)
            rangeLast = RangeLast.EndBefore;
            else if(includeLastKey == 2)
          rangeLast = RangeLast.EndAfter;

        if (RpgFile.isStarFile(formatName))
        {
          fileAdapter.ResetFormat();
          formatName = dataSet.GetFormatName(fileAdapter.CurrentFormatIndex);
        }
        else if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);
        fileAdapter.DeleteRange(firstKey, rangeFirst, lastKey, rangeLast);
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void DeleteRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool includeFirstKey, int includeLastKey, out char err)
    {
      try
      {
        deleteRange(formatName, firstKey, lastKey, includeFirstKey, includeLastKey);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void DeleteRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool includeFirstKey, int includeLastKey)
    {
      try
      {
        deleteRange(formatName, firstKey, lastKey, includeFirstKey, includeLastKey);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void DeleteRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool includeFirstKey, int includeLastKey, ref bool notAllDeleted)
    {
      try
      {
        deleteRange(formatName, firstKey, lastKey, includeFirstKey, includeLastKey, ref notAllDeleted);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void DeleteRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool includeFirstKey, int includeLastKey, ref bool notAllDeleted, out char err)
    {
      try
      {
        deleteRange(formatName, firstKey, lastKey, includeFirstKey, includeLastKey, ref notAllDeleted);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    #endregion

    private void feod(string formatName)
    {
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        if (RpgFile.isStarFile(formatName))
          fileAdapter.ResetFormat();
        else if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);
        fileAdapter.ForceEOD();
      }
      catch (dgException ex)
      {
        LastException = new DataGateException(DclFileName, ex);
        throw LastException;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Feod(string formatName)
    {
      try
      {
        feod(formatName);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Feod(string formatName, out char err)
    {
      try
      {
        feod(formatName);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    #region parseQueryKeyFields

    private int parseQueryKeyFields(string QryKeyFlds)
    {
      string[] entries = QryKeyFlds.Split(' ');
      string arr = "";
      int count;
      for (count = 0; count < entries.Length; count++)
      {
        if (entries[count] != "")
        {
          arr += entries[count] + " ";
        }
      }
      string[] fields = arr.Trim().Split(' ');
      if ((fields.Length % 2) != 0 && (fields.Length % 2) != 0)
      {
        QueryKeyFieldsLengthException ex = new QueryKeyFieldsLengthException();
        LastException = ex; throw ex;
      }
      queryKeys = new string[(fields.Length / 2)];
      queryUsages = new KeyUsages[(fields.Length / 2)];
      count = 0;
      for (int i = 0; i < fields.Length; i++)
      {
        if (((i + 1) % 2) != 0)
        {
          queryKeys[count] = fields[i];
          count += 1;
        }
        else
        {
          switch (fields[i].ToUpper())
          {
            case "*ASCEND": queryUsages[count - 1] = KeyUsages.Ascend; break;
            case "*DESCEND": queryUsages[count - 1] = KeyUsages.Descend; break;
            case "*ABSVAL": queryUsages[count - 1] = KeyUsages.AbsVal; break;
            default:
              QueryKeyFieldsUsageException ex = new QueryKeyFieldsUsageException(fields[i].ToUpper());
              LastException = ex; throw ex;
          }
        }
      }
      return count;
    }

    #endregion

    #region GetAlternateKeyTable, GetKeyTable, 

    private void readEqualIncompleteKey(string formatName, AdgKeyTable key, string incompleteKeyBuffer, bool noLock, bool previous, Action populate)
    {
      int keyPartCount = key.KeyPartCount; // for '*FORMAT' 'partialKeyTable' may not be partial at all (hence, keep in separate variable)
      if (keyPartCount == 0) // empty '*FORMAT'
        readSeq(formatName, noLock, previous, () => {});
      else
        readEqualKey(formatName, key, noLock, previous, () => {});
      if (IsEof)
        return;

      if (RpgFile.isStarFile(formatName))
        formatName = fileAdapter.GetFormatName(0);

      AdgKeyTable fullKeyTable = dataSet.NewKeyTable(formatName); // allocation. awaiting optimized solution to avoid it.
      int fullKeyPartCount = fullKeyTable.KeyPartCount;

      if (keyPartCount >= fullKeyPartCount)
      {
        // cannot be a match, because 'incompleteKeyBuffer' is longer than a given key.
        if (!noLock)
          Unlock();
        GlobalFlags.SetFlag("%eof", true);
        IsEof = true;
        return;
      }

      var rpgKeyColumn = fullKeyTable.DataTable.Columns[keyPartCount]; // DataColumn (DS), not AvrDataColumn (IDS) because this is against dataSet
      var drSet = dataSet.ActiveRow;
      string partialFromDsBuffer = RecordAsBuffer.FromColumn(drSet, drSet.Table.Columns[rpgKeyColumn.ColumnName]);

      if (incompleteKeyBuffer.Length > partialFromDsBuffer.Length)
        throw new ArgumentException("Incomplete key is longer than record field");

      partialFromDsBuffer = partialFromDsBuffer.Substring(0, incompleteKeyBuffer.Length);
      if (incompleteKeyBuffer.Equals(partialFromDsBuffer)) // significant portion of the key DOES match, so data is valid
      {
        populate();
        return;
      }
      // Key not found
      if (!noLock)
        Unlock();
      GlobalFlags.SetFlag("%eof", true);
      IsEof = true;
    }

    private void readEqualKey(string formatName, AdgKeyTable key, bool noLock, bool previous, Action populate)
    {
      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        ReadEqualMode readEqvMode = previous ? ReadEqualMode.PreviousEqual : ReadEqualMode.NextEqual;
        LockRequest lockReq = noLock ? LockRequest.NoLock : LockRequest.NoWait;
        setAndClearFormat(formatName);
        fileAdapter.ReadSequentialEqual(dataSet, readEqvMode, lockReq, key);

        populate();
      }
      catch (dgException ex)
      {
        if (ex.Error == dgErrorNumber.Err_KeyDoesNotExist || ex.Error == dgErrorNumber.Err_RecordAtEOF || ex.Error == dgErrorNumber.Err_RecordNotFound)
        {
          GlobalFlags.SetFlag("%eof", true);
          IsEof = true;
        }
        else
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
      }
    }

    private void setAndClearFormat(string formatName)
    {
      if (RpgFile.isStarFile(formatName))
        fileAdapter.ResetFormat();
      else
        fileAdapter.SetFormat(IsDefaultRFN ? fileAdapter.GetFormatName(0) : formatName);

      if (dataSet.CurrentFormatIndex >= 0)
        dataSet.Tables[dataSet.CurrentFormatIndex].Clear(); // AdgKeyTable uses the active table
    }

    public AdgKeyTable GetKeyTable(string formatName)
    {
      return getKeyTable(formatName);
    }

    public AdgKeyTable GetAlternateKeyTable(string formatName)
    {
      return getKeyTable(formatName, false);
    }

    private AdgKeyTable getKeyTable(string formatName, bool isMain = true)
    {
      if (formatToKeyTable == null)
      {
        formatToKeyTable = new Dictionary<int, AdgKeyTable>();
        alternateFormatToKeyTable = new Dictionary<int, AdgKeyTable>();
      }

      var idx = string.IsNullOrEmpty(formatName) ? (string.IsNullOrEmpty(FormatName) ? dataSet.CurrentFormatIndex : dataSet.GetFormatIndex(FormatName)) : dataSet.GetFormatIndex(formatName);
      if (!formatToKeyTable.ContainsKey(idx))
      {
        formatToKeyTable.Add(idx, dataSet.NewKeyTable(idx));
        alternateFormatToKeyTable.Add(idx, dataSet.NewKeyTable(idx));
      }

      if (!isMain)
        return alternateFormatToKeyTable[idx];
      
      return formatToKeyTable[idx];
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualKey(string formatName, AdgKeyTable key, bool noLock, bool previous)
    {
      try
      {
        readEqualKey(formatName, key, noLock, previous, populateFields);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualKey(string formatName, AdgKeyTable key, bool noLock, bool previous, IDS intoDS)
    {
      try
      {
        readEqualKey(formatName, key, noLock, previous, () =>
        {
          if (intoDS is IDS2)
            (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
          else
            intoDS.Load(dumpRecord(false));
        });
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualIncompleteKey(string formatName, AdgKeyTable key, string incompleteKeyBuffer, bool noLock, bool previous)
    {
      try
      {
        readEqualIncompleteKey(formatName, key, incompleteKeyBuffer, noLock, previous, populateFields);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualIncompleteKey(string formatName, AdgKeyTable key, string incompleteKeyBuffer, bool noLock, bool previous, IDS intoDS)
    {
      try
      {
        readEqualIncompleteKey(formatName, key, incompleteKeyBuffer, noLock, previous, () =>
        {
          if (intoDS is IDS2)
            (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
          else
            intoDS.Load(dumpRecord(false));
        });
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualIncompleteKey(string formatName, AdgKeyTable key, string incompleteKeyBuffer, bool noLock, bool previous, out char err)
    {
      try
      {
        readEqualIncompleteKey(formatName, key, incompleteKeyBuffer, noLock, previous, populateFields);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualIncompleteKey(string formatName, AdgKeyTable key, string incompleteKeyBuffer, bool noLock, bool previous, IDS intoDS, out char err)
    {
      try
      {
        readEqualIncompleteKey(formatName, key, incompleteKeyBuffer, noLock, previous, () =>
        {
          if (intoDS is IDS2)
            (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
          else
            intoDS.Load(dumpRecord(false));
        });
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualKey(string formatName, AdgKeyTable key, bool noLock, bool previous, out char err)
    {
      try
      {
        readEqualKey(formatName, key, noLock, previous, populateFields);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualKey(string formatName, AdgKeyTable key, bool noLock, bool previous, IDS intoDS, out char err)
    {
      try
      {
        readEqualKey(formatName, key, noLock, previous, () =>
        {
          if (intoDS is IDS2)
            (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
          else
            intoDS.Load(dumpRecord(false));
        });
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    private void readEqualRRN(string formatName, int rrn, bool noLock, bool previous)
    {
      readEqualRRN(formatName, rrn, noLock, previous, populateFields);
    }

    private void readEqualRRN(string formatName, int rrn, bool noLock, bool previous, IDS intoDS)
    {
      readEqualRRN(formatName, rrn, noLock, previous, () =>
      {
        if (intoDS is IDS2)
          (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
        else
          intoDS.Load(dumpRecord(false));
      });
    }

    private void readEqualRRN(string formatName, int rrn, bool noLock, bool previous, Action populate)
    {
      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        ReadSequentialMode readSeqMode = previous ? ReadSequentialMode.PreviousRecord : ReadSequentialMode.NextRecord;
        LockRequest lockReq = noLock ? LockRequest.NoLock : LockRequest.NoWait;
        setAndClearFormat(formatName);
        fileAdapter.ReadSequential(dataSet, readSeqMode, lockReq);
        if (fileAdapter.RRN == rrn - 1)
        {
          populate();
          return;
        }
        if (!noLock)
          Unlock();
        GlobalFlags.SetFlag("%eof", true);
        IsEof = true;
      }
      catch (dgException ex)
      {
        if (ex.Error == dgErrorNumber.Err_RecordNotFound || ex.Error == dgErrorNumber.Err_RecordAtEOF)
        {
          GlobalFlags.SetFlag("%eof", true);
          IsEof = true;
        }
        else
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualRRN(string formatName, int rrn, bool noLock, bool previous)
    {
      try
      {
        readEqualRRN(formatName, rrn, noLock, previous);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualRRN(string formatName, int rrn, bool noLock, bool previous, out char err)
    {
      try
      {
        readEqualRRN(formatName, rrn, noLock, previous);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualRRN(string formatName, int rrn, bool noLock, bool previous, IDS intoDS)
    {
      try
      {
        readEqualRRN(formatName, rrn, noLock, previous, intoDS);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadEqualRRN(string formatName, int rrn, bool noLock, bool previous, IDS intoDS, out char err)
    {
      try
      {
        readEqualRRN(formatName, rrn, noLock, previous, intoDS);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    private void readRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool startAt, bool includeFirstKey, int includeLastKey, bool noLock)
    {
      GlobalFlags.SetFlag("%notfound", false);
      GlobalFlags.SetFlag("%eof", false);
      IsFound = true;
      IsEof = false;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        RangeMode rangeMode = startAt ? RangeMode.SetGreaterThan : RangeMode.SetGreaterThanEqual;
        RangeFirst rangeFirst = includeFirstKey ? RangeFirst.StartHere : RangeFirst.StartAfter;
        RangeLast rangeLast = includeLastKey == 2 ? RangeLast.EndAfter :
                              includeLastKey == 1 ? RangeLast.EndBefore :
                              RangeLast.EndHere;

        LockRequest lockReq = noLock ? LockRequest.NoLock : LockRequest.NoWait;

        setAndClearFormat(formatName);
        fileAdapter.ReadRange(dataSet, rangeMode, lockReq,
                                firstKey, rangeFirst, lastKey, rangeLast);
        populateFields();
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        GlobalFlags.SetFlag("%eof", true);
        IsFound = false;
        IsEof = true;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool startAt, bool includeFirstKey, int includeLastKey, bool noLock)
    {
      try
      {
        readRange(formatName, firstKey, lastKey, startAt, includeFirstKey, includeLastKey, noLock);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool startAt, bool includeFirstKey, int includeLastKey, bool noLock, out char err)
    {
      try
      {
        readRange(formatName, firstKey, lastKey, startAt, includeFirstKey, includeLastKey, noLock);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    private void readSeq(string formatName, bool noLock, bool previous, Action populate)
    {
      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        if (isStarFile(formatName))
          fileAdapter.ResetFormat();
        else if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);

        LockRequest lockReq = LockRequest.NoWait;
        if (noLock)
          lockReq = LockRequest.NoLock;

        ReadSequentialMode readSeqMode = ReadSequentialMode.NextRecord;
        if (previous)
          readSeqMode = ReadSequentialMode.PreviousRecord;

        if (dataSet.CurrentFormatIndex >= 0)
          dataSet.Tables[dataSet.CurrentFormatIndex].Clear();
        fileAdapter.ReadSequential(dataSet, readSeqMode, lockReq);
				if (!(this is CycleFile))
					populate();
			}
      catch (dgException ex)
      {
        if (ex.Error == dgErrorNumber.Err_KeyDoesNotExist || ex.Error == dgErrorNumber.Err_RecordAtEOF)
        {
          GlobalFlags.SetFlag("%eof", true);
          IsEof = true;
        }
        else
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadSeq(string formatName, bool noLock, bool previous)
    {
      try
      {
        readSeq(formatName, noLock, previous, populateFields);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadSeq(string formatName, bool noLock, bool previous, IDS intoDS)
    {
      try
      {
        readSeq(formatName, noLock, previous, () =>
        {
          if (intoDS is IDS2)
            (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
          else
            intoDS.Load(dumpRecord(false));
        });
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadSeq(string formatName, bool noLock, bool previous, out char err)
    {
      try
      {
        readSeq(formatName, noLock, previous, populateFields);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ReadSeq(string formatName, bool noLock, bool previous, IDS intoDS, out char err)
    {
      try
      {
        readSeq(formatName, noLock, previous, () =>
        {
          if (intoDS is IDS2)
            (intoDS as IDS2).LoadFromBuffer(dumpRecord(true));
          else
            intoDS.Load(dumpRecord(false));
        });
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    #endregion

    #region Seek

    private void seek(string formatName, AdgKeyTable key, int readMode)
    {
      GlobalFlags.SetFlag("%notfound", false);
      IsFound = true;
      GlobalFlags.SetFlag("%equal", false);
      IsEqual = false;
      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      SeekMode seekReadMode = (SeekMode)readMode;
      try
      {
        if (isStarFile(formatName))
          fileAdapter.ResetFormat();
        else if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);
        fileAdapter.SeekKey(seekReadMode, key);
        if (fileAdapter.ExactSeek)
        {
          GlobalFlags.SetFlag("%equal", true);
          IsEqual = true;
        }
        IsEof = false;
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_KeyDoesNotExist && ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SetGT(string formatName, AdgKeyTable key, int readMode)
    {
      try
      {
        seek(formatName, key, readMode);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SetLL(string formatName, AdgKeyTable key, int readMode)
    {
      try
      {
        seek(formatName, key, readMode);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Seek(string formatName, AdgKeyTable key, int readMode)
    {
      try
      {
        seek(formatName, key, readMode);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Seek(string formatName, AdgKeyTable key, int readMode, out char err)
    {
      try
      {
        seek(formatName, key, readMode);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    private void seekRRN(string formatName, int rrn, int readMode)
    {
      GlobalFlags.SetFlag("%notfound", false);
      IsFound = true;
      GlobalFlags.SetFlag("%equal", false);
      IsEqual = false;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      SeekMode seekReadMode = (SeekMode)readMode;
      try
      {
        if (isStarFile(formatName))
          fileAdapter.ResetFormat();
        else if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);
        fileAdapter.SeekRRN(seekReadMode, rrn - 1);
        if (fileAdapter.ExactSeek)
        {
          GlobalFlags.SetFlag("%equal", true);
          IsEqual = true;
        }
      }
      catch (dgException ex)
      {
        if (ex.Error != dgErrorNumber.Err_RecordNotFound)
        {
          LastException = new DataGateException(DclFileName, ex);
          throw LastException;
        }
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SeekRRN(string formatName, int rrn, int readMode)
    {
      try
      {
        seekRRN(formatName, rrn, readMode);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SeekRRN(string formatName, int rrn, int readMode, out char err)
    {
      try
      {
        seekRRN(formatName, rrn, readMode);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    #endregion

    private void setRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool startAt, bool includeFirstKey, int includeLastKey)
    {
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        RangeMode rangeMode = RangeMode.SetGreaterThanEqual;
        if (startAt) rangeMode = RangeMode.SetGreaterThan;

        RangeFirst rangeFirst = RangeFirst.StartHere;
        if (!includeFirstKey) rangeFirst = RangeFirst.StartAfter;

        RangeLast rangeLast = RangeLast.EndHere;
        if(includeLastKey == 1)
            rangeLast = RangeLast.EndBefore;
            else if(includeLastKey == 2)
          rangeLast = RangeLast.EndAfter;

        if (isStarFile(formatName))
          fileAdapter.ResetFormat();
        else if (IsDefaultRFN)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0));
        else
          fileAdapter.SetFormat(formatName);
        fileAdapter.SeekRange(rangeMode, firstKey, rangeFirst, lastKey, rangeLast);
      }
      catch (dgException ex)
      {
        LastException = new DataGateException(DclFileName, ex);
        throw LastException;
      }

      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SetRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool startAt, bool includeFirstKey, int includeLastKey)
    {
      try
      {
        setRange(formatName, firstKey, lastKey, startAt, includeFirstKey, includeLastKey);
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SetRange(string formatName, AdgKeyTable firstKey, AdgKeyTable lastKey, bool startAt, bool includeFirstKey, int includeLastKey, out char err)
    {
      try
      {
        setRange(formatName, firstKey, lastKey, startAt, includeFirstKey, includeLastKey);
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    #region Unlock

    private void unlock()
    {
      if (IsEof)
        return;
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        fileAdapter.ReleaseCurrent();
        if (dataSet.CurrentFormatIndex >= 0)
          dataSet.Tables[dataSet.CurrentFormatIndex].Clear();
      }
      catch (dgException ex)
      {
        LastException = new DataGateException(DclFileName, ex);
        throw LastException;
      }

    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Unlock()
    {
      try
      {
        unlock();
      }
      catch
      {
        InfSR?.Invoke();
        throw;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void Unlock(out char err)
    {
      try
      {
        unlock();
        err = '0';
      }
      catch
      {
        err = '1';
      }
    }

    #endregion

    #region Write, Update

    private void update(string formatName, Action<string> loadBuffer)
    {
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        if (isStarFile(formatName))
        {
          int idx = fileAdapter.CurrentFormatIndex;
          fileAdapter.SetFormat(fileAdapter.GetFormatName(idx));
          formatName = dataSet.GetFormatName(idx);
        }
        else if (IsDefaultRFN || dataSet.Formats == 1)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0)); // special case for Rename Format converted files
        else
          fileAdapter.SetFormat(formatName);
        
        bool added = dataSet.SetActive(formatName, 0);
        if (!added)
          dataSet.PrepareRow(formatName);

        loadBuffer(formatName); // pop the record buffer into the format table row

        if (!added)
          dataSet.AddRow(formatName);
        fileAdapter.ChangeCurrent(dataSet);

        dataSet.Tables[fileAdapter.FormatRequested].Clear();
      }
      catch (dgException ex)
      {
        LastException = new DataGateException(DclFileName, ex);
        throw LastException;
      }
    }

    protected override void update(string formatName, char[] optionIndicators)
    {
      update(formatName, (fmtName) =>
      {
        populateBuffer(fmtName);
      });
    }

    protected override void update(string formatName, char[] optionIndicators, IDS fromDS)
    {
      update(formatName, (fmtName) =>
      {
        if (fromDS is IDS2)
          loadRecord(fmtName, (fromDS as IDS2).DumpToBuffer(), true);
        else
          loadRecord(fmtName, fromDS.Dump(), false);
      });
    }

    protected override void updateFlds(string formatName, string[] fieldNames)
    {
      update(formatName, (fmtName) =>
      {
        populateBufferWithFields(fmtName, fieldNames);
      });
    }

    private void baseWrite(string formatName, char[] optionIndicators)
    {
      base.write(formatName, optionIndicators);
    }

    protected override void write(string formatName, char[] optionIndicators)
    {
      write(formatName, optionIndicators, (fmtName) =>
      {
        baseWrite(fmtName, optionIndicators);
      });
    }

    private void baseWrite(string formatName, char[] optionIndicators, IAvrDataSet fromDS)
    {
      base.write(formatName, optionIndicators, fromDS);
    }

    protected override void write(string formatName, char[] optionIndicators, IAvrDataSet fromDS)
    {
      write(formatName, optionIndicators, (fmtName) =>
      {
        baseWrite(fmtName, optionIndicators, fromDS);
      });
    }

    private void write(string formatName, char[] optionIndicators, Action<string> callBase)
    {
      if (!IsOpen)
      {
        FileNotOpenException ex = new FileNotOpenException(DclFileName);
        LastException = ex; throw ex;
      }
      LastException = null;
      try
      {
        if (RpgFile.isStarFile(formatName))
        {
          fileAdapter.ResetFormat();
          formatName = dataSet.GetFormatName(fileAdapter.CurrentFormatIndex);
        }
        else if (IsDefaultRFN || dataSet.Formats == 1)
          fileAdapter.SetFormat(fileAdapter.GetFormatName(0)); // special case for Rename Format converted files
        else
          fileAdapter.SetFormat(formatName);
        
        callBase(formatName);
        
        fileAdapter.AddRecord(dataSet);
        dataSet.Tables[fileAdapter.FormatRequested].Clear(); // just in case it was filled from a previous EOF I/O
      }
      catch (dgException ex)
      {
        LastException = new DataGateException(DclFileName, ex);
        throw LastException;
      }
    }

    #endregion
  }
}

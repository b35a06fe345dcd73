// ReSharper disable InconsistentNaming

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using CYRIVO.Runtime;
using CYRIVO.DataGate.Client;
using System.Data;

namespace CYRIVO.VisualRPG.Runtime {
  /// <summary>
  /// Abstract workstation file. Each record format is a table in an AdgDataSet, and display I/O
  /// goes to an IDisplayFile. Open must succeed before any other operation, because it creates the
  /// data set, the display file and the per-format action map that every later call reads.
  /// Subclasses supply attachBuffer and the record-buffer methods used here.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public abstract class WorkStnFile : RpgFile {
    //---------------------------------------------------------------------
    private IDisplayFile displayFile;
    /// <summary>
    /// Optional hook that open passes this instance to. When it is still null at open, it is taken
    /// from DefaultOverriderProvider, if that is set.
    /// </summary>
    private IWorkStnFileOverrider overrider;
    /// <summary>
    /// Process-wide provider. Open reads it only when no overrider was assigned to the instance
    /// beforehand.
    /// </summary>
    public static IWorkStnFileOverriderProvider DefaultOverriderProvider = null;
    /// <summary>
    /// Process-wide factory that open calls without a null check, both to find a shared display
    /// file and to build a new one. It must be set before any file is opened.
    /// </summary>
    public static IWebDisplayFileProvider DefaultWebDisplayFileProvider = null;
    // Externals:
    public Boolean shareOpenDataPath = false;
    /// <summary>
    /// Path of the display page. If it is still null when open runs, it becomes "./" + DclFileName
    /// + ".aspx".
    /// </summary>
    public String FilePath;

    //----
    private int sflRecordCount;
    /// <summary>
    /// Zero-based index of the current subfile row. SflRRN adds one, so a stored 4 is reported as
    /// RRN 5.
    /// </summary>
    private int sflRRN;
    private String lastFormatName;
    private String inFormatForAnonymousReads; // workstation file uses format with Opt==I (doesn't return same data) to read into
    /// <summary>
    /// Set by write for formats without input-capable columns. A star-name READ considers it only
    /// when the input format is not active with a row.
    /// </summary>
    private String outFormatForAnonymousReads; // workstation file uses format with Opt==N (returns same data) to read into

    //----
    // INnn indicators: currently only supported on EXFMT.
    public bool INKA;
    public bool INKB;
    public bool INKC;
    public bool INKD;
    public bool INKE;
    public bool INKF;
    public bool INKG;
    public bool INKH;
    public bool INKI;
    public bool INKJ;
    public bool INKK;
    public bool INKL;
    public bool INKM;
    public bool INKN;
    public bool INKP;
    public bool INKQ;
    public bool INKR;
    public bool INKS;
    public bool INKT;
    public bool INKU;
    public bool INKV;
    public bool INKW;
    public bool INKX;
    public bool INKY;

    //---------------------------------------------------------------------

    [Obsolete("Use new StarOptionIndFieldName")]
    public const string StarInFieldName = StarOptionIndFieldName;
    /// <summary>
    /// Bookkeeping columns kept in every format table: response indicators returned to the program,
    /// option indicators sent with the row, and the row's direction code.
    /// </summary>
    public const string StarResponseIndFieldName = "*ResponseIndicators";
    public const string StarOptionIndFieldName = "*Indicators";
    public const string StarDirFieldName = "*Direction";
    public const string StarDirectionOut = "O";
    public const string StarDirectionIn = "I";
    public const string StarDirectionInAttn = "N";
    public const string StarDirectionVoid = "V";
    public const string StarDirectionRead = "R";
    public const string StarDirectionReadAttn = "A";
    public const string StarDirectionNotActive = "X";
    /// <summary>
    /// Maps an upper-case format name to its FormatActions, SubfileActions or
    /// SubfileControlActions. It is rebuilt by buildFormatActions on each open, and lookups with
    /// names in other cases return null.
    /// </summary>
    private ListDictionary formatsActions;

    //---------------------------------------------------------------------
    protected abstract void attachBuffer(AdgDataSet dataSet);

    //----
    public int SflRRN { get { return sflRRN + 1; } }
    /// <summary>
    /// Returns the name stored by the most recent operation, not the format currently shown on the
    /// display.
    /// </summary>
    public string FormatName { get { return lastFormatName; } }

    //---------------------------------------------------------------------
    // These Feedback Area items are set at other times, but passed out
    // (at times to be specified) for use by spool file writing code
    public short FeedbackFlags {
      // The feedback properties read straight through to displayFile, so they can only be used
      // after open has assigned it.
      get { return displayFile.FeedbackFlags; }
    }

    /// <summary>
    /// Writable so a caller can replace the AID byte. resetINK reads the display file's value after
    /// each display read.
    /// </summary>
    public byte FeedbackAID {
      get { return displayFile.FeedbackAID; }
      set { displayFile.FeedbackAID = value; }
    }

    public short FeedbackCursor {
      get { return displayFile.FeedbackCursor; }
    }

    public short FeedbackActiveWindowCursor {
      get { return displayFile.FeedbackActiveWindowCursor; }
    }

    public short FeedbackCursorCol {
      // The cursor is packed with the row in the high byte and the column in the low byte. For
      // example, 0x0A14 gives column 20 here and row 10 in FeedbackCursorRow.
      get { return (short)(displayFile.FeedbackCursor & 0xFF); }
    }

    public short FeedbackCursorRow {
      // Shift binds tighter than &, so this is (cursor >> 8) & 0xFF, the high byte.
      get { return (short)(displayFile.FeedbackCursor >> 8 & 0xFF); }
    }

    public short FeedbackActiveWindowCursorCol {
      // Same byte packing as FeedbackCursor, applied to the active window's cursor.
      get { return (short)(displayFile.FeedbackActiveWindowCursor & 0xFF); }
    }

    public short FeedbackActiveWindowCursorRow {
      get { return (short)(displayFile.FeedbackActiveWindowCursor >> 8 & 0xFF); }
    }

    public string FeedbackField {
      get { return displayFile.FeedbackField; }
    }

    public short FeedbackLowestSubfile {
      get { return displayFile.FeedbackLowestSubfile; }
    }

    public int FeedbackSubfileRecords {
      // Counted by this class, not the display file. It is reset by SFLCLR and SFLINZ, set from
      // the message subfile's row count, and increased by each subfile write.
      get { return sflRecordCount; }
    }


    //---------------------------------------------------------------------
    // constructor.
    public WorkStnFile(string dclWorkstationFileName, string filePath, bool shareOpenDataPath) : this(dclWorkstationFileName, filePath, shareOpenDataPath, null) { }

    /// <summary>
    /// Only stores settings; nothing is allocated until open. With sflRRN at 0, SflRRN reports 1
    /// before any chain or read.
    /// </summary>
    public WorkStnFile(string dclWorkstationFileName, string filePath, bool shareOpenDataPath, Action infSR) : base(dclWorkstationFileName, infSR) {
      FilePath = filePath;
      sflRRN = 0;
      this.shareOpenDataPath = shareOpenDataPath;
      sflRecordCount = 0;
    }


    //---------------------------------------------------------------------
    public AdgDataSet DataSet { get { return this.dataSet; } }

    /// <summary>
    /// An overrider assigned here before open takes precedence over the DefaultOverriderProvider
    /// lookup.
    /// </summary>
    public IWorkStnFileOverrider Overrider {
      [EditorBrowsable(EditorBrowsableState.Never)]
      get { return overrider; }
      [EditorBrowsable(EditorBrowsableState.Never)]
      set { overrider = value; }
    }

    // ChainRRN
    // -------------------------------------------------------------------

    protected void chainRRN(string formatName, int rrn, IDS indDS) {
      // IDS2/DS2 changes
      var flg = (indDS as IDS2);
      // IDS2 supplies its buffer through DumpToBuffer, and other IDS types through Dump. Either
      // way the text lists the indicators in order starting at indicator 01.
      var source = flg != null ? flg.DumpToBuffer() : indDS.Dump();

      // The leading "0" pads index 0, so indicator N sits at ch[N]. For example, indicator 03 is
      // ch[3], which is the numbering eval uses for conditions.
      char[] ch = ("0" + source).ToCharArray();
      // The char[] overload merges the row's response indicators into ch in place.
      chainRRN(formatName, rrn, ch);
      // Copies positions 1 to 99 back into the data structure so it sees the merged values. The
      // dump must be at least 99 characters long, or the string constructor throws.
      source = new string(ch, 1, 99); // using super fixed pos char buffer, slice out the indicators and put back in DS

      // IDS2/DS2 changes
      var flg2 = (indDS as IDS2);
      if (flg2 != null)
        flg2.LoadFromBuffer(source);
      else
        indDS.Load(source);
    }


    /// <summary>
    /// CHAIN by 1-based RRN into a subfile format. A missing, void or inactive row sets IsFound
    /// false and %notfound true instead of throwing.
    /// </summary>
    protected void chainRRN(string formatName, int rrn, char[] indicators) {
      // Only an unopened file throws here. Every other failed lookup below is reported through
      // IsFound.
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      // Must adjust rrn from user 1-based rrn to 0-based rrn
      this.sflRRN = rrn - 1; // Save adjusted RRN

      // If format name is '*FILE' or '*RCD', it is some variation -- sorted out by underlying mechanism -- of the file level name.
      // SO reassign name to be appropriate actual record format name.
      if (isStarFile(formatName))
        formatName = this.dataSet.GetFormatName(0);

      this.lastFormatName = formatName;

      this.IsFound = false;
      // We set IsFound = false above and transform true if we can chain to the record 
      // and then activate it.
      //  
      // - Record number must be positive and <= lastRRN. By DataSet definition the record
      //   record number is first record is 0.
      // - The target record must NOT be deleted (state V in RPG) even though it physically
      //   exists in the DataSet.
      // - As with a READC Direction= X (blank line in subfile) must be placed in R state
      if (dataSet.SetActive(formatName, sflRRN)) {
        // Casts the AdgDataSet to System.Data.DataSet and takes the whole row at the zero-based
        // index. Despite the name, it holds the direction as well as the response indicators.
        var resultingIndicators = ((DataSet)dataSet).Tables[formatName].Rows[sflRRN];
        // V padding rows and X inactive rows count as not found. For example, if a subfile write
        // of RRN 5 padded rows 3 and 4, a chain to RRN 3 fails here.
        if (resultingIndicators[StarDirFieldName].ToString() != StarDirectionVoid &&
            resultingIndicators[StarDirFieldName].ToString() != StarDirectionNotActive) {
          // Marks the row as read and accepts changes, so a later readNextChanged no longer sees
          // it as modified, and update accepts it because its direction is R.
          resultingIndicators[StarDirFieldName] = StarDirectionRead;
          resultingIndicators.AcceptChanges();
          // Fills the record buffer from the row that SetActive just made current.
          this.populateFields();
          this.mergeResultingIndicators(indicators, resultingIndicators[StarResponseIndFieldName].ToString());
          // Stores the current row in the display file. Update and readNextChanged later get it
          // back through GetCurrentRow.
          displayFile.SetCurrentRow(formatName, sflRRN);
          this.IsFound = true;
        }
      }

      // Set %noFound flag
      GlobalFlags.SetFlag("%notfound", !this.IsFound);
    }

    /// <summary>
    /// The err overloads catch every exception and report '1' without running INFSR. LastException
    /// may still hold the failure.
    /// </summary>
    public void ChainRRN(string formatName, int rrn, IDS indDS, out char err) {
      try {
        this.chainRRN(formatName, rrn, indDS);
        err = '0';
      } catch {
        err = '1';
      }
    }

    public void ChainRRN(string formatName, int rrn, char[] indicators, out char err) {
      try {
        this.chainRRN(formatName, rrn, indicators);
        err = '0';
      } catch {
        err = '1';
      }
    }

    /// <summary>
    /// The non-err overloads run the INFSR subroutine, if one was given, and then rethrow the
    /// original exception.
    /// </summary>
    public void ChainRRN(string formatName, int rrn, IDS indDS) {
      try {
        this.chainRRN(formatName, rrn, indDS);
      } catch {
        if (InfSR != null) InfSR(); throw;
      }
    }

    public void ChainRRN(string formatName, int rrn, char[] indicators) {
      try {
        this.chainRRN(formatName, rrn, indicators);
      } catch {
        if (InfSR != null) InfSR(); throw;
      }
    }

    /// <summary>
    /// Base CHAIN-by-RRN entry point. It passes a scratch array, so the merged response indicators
    /// are discarded, and noLock has no effect.
    /// </summary>
    protected override void chainRRN(string formatName, int rrn, bool noLock) {
      char[] indicators = new char[99];
      this.chainRRN(formatName, rrn, indicators);
    }

    protected override void chainKey(string formatName, AdgKeyTable key, bool noLock) {
      // Keyed CHAIN is always rejected. The exception is stored in LastException and then thrown.
      throw LastException = new AvrException("CHAIN not supported on WorkStnFile");
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    protected override void chainKey(string formatName, AdgKeyTable key, bool noLock, IDS ds) {
      throw LastException = new AvrException("CHAIN not supported on WorkStnFile");
    }

    // -------------------------------------------------------------------
    // close
    // -------------------------------------------------------------------
    protected override void close() {
      // Does nothing on a closed file. Clearing IsOpen lets open run again, which builds a fresh
      // data set and action map.
      if (IsOpen) {
        this.dataSet = null;
        displayFile.Close();
        IsOpen = false;
      }
    }


    // ---------------------------------------------------------------------------------
    // DELETEByRRN
    // ------------------------------------------------------------------
    //
    protected override void deleteByRRN(string formatName, int rrn) {
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      // Upper-casing keeps lastFormatName consistent with the names the other operations store.
      formatName = formatName.ToUpper();
      this.lastFormatName = formatName;

      // Save adjusted RRN
      this.sflRRN = rrn - 1;

      try {
        // The row index is zero-based, so RRN 1 deletes row 0.
        dataSet.DeleteRow(formatName, rrn - 1);
        GlobalFlags.SetFlag("%notfound", false);
        IsFound = true;
        // A current row of -1 means no row is current. Update rejects a negative current row as an
        // update without a prior read.
        displayFile.SetCurrentRow(formatName, -1);
      } catch (CYRIVO.DataGate.Common.dgException e) {
        // A missing row only sets the not-found flags. Any other DataGate error is wrapped in
        // DataGateException, stored and rethrown.
        GlobalFlags.SetFlag("%notfound", true);
        IsFound = false;

        // RRN not found in File is not really an exception so only set and throw
        // exception if some other reason for failure
        if (e.Error != CYRIVO.DataGate.Common.dgErrorNumber.RowNotFound) {
          LastException = new DataGateException(DclFileName, e);
          throw LastException;
        }
      }
    }


    // ---------------------------------------------------------------------------------
    // OPEN
    // ------------------------------------------------------------------
    protected void open() {
      // Opening twice throws FileAlreadyOpenException instead of replacing the display file.
      if (IsOpen) {
        AvrException exc = LastException = new FileAlreadyOpenException(this.DclFileName);
        throw exc;
      }

      if (FilePath == null)
        FilePath = "./" + DclFileName + ".aspx";
      // Overrides are applied before the display file is created. ApplyOverrides receives this
      // instance, so public settings such as FilePath and shareOpenDataPath can still change here.
      if (overrider == null && DefaultOverriderProvider != null) overrider = DefaultOverriderProvider.WorkStnFileOverrider;
      if (overrider != null) overrider.ApplyOverrides(DclFileName, this);

      IDisplayFile dispFile = null;
      // With a shared data path, the provider is asked for a display file already opened under the
      // same name.
      if (shareOpenDataPath) {
        dispFile = DefaultWebDisplayFileProvider.GetSharedFile(DclFileName);
      }
      // Attaching to a shared file reuses its data set. attachBuffer lets the subclass bind its
      // buffer, and neither addResponseInd nor Open is called on this path.
      if (dispFile != null) {
        dataSet = DefaultWebDisplayFileProvider.Attach(dispFile);
        attachBuffer(dataSet);
      } else {
        // Without a shared file, a new buffer is allocated and given the response-indicator column
        // in every table. Only then is the display file built on it and opened.
        dataSet = this.allocateBuffer();
        addResponseInd(dataSet);
        dispFile = DefaultWebDisplayFileProvider.GetNewWebDisplayFile(DclFileName, FilePath, dataSet, shareOpenDataPath);
        dispFile.Open();
      }
      this.displayFile = dispFile;
      // The action map is built from whichever data set was chosen. IsOpen is set last, so an
      // exception anywhere above leaves the file closed.
      buildFormatActions();
      this.IsOpen = true;
    }

    public void Open() {
      try {
        open();
      } catch {
        // An open failure sets StatusCode 1217, runs INFSR if present and rethrows. The err
        // overload does neither of the first two.
        this.StatusCode = 1217;
        if (InfSR != null) InfSR();
        throw;
      }
    }

    public void Open(out char err) {
      try {
        this.open();
        err = '0';
      } catch {
        err = '1';
      }
    }

    /// <summary>
    /// Adds a non-null string column named *ResponseIndicators, mapped as an XML attribute with a
    /// "direction" property of "2", to every table that lacks it. Existing columns are left
    /// untouched.
    /// </summary>
    private void addResponseInd(AdgDataSet dataSet) {
      foreach (DataTable dt in ((DataSet)dataSet).Tables) {
        if (!dt.Columns.Contains(StarResponseIndFieldName)) {
          DataColumn dc = dt.Columns.Add(StarResponseIndFieldName, typeof(string));
          dc.ColumnMapping = MappingType.Attribute;
          dc.AllowDBNull = false;
          dc.ExtendedProperties.Add("direction", 2.ToString());
        }
      }
    }


    /// <summary>
    /// A format counts as a subfile only if its actions were built as SubfileActions. An unknown
    /// name gives null, so it is false.
    /// </summary>
    private bool isSubfile(string formatName) {
      return this.getFormatActions(formatName) is SubfileActions;
    }

    /// <summary>
    /// Lookup is by exact key. Callers upper-case the name first, because the keys were upper-cased
    /// when the map was built.
    /// </summary>
    private FormatActions getFormatActions(string formatName) {
      return (FormatActions)formatsActions[formatName];
    }

    /// <summary>
    /// Scans the tables for the control format whose "sflctl" property names this subfile, ignoring
    /// case. Returns null when no control format refers to it.
    /// </summary>
    private SubfileControlActions getControlActionsForSubfile(string formatName) {
      foreach (DataTable dt in ((DataSet)dataSet).Tables) {
        if (formatName.Equals(dt.ExtendedProperties["sflctl"] as string, StringComparison.CurrentCultureIgnoreCase))
          return formatsActions[dt.TableName] as SubfileControlActions;
      }
      return null;
    }
    /// <summary>
    /// First pass: a table with a true "issubfile" property becomes SubfileActions, one without
    /// "sflctl" becomes plain FormatActions, and the rest become control actions for the subfile
    /// named in "sflctl". Second pass: each control copies its page and size settings into its
    /// subfile's actions.
    /// </summary>
    private void buildFormatActions() {
      this.formatsActions = new ListDictionary();
      foreach (DataTable dt in ((DataSet)dataSet).Tables) {
        FormatActions fmtActions = null;
        string fmtUpperName = dt.TableName.ToUpper();
        var dumbSflCtlName = dt.ExtendedProperties["sflctl"];
        var dumbIsSubfile = dt.ExtendedProperties["issubfile"];
        if (dumbIsSubfile != null && Convert.ToBoolean(dumbIsSubfile)) {
          fmtActions = new SubfileActions(dt);
        } else if (dumbSflCtlName == null) {
          fmtActions = new FormatActions(dt);
        } else {
          fmtActions = new SubfileControlActions(dt, ((string)dumbSflCtlName).ToUpper()); // get control data into fmtActions control structure
        }
        // ListDictionary.Add throws on a duplicate key. Two tables whose names differ only in case
        // therefore make open fail.
        this.formatsActions.Add(fmtUpperName, fmtActions);
      }

      // next, go through and set the subfileControlActions
      foreach (FormatActions fa in this.formatsActions.Values) {
        if (fa is SubfileControlActions) {
          SubfileControlActions sflFa = (SubfileControlActions)fa;
          // SubfileName was upper-cased in the constructor call, so it matches the map's keys. A
          // control naming a missing subfile is skipped.
          SubfileActions subfileFA = this.formatsActions[sflFa.SubfileName] as SubfileActions;
          if (subfileFA != null) {
            // Convert.ToInt32 of a null string gives 0, so a missing sflpag or sflsiz leaves 0,
            // which recFitInSubfile treats as no limit. Non-numeric text throws and fails open.
            subfileFA.PageSize = Convert.ToInt32(sflFa.SubfilePageStr);
            subfileFA.MaxSize = Convert.ToInt32(sflFa.SubfileSizeStr);
          }
        }
      }
    }

    /// <summary>
    /// Settings for one format, read once from the table's ExtendedProperties when the file is
    /// opened.
    /// </summary>
    private class FormatActions {
      public readonly bool ReturnSameData;
      public readonly bool HasInputFields;
      public readonly string EraseFormatsExp;
      public readonly string ResponseIndTemplate;
      public FormatActions(DataTable controlTable) {
        object dumbReturnData = controlTable.ExtendedProperties["returndata"];
        ReturnSameData = dumbReturnData != null && Convert.ToBoolean(dumbReturnData);
        // Stored upper-cased. Write compares it with *NONE and otherwise hands it to
        // removeFormats.
        EraseFormatsExp = getExpression(controlTable, "erase").Trim().ToUpper();
        // the 'responseinds' key is the 'indictors_to_return' specified by user in DDS
        ResponseIndTemplate = CYRIVO.Runtime.WingsRecordFormat.MakeResponseIndTemplate(getExpression(controlTable, "responseinds"));
        HasInputFields = hasInputFields(controlTable);
      }
      /// <summary>
      /// Returns null when the key is absent. Otherwise it turns "&amp;amp;" back into "&amp;", so
      /// AND conditions stored in XML-escaped form evaluate correctly.
      /// </summary>
      protected string getExpression(DataTable ctlTable, string keyword) {
        object o = ctlTable.ExtendedProperties[keyword];
        if (o == null) return null;
        return o.ToString().Replace("&amp;", "&");
      }
      protected string getIndExpression(DataTable controlTable, string keyword) {
        return getExpression(controlTable, keyword);
      }
      /// <summary>
      /// Only the text "True", in any case, gives true. An absent key or any other value gives
      /// false.
      /// </summary>
      protected bool getBoolValue(DataTable ctlTable, string keyword) {
        object o = ctlTable.ExtendedProperties[keyword];
        if (o == null) return false;
        return o.ToString().Equals("True", StringComparison.CurrentCultureIgnoreCase);
      }
      /// <summary>
      /// True when any column's "direction" property parses to an int with the 2 bit set. For
      /// example, "3" counts and "1" does not; values that fail to parse are skipped.
      /// </summary>
      private bool hasInputFields(DataTable formatTable) {
        foreach (var dc in formatTable.Columns) {
          PropertyCollection pc = ((DataColumn)dc).ExtendedProperties;
          if (pc.ContainsKey("direction")) {
            try {
              if ((int.Parse(pc["direction"] as string) & 2) != 0)
                return true;
            } catch { }
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Settings for a subfile control format. Most are indicator conditions evaluated by isTrue at
    /// write time, where a null condition counts as true.
    /// </summary>
    private class SubfileControlActions : FormatActions {
      public readonly string SubfileName;
      public readonly string ClearRecords;
      public readonly string DisplayRecords;
      public readonly string DisplayFields;
      public readonly string InitFields;
      public readonly string SubfilePageStr;
      public readonly string SubfileSizeStr;
      public readonly string ProgramQueue; // defaults to *NONE
      public readonly bool InitNotActive;
      public SubfileControlActions(DataTable controlTable, string subfileName)
        : base(controlTable) {
        SubfileName = subfileName;
        ClearRecords = getIndExpression(controlTable, "sflclr");
        DisplayRecords = getIndExpression(controlTable, "sfldsp");
        DisplayFields = getIndExpression(controlTable, "sfldspctl");
        InitFields = getIndExpression(controlTable, "sflinz");
        InitNotActive = getBoolValue(controlTable, "sflrna");
        // Kept as text here. buildFormatActions converts them into the PageSize and MaxSize of the
        // named subfile.
        SubfilePageStr = getExpression(controlTable, "sflpag");
        SubfileSizeStr = getExpression(controlTable, "sflsiz");
        ProgramQueue = getExpression(controlTable, "sflpgmq");
      }
    }

    /// <summary>
    /// Settings for a subfile record format. PageSize and MaxSize stay 0 unless a control format
    /// names this subfile.
    /// </summary>
    private class SubfileActions : FormatActions {
      public int PageSize;
      public int MaxSize;
      public readonly string NextChanged;
      public SubfileActions(DataTable controlTable)
        : base(controlTable) {
        PageSize = 0;
        MaxSize = 0;
        // Condition that decides whether a written or updated row keeps its changed state, which
        // is what readNextChanged looks for.
        NextChanged = getIndExpression(controlTable, "sflnxtchg");
      }
    }
    // ---------------------------------------------------------------------------------
    // EXFMT
    // ------------------------------------------------------------------
    //
    protected void exFmt(string formatName, IDS indDS) {
      // IDS2/DS2 changes
      var flg = (indDS as IDS2);
      // Same padding and slicing as chainRRN's IDS overload: indicator N sits at index N of the
      // buffer, and positions 1 to 99 go back into the data structure.
      var source = flg != null ? flg.DumpToBuffer() : indDS.Dump();

      char[] ch = ("0" + source).ToCharArray();
      this.exFmt(formatName, ch);
      source = new string(ch, 1, 99); // using super fixed pos char buffer, slice out the indicators and put back in DS

      // IDS2/DS2 changes
      var flg2 = (indDS as IDS2);
      if (flg2 != null)
        flg2.LoadFromBuffer(source);
      else
        indDS.Load(source);
    }

    /// <summary>
    /// EXFMT is a write followed by a read of the same format. The star name is resolved first so
    /// both steps use one concrete format.
    /// </summary>
    protected void exFmt(string formatName, char[] optionIndicators) {
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      // If format name is '*FILE' or '*RCD', it is some variation -- sorted out by underlying mechanism -- of the file level name.
      // SO reassign name to be appropriate actual record format name.
      if (isStarFile(formatName))
        formatName = this.dataSet.GetFormatName(0);

      this.lastFormatName = formatName;

      // Write leaves a single O row, so the read that follows fetches fresh input from the
      // display.
      write(formatName, optionIndicators);
      read(formatName, optionIndicators);
    }

    public void ExFmt(string formatName, IDS indDS) {
      try {
        exFmt(formatName, indDS);
      } catch {
        if (InfSR != null) InfSR(); throw;
      }
    }

    public void ExFmt(string formatName, char[] optionIndicators) {
      try {
        exFmt(formatName, optionIndicators);
      } catch {
        if (InfSR != null) InfSR(); throw;
      }
    }


    public void ExFmt(string formatName, IDS indDS, out char err) {
      try {
        exFmt(formatName, indDS);
        err = '0';
      } catch {
        err = '1';
      }
    }

    public void ExFmt(string formatName, char[] optionIndicators, out char err) {
      try {
        exFmt(formatName, optionIndicators);
        err = '0';
      } catch {
        err = '1';
      }
    }

    // ---------------------------------------------------------------------------------
    // READ
    // ---------------------------------------------------------------------------------
    //
    protected void read(string formatName, IDS indDS) {
      // IDS2/DS2 changes
      var flg = (indDS as IDS2);
      // Same padded-buffer handling as the other IDS overloads.
      var source = flg != null ? flg.DumpToBuffer() : indDS.Dump();

      char[] ch = ("0" + source).ToCharArray();
      this.read(formatName, ch);

      source = new string(ch, 1, 99); // using super fixed pos char buffer, slice out the indicators and put back in DS

      // IDS2/DS2 changes
      var flg2 = (indDS as IDS2);
      if (flg2 != null)
        flg2.LoadFromBuffer(source);
      else
        indDS.Load(source);
    }

    /// <summary>
    /// READ resolves the format, rewrites any stale read row, fetches input from the display only
    /// when no unread row exists, then fills fields and merges response indicators. An empty table
    /// after the fetch means end of file.
    /// </summary>
    protected void read(string formatName, char[] indicators) {
      // End of file is cleared at entry, so any exception thrown below leaves %eof false.
      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;

      // Do some basic checks before we start writing funcitons
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      // a specific format must be active before reading
      if (!isStarFile(formatName) && !this.displayFile.IsActive(formatName)) {
        AvrException exc = LastException = new InvalidInputAttemptException(formatName, DclFileName);
        throw exc;
      }

      // If format name is '*FILE' or '*RCD', it is some variation -- sorted out by underlying mechanism -- of the file level name.
      // SO reassign name to be appropriate actual record format name.
      if (isStarFile(formatName)) {
        // Prefers the last written input-capable format when the display has it active and its
        // table holds a row.
        System.Data.DataTable inTable = ((DataSet)this.dataSet).Tables[this.inFormatForAnonymousReads];
        bool inTableIsActive = inTable != null && (this.displayFile.IsActive(this.inFormatForAnonymousReads) && inTable.Rows.Count > 0);
        if (inTableIsActive) {
          // A row already read (R) that does not return the same data is written again, putting
          // fresh output on the display before reading.
          if (inTable.Rows[0][StarDirFieldName].ToString() == StarDirectionRead &&
              !this.getFormatActions(this.inFormatForAnonymousReads).ReturnSameData)
            write(this.inFormatForAnonymousReads, indicators);
        }
        System.Data.DataTable outTable = null;
        bool outTableIsActive = false;
        // The output-only format is tried only when the input format was not usable.
        if (!inTableIsActive) {
          outTable = ((DataSet)this.dataSet).Tables[this.outFormatForAnonymousReads];
          outTableIsActive = outTable != null && (this.displayFile.IsActive(this.outFormatForAnonymousReads) && outTable.Rows.Count > 0);
          if (outTableIsActive)
            if (outTable.Rows[0][StarDirFieldName].ToString() == StarDirectionRead &&
                !this.getFormatActions(this.outFormatForAnonymousReads).ReturnSameData)
              write(this.outFormatForAnonymousReads, indicators);
        }
        // formats that were never written have no rows; fall back to those
        if (inTableIsActive)
          formatName = this.inFormatForAnonymousReads;
        else if (outTableIsActive)
          formatName = this.outFormatForAnonymousReads;
        else if (inTable != null && inTable.Rows.Count == 0)
          formatName = this.inFormatForAnonymousReads;
        else if (outTable != null && outTable.Rows.Count == 0)
          formatName = this.outFormatForAnonymousReads;
        else throw new InvalidInputAttemptException(formatName, DclFileName);
      }


      formatName = formatName.ToUpper();
      this.lastFormatName = formatName;

      // Table lookup by the upper-cased name.
      DataTable tbl = ((DataSet)dataSet).Tables[formatName];

      bool readDataFromPage = false;
      // The same rewrite rule applies to the resolved format. Writing again resets the row to O,
      // so the check below goes to the display for new input.
      if (tbl.Rows.Count > 0 && tbl.Rows[0][StarDirFieldName].ToString() == StarDirectionRead && !this.getFormatActions(formatName).ReturnSameData)
        this.Write(formatName, indicators);

      // Have we already read the data
      if (tbl.Rows.Count == 0 || tbl.Rows[0][StarDirFieldName].ToString() == StarDirectionOut)
        readDataFromPage = true;
      // Reread if we are returning same data (really only should happen on CUSTOM attention keys
      else if (tbl.Rows[0][StarDirFieldName].ToString() == StarDirectionRead ||
               tbl.Rows[0][StarDirFieldName].ToString() == StarDirectionReadAttn) {
        if (!this.getFormatActions(formatName).ReturnSameData)  // if we are, we will just reuse the same Data and not read more.
          throw new InvalidInputAttemptException(formatName, DclFileName);
      }

      // readDisplayFile also recomputes INKA to INKY from the new AID byte.
      if (readDataFromPage) readDisplayFile(); // read the data from the HTML form

      // is there still no data? If so we have hit the end of file
      if (tbl.Rows.Count == 0) {
        GlobalFlags.SetFlag("%eof", true);
        IsEof = true;
        return;
      }

      // else get the data
      if (tbl.Rows[0][StarDirFieldName].ToString() == StarDirectionIn ||
          tbl.Rows[0][StarDirFieldName].ToString() == StarDirectionRead) {
        dataSet.SetActive(formatName, 0);
        populateFields(); // populate the record buffer
        tbl.Rows[0][StarDirFieldName] = StarDirectionRead; // set the read flag
      } else
        tbl.Rows[0][StarDirFieldName] = StarDirectionReadAttn;

      // Response indicators are merged whichever branch ran above.
      mergeResultingIndicators(indicators, tbl.Rows[0][StarResponseIndFieldName].ToString());

      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;

    }

    public void Read(string formatName, IDS indDS) {
      try {
        read(formatName, indDS);
      } catch {
        if (InfSR != null) InfSR(); throw;
      }
    }

    public void Read(string formatName, char[] indicators) {
      try {
        read(formatName, indicators);
      } catch {
        if (InfSR != null) InfSR(); throw;
      }
    }

    public void Read(string formatName, IDS indDS, out char err) {
      try {
        read(formatName, indDS);
        err = '0';
      } catch {
        err = '1';
      }
    }

    public void Read(string formatName, char[] indicators, out char err) {
      try {
        read(formatName, indicators);
        err = '0';
      } catch {
        err = '1';
      }
    }

    // Take the bits that are set in resultingIndicators buffer and merge into the target array. With target -> 1 and resulting -> 0 resulting in target 0.
    // For example: 100001010001 = 1000100 merged into: 000001000000 gives 000001010000
    private void mergeResultingIndicators(char[] targetArray, string resultingIndicators) {
      char[] indArray = resultingIndicators.ToCharArray();
      int lmt = targetArray.Length;
      if (lmt > indArray.Length)
        lmt = indArray.Length;

      for (int i = 0; i < lmt; i++) {
        if (indArray[i] == '1') {
          targetArray[i] = '1';
        } else if (indArray[i] == '0') {
          targetArray[i] = '0';
        }
      }
    }

    private void readDisplayFile() {
      // The display read fills the format tables and the feedback area before INKx is derived from
      // the AID byte.
      displayFile.Read();
      resetINK();
    }

    /// <summary>
    /// Clears all 24 fields, then sets the single field matching the AID value, mapping the listed
    /// values in order to INKA through INKY without INKO. Any other value leaves them all false.
    /// </summary>
    private void resetINK() {
      INKA = INKB = INKC = INKD = INKE = INKF = INKG = INKH = INKI = INKJ = INKK = INKL = INKM = INKN = INKP = INKQ = INKR = INKS = INKT = INKU = INKV = INKW = INKX = INKY = false;
      switch (this.displayFile.FeedbackAID) {
        case 49: INKA = true; break;
        case 50: INKB = true; break;
        case 51: INKC = true; break;
        case 52: INKD = true; break;
        case 53: INKE = true; break;
        case 54: INKF = true; break;
        case 55: INKG = true; break;
        case 56: INKH = true; break;
        case 57: INKI = true; break;
        case 58: INKJ = true; break;
        case 59: INKK = true; break;
        case 60: INKL = true; break;
        case 177: INKM = true; break;
        case 178: INKN = true; break;
        case 179: INKP = true; break;
        case 180: INKQ = true; break;
        case 181: INKR = true; break;
        case 182: INKS = true; break;
        case 183: INKT = true; break;
        case 184: INKU = true; break;
        case 185: INKV = true; break;
        case 186: INKW = true; break;
        case 187: INKX = true; break;
        case 188: INKY = true; break;
      }
    }

    // ---------------------------------------------------------------------------------
    // WRITEDisplayFile
    // ---------------------------------------------------------------------------------
    private void writeDisplayFile() {
      // Sends the current data set contents to the display.
      displayFile.Write();
    }

    // ---------------------------------------------------------------------------------
    // READNEXTCHANGED
    // ---------------------------------------------------------------------------------
    //
    protected int readNextChanged(string formatName, int originalRRN, IDS indDS) {
      // IDS2/DS2 changes
      var flg = (indDS as IDS2);
      // Same padded-buffer handling as chainRRN, plus the RRN found by the scan.
      var source = flg != null ? flg.DumpToBuffer() : indDS.Dump();

      char[] ch = ("0" + source).ToCharArray();
      var rrn = this.readNextChanged(formatName, originalRRN, ch);

      source = new string(ch, 1, 99); // using super fixed pos char buffer, slice out the indicators and put back in DS

      // IDS2/DS2 changes
      var flg2 = (indDS as IDS2);
      if (flg2 != null)
        flg2.LoadFromBuffer(source);
      else
        indDS.Load(source);

      return rrn;
    }


    public int ReadNextChanged(string formatName, int originalRRN, IDS indDS) {
      try {
        return readNextChanged(formatName, originalRRN, indDS);
      } catch {
        if (InfSR != null) InfSR(); throw;
      }
    }

    /// <summary>
    /// err is set to '0' before the call. On failure it becomes '1', and the caller's originalRRN
    /// is returned unchanged.
    /// </summary>
    public int ReadNextChanged(string formatName, int originalRRN, IDS indDS, out char err) {
      try {
        err = '0';
        return readNextChanged(formatName, originalRRN, indDS);
      } catch {
        err = '1';
      }
      return originalRRN;
    }

    /// <summary>
    /// READC scans forward from the row after the display file's current row for the first Modified
    /// or Added row. That row is marked R, accepted, loaded and made current, and its 1-based RRN
    /// is returned. If none is found, EOF is set, the current row becomes -1, and originalRRN is
    /// returned.
    /// </summary>
    protected int readNextChanged(string formatName, int originalRRN, char[] indicators) {
      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;

      // Do some basic checks before we start writing funcitons
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      formatName = formatName.ToUpper();
      this.lastFormatName = formatName;

      var tbl = ((DataSet)dataSet).Tables[formatName];
      // For example, with current row 2 the scan starts at index 3. A modified row at index 5
      // returns RRN 6.
      this.sflRRN = this.displayFile.GetCurrentRow(formatName);
      this.sflRRN++;
      while (sflRRN < tbl.Rows.Count) {
        DataRow dr = tbl.Rows[sflRRN];
        if (dr.RowState == DataRowState.Modified ||
            dr.RowState == DataRowState.Added) {
          dr[StarDirFieldName] = StarDirectionRead;
          // Accepting clears the Modified state, so the next READC moves past this row instead of
          // returning it again.
          dr.AcceptChanges();
          dataSet.SetActive(formatName, sflRRN);
          populateFields();

          mergeResultingIndicators(indicators, tbl.Rows[sflRRN][StarResponseIndFieldName].ToString());

          GlobalFlags.SetFlag("%eof", false);
          IsEof = false;
          displayFile.SetCurrentRow(formatName, sflRRN);
          // Recomputes INKx from the AID byte already held by the display file; no new display
          // read takes place.
          this.resetINK();
          return this.sflRRN + 1;
        }
        this.sflRRN++;
      }

      GlobalFlags.SetFlag("%eof", true);
      IsEof = true;
      // With -1 stored as the current row, the next scan begins at index 0.
      this.displayFile.SetCurrentRow(formatName, -1);
      return originalRRN;
    }

    public int ReadNextChanged(string formatName, int originalRRN, char[] indicators) {
      try {
        return readNextChanged(formatName, originalRRN, indicators);
      } catch {
        if (InfSR != null) InfSR(); throw;
      }
    }

    public int ReadNextChanged(string formatName, int originalRRN, char[] indicators, out char err) {
      try {
        err = '0';
        return readNextChanged(formatName, originalRRN, indicators);
      } catch {
        err = '1';
      }
      return originalRRN;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use new method that takes option indicators.")]
    public int ReadNextChanged(string formatName, int originalRRN) {
      // The obsolete overloads pass a scratch array of 99 characters, so the merged response
      // indicators are discarded.
      char[] indicators = new char[99];
      return this.readNextChanged(formatName, originalRRN, indicators);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use new method that takes option indicators.")]
    public int ReadNextChanged(string formatName, int originalRRN, out char err) {
      try {
        err = '0';
        char[] indicators = new char[99];
        return this.readNextChanged(formatName, originalRRN, indicators);
      } catch {
        err = '1';
      }
      return originalRRN;
    }

    // ---------------------------------------------------------------------------------
    // UPDATE
    // ---------------------------------------------------------------------------------
    //
    protected override void update(string formatName, char[] optionIndicators) {
      // UPDATE writes the record buffer back into the display file's current row of a subfile.
      // That row must have been read first, as R or A.
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      formatName = formatName.ToUpper();
      DataTable tbl = ((DataSet)dataSet).Tables[formatName];
      this.lastFormatName = formatName;
      // The display file's current row, set by chain or readNextChanged, is the row updated. A
      // negative value means no prior read.
      displayFile.SetActive(formatName);
      this.sflRRN = this.displayFile.GetCurrentRow(formatName);
      if (this.sflRRN < 0) {
        AvrException exc = LastException = new UpdateWithoutAPriorInputOperationException(this.DclFileName, this.sflRRN + 1);
        throw exc;
      }

      // An O row has already been written or updated since its last read, so updating it again is
      // refused.
      var dir = (string)tbl.Rows[this.sflRRN][StarDirFieldName];
      if (dir != StarDirectionRead && dir != StarDirectionReadAttn) {
        AvrException exc = LastException = new UpdateWithoutAPriorInputOperationException(this.DclFileName, this.sflRRN + 1);
        throw exc;
      }

      if (dataSet.SetActive(formatName, sflRRN)) {
        // The subfile actions supply the response template and the SFLNXTCHG condition applied to
        // the row.
        var fmtActions = this.getFormatActions(formatName) as SubfileActions;
        populateBuffer(formatName);
        DataRow dr = ((DataSet)dataSet).Tables[formatName].Rows[sflRRN];
        // Direction returns to O, so another read is needed before this row can be updated again.
        dr[StarDirFieldName] = StarDirectionOut;
        if (optionIndicators != null)
          dr[StarOptionIndFieldName] = new string(optionIndicators);
        dr[StarResponseIndFieldName] = fmtActions.ResponseIndTemplate;
        // isTrue counts a null condition as true. Without SFLNXTCHG the row therefore stays
        // changed, and the next READC returns it; otherwise the row keeps its changed state only
        // when the condition holds.
        if (!this.isTrue(fmtActions.NextChanged, optionIndicators))
          dr.AcceptChanges();
      }
    }

    // ---------------------------------------------------------------------------------
    // UPDATEFlds
    // ---------------------------------------------------------------------------------
    //
    protected override void updateFlds(string formatName, string[] fieldNames) {
      // Same prior-read checks as update, but only the named fields are copied. Option indicators,
      // response indicators and the row's changed state are left as they were.
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      formatName = formatName.ToUpper();
      DataTable tbl = ((DataSet)dataSet).Tables[formatName];
      this.lastFormatName = formatName;
      displayFile.SetActive(formatName);
      this.sflRRN = this.displayFile.GetCurrentRow(formatName);
      if (this.sflRRN < 0) {
        AvrException exc = LastException = new UpdateWithoutAPriorInputOperationException(this.DclFileName, this.sflRRN + 1);
        throw exc;
      }

      var dir = (string)tbl.Rows[this.sflRRN][StarDirFieldName];
      if (dir != StarDirectionRead && dir != StarDirectionReadAttn) {
        AvrException exc = LastException = new UpdateWithoutAPriorInputOperationException(this.DclFileName, this.sflRRN + 1);
        throw exc;
      }

      if (dataSet.SetActive(formatName, sflRRN)) {
        populateBufferWithFields(formatName, fieldNames);
        ((DataSet)dataSet).Tables[formatName].Rows[sflRRN][StarDirFieldName] = StarDirectionOut;
      }
    }

    // ---------------------------------------------------------------------------------
    // WRITE AT
    protected override void insert(string formatName, int rrn) {
      // WRITE AT for subfile formats only. The new row is prepared, filled and inserted at the
      // given rrn unchanged, then accepted and pushed to the display straight away.
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      formatName = formatName.ToUpper();
      if (!this.isSubfile(formatName)) {
        AvrException exc = LastException = new InvalidOperationException("WRITE AT()", this.DclFileName);
        throw exc;
      }

      this.lastFormatName = formatName;

      DataRow dr = dataSet.PrepareRow(formatName);
      populateBuffer(formatName);
      dr[StarDirFieldName] = StarDirectionOut;

      dataSet.InsertRow(formatName, rrn);
      dr.AcceptChanges();

      writeDisplayFile();
    }

    // ---------------------------------------------------------------------------------
    // SUBFILE WRITE
    // ---------------------------------------------------------------------------------
    //
    protected override void writeSubfile(string formatName, int rrn, char[] optionIndicators) {
      // Subfile WRITE at a 1-based RRN. It either replaces a V or X row or appends blank V rows up
      // to the target, then writes the new O row and pushes the display.
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      GlobalFlags.SetFlag("%eof", false);
      IsEof = false;

      formatName = formatName.ToUpper();
      SubfileActions fmtActions = this.getFormatActions(formatName) as SubfileActions;
      // A subfile write needs both the subfile's actions and a control format that names this
      // subfile.
      SubfileControlActions ctlActions = this.getControlActionsForSubfile(formatName);
      if (fmtActions == null || ctlActions == null) {
        AvrException exc = LastException = new InvalidOperationException("SUBFILE WRITE ", this.DclFileName);
        throw exc;
      }

      DataTable tbl = ((DataSet)dataSet).Tables[formatName];

      this.lastFormatName = formatName;

      // RRN must be at least 1. Zero or a negative value throws InvalidRRNException.
      if (rrn < 1) {
        AvrException exc = LastException = new InvalidRRNException(rrn, this.DclFileName);
        throw exc;
      }

      if (!recFitInSubfile(fmtActions, rrn)) {
        AvrException exc = LastException = new TooManySubfileRecordsException(rrn, formatName, this.DclFileName);
        throw exc;
      }

      int numRecsBefore = tbl.Rows.Count; // how many rows currently in datatable
      int rrnAdj = rrn - 1; // RRN in clarion world is 1 based
      DataRow outRow;
      // Only void (V) or inactive (X) rows may be replaced. Any other direction means the record
      // already exists and is refused.
      if (rrnAdj < numRecsBefore) { // are we overwriting something?
        var direction = (string)tbl.Rows[rrnAdj][StarDirFieldName];
        if (direction != StarDirectionVoid && direction != StarDirectionNotActive) {
          AvrException exc = LastException = new RecordAlreadyExistsInSubfileException(this.DclFileName);
          throw exc;
        }
        // The new row is prepared and filled before the old one is removed, then inserted at the
        // same index.
        outRow = prepareAndPopulateOutputRow(formatName, optionIndicators, fmtActions);
        tbl.Rows.RemoveAt(rrnAdj); // overwrite existing rows
        dataSet.InsertRow(formatName, rrnAdj);
      } else {
        // we are adding 'blank' rows until we get to the row we want to actually populate
        while (tbl.Rows.Count < rrnAdj) {
          DataRow drToAdd = dataSet.PrepareRow(formatName);
          drToAdd[StarDirFieldName] = StarDirectionVoid;
          drToAdd[StarOptionIndFieldName] = "";
          drToAdd[StarResponseIndFieldName] = fmtActions.ResponseIndTemplate;
          dataSet.AddRow(formatName);
          // Padding rows are accepted at once, so READC never returns them.
          drToAdd.AcceptChanges();
        }
        outRow = prepareAndPopulateOutputRow(formatName, optionIndicators, fmtActions);
        dataSet.AddRow(formatName);
      }

      // Same SFLNXTCHG rule as update: the row stays changed unless a given condition is false.
      if (!this.isTrue(fmtActions.NextChanged, optionIndicators))
        outRow.AcceptChanges();

      // Counts every successful write, including those that replace V or X rows.
      sflRecordCount++;
      // Writing the last slot sets EOF. For example, with MaxSize 50, RRN 50 sets it; with MaxSize
      // 0 it never does.
      if (rrn == fmtActions.MaxSize) {
        GlobalFlags.SetFlag("%eof", true);
        IsEof = true;
      }
      writeDisplayFile();
    }

    /// <summary>
    /// Prepares the row, fills it from the record buffer and sets the bookkeeping columns. The
    /// caller must still add or insert it into the table.
    /// </summary>
    private DataRow prepareAndPopulateOutputRow(string formatName, char[] optionIndicators, SubfileActions subfileFormatActions) {
      DataRow rslt = dataSet.PrepareRow(formatName);
      populateBuffer(formatName);
      rslt[StarDirFieldName] = StarDirectionOut;
      if (optionIndicators != null)
        rslt[StarOptionIndFieldName] = new string(optionIndicators);
      rslt[StarResponseIndFieldName] = subfileFormatActions.ResponseIndTemplate;
      return rslt;
    }

    /// <summary>
    /// No limit applies when either size is 0 or the size exceeds the page. Otherwise RRN must not
    /// exceed the size: with page 10 and size 10, RRN 11 fails, while with page 10 and size 50 any
    /// RRN passes.
    /// </summary>
    private bool recFitInSubfile(SubfileActions subfileFormatActions, int rrn) {
      if (subfileFormatActions.MaxSize == 0 || subfileFormatActions.PageSize == 0 || subfileFormatActions.MaxSize > subfileFormatActions.PageSize) return true;
      return rrn <= subfileFormatActions.MaxSize;
    }


    // ---------------------------------------------------------------------------------
    // WRITE
    // ---------------------------------------------------------------------------------
    //
    protected override void write(string formatName, char[] optionIndicators) {
      // Plain WRITE fills the row from the program's record fields.
      this.write(ref formatName, optionIndicators, (fmtName) => {
        populateBuffer(fmtName);
        return;
      });
    }

    // ---------------------------------------------------------------------------------
    // WRITE (UDS override)
    // ---------------------------------------------------------------------------------
    //
    protected override void write(string formatName, char[] optionIndicators, IDS fromDS) {
      // Data-structure WRITE fills the row from the DS text instead. The flag passed to loadRecord
      // tells whether that text came from an IDS2 buffer.
      this.write(ref formatName, optionIndicators, (fmtName) => {
        // IDS2/DS2
        if (fromDS is IDS2)
          loadRecord(fmtName, ((IDS2)fromDS).DumpToBuffer(), true);
        else
          loadRecord(fmtName, fromDS.Dump(), false);
        return;
      });
    }

    /// <summary>
    /// Shared body of WRITE. Subfile records are rejected. A control format applies clear, display
    /// and init, and may stop early. Otherwise the format becomes an anonymous read target, erase
    /// rules run, the table is replaced by one new O row, and the display is pushed.
    /// </summary>
    private void write(ref string formatName, char[] optionIndicators, Action<string> loadBuffer) {
      // Do some basic checks before we start writing functions
      if (!IsOpen) {
        AvrException exc = LastException = new FileNotOpenException(this.DclFileName);
        throw exc;
      }

      formatName = formatName.ToUpper();

      var formatActions = this.getFormatActions(formatName);
      if (formatActions is SubfileActions) {
        AvrException exc = LastException = new InvalidOperationException("WRITE", this.DclFileName);
        throw exc;
      }

      this.lastFormatName = formatName;
      // The display file is told the last written format before any control-format work.
      this.displayFile.LastFormatName = this.lastFormatName;

      var tbl = ((DataSet)dataSet).Tables[formatName];

      // is this the subfile control format? If so, pay attention to the write control fields
      if (formatActions is SubfileControlActions) {
        SubfileControlActions sflCtlActions = (SubfileControlActions)formatActions;
        // SFLCLR empties the subfile on the display side and resets the local record count.
        if (this.isTrue(sflCtlActions.ClearRecords, optionIndicators)) {
          // clear the subfile
          displayFile.ClearSubfile(sflCtlActions.SubfileName);
          sflRecordCount = 0;
        }
        if (this.isTrue(sflCtlActions.DisplayRecords, optionIndicators)) {
          // display the subfile -- establish subfileControl as the current format
          displayFile.DisplaySubfileRecords(sflCtlActions.SubfileName);
        }
        if (this.isTrue(sflCtlActions.InitFields, optionIndicators)) {
          // With SFLPGMQ set, SFLINZ builds a message subfile instead of blank rows.
          if (sflCtlActions.ProgramQueue != null) {
            //---- Setup sflpgmq records
            // get indicators from control format
            string queue = "*";
            // *PGM keeps the queue as "*". Otherwise the control row is filled from the buffer so
            // the queue name can be read from the field that SFLPGMQ names.
            if (sflCtlActions.ProgramQueue != "*PGM") {
              DataRow controlRow = dataSet.PrepareRow(formatName);
              loadBuffer(formatName);
              queue = controlRow[sflCtlActions.ProgramQueue] as string;
            }
            displayFile.InitMessageSubfile(sflCtlActions.SubfileName, queue, optionIndicators);
            // The record count is taken from the rows the display file placed in the subfile
            // table.
            sflRecordCount = ((DataSet)dataSet).Tables[sflCtlActions.SubfileName].Rows.Count;
            //---- End Setup sflpgm records
          } else { // is SFLINIT requested?
            // Plain SFLINZ: clears the subfile, then adds MaxSize rows, marked X with SFLRNA and O
            // without it. Only O rows are counted; for example, MaxSize 20 without SFLRNA gives a
            // count of 20.
            displayFile.ClearSubfile(sflCtlActions.SubfileName);
            sflRecordCount = 0;

            var sflActions = (SubfileActions)this.getFormatActions(sflCtlActions.SubfileName);
            for (int i = 0; i < sflActions.MaxSize; i++) {
              var sflDr = dataSet.PrepareRow(sflCtlActions.SubfileName);
              if (sflCtlActions.InitNotActive) {
                sflDr[StarDirFieldName] = StarDirectionNotActive;
              } else {
                sflDr[StarDirFieldName] = StarDirectionOut;
                sflRecordCount++;
              }
              sflDr[StarOptionIndFieldName] = new string(optionIndicators);
              sflDr[StarResponseIndFieldName] = sflActions.ResponseIndTemplate;
              dataSet.AddRow(sflCtlActions.SubfileName);
              // Initialized rows are accepted, so READC skips them until the user changes them.
              sflDr.AcceptChanges();
            }
          }
        }
        // unless display of the control fields is requested, nothing more is written for the control format
        if (!this.isTrue(sflCtlActions.DisplayFields, optionIndicators)) {
          return;
        }
      }

      // because ISO allows for a 'read around' scenario where write operations both initiate and are followed temporally by read operations --
      // and this occurs within the same fmt structure (in large measure because user doesn't have a choice in the way IO devises WSF DDS) --
      // we really have to decouple a specific prior format activity or stage from a subsequent read operations -- 
      if (formatActions.HasInputFields) {
        this.inFormatForAnonymousReads = formatName;
      } else {
        this.outFormatForAnonymousReads = formatName;
      }

      // An erase list of "*NONE" removes nothing. Any other value is parsed by removeFormats.
      if (formatActions.EraseFormatsExp != "*NONE") {
        // need to remove any formats currently on the screen that are no longer valid.
        removeFormats(formatActions.EraseFormatsExp, optionIndicators, formatName);
      }

      // Clear any prior data for this format so we can write new
      tbl.Clear();

      // Display the format of this record -- establish this record's format as the current format
      this.displayFile.SetActive(formatName);

      // populate the new row
      DataRow dr = dataSet.PrepareRow(formatName);
      // The buffer fills the prepared row first, then the bookkeeping columns are set, so they
      // override anything the buffer loaded.
      loadBuffer(formatName);
      dr[StarDirFieldName] = StarDirectionOut;
      dr[StarOptionIndFieldName] = new string(optionIndicators);
      dr[StarResponseIndFieldName] = formatActions.ResponseIndTemplate;
      // After a non-subfile write the table holds exactly one row, in state O, which read relies
      // on.
      dataSet.AddRow(formatName);

      writeDisplayFile();
    }

    /// <summary>
    /// A null, blank or "*TRUE" condition is true, and "*FALSE" is false. Anything else is an
    /// indicator expression passed to eval.
    /// </summary>
    private bool isTrue(string condition, char[] indicators) {
      if (condition == null) return true; // if nothing defined, free to do what needed.
      condition = condition.Trim().ToUpper();
      if (condition == "" || condition == "*TRUE") return true;
      if (condition == "*FALSE") return false;

      return eval(condition, indicators);
    }

    /// <summary>
    /// Syntax: "|" separates OR groups, "&amp;" separates AND terms, and "!" negates a term.
    /// Numbers index the array directly, so the array must be the padded one where index N is
    /// indicator N. For example, "03&amp;!04|10" is true when 03 is '1' and 04 is not.
    /// </summary>
    private bool eval(string expressionString, char[] indicators) {
      // if no ind with | section, is true. or after evaluating all ind within computed section, true
      string[] orParts = expressionString.Split('|');     // get each | separated expression bucket
      if (orParts.Length == 0) return true;
      // we have some | expressions to evaluate
      foreach (string orClasue in orParts) {              // evaluate each expression: any & indicaors conditionals
        // true, until we evaluate the expression. Must have at least one expression part.
        bool retVal = true;
        string[] andParts = orClasue.Trim().Split('&');  // get each & separated expression item
        foreach (string ind in andParts) {                // evaluate each expression item - [~]99 combo
          string theInd = ind.Trim();                     // clean it of any leading and trailing blanks;
          bool negate = theInd.Substring(0, 1) == "!";    // get the negate?
          if (negate) theInd = theInd.Substring(1).Trim();
          int iNum = Convert.ToInt32(theInd);             // get the indicator number as an int
          // The term holds when the indicator is '1' and not negated, or not '1' and negated. One
          // failing term ends its AND group.
          if (!(negate ^ indicators[iNum] == '1')) {      // set the retVal to result of evaluated logical expression
            retVal = false; break;                        // ^ = XOR and acts like an & conditional. Break when false.
          }
        }
        // we are at the end of our and conditional expression
        if (retVal) return true;                          // short-circuit the evaluation if single & expression is true
      }
      return false;
    }

    /// <summary>
    /// Comma-separated erase entries take the form FMT or FMT:condition. Each entry whose condition
    /// holds is deactivated on the display, except children of the format being written, and *ALL
    /// stops the loop. For example, "A:03,B" erases A only when 03 is on, and always erases B.
    /// </summary>
    private void removeFormats(string eraseFormtasExp, char[] optionIndicators, string excludeFormatChildren) {
      string[] eraseExps = eraseFormtasExp.Split(',');
      for (int i = 0; i < eraseExps.Length; i++) {
        string fmtName;
        string condition = null;
        string exp = eraseExps[i].Trim();
        int colonIdx = exp.IndexOf(':');
        if (colonIdx == -1) {
          fmtName = exp;
        } else {
          fmtName = exp.Substring(0, colonIdx).Trim();
          condition = exp.Substring(colonIdx + 1).Trim();
        }

        if (isTrue(condition, optionIndicators)) {
          fmtName = fmtName.ToUpper();
          displayFile.DeactivateFormats(fmtName, excludeFormatChildren);
          if (fmtName == "*ALL")
            break;
        }
      }
    }

    // These delegate to the data set creator so the same parsing logic used for properties is shared
    internal static bool parseAidKeyString(string keyPropString, out string keyString, out string propString, out string keyText) {
      // Passes through to WorkstationFileDataSetCreator. The result and out values are exactly
      // what that parser returns.
      return WorkstationFileDataSetCreator.parseAidKeyString(keyPropString, out keyString, out propString, out keyText);
    }

    /// <summary>
    /// Passes through to WorkstationFileDataSetCreator, which adds to the given set of response
    /// indicators.
    /// </summary>
    internal static void addMsgResponseInd(HashSet<int> responseInds, string message, string messageId) {
      WorkstationFileDataSetCreator.addMsgResponseInd(responseInds, message, messageId);
    }

    /// <summary>
    /// Passes through to WorkstationFileDataSetCreator. The ref value is whatever that method
    /// leaves in it.
    /// </summary>
    internal static bool IsValidResponseIndicator(string candidate, ref int responseIndicator) {
      return WorkstationFileDataSetCreator.IsValidResponseIndicator(candidate, ref responseIndicator);
    }

  }

}

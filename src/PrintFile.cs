namespace CYRIVO.VisualRPG.Runtime
{
    using CYRIVO.DataGate.Client;
    using CYRIVO.DataGate.Common;
    using CYRIVO.DataGate.Providers;
    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Linq;

    /// <summary>
    /// Base class for all printer files
    /// </summary>
    public abstract class PrintFile
    {
        /// <summary>
        /// Use this variable to get/set print properties
        /// </summary>
        protected CYRIVO.DataGate.Client.FileAdapter file;

        /// <summary>
        /// IPrintFileOverrider interface
        /// </summary>
        private IPrintFileOverrider overrider;

        /// <summary>
        /// Signals if the Print has been requested as a Print Preview
        /// </summary>
        private bool isPrintPreview;

        /// <summary>
        /// Used to retrieve extended data through the file adapter
        /// </summary>
        private Hashtable extendedResults;

        /// <summary>
        /// Gets the lowercase logical filename of this object as defined in the Definition Specification.
        /// </summary>
        public readonly string DclFileName;  // ReadOnly

        /// <summary>
        /// Tells if the file is open or not
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Holds the LastException that occured, and wasn't handled by an Error Indicator
        /// </summary>
        private AvrException lastException;

        /// <summary>
        /// The data set used as the I/O buffer of the file.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public AdgDataSet dataSet;

        /// <summary>
        /// Gets the uppercase logical filename of this object as defined in the Definition Specification.
        /// </summary>
        public string DclPrintFileName;

        /// <summary>
        /// Describes the physical attributes of the printed output resulting from writing to this file.
        /// </summary>
        public string FilePath;

        /// <summary>
        /// The value of the *OPEN keyword share declaration
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string ShareType;

        /// <summary>
        /// Whether the format identifiers are passed when the file is opened.
        /// </summary>
        public bool IsFormatID;

        /// <summary>
        /// Holds the device attributes for a printer
        /// </summary>
        private PrintDevAttr devAttr;
        /// <summary>
        /// Holds the open parameters for a printer
        /// </summary>
        private PrintFileOpenAttr openAttr;
        /// <summary>
        /// The manuscript path
        /// </summary>
        private String manuscriptPath;
        /// <summary>
        /// Share type passed in the open attributes. FileShareType.File means none is set.
        /// </summary>
        private FileShareType dbShareType;

        /// <summary>
        /// Action delegate to the routine in the program that uses this object
        /// </summary>
        protected Action InfSR;

        /// <summary>
        /// IPrintFileOverrider Interface
        /// </summary>
        /// <value>object: the PrintFileOverrider object</value>
        /// <remarks>
        /// Overrider gets and sets the IPrintFileOverrider Interface, which is the PrintFileOverrider object
        /// in this case, that enables you to override the DataGate API to customize your printing
        /// </remarks>
        public IPrintFileOverrider Overrider
        {
            [EditorBrowsable(EditorBrowsableState.Never)]
            get  { return this.overrider; }
            [EditorBrowsable(EditorBrowsableState.Never)]
            set  { this.overrider = value; }
        }

        /// <summary>
        /// True if the file is open, false otherwise
        /// </summary>
        public bool IsOpen
        {
            get { return this.isOpen; }
            private set { this.isOpen = value; }
        }

        /// <summary>
        /// Gets the printable width, if the file is open, after last update.
        /// </summary>
        public int PrintableWidth
        {
            get
            {
                if (!this.IsOpen)
                {
                    FileNotOpenException exception = new FileNotOpenException(this.DclFileName);
                    this.LastException = exception;
                    throw exception;
                }

                // Extended results are fetched again on each read, so the value reflects the
                // latest I/O. The cast needs an int under this key.
                this.extendedResults = this.file.ExtendedResults;

                return (int)this.extendedResults["PrintableWidth"];
            }
        }

        /// <summary>
        /// Gets the printable length, if the file is open, after last update.
        /// </summary>
        public int PrintableLength
        {
            get
            {
                if (!this.IsOpen)
                {
                    FileNotOpenException exception = new FileNotOpenException(this.DclFileName);
                    this.LastException = exception;
                    throw exception;
                }

                this.extendedResults = this.file.ExtendedResults;
                
                return (int)this.extendedResults["PrintableLength"];
            }
        }

        /// <summary>
        /// Gets the current line, if the file is open, after last update.
        /// </summary>
        public int CursorY
        {
            get
            {
                if (!this.IsOpen)
                {
                    FileNotOpenException exception = new FileNotOpenException(this.DclFileName);
                    this.LastException = exception;
                    throw exception;
                }

                this.extendedResults = this.file.ExtendedResults;

                return (int)this.extendedResults["CursorY"];
            }
        }

        /// <summary>
        /// Gets the page footer width, if the file is open, after last update.
        /// </summary>
        /// <remarks>
        /// This is the difference between the printable length and the cursor y.
        /// </remarks>
        public int FooterSize
        {
            get
            {
                if (!this.IsOpen)
                {
                    FileNotOpenException exception = new FileNotOpenException(this.DclFileName);
                    this.LastException = exception;
                    throw exception;
                }

                this.extendedResults = this.file.ExtendedResults;
                // Both values come from the same fetch, so they describe the same moment.
                int height = (int)this.extendedResults["PrintableLength"];
                int cury = (int)this.extendedResults["CursorY"];
                // For example, PrintableLength 60 and CursorY 52 give 8.
                return height - cury;
            }
        }
        
        /// <summary>
        /// Gets if the file is in overflow, if the file is open, after last interaction
        /// </summary>
        public bool InOverflow
        {
            get
            {
                if (!this.IsOpen)
                {
                    FileNotOpenException exception = new FileNotOpenException(this.DclFileName);
                    this.LastException = exception;
                    throw exception;
                }

                int overflowHeight;
 
                this.extendedResults = this.file.ExtendedResults;
                overflowHeight = (int)this.extendedResults["OverflowHeight"];

                // A negative OverflowHeight is measured up from the bottom: -6 means overflow once
                // 6 or fewer lines remain, such as FooterSize 5. A zero or positive value is a
                // line that CursorY must reach.
                if (overflowHeight < 0)
                {
                    return FooterSize <= -overflowHeight; // define in terms of footersize if -height
                }
                else
                {
                    return (int)this.extendedResults["CursorY"] >= overflowHeight;
                }
            }
        }


        /// <summary>
        /// Executable Profile parameter. Gets or sets the name of the physical printer attached to this system.
        /// </summary>
        public string Printer
        {
            // These properties edit openAttr and its DevAttr, which open hands to the adapter, so
            // they are meant to be set before open, directly or through the overrider.
            get { return this.openAttr.DevAttr.PrinterName; }
            set { this.openAttr.DevAttr.PrinterName = value; }
        }

        /// <summary>
        /// Gets whether the user is prompted with the print setup before printing.
        /// </summary>
        public bool PrintSetup
        {
            get { return this.openAttr.Prompt; }
            set { this.openAttr.Prompt = value; }
        }

        /// <summary>
        /// Executable Profile parameter. Gets the name of the report as it appears in a monitor such as a print queue monitor.
        /// </summary>
        public string ReportName
        {
            get { return this.openAttr.DocumentName; }
            set { this.openAttr.DocumentName = value; }
        }

        /// <summary>
        /// Name of the disk file without extension. If specified, the output from the report will be redirected to a file with the given name and the file will have the extension
        /// </summary>
        public string PrintToFileName
        {
            get { return this.openAttr.PrintToFileName; }
            set { this.openAttr.PrintToFileName = value; }
        }

        /// <summary>
        /// Gets the orientation of the printed output resulting from writing to this file.
        /// </summary>
        public PaperOrientation Orientation
        {
            get { return this.openAttr.DevAttr.Orientation; }
            set { this.openAttr.DevAttr.Orientation = value; }
        }

        /// <summary>
        /// Executable Profile parameter. Gets the paper size of the printed output resulting from writing to this file.
        /// </summary>
        public System.Drawing.Printing.PaperKind PaperSize
        {
            get { return this.openAttr.DevAttr.Size; }
            set { this.openAttr.DevAttr.Size = value; }
        }

        /// <summary>
        /// Executable Profile parameter. Gets the paper source (tray) of the printed output resulting from writing to this file.
        /// </summary>
        public System.Drawing.Printing.PaperSourceKind PaperSource
        {
            get { return this.openAttr.DevAttr.DefaultSource; }
            set { this.openAttr.DevAttr.DefaultSource = value; }
        }
        
        /// <summary>
        /// Gets the paper length of the printed output resulting from writing to this file.
        /// </summary>
        public int PaperLength
        {
            get { return this.openAttr.DevAttr.Length; }
            set { this.openAttr.DevAttr.Length = value; }
        }

        /// <summary>
        /// Gets the paper width of the printed output resulting from writing to this file.
        /// </summary>
        public int PaperWidth
        {
            get { return this.openAttr.DevAttr.Width; }
            set { this.openAttr.DevAttr.Width = value; }
        }

        /// <summary>
        /// Executable Profile parameter. Gets the Scale percent of the printed output resulting from writing to this file.
        /// </summary>
        public int Scale
        {
            get { return this.openAttr.DevAttr.Scale; }
            set { this.openAttr.DevAttr.Scale = value; }
        }

        /// <summary>
        /// Gets the number of copies associated with this file.
        /// </summary>
        public int Copies
        {
            get { return this.openAttr.DevAttr.Copies; }
            set { this.openAttr.DevAttr.Copies = value; }
        }

        /// <summary>
        /// Executable Profile parameter. Gets the quality (DPI) of the printed output resulting from writing to this file.
        /// </summary>
        public System.Drawing.Printing.PrinterResolutionKind Quality
        {
            get { return this.openAttr.DevAttr.Quality; }
            set { this.openAttr.DevAttr.Quality = value; }
        }

        /// <summary>
        /// Gets if color is to be used versus standard mage emulation (monochrome gray-scale).
        /// </summary>
        public bool UseColor
        {
            get { return this.openAttr.DevAttr.Color; }
            set { this.openAttr.DevAttr.Color = value; }
        }

        /// <summary>
        /// Executable Profile parameter. Gets the Duplex option for dual sided printing.
        /// </summary>
        public System.Drawing.Printing.Duplex Duplex
        {
            get { return this.openAttr.DevAttr.Duplex; }
            set { this.openAttr.DevAttr.Duplex = value; }
        }

        /// <summary>
        /// Gets the  YResolution print option.
        /// </summary>
        public int YResolution
        {
            get { return this.openAttr.DevAttr.YResolution; }
            set { this.openAttr.DevAttr.YResolution = value; }
        }

        /// <summary>
        /// Executable Profile parameter. Gets the printer emulation used when rendering TrueType fonts. Print as graphics or alternate between text and graphics.
        /// </summary>
        public PrintTrueType TTOption
        {
            get { return this.openAttr.DevAttr.TTOption; }
            set { this.openAttr.DevAttr.TTOption = value; }
        }

        /// <summary>
        /// Gets the collate option for this file.
        /// </summary>
        public bool Collate
        {
            get { return this.openAttr.DevAttr.Collate; }
            set { this.openAttr.DevAttr.Collate = value; }
        }

        /// <summary>
        /// Executable Profile parameter. Gets the name of the form to use. A printer driver tells DataGate what forms are available.
        /// </summary>
        public string FormName
        {
            get { return this.openAttr.DevAttr.FormName; }
            set { this.openAttr.DevAttr.FormName = value; }
        }

        /// <summary>
        /// Gets the manuscript path
        /// </summary>
        public string ManuscriptPath
        {
            get { return this.manuscriptPath; }
            set { this.manuscriptPath = value; }
        }

        /// <summary>
        /// Gets the form type.
        /// </summary>
        public string FormType
        {
            get { return this.openAttr.FormType; }
            set { this.openAttr.FormType = value; }
        }

        /// <summary>
        /// Gets whether the Job should be saved after it's printed.
        /// </summary>
        public bool SaveAfter
        {
            get { return this.openAttr.SaveAfter; }
            set { this.openAttr.SaveAfter = value; }
        }

        /// <summary>
        /// Gets user data.
        /// </summary>
        public string UserData
        {
            get { return this.openAttr.UserData; }
            set { this.openAttr.UserData = value; }
        }

        /// <summary>
        /// Force a print preview.
        /// </summary>
        public AccessMode Preview
        {
            get { return this.file.AccessMode; }

            set

            {
                // Any value except NotDefined only adds the PrintPreview flag. The given value
                // itself is not stored, NotDefined clears nothing, and close restores the access
                // mode.
                if (value != AccessMode.NotDefined)
                {
                    this.isPrintPreview = true;
                    this.file.AccessMode |= AccessMode.PrintPreview;
                }
            }
        }

        /// <summary>
        /// Gets whether macros are processed.
        /// </summary>
        public bool ProcessMacro
        {
            get { return this.openAttr.ProcessMacros; }
            set { this.openAttr.ProcessMacros = value; }
        }
         
        /// <summary>
        /// Holds the LastException that occured, and wasn't handled by an Error Indicator
        /// </summary>
        public AvrException LastException
        {
            get { return this.lastException; }
            private set { this.lastException = value; }
        }

        /// <summary>
        /// Gets the Status Code after an invocation of the InfSR routine
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets the page count, if the file is open, after last update.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (!this.IsOpen)
                {
                    FileNotOpenException exception = new FileNotOpenException(this.DclFileName);
                    this.LastException = exception;
                    throw exception;
                }

                this.extendedResults = this.file.ExtendedResults;

                return (int)this.extendedResults["PageCount"];
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        ~PrintFile()
        {
            // Only drops references; nothing is closed here.
            this.file = null;
            this.devAttr = null;
            this.openAttr = null;
        }

        /// <summary>
        /// Allocates the appropriate DOM based on the area format passed in.
        /// </summary>
        /// <returns>The appropriate, allocated DOM</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected abstract AdgDataSet allocateBuffer();

        /// <summary>
        /// Populates the buffer for I/O with the appropriate values from all parameters of the call.
        /// </summary>
        /// <param name="formatName">Format name</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected abstract void populateBuffer(string formatName);

        /// <summary>
        /// Populates the fields collection of the DOM
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected abstract void populateFields();

        /// <summary>
        /// Private Initializer
        /// </summary>
        /// <param name="dclPrintFileName">Logical name of printfile</param>
        /// <param name="filePath">Path of the file</param>
        /// <param name="isFormatID">Whether the format identifiers are passed on open</param>
        /// <param name="infSR">Action delegate to the routine in the program that uses this object</param>
        private PrintFile(string dclPrintFileName, string filePath, bool isFormatID, Action infSR)
        {
            // openAttr and devAttr are linked once here. The device properties rely on
            // openAttr.DevAttr being this object.
            this.file = new FileAdapter();
            this.devAttr = new PrintDevAttr();
            this.openAttr = new PrintFileOpenAttr();
            this.openAttr.DevAttr = devAttr;

            this.DclFileName = dclPrintFileName;
            this.DclPrintFileName = dclPrintFileName;
            this.FilePath = filePath;
            this.IsFormatID = isFormatID;
            this.isPrintPreview = false;
            this.IsOpen = false;
            this.InfSR = infSR;
        }

        /// <summary>
        /// Public Overloaded Initializer
        /// </summary>
        /// <param name="dclPrintFileName">Logical name of printfile</param>
        /// <param name="filePath">Path of the file</param>
        /// <param name="shareType">The file's share type</param>
        /// <param name="isFormatID">Whether the format identifiers are passed on open</param>
        /// <param name="infSR">Action delegate to the routine in the program that uses this object</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PrintFile(string dclPrintFileName, string filePath, string shareType, bool isFormatID, Action infSR) : this(dclPrintFileName, filePath, isFormatID, infSR)
        {
            this.ShareType = shareType;

            // shareType must not be null. Unknown values fall back to File semantics.
            // *SHAREEXCLUSIVE maps to ShareUpdate, matching the reverse mapping in the other
            // constructor.
            switch (shareType.ToUpper())
            {
                case "*EXCLUSIVE":
                    this.dbShareType = FileShareType.Exclusive; 
                    break;

                case "*EXCLUSIVEREAD":
                    this.dbShareType = FileShareType.ExclusiveRead; 
                    break;

                case "*SHAREEXCLUSIVE":
                    this.dbShareType = FileShareType.ShareUpdate;
                    break;

                case "*SHARENOUPDATE":
                    this.dbShareType = FileShareType.ShareNoUpdate;
                    break;

                case "*SHAREREAD":
                    this.dbShareType = FileShareType.ShareRead; 
                    break;

                default:
                    this.dbShareType = FileShareType.File; 
                    break;
            }
        }

        /// <summary>
        /// Public Overloaded Initializer
        /// </summary>
        /// <param name="dclPrintFileName">Logical name of printfile</param>
        /// <param name="filePath">Path of the file</param>
        /// <param name="shareType">The file's share type</param>
        /// <param name="isFormatID">Whether the format identifiers are passed on open</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PrintFile(string dclPrintFileName, string filePath, string shareType, bool isFormatID) : this(dclPrintFileName, filePath, shareType, isFormatID, null)
        {
        }

        /// <summary>
        /// Public Overloaded Initializer
        /// </summary>
        /// <param name="dclPrintFileName">Logical name of printfile</param>
        /// <param name="filePath">Path of the file</param>
        /// <param name="shareType">The file's share type</param>
        /// <param name="isFormatID">Whether the format identifiers are passed on open</param>
        /// <param name="infSR">Action delegate to the routine in the program that uses this object</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PrintFile(string dclPrintFileName, string filePath, FileShareType shareType, bool isFormatID, Action infSR) : this(dclPrintFileName, filePath, isFormatID, infSR)
        {
            // Keeps ShareType and dbShareType in step. Unlisted values are shown as *FILE.
            switch (shareType)
            {
                case FileShareType.Exclusive:
                    this.ShareType = "*EXCLUSIVE"; 
                    break;
                case FileShareType.ExclusiveRead:
                    this.ShareType = "*EXCLUSIVEREAD"; 
                    break;
                case FileShareType.ShareUpdate:
                    this.ShareType = "*SHAREEXCLUSIVE"; 
                    break;
                case FileShareType.ShareNoUpdate:
                    this.ShareType = "*SHARENOUPDATE"; 
                    break;
                case FileShareType.ShareRead:
                    this.ShareType = "*SHAREREAD"; 
                    break;
                default:
                    this.ShareType = "*FILE";
                    break;
            }

            this.dbShareType = shareType;
        }

        /// <summary>
        /// Public Overloaded Initializer
        /// </summary>
        /// <param name="dclPrintFileName">Logical name of printfile</param>
        /// <param name="filePath">Path of the file</param>
        /// <param name="shareType">The file's share type</param>
        /// <param name="isFormatID">Whether the format identifiers are passed on open</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PrintFile(string dclPrintFileName, string filePath, FileShareType shareType, bool isFormatID): this(dclPrintFileName, filePath, shareType, isFormatID, null)
        {
        }

        /// <summary>
        /// Closes a printer
        /// </summary>
        protected void close()
        {
            // The adapter is closed only while the file is open with a live connection. The flags
            // below are cleared in every case unless an exception is thrown first.
            if (this.IsOpen && this.file != null && this.file.Connection.State != AdgConnectionState.Closed)
            {
                this.file.Close();

                if (this.isPrintPreview)
                {
                    // Resets the access mode set by Preview, so the next open prints without
                    // preview.
                    this.file.AccessMode = AccessMode.Update | AccessMode.Delete | AccessMode.PrintOnly;                    
                }
            }

            this.IsOpen = false;
            this.isPrintPreview = false;
        }

        /// <summary>
        /// Closes the file
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Close()
        {
            try
            {
                this.close();
            }
            catch
            {
                // StatusCode 1217 is set and InfSR runs before the exception reaches the caller.
                this.StatusCode = 1217;

                if (this.InfSR != null)
                {
                    this.InfSR();
                }

                throw;
            }
        }

        /// <summary>
        /// Closes the file
        /// </summary>
        /// <param name="err">Whether an error occured(1) or not (0)</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Close(out char err)
        {
            try
            {
                this.close();
                err = '0';
            }
            catch
            {
                err = '1';
            }
        }

        /// <summary>
        /// Skips the file to an indicated format so that the DOM has the format set correctly
        /// </summary>
        /// <param name="formatName">Name of the format to skip to</param>
        /// <param name="reset">Whether to reset the format's print attrs</param>
        protected void feod(string formatName, bool reset)
        {
            if (!IsOpen)
            {
                FileNotOpenException exception = new FileNotOpenException(DclFileName);
                this.LastException = exception;
                throw exception;
            }

            // Cleared first so LastException reflects only this call.
            this.LastException = null;

            try
            {
                // A format name for which isStarFile holds resets the adapter to its default
                // format.
                if (RpgFile.isStarFile(formatName))
                {
                    this.file.ResetFormat();
                }
                else
                {
                    this.file.SetFormat(formatName);
                }

                // The member name is applied again before the print attributes change.
                if (this.ManuscriptPath != null) { this.file.MemberName = this.ManuscriptPath; } 

                // Either resets the format's print attributes or forces end of data, never both.
                if (reset)
                {
                    this.file.ResetPrintAttr();
                }
                else
                {
                    this.file.ForceEOD();
                }
            }
            catch(dgException e)
            {
                this.LastException = new DataGateException(this.DclFileName, e);
                throw this.LastException;
            }
        }

        /// <summary>
        /// Skips the file to an indicated format so that the DOM has the format set correctly
        /// </summary>
        /// <param name="formatName">Name of the format to skip to</param>
        /// <param name="reset">Whether to reset the format's print attrs</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Feod(string formatName, bool reset)
        {
            try
            {
                this.feod(formatName, reset);
            }
            catch
            {
                // Unlike Open and Close, this leaves StatusCode unchanged.
                if (this.InfSR != null)
                {
                    this.InfSR();
                }

                throw;
            }
        }

        /// <summary>
        /// Skips the file to an indicated format so that the DOM has the format set correctly
        /// </summary>
        /// <param name="formatName">Name of the format to skip to</param>
        /// <param name="reset">Whether to reset the format's print attrs</param>
        /// <param name="err">Whether an error occured(1) or not (0)</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Feod(string formatName, bool reset, out char err)
        {
            try
            {
                this.feod(formatName, reset);
                err = '0';
            }
            catch
            {
                err = '1';
            }
        }

        /// <summary>
        /// Opens a printer
        /// </summary> 
        /// <param name="database">Database to open printer thru</param>
        protected void open(Database database)
        {
            if (this.IsOpen)
            {
                FileAlreadyOpenException exception = new FileAlreadyOpenException(this.DclFileName);
                this.LastException = exception;
                throw exception;
            }

            // database must not be null; only its connection is checked.
            if (database.Connection == null)
            {
                ConnectionNotOpenException exception = new ConnectionNotOpenException(this.DclFileName, database.DBName);
                this.LastException = exception;
                throw exception;
            }

            // Overrides run before the attributes go to the adapter, so values they set are used
            // for this open.
            if (this.overrider != null) { this.overrider.ApplyOverrides(this.DclFileName, this); }

            this.file.FileName = this.FilePath;
            // The flag is OR-ed in, so a PrintPreview flag set earlier is kept.
            this.file.AccessMode |= AccessMode.PrintOnly;

            // Set the share types only if the shareType is other than the default (File semantics)
            if (this.dbShareType != FileShareType.File) { this.openAttr.ShareTypes = (ShareTypes)this.dbShareType; }

            this.file.OpenAttributes = this.openAttr;
            if (this.manuscriptPath != null) { this.file.MemberName = this.manuscriptPath; }

            try
            {
                this.file.Connection = database.Connection;
                this.dataSet = allocateBuffer();
                // The buffer is emptied before open so no rows are carried into the print.
                this.dataSet.Clear();


                if (this.IsFormatID)
                {
                    // With no identifiers, FormatIDs is set to null rather than an empty array.
                    // When IsFormatID is false it is left untouched.
                    if (this.dataSet.FormatIdentifiers.Any())
                    {
                        this.file.OpenAttributes.FormatIDs = this.dataSet.FormatIdentifiers.ToArray();
                    }
                    else
                    {
                        this.file.OpenAttributes.FormatIDs = null;
                    }
                }

                this.file.Open(this.dataSet);

                // Set only after the adapter opened, so a failure leaves the file marked closed.
                this.IsOpen = true;
            }
            catch (dgException e)
            {
                // For a spool file that is already open or not closed, the file is marked open so
                // that Close really closes the adapter. If that close throws, its exception
                // propagates instead of the wrapped one. Other errors replace the adapter with a
                // new one that keeps only the access mode.
                if (e.Error != ErrorException.SpoolFileAlreadyOpen && e.Error != ErrorException.SpoolFileNotClosed)
                {
                    this.file = new FileAdapter { AccessMode = this.file.AccessMode };
                }
                else
                {
                    this.IsOpen = true;
                    this.Close();
                }

                // Thrown in both branches. Only dgException is handled here; other exceptions
                // propagate with the adapter left as it was.
                this.LastException = new DataGateException(this.DclFileName, e);
                throw this.LastException;
            }
        }

        /// <summary>
        /// Opens a printer
        /// </summary> 
        /// <param name="database">Database to open printer thru</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Open(Database database)
        {
            try
            {
                this.open(database);
            }
            catch
            {
                // Same reporting as Close: StatusCode 1217 and InfSR before the rethrow.
                this.StatusCode = 1217;

                if (this.InfSR != null)
                {
                    this.InfSR();
                }

                throw;
            }
        }

        /// <summary>
        /// Opens a printer
        /// </summary> 
        /// <param name="database">Database to open printer thru</param>
        /// <param name="err">Whether an error occured(1) or not (0)</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Open(Database database, out char err)
        {
            try
            {
                this.open(database);
                err = '0';
            }
            catch
            {
                err = '1';
            }
        }

        /// <summary>
        /// Method that writes to the printer
        /// </summary> 
        /// <param name="formatName">The format to write</param>
        /// <param name="indDsString">String representation of the indicator data structure</param>
        protected void write(string formatName, string indDsString)
        {
            // A '0' is put in front as the first option indicator, so "10" becomes {'0','1','0'}.
            string optionIndString = "0" + indDsString;

            this.write(formatName, optionIndString.ToCharArray());
        }

        /// <summary>
        /// Method that writes to the printer
        /// </summary> 
        /// <param name="formatName">The format to write</param>
        /// <param name="indDsString">String representation of the indicator data structure</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Write(string formatName, string indDsString)
        {
            try
            {
                this.write(formatName, indDsString);
            }
            catch
            {
                if (this.InfSR != null)
                {
                    this.InfSR();
                }

                throw;
            }
        }

        /// <summary>
        /// Method that writes to the printer
        /// </summary> 
        /// <param name="formatName">The format to write</param>
        /// <param name="indDsString">String representation of the indicator data structure</param>
        /// <param name="err">Whether an error occured(1) or not (0)</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Write(string formatName, string indDsString, out char err)
        {
            try
            {
                this.write(formatName, indDsString);
                err = '0';
            }
            catch
            {
                err = '1';
            }
        }

        /// <summary>
        /// Executable Profile parameter. Method that writes to the printer
        /// </summary> 
        /// <param name="formatName">The format to write</param>
        /// <param name="optionIndicators">An array of option indicators, including the *INU indicators (the first character in this array) that control the output operation</param>
        protected void write(string formatName, char[] optionIndicators)
        {
            if (!this.IsOpen)
            {
                FileNotOpenException exception = new FileNotOpenException(this.DclFileName);
                this.LastException = exception;
                throw exception;
            }

            if (RpgFile.isStarFile(formatName))
            {
                // A star format resolves to the format the adapter selects after the reset, looked
                // up by index in the data set.
                this.file.ResetFormat();
                formatName = this.dataSet.GetFormatName(this.file.CurrentFormatIndex);
            }
            else
            {
                this.file.SetFormat(formatName);
            }

            // The order matters: the row is prepared, filled by populateBuffer, then added before
            // the record is sent.
            this.dataSet.PrepareRow(formatName);
            this.populateBuffer(formatName);
            this.dataSet.AddRow(formatName);

            this.file.AddRecord(this.dataSet, optionIndicators);
            // Clearing the requested format's table after each write keeps one row per AddRecord.
            // The clear does not run if AddRecord throws.
            this.dataSet.Tables[this.file.FormatRequested].Clear();
        }

        /// <summary>
        /// Method that writes to the printer
        /// </summary> 
        /// <param name="formatName">The format to write</param>
        /// <param name="optionIndicators">An array of option indicators, including the *INU indicators (the first character in this array) that control the output operation</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Write(string formatName, char[] optionIndicators)
        {
            try
            {
                this.write(formatName, optionIndicators);
            }
            catch
            {
                if (this.InfSR != null)
                {
                    this.InfSR();
                }

                throw;
            }
        }

        /// <summary>
        /// Method that writes to the printer
        /// </summary> 
        /// <param name="formatName">The format to write</param>
        /// <param name="optionIndicators">An array of option indicators, including the *INU indicators (the first character in this array) that control the output operation</param>
        /// <param name="err">Whether an error occured(1) or not (0)</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Write(string formatName, char[] optionIndicators, out char err)
        {
            
            try
            {
                this.write(formatName, optionIndicators);
                err = '0';
            }
            catch
            {
                err = '1';
            }
        }

        /// <summary>
        /// Sets the value of a specific Field property of a specific Print Format.
        /// </summary>
        /// <param name="formatName">Name of the format containing the field</param>
        /// <param name="fieldName">Name of the field to set</param>
        /// <param name="propertyName">Name of the property to set</param>
        /// <param name="value">Value of the property to set</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetPrintFieldPropertyValue(string formatName, string fieldName, string propertyName, object value)
        {
            if (!IsOpen)
            {
                FileNotOpenException e = new FileNotOpenException(this.DclFileName);
                this.LastException = e;
                throw e;
            }

            // Requires an open file. LastException is set only by that check.
            PrintFormatProperties pp = this.file.GetPrintProperties(formatName);
            pp.SetValue(fieldName, propertyName, value);
        }

        /// <summary>
        /// Gets the value of a specific Field property of a specific Print Format.
        /// </summary>
        /// <param name="formatName">Name of the format containing the field</param>
        /// <param name="fieldName">Name of the field to get</param>
        /// <param name="propertyName">Name of the property</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public object GetPrintFieldPropertyValue(string formatName, string fieldName, string propertyName)
        {
            if (!IsOpen)
            {
                FileNotOpenException e = new FileNotOpenException(this.DclFileName);
                this.LastException = e;
                throw e;
            }

            PrintFormatProperties pp = this.file.GetPrintProperties(formatName);
            return pp.GetValue(fieldName, propertyName);
        }
    }
}

/*
 * Provides the base for database files that are opened and read as part of a cycle. It layers a
 * primary-file setting and direct access to the record dataset on top of the inherited file.
 * Opening the file reads the first record straight away, so its data is ready without a separate
 * read call. Constructors come in pairs: the overload without infSR passes null to the one that
 * takes it, and each pair exists once with a FileShareType and once with a string share type.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// Base class for cycle files.
    /// </summary>
    public abstract class CycleFile : DBFile
    {
        public enum Routine { Init, DetL, GetIn, TotC, TotL, DetC, Ofl, Term }

        /// <summary>
        /// Set only by the constructors from their isPrimary argument.
        /// </summary>
        bool isPrimary;

        //------------------------------------------------------------------------------
        [EditorBrowsable(EditorBrowsableState.Never)]
        public CycleFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, FileShareType shareType,
                          bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName,
                          bool isDefaultRFN, bool isKeyed, bool isPrimary)
            : this(dclDiskFileName, filePath, memberName, blockingFactor, shareType, isFormatID, waitRec,
             qrySelect, qryKeyFlds, qryFileName, isDefaultRFN, isKeyed, isPrimary, null)
        {
        }

        /// <summary>
        /// The infSR delegate is handed unchanged to the DBFile base constructor, and the shorter
        /// overload above supplies null for it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public CycleFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, FileShareType shareType,
                          bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName,
                          bool isDefaultRFN, bool isKeyed, bool isPrimary, Action infSR)
            : base (dclDiskFileName, filePath, memberName, blockingFactor, shareType, isFormatID, waitRec,
             qrySelect, qryKeyFlds, qryFileName, isDefaultRFN, isKeyed, infSR)
        {
            // The overload without infSR reaches this assignment through its this(...) chain.
            this.isPrimary = isPrimary;
        }

        //------------------------------------------------------------------------------
        [EditorBrowsable(EditorBrowsableState.Never)]
        public CycleFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, string shareType,
                        bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName,
                        bool isDefaultRFN, bool isKeyed, bool isPrimary)
            : this(dclDiskFileName, filePath, memberName, blockingFactor, shareType, isFormatID, waitRec,
             qrySelect, qryKeyFlds, qryFileName, isDefaultRFN, isKeyed, isPrimary, null)
        {
            this.isPrimary = isPrimary;
        }

        /// <summary>
        /// Same as the infSR overload above, except that shareType arrives as a string and the
        /// matching base constructor is chosen for it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public CycleFile(string dclDiskFileName, string filePath, string memberName, int blockingFactor, string shareType,
                        bool isFormatID, int waitRec, string qrySelect, string qryKeyFlds, string qryFileName,
                        bool isDefaultRFN, bool isKeyed, bool isPrimary, Action infSR)
            : base(dclDiskFileName, filePath, memberName, blockingFactor, shareType, isFormatID, waitRec,
             qrySelect, qryKeyFlds, qryFileName, isDefaultRFN, isKeyed, infSR)
        {
            this.isPrimary = isPrimary;
        }

        //------------------------------------------------------------------------------
        public AdgDataSet DataSet
        {
            get { return dataSet; }
        }

        /// <summary>
        /// Extends the inherited open so that a file that opened successfully is positioned on its
        /// first record.
        /// </summary>
        protected override void open(Database database, AccessMode accessMode, bool isCacheWrite, bool isCommit, ServerCursors serverCursor)
        {
            base.open(database, accessMode, isCacheWrite, isCommit, serverCursor);
            // If the base open fails and IsOpen stays false, the sequential read is skipped rather
            // than run against a closed file.
            if (IsOpen)
            {
                // Reads with the "*FILE" format name, the same star form that other members
                // resolve to the dataset's first format.
                ReadSeq("*FILE", false, false);
            }
        }

        //------------------------------------------------------------------------------
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void LoadBuffer()
        {
            // Delegates to the inherited populateFields. MemoryFile calls the same method right
            // after it makes a row active.
            populateFields();
        }

    }
}

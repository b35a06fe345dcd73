/*
 * Keeps file records in an in-memory AdgDataSet and tracks a single row cursor, sflRRN, for every
 * operation. Open must run first: it allocates the dataset and watches deletions in table 0, and
 * the other record operations throw FileNotOpenException until it has run. chainRRN and
 * readNextChanged move the cursor and load the active row into fields. update and UpdateFlds then
 * write field values back into the row at that same cursor. Callers use one-based record numbers,
 * and the class stores them zero-based.
 */
using System;
using System.Linq;
using System.Data;
using System.ComponentModel;

using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// Base class for in-memory files.
    /// </summary>
    public abstract class MemoryFile : RpgFile
    {
        /// <summary>
        /// Zero-based index of the current row. A value of -1 means no row is positioned. For
        /// example, chaining to record 3 stores 2.
        /// </summary>
        protected int sflRRN;

        public int SflRRN
        {
            // Converts to a one-based number, so the unpositioned value -1 is reported as 0.
            get { return (sflRRN + 1); }
        }

        //------------------------------------------------------------------------------
        [EditorBrowsable(EditorBrowsableState.Never)]
        public MemoryFile(string dclMemoryFileName)
            : base (dclMemoryFileName, null)
        {
            sflRRN = -1;
        }

        //------------------------------------------------------------------------------
        public AdgDataSet DataSet
        {
            get { return dataSet; }
        }

        public System.Data.DataTable GetFileData()
        {
            return dataSet.Tables[0];
        }

        public System.Data.DataTable GetFileData(int index)
        {
            return dataSet.Tables[index];
        }

        public System.Data.DataTable GetFileData(String name)
        {
            return dataSet.Tables[name];
        }

        public void ClearFileData()
        {
            dataSet.Tables[0].Clear();
            // The overloads that take a table index or name reset the same shared cursor,
            // whichever table they clear.
            sflRRN = -1;
        }

        public void ClearFileData(int index)
        {
            dataSet.Tables[index].Clear();
            sflRRN = -1;
        }

        public void ClearFileData(String name)
        {
            dataSet.Tables[name].Clear();
            sflRRN = -1;
        }

        //------------------------------------------------------------------------------
        protected override void chainRRN(string formatName, int rrn, bool noLock)
        {
            // Every record operation starts with this not-open check, and the exception is stored
            // in LastException before it is thrown.
            if (!IsOpen)
            {
                LastException = new FileNotOpenException(DclFileName);
                throw LastException;
            }

            if (isStarFile(formatName))
            {
                // A star format name is replaced by the dataset's first format name, the same rule
                // every format-taking member here applies.
                formatName = dataSet.GetFormatName(0);
            }

            // The cursor moves before the lookup, so it keeps the requested position even when no
            // row is found there.
            sflRRN = rrn - 1;
            if (dataSet.SetActive(formatName, sflRRN))
            {
                populateFields();
                GlobalFlags.SetFlag("%notfound", false);
                IsFound = true;
                // IsEof is cleared only on a hit. A miss sets the not-found state and leaves IsEof
                // as it was.
                IsEof = false;
            }
            else
            {
                GlobalFlags.SetFlag("%notfound", true);
                IsFound = false;
            }
        }

        //------------------------------------------------------------------------------
        protected override void chainKey(string formatName, AdgKeyTable key, bool noLock)
        {
        }

        //------------------------------------------------------------------------------
        protected override void close()
        {
            if (!IsOpen) return;

            dataSet.Dispose();
            // The dataset is dropped, and a later Open allocates a fresh one.
            dataSet = null;
            IsOpen = false;
        }

        //------------------------------------------------------------------------------
        protected override void deleteByRRN(String formatName, int rrn)
        {
            if (!IsOpen)
            {
                LastException = new FileNotOpenException(DclFileName);
                throw LastException;
            }

            if (isStarFile(formatName))
            {
                formatName = dataSet.GetFormatName(0);
            }

            try
            {
                // The one-based rrn is converted to a zero-based row index.
                dataSet.DeleteRow(formatName, rrn - 1);
                GlobalFlags.SetFlag("%notfound", false);
                IsFound = true;
            }
            catch (CYRIVO.DataGate.Common.dgException ex)
            {
                GlobalFlags.SetFlag("%notfound", true);
                IsFound = false;
                // A missing row only sets the not-found state. Any other data error is wrapped in
                // DataGateException and rethrown after the flags are set.
                if (ex.Error != dgErrorNumber.ActiveRowNotFound)
                {
                    LastException = new DataGateException(DclFileName, ex);
                    throw LastException;
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Open()
        {
            dataSet = allocateBuffer();
            // Only table 0 is watched, so the cursor adjusts for deletions in that table alone.
            dataSet.Tables[0].RowDeleted += dataTable_RowDeleted;
            IsOpen = true;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Open(out char err)
        {
          // Any exception from Open is swallowed and reported as err '1'. Success reports '0'.
          try
          {
            Open();
            err = '0';
          }
          catch
          {
            err = '1';
          }
        }


        //------------------------------------------------------------------------------
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetRecordChanged(String formatName, int index)
        {
            if (isStarFile(formatName))
            {
                formatName = dataSet.GetFormatName(0);
            }

            // Here index is zero-based, unlike the one-based rrn that chainRRN takes.
            return ((dataSet.Tables[formatName].Rows[index].RowState & DataRowState.Modified) == DataRowState.Modified);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetRecordChanged(String formatName, int index, bool value)
        {
            if (isStarFile(formatName))
            {
                formatName = dataSet.GetFormatName(0);
            }

            DataTable dataTable = dataSet.Tables[formatName];
            if (value)
            {
                if ((dataTable.Rows[index].RowState & DataRowState.Modified) != DataRowState.Modified)
                {
                    // The guard skips rows that already carry the Modified state.
                    dataTable.Rows[index].SetModified();
                }
            }
            else
            {
                if ((dataTable.Rows[index].RowState & DataRowState.Modified) == DataRowState.Modified)
                {
                    // AcceptChanges makes the current values the originals, which leaves the row
                    // Unchanged.
                    dataTable.Rows[index].AcceptChanges();
                }
            }
        }

        //------------------------------------------------------------------------------
        private int readNextChanged(String formatName, int originalRRN)
        {
            GlobalFlags.SetFlag("%eof", false);
            IsEof = false;

            if (!IsOpen)
            {
                LastException = new FileNotOpenException(DclFileName);
                throw LastException;
            }

            if (isStarFile(formatName))
            {
                formatName = dataSet.GetFormatName(0);
            }

            DataTable dataTable = dataSet.Tables[formatName];
            // Scanning starts after the current row, or at row 0 when the cursor is -1. For
            // example, with the cursor at 1 and only row 3 modified, rows 2 and 3 are checked and
            // the method returns 4.
            sflRRN++;
            while (sflRRN < dataTable.Rows.Count)
            {
                if (dataTable.Rows[sflRRN].RowState == DataRowState.Modified)
                {
                    // Accepting the change clears the mark, so each changed row is returned only
                    // once.
                    dataTable.Rows[sflRRN].AcceptChanges();
                    dataSet.SetActive(formatName, sflRRN);
                    populateFields();
                    GlobalFlags.SetFlag("%eof", false);
                    IsEof = false;
                    return sflRRN + 1;
                }
                sflRRN++;
            }

            GlobalFlags.SetFlag("%eof", true);
            IsEof = true;
            // When the scan runs out of rows, the cursor resets so the next call starts again from
            // the first row, and the caller's originalRRN is handed back unchanged.
            sflRRN = -1;
            return originalRRN;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public int ReadNextChanged(String formatName, int originalRRN)
        {
            return readNextChanged(formatName, originalRRN);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public int ReadNextChanged(String formatName, int originalRRN, out char err)
        {
            try
            {
                err = '0';
                return readNextChanged(formatName, originalRRN);
            }
            catch
            {
                // An exception, such as the file not being open, becomes err '1', and the method
                // returns originalRRN.
                err = '1';
            }
            return originalRRN;
        }

        //------------------------------------------------------------------------------
        protected override void update(String formatName, char[] optionIndicators)
        {
            if (!IsOpen)
            {
                LastException = new FileNotOpenException(DclFileName);
                throw LastException;
            }

            if (isStarFile(formatName))
            {
                formatName = dataSet.GetFormatName(0);
            }

            // Writes into the row under the cursor last set by chainRRN or readNextChanged. If no
            // row can be made active there, for example at -1, nothing is written.
            if (dataSet.SetActive(formatName, sflRRN))
            {
                populateBuffer(formatName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void Update(String formatName, char[] optionIndicators)
        {
            update(formatName, optionIndicators);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void UpdateFlds(String formatName, String[] fieldNames)
        {
            if (!IsOpen)
            {
                LastException = new FileNotOpenException(DclFileName);
                throw LastException;
            }

            if (isStarFile(formatName))
            {
                formatName = dataSet.GetFormatName(0);
            }

            if (dataSet.SetActive(formatName, sflRRN))
            {
                // Only the listed fieldNames are written into the active row.
                populateBufferWithFields(formatName, fieldNames);
            }
        }

        //------------------------------------------------------------------------------
        void dataTable_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            DataTable dataTable = dataSet.Tables[0];
            int i = 0;
            // Finds the index of the deleted row. If it is not found, i ends at Rows.Count and the
            // cursor is normally left alone.
            for ( ; i < dataTable.Rows.Count; i++)
            {
                if (e.Row == dataTable.Rows[i]) break;
            }
            // Deleting the cursor row or a row before it shifts the cursor back by one, so the
            // next readNextChanged resumes at the following row. For example, with the cursor at
            // 3, deleting row 1 leaves it at 2.
            if (i <= sflRRN)
            {
                sflRRN--;
            }
        }
    }
}

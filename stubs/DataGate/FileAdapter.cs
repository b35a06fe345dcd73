// Stand-in for the DataGate client's FileAdapter (CYRIVO.DataGate.Client): record-level access to a file
// member of the in-process store (Store.cs): keyed and arrival-sequence reads, positioning, ranges, locks,
// writes, updates and deletes, and simple queries. The maker's library and its server cannot be had.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CYRIVO.DataGate.Common;

namespace CYRIVO.DataGate.Client
{
    public class FileAdapter
    {
        public enum AdapterStatus { File_Closed = 0, File_Opened }

        // A position between records: a (partial) key and a tie-break on twice the RRN (odd: between two RRNs).
        private class Position
        {
            public object[] Key;
            public long Tie;
            public bool Bof, Eof;
        }

        private class Range
        {
            public object[] First, Last;
            public bool FirstAfter;
            public RangeLast LastMode;
        }

        private Store store;
        private FileDef file;
        private Member member;
        private List<FieldDef> fields;
        private List<string> formats = new List<string>();
        private List<KeyValuePair<int, KeyUsages>> order = new List<KeyValuePair<int, KeyUsages>>();
        private string selection;
        private Position position;
        private Range range;
        private int current = -1;
        private int requestedFormat;

        public AdgConnection Connection { get; set; }
        public string FileName { get; set; }
        public string MemberName { get; set; }
        public AccessMode AccessMode { get; set; }
        public OpenAttributes OpenAttributes { get; set; } = new OpenAttributes();
        public AdapterStatus Status { get; private set; }
        public bool ExactSeek { get; private set; }
        public string LibraryName { get { return file.Library.Name; } }
        public long RRN { get { return current; } }
        public int CurrentFormatIndex { get { return requestedFormat; } }
        public int FormatRequested { get { return requestedFormat; } }

        public long RecordCount
        {
            get { lock (store) return ordered().Count; }
        }

        #region Open, Close, formats

        public void Open(AdgDataSet dataSet)
        {
            if ((AccessMode & AccessMode.PrintOnly) != 0)
            {
                openReport(dataSet);
                return;
            }
            open(dataSet.Tables.Cast<DataTable>().Select(t => t.TableName));
            string[] ids = OpenAttributes.FormatIDs;
            if (ids != null && ids.Length > 0 && !string.IsNullOrEmpty(file.FormatId) && !ids.Contains(file.FormatId, StringComparer.OrdinalIgnoreCase))
            {
                Status = AdapterStatus.File_Closed;
                throw new dgException(dgErrorNumber.LevelCheck, "Level check on " + file.Path + ": format identifier " + file.FormatId + " expected");
            }
            foreach (DataTable table in dataSet.Tables)
                if (table.ExtendedProperties["keyfields"] == null)
                    table.ExtendedProperties["keyfields"] = string.Join(",", file.Keys);
            if (file.Keys.Count > 0 && (AccessMode & AccessMode.SequentialOnly) == 0)
                order = file.Keys.Select(k => new KeyValuePair<int, KeyUsages>(fieldIndex(k), KeyUsages.Ascend)).ToList();
        }

        /// <summary>An open over the records the selection (System.Data expression syntax) takes, in the order of the key fields (*FILE: the file's key).</summary>
        public void OpenSimpleQuery(ref AdgDataSet dataSet, string queryFileName, string select, string[] keyFields, KeyUsages[] keyUsages)
        {
            open(new string[0]);
            selection = string.IsNullOrWhiteSpace(select) ? null : select;
            for (int i = 0; i < keyFields.Length; i++)
            {
                if (keyFields[i].Equals("*FILE", StringComparison.OrdinalIgnoreCase))
                    order.AddRange(file.Keys.Select(k => new KeyValuePair<int, KeyUsages>(fieldIndex(k), keyUsages[i])));
                else
                    order.Add(new KeyValuePair<int, KeyUsages>(fieldIndex(keyFields[i]), keyUsages[i]));
            }
            lock (store) ordered();
        }

        private void open(IEnumerable<string> formatNames)
        {
            store = Connection.Store;
            lock (store)
            {
                file = store.FindFile(FileName, Connection.LibraryList);
                member = file.GetMember(store, MemberName);
                fields = file.RecordFields(store);
            }
            formats = formatNames.ToList();
            order = new List<KeyValuePair<int, KeyUsages>>();
            selection = null;
            range = null;
            position = new Position { Bof = true };
            current = -1;
            requestedFormat = 0;
            Status = AdapterStatus.File_Opened;
        }

        private int fieldIndex(string name)
        {
            int index = fields.FindIndex(f => f.Name.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0) throw new dgException(dgErrorNumber.InvalidQuery, "Field " + name + " is not in file " + file.Path);
            return index;
        }

        public void Close()
        {
            if ((AccessMode & AccessMode.PrintOnly) != 0)
            {
                closeReport();
                return;
            }
            if (store != null)
                lock (store) releaseLocks();
            Status = AdapterStatus.File_Closed;
        }

        public void SetFormat(string formatName)
        {
            int index = formats.FindIndex(f => f.Equals(formatName, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                if (formats.Count > 0 && !formatName.Equals(file?.FormatName, StringComparison.OrdinalIgnoreCase))
                    throw new dgException(dgErrorNumber.RecordFormatInUse, "Format " + formatName + " is not in file " + (file?.Path ?? FileName));
                formats.Add(formatName);
                index = formats.Count - 1;
            }
            requestedFormat = index;
        }

        public void ResetFormat() { requestedFormat = 0; }

        public string GetFormatName(int index) { return index < formats.Count ? formats[index] : file?.FormatName; }

        #endregion

        #region Ordering and positions

        private object[] recordKey(Record record)
        {
            return order.Select(o => record.Values[o.Key]).ToArray();
        }

        private static int compareValues(object a, object b, KeyUsages usage)
        {
            if (usage == KeyUsages.AbsVal && a is decimal da && b is decimal db) return Math.Abs(da).CompareTo(Math.Abs(db));
            int c = a is string sa && b is string sb ? string.CompareOrdinal(sa, sb) : Comparer.DefaultInvariant.Compare(a, b);
            return usage == KeyUsages.Descend ? -c : c;
        }

        // Compares a record key with a (partial) key over the partial key's parts.
        private int compareKey(object[] recordKey, object[] key)
        {
            for (int i = 0; i < key.Length && i < recordKey.Length; i++)
            {
                int c = compareValues(recordKey[i], key[i], order[i].Value);
                if (c != 0) return c;
            }
            return 0;
        }

        private int compare(int rrn, Position p)
        {
            if (p.Bof) return 1;
            if (p.Eof) return -1;
            int c = compareKey(recordKey(member.Records[rrn]), p.Key);
            return c != 0 ? c : (2L * rrn).CompareTo(p.Tie);
        }

        // The live records (passing the selection), in key order (RRN order without a key).
        private List<int> ordered()
        {
            IEnumerable<int> rrns = Enumerable.Range(0, member.Records.Count).Where(i => member.Records[i] != null);
            if (selection != null) rrns = rrns.Intersect(selected());
            List<int> list = rrns.ToList();
            list.Sort((a, b) =>
            {
                int c = compareKey(recordKey(member.Records[a]), recordKey(member.Records[b]));
                return c != 0 ? c : a.CompareTo(b);
            });
            return list;
        }

        private IEnumerable<int> selected()
        {
            DataTable table = new DataTable();
            foreach (FieldDef f in fields) table.Columns.Add(f.Name, f.ClrType);
            DataColumn rrnColumn = table.Columns.Add("__RRN", typeof(int));
            for (int i = 0; i < member.Records.Count; i++)
            {
                if (member.Records[i] == null) continue;
                DataRow row = table.NewRow();
                for (int f = 0; f < fields.Count; f++) row[f] = member.Records[i].Values[f];
                row[rrnColumn] = i;
                table.Rows.Add(row);
            }
            try
            {
                return table.Select(selection).Select(r => (int)r[rrnColumn]).ToList();
            }
            catch (Exception x) when (x is EvaluateException || x is SyntaxErrorException)
            {
                throw new dgException(dgErrorNumber.InvalidQuery, "Invalid selection '" + selection + "': " + x.Message);
            }
        }

        private object[] keyValues(AdgKeyTable key)
        {
            if (key == null) return null;
            DataRow row = key.DataTable.Rows[0];
            object[] values = new object[Math.Min(key.KeyPartCount, order.Count)];
            for (int i = 0; i < values.Length; i++)
                values[i] = fields[order[i].Key].ToStored(row[i]);
            return values;
        }

        private Position before(object[] key) { return new Position { Key = key, Tie = long.MinValue }; }

        private Position after(object[] key) { return new Position { Key = key, Tie = long.MaxValue }; }

        private Position at(int rrn, long offset) { return new Position { Key = recordKey(member.Records[rrn]), Tie = 2L * rrn + offset }; }

        private Range rangeOf(AdgKeyTable firstKey, bool firstAfter, AdgKeyTable lastKey, RangeLast lastMode)
        {
            return new Range { First = keyValues(firstKey), FirstAfter = firstAfter, Last = keyValues(lastKey), LastMode = lastMode };
        }

        private bool inRange(int rrn)
        {
            if (range == null) return true;
            object[] key = recordKey(member.Records[rrn]);
            if (range.First != null)
            {
                int c = compareKey(key, range.First);
                if (c < 0 || (c == 0 && range.FirstAfter)) return false;
            }
            if (range.Last != null)
            {
                int c = compareKey(key, range.Last);
                if (c > 0 || (c == 0 && range.LastMode == RangeLast.EndBefore)) return false;
            }
            return true;
        }

        private int next(bool previous)
        {
            List<int> list = ordered();
            int found = previous ? list.LastOrDefault(r => compare(r, position) < 0, -1) : list.FirstOrDefault(r => compare(r, position) > 0, -1);
            return found >= 0 && inRange(found) ? found : -1;
        }

        private bool matches(int rrn, object[] key)
        {
            return compareKey(recordKey(member.Records[rrn]), key) == 0;
        }

        #endregion

        #region Reads

        private static dgException error(dgErrorNumber number, string text) { return new dgException(number, text); }

        private void releaseLocks()
        {
            if (member == null) return;
            foreach (Record r in member.Records)
                if (r != null && r.LockedBy == this) r.LockedBy = null;
        }

        private bool readOnly
        {
            get { return (AccessMode & (AccessMode.Update | AccessMode.Delete)) == 0 && (AccessMode & AccessMode.ReadOnly) != 0; }
        }

        // Leaves the record as row 0 of the requested format's table, the data set's active row.
        private void read(AdgDataSet dataSet, int rrn, LockRequest lockRequest)
        {
            Record record = member.Records[rrn];
            bool locking = lockRequest != LockRequest.NoLock && !readOnly;
            if (locking && record.LockedBy != null && record.LockedBy != this)
                throw error(dgErrorNumber.RecordAssoctdDltd, "Record " + (rrn + 1) + " of " + file.Path + " is locked by another open");
            releaseLocks();
            if (locking) record.LockedBy = this;
            current = rrn;
            position = at(rrn, 0);

            string formatName = GetFormatName(requestedFormat);
            DataTable table = dataSet.Tables[formatName] ?? dataSet.Tables[0];
            table.Clear();
            DataRow row = dataSet.PrepareRow(table.TableName);
            foreach (DataColumn column in table.Columns)
            {
                int index = fields.FindIndex(f => f.Name.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (index < 0) continue;
                object value = record.Values[index];
                if (column.DataType == typeof(char)) value = Convert.ToString(value).FirstOrDefault();
                else if (!(value is byte[])) value = Convert.ChangeType(value, column.DataType, System.Globalization.CultureInfo.InvariantCulture);
                row[column] = value;
            }
            dataSet.AddRow(table.TableName);
        }

        public void ReadRandomKey(AdgDataSet dataSet, ReadRandomMode mode, LockRequest lockRequest, AdgKeyTable key)
        {
            lock (store)
            {
                object[] values = keyValues(key);
                int rrn = ordered().FirstOrDefault(r => matches(r, values), -1);
                if (rrn < 0) throw error(dgErrorNumber.Err_RecordNotFound, "Key not found in " + file.Path);
                read(dataSet, rrn, lockRequest);
            }
        }

        public void ReadRandomRRN(AdgDataSet dataSet, ReadRandomMode mode, LockRequest lockRequest, uint rrn)
        {
            lock (store)
            {
                if (rrn >= member.Records.Count || member.Records[(int)rrn] == null)
                    throw error(dgErrorNumber.Err_RecordNotFound, "Record " + (rrn + 1) + " not found in " + file.Path);
                read(dataSet, (int)rrn, lockRequest);
            }
        }

        public void CheckKey(AdgKeyTable key)
        {
            lock (store)
            {
                object[] values = keyValues(key);
                if (!ordered().Any(r => matches(r, values))) throw error(dgErrorNumber.Err_RecordNotFound, "Key not found in " + file.Path);
            }
        }

        public void ReadSequential(AdgDataSet dataSet, ReadSequentialMode mode, LockRequest lockRequest)
        {
            lock (store)
            {
                bool previous = mode == ReadSequentialMode.PreviousRecord;
                int rrn = next(previous);
                if (rrn < 0)
                {
                    position = previous ? new Position { Bof = true } : new Position { Eof = true };
                    throw error(dgErrorNumber.Err_RecordAtEOF, "End of file " + file.Path);
                }
                read(dataSet, rrn, lockRequest);
            }
        }

        public void ReadSequentialEqual(AdgDataSet dataSet, ReadEqualMode mode, LockRequest lockRequest, AdgKeyTable key)
        {
            lock (store)
            {
                object[] values = keyValues(key);
                int rrn = next(mode == ReadEqualMode.PreviousEqual);
                if (rrn < 0 || !matches(rrn, values)) throw error(dgErrorNumber.Err_RecordAtEOF, "No more records with the key in " + file.Path);
                read(dataSet, rrn, lockRequest);
            }
        }

        public void ReadRange(AdgDataSet dataSet, RangeMode mode, LockRequest lockRequest, AdgKeyTable firstKey, RangeFirst rangeFirst, AdgKeyTable lastKey, RangeLast rangeLast)
        {
            lock (store)
            {
                SeekRange(mode, firstKey, rangeFirst, lastKey, rangeLast);
                int rrn = next(false);
                if (rrn < 0) throw error(dgErrorNumber.Err_RecordNotFound, "No record in the range of " + file.Path);
                read(dataSet, rrn, lockRequest);
            }
        }

        #endregion

        #region Positioning

        /// <summary>SETLL (before the first record with the key or greater) or SETGT (after the last with the key); ExactSeek when SETLL finds the key.</summary>
        public void SeekKey(SeekMode mode, AdgKeyTable key)
        {
            lock (store)
            {
                object[] values = keyValues(key);
                range = null;
                position = mode == SeekMode.SetGT ? after(values) : before(values);
                List<int> list = ordered();
                ExactSeek = mode == SeekMode.SetLL && list.Any(r => matches(r, values));
                if (!list.Any(r => compare(r, position) > 0)) throw error(dgErrorNumber.Err_RecordNotFound, "No record at or after the key in " + file.Path);
            }
        }

        public void SeekRRN(SeekMode mode, int rrn)
        {
            lock (store)
            {
                range = null;
                ExactSeek = false;
                if (rrn < 0 || rrn >= member.Records.Count || member.Records[rrn] == null)
                    throw error(dgErrorNumber.Err_RecordNotFound, "Record " + (rrn + 1) + " not found in " + file.Path);
                position = at(rrn, mode == SeekMode.SetGT ? 1 : -1);
                ExactSeek = mode == SeekMode.SetLL;
            }
        }

        /// <summary>Limits sequential reads to the records from the first to the last key, and positions at the first.</summary>
        public void SeekRange(RangeMode mode, AdgKeyTable firstKey, RangeFirst rangeFirst, AdgKeyTable lastKey, RangeLast rangeLast)
        {
            lock (store)
            {
                range = rangeOf(firstKey, rangeFirst == RangeFirst.StartAfter || mode == RangeMode.SetGreaterThan, lastKey, rangeLast);
                position = range.First == null ? new Position { Bof = true } : range.FirstAfter ? after(range.First) : before(range.First);
            }
        }

        public void ForceEOD()
        {
            if (report != null)
            {
                report.EndPage();
                return;
            }
            lock (store)
            {
                releaseLocks();
                position = new Position { Eof = true };
            }
        }

        public void ReleaseCurrent()
        {
            lock (store)
            {
                releaseLocks();
                current = -1;
            }
        }

        #endregion

        #region Changes

        private void checkWritable()
        {
            if (readOnly) throw error(dgErrorNumber.FileOpenedReadOnly, "File " + file.Path + " is opened for input only");
        }

        private void logUndo(Action undo)
        {
            if ((AccessMode & AccessMode.CommitmentControl) != 0 && Connection.Transaction != null)
                Connection.Transaction.Log(undo);
        }

        private object[] valuesFrom(AdgDataSet dataSet, object[] values)
        {
            DataTable table = dataSet.Tables[GetFormatName(requestedFormat)] ?? dataSet.Tables[0];
            DataRow row = dataSet.ActiveRow != null && dataSet.ActiveRow.Table == table ? dataSet.ActiveRow : table.Rows[0];
            values = (object[])values.Clone();
            foreach (DataColumn column in table.Columns)
            {
                int index = fields.FindIndex(f => f.Name.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (index >= 0) values[index] = fields[index].ToStored(row[column]);
            }
            return values;
        }

        private void checkUnique(object[] values, int except)
        {
            FileDef keyed = file.Unique ? file : file.Base(store).Unique ? file.Base(store) : null;
            if (keyed == null || keyed.Keys.Count == 0) return;
            int[] keyFields = keyed.Keys.Select(fieldIndex).ToArray();
            for (int i = 0; i < member.Records.Count; i++)
            {
                Record r = member.Records[i];
                if (r != null && i != except && keyFields.All(k => compareValues(r.Values[k], values[k], KeyUsages.Ascend) == 0))
                    throw error(dgErrorNumber.RecordAlreadyExist, "Duplicate key in unique file " + keyed.Path);
            }
        }

        public void AddRecord(AdgDataSet dataSet)
        {
            lock (store)
            {
                checkWritable();
                object[] values = valuesFrom(dataSet, file.NewRecord(store).Values);
                checkUnique(values, -1);
                Record record = new Record { Values = values };
                Member m = member;
                m.Records.Add(record);
                int rrn = m.Records.Count - 1;
                logUndo(() => m.Records[rrn] = null);
            }
        }

        private Record currentLocked()
        {
            Record record = current >= 0 ? member.Records[current] : null;
            if (record == null || record.LockedBy != this)
                throw error(dgErrorNumber.RecordFormatInUse, "No current record to change in " + file.Path);
            return record;
        }

        public void ChangeCurrent(AdgDataSet dataSet)
        {
            lock (store)
            {
                checkWritable();
                Record record = currentLocked();
                object[] values = valuesFrom(dataSet, record.Values);
                checkUnique(values, current);
                object[] old = record.Values;
                logUndo(() => record.Values = old);
                record.Values = values;
                record.LockedBy = null;
                current = -1;
            }
        }

        private void delete(int rrn)
        {
            Record record = member.Records[rrn];
            if (record.LockedBy != null && record.LockedBy != this)
                throw error(dgErrorNumber.RecordAssoctdDltd, "Record " + (rrn + 1) + " of " + file.Path + " is locked by another open");
            Member m = member;
            logUndo(() => m.Records[rrn] = record);
            record.LockedBy = null;
            m.Records[rrn] = null;
            if (current == rrn) current = -1;
        }

        public void DeleteCurrent()
        {
            lock (store)
            {
                checkWritable();
                currentLocked();
                delete(current);
            }
        }

        public void DeleteKey(AdgKeyTable key)
        {
            lock (store)
            {
                checkWritable();
                object[] values = keyValues(key);
                int rrn = ordered().FirstOrDefault(r => matches(r, values), -1);
                if (rrn < 0) throw error(dgErrorNumber.Err_RecordNotFound, "Key not found in " + file.Path);
                delete(rrn);
            }
        }

        public void DeleteRRN(uint rrn)
        {
            lock (store)
            {
                checkWritable();
                if (rrn >= member.Records.Count) throw error(dgErrorNumber.Err_RecordNotFound, "Record " + (rrn + 1) + " not found in " + file.Path);
                if (member.Records[(int)rrn] == null) throw error(dgErrorNumber.Err_RecordDeleted, "Record " + (rrn + 1) + " of " + file.Path + " is deleted");
                delete((int)rrn);
            }
        }

        public void DeleteRange(AdgKeyTable firstKey, RangeFirst rangeFirst, AdgKeyTable lastKey, RangeLast rangeLast)
        {
            lock (store)
            {
                checkWritable();
                Range saved = range;
                range = rangeOf(firstKey, rangeFirst == RangeFirst.StartAfter, lastKey, rangeLast);
                List<int> doomed = ordered().Where(inRange).ToList();
                range = saved;
                if (doomed.Count == 0) throw error(dgErrorNumber.Err_RecordNotFound, "No record in the range of " + file.Path);
                foreach (int rrn in doomed) delete(rrn);
            }
        }

        #endregion

        #region Printing

        private Report report;
        private string reportPath;
        private AdgDataSet printBuffer;

        private void openReport(AdgDataSet dataSet)
        {
            formats = dataSet.Tables.Cast<DataTable>().Select(t => t.TableName).ToList();
            requestedFormat = 0;
            printBuffer = dataSet;
            PrintFileOpenAttr attributes = OpenAttributes as PrintFileOpenAttr;
            reportPath = Report.PathOf(attributes, FileName);
            report = Report.Open(reportPath, attributes?.DevAttr);
            Connection.Reports.Add(this);
            Status = AdapterStatus.File_Opened;
        }

        private void closeReport()
        {
            Connection?.Reports.Remove(this);
            if (report != null) report.Close((AccessMode & AccessMode.PrintPreview) != 0);
            else if (reportPath != null) Report.CloseStale(reportPath);
            report = null;
            Status = AdapterStatus.File_Closed;
        }

        private Report printing
        {
            get { return report ?? throw new dgException(dgErrorNumber.SpoolFileNotClosed, "No report is open"); }
        }

        /// <summary>PrintableWidth, PrintableLength, CursorY, OverflowHeight and PageCount of the report.</summary>
        public Hashtable ExtendedResults { get { return printing.ExtendedResults; } }

        /// <summary>Prints the requested format's row of the data set.</summary>
        public void AddRecord(AdgDataSet dataSet, char[] optionIndicators)
        {
            DataTable format = dataSet.Tables[GetFormatName(requestedFormat)];
            printing.Print(format, dataSet.ActiveRow != null && dataSet.ActiveRow.Table == format ? dataSet.ActiveRow : format.Rows[0]);
        }

        public PrintFormatProperties GetPrintProperties(string formatName)
        {
            DataTable format = printBuffer.Tables[formatName] ?? throw new dgException(dgErrorNumber.RecordFormatInUse, "Format " + formatName + " is not in the report");
            return printing.Properties(format);
        }

        /// <summary>Restores the requested format's print properties.</summary>
        public void ResetPrintAttr() { printing.ResetProperties(GetFormatName(requestedFormat)); }

        #endregion
    }
}

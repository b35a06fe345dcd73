// Stand-in for the DataGate client's record buffer (CYRIVO.DataGate.Client.AdgDataSet and AdgKeyTable):
// a System.Data.DataSet with one table per record format. The maker's library cannot be had.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CYRIVO.DataGate.Common;

namespace CYRIVO.DataGate.Client
{
    public class AdgDataSet : DataSet
    {
        private int currentFormatIndex = -1;

        /// <summary>The row being written, read or updated.</summary>
        public DataRow ActiveRow { get; private set; }

        public int CurrentFormatIndex { get { return currentFormatIndex; } }

        public string CurrentFormatName { get { return currentFormatIndex >= 0 ? Tables[currentFormatIndex].TableName : null; } }

        public int Formats { get { return Tables.Count; } }

        /// <summary>The level-check identifier of each format (its table's "formatid" property), where given.</summary>
        public IEnumerable<string> FormatIdentifiers
        {
            get { return Tables.Cast<DataTable>().Select(t => t.ExtendedProperties["formatid"] as string).Where(id => !string.IsNullOrEmpty(id)); }
        }

        public int GetFormatIndex(string formatName)
        {
            int index = Tables.IndexOf(formatName);
            if (index < 0)
                throw new dgException(dgErrorNumber.RecordFormatInUse, "Format " + formatName + " is not in the data set");
            return index;
        }

        public string GetFormatName(int index) { return Tables[index].TableName; }

        public DataTable GetFormatTable(int index) { return Tables[index]; }

        /// <summary>Starts a new row of the format, with each field's initial value; it becomes the active row.</summary>
        public DataRow PrepareRow(string formatName)
        {
            DataTable table = Tables[formatName];
            DataRow row = table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                if (column.DefaultValue != DBNull.Value) continue;
                if (column.DataType == typeof(string)) row[column] = new string(' ', lengthOf(column));
                else if (column.DataType == typeof(char)) row[column] = ' ';
                else if (column.DataType == typeof(DateTime)) row[column] = DateTime.MinValue;
                else if (column.DataType == typeof(bool)) row[column] = false;
                else if (column.DataType.IsValueType && column.DataType != typeof(byte[])) row[column] = Activator.CreateInstance(column.DataType);
            }
            currentFormatIndex = Tables.IndexOf(table);
            ActiveRow = row;
            return row;
        }

        private static int lengthOf(DataColumn column)
        {
            return int.TryParse(column.ExtendedProperties["length"] as string, out int length) ? length : 0;
        }

        /// <summary>Adds the prepared row (or a new one) at the end of the format's table.</summary>
        public void AddRow(string formatName)
        {
            DataTable table = Tables[formatName];
            DataRow row = preparedRow(table);
            table.Rows.Add(row);
            ActiveRow = row;
        }

        /// <summary>Inserts the prepared row (or a new one) at the given index of the format's table.</summary>
        public void InsertRow(string formatName, int index)
        {
            DataTable table = Tables[formatName];
            DataRow row = preparedRow(table);
            table.Rows.InsertAt(row, index);
            ActiveRow = row;
        }

        private DataRow preparedRow(DataTable table)
        {
            if (ActiveRow != null && ActiveRow.Table == table && ActiveRow.RowState == DataRowState.Detached)
                return ActiveRow;
            PrepareRow(table.TableName);
            return ActiveRow;
        }

        public void DeleteRow(string formatName, int index)
        {
            DataTable table = Tables[formatName];
            if (index < 0 || index >= table.Rows.Count)
                throw new dgException(dgErrorNumber.RowNotFound, "Row " + (index + 1) + " not found in " + formatName);
            DataRow row = table.Rows[index];
            if (row == ActiveRow) ActiveRow = null;
            table.Rows.RemoveAt(index);
        }

        /// <summary>Makes the row at the index the active row of the (now current) format; false when there is none.</summary>
        public bool SetActive(string formatName, int index)
        {
            DataTable table = Tables[formatName];
            if (table == null || index < 0 || index >= table.Rows.Count)
                return false;
            currentFormatIndex = Tables.IndexOf(table);
            ActiveRow = table.Rows[index];
            return true;
        }

        public new void Clear()
        {
            base.Clear();
            ActiveRow = null;
        }

        public AdgKeyTable NewKeyTable(string formatName) { return NewKeyTable(GetFormatIndex(formatName)); }

        /// <summary>A key table over the format's key fields (its table's "keyfields" property, names separated by commas).</summary>
        public AdgKeyTable NewKeyTable(int formatIndex)
        {
            DataTable format = Tables[formatIndex];
            string keys = format.ExtendedProperties["keyfields"] as string ?? "";
            return new AdgKeyTable(format, keys.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim()));
        }
    }

    /// <summary>Key field values in key order: one row whose columns are the key fields.</summary>
    public class AdgKeyTable
    {
        public DataTable DataTable { get; private set; }

        /// <summary>The number of key fields that take part; fewer than the columns make a partial key.</summary>
        public int KeyPartCount { get; set; }

        public AdgKeyTable(DataTable format, IEnumerable<string> keyFields)
        {
            DataTable = new DataTable(format.TableName);
            foreach (string name in keyFields)
            {
                DataColumn source = format.Columns[name];
                DataColumn column = DataTable.Columns.Add(source.ColumnName, source.DataType);
                foreach (object k in source.ExtendedProperties.Keys) column.ExtendedProperties[k] = source.ExtendedProperties[k];
            }
            DataTable.Rows.Add(DataTable.NewRow());
            KeyPartCount = DataTable.Columns.Count;
        }
    }
}

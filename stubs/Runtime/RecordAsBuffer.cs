// Stand-in for CYRIVO.Runtime.RecordAsBuffer (the maker's CYRIVO.Runtime library cannot be had): a record
// format's row as one buffer string in the server's layout, field by field exactly as RpgFile reads it back.
using System;
using System.Data;
using System.Globalization;
using System.Text;
using CYRIVO.DataGate.Client;
using CYRIVO.DataGate.Common;

namespace CYRIVO.Runtime
{
    public static class RecordAsBuffer
    {
        public static string GetDateFormatString(DateTimeFormat subType)
        {
            switch (subType)
            {
                case DateTimeFormat.heUSA: return "MM/dd/yyyy";
                case DateTimeFormat.heEUR: return "dd.MM.yyyy";
                case DateTimeFormat.heYMD: return "yy/MM/dd";
                case DateTimeFormat.heMDY: return "MM/dd/yy";
                case DateTimeFormat.heDMY: return "dd/MM/yy";
                default: return "yyyy-MM-dd";
            }
        }

        public static string GetTimeFormatString(DateTimeFormat subType)
        {
            switch (subType)
            {
                case DateTimeFormat.heUSA: return "hh:mm tt";
                case DateTimeFormat.heJIS:
                case DateTimeFormat.heHMS: return "HH:mm:ss";
                default: return "HH.mm.ss";
            }
        }

        public static string GetTimestampFormatString()
        {
            return "yyyy-MM-dd-HH.mm.ss.ffffff";
        }

        public static string GetDateFormatStringNoSeparator(DateTimeFormat dateFormat)
        {
            return GetDateFormatString(dateFormat).Replace("/", "").Replace("-", "").Replace(".", "");
        }

        /// <summary>The date format named as RPG names it (*ISO, USA ...).</summary>
        public static string GetDateFormatStringNoSeparator(string dateFormat)
        {
            return GetDateFormatStringNoSeparator((DateTimeFormat)Enum.Parse(typeof(DateTimeFormat), "he" + dateFormat.Trim().TrimStart('*'), true));
        }

        /// <summary>The output fields of the format's active row, one after another.</summary>
        public static StringBuilder RecordToBuffer(AdgDataSet dataSet, string formatName)
        {
            DataTable table = dataSet.Tables[formatName];
            DataRow row = dataSet.ActiveRow != null && dataSet.ActiveRow.Table == table ? dataSet.ActiveRow : table.Rows[0];
            StringBuilder buffer = new StringBuilder();
            foreach (DataColumn column in table.Columns)
            {
                if ((direction(column) & 2) == 2)
                    buffer.Append(FromColumn(row, column));
            }
            return buffer;
        }

        /// <summary>Loads the input fields of the format's active row (a new row when there is none) from the buffer.</summary>
        public static void BufferToRecord(AdgDataSet dataSet, string formatName, string buffer)
        {
            DataTable table = dataSet.Tables[formatName];
            DataRow row = dataSet.ActiveRow;
            if (row == null || row.Table != table)
            {
                dataSet.AddRow(formatName);
                row = dataSet.ActiveRow;
            }
            foreach (DataColumn column in table.Columns)
            {
                if ((direction(column) & 4) == 4)
                    row[column] = toValue(column, ref buffer);
            }
        }

        private static int direction(DataColumn column)
        {
            return int.TryParse(column.ExtendedProperties["direction"] as string, out int d) ? d : 0;
        }

        private static DataTypes typeOf(DataColumn column)
        {
            DataTypes type = (DataTypes)Enum.Parse(typeof(DataTypes), column.ExtendedProperties["fieldType"] as string);
            return type == DataTypes.ZONED ? (DataTypes)Enum.Parse(typeof(DataTypes), column.ExtendedProperties["printDataType"] as string) : type;
        }

        private static int property(DataColumn column, string name)
        {
            return int.Parse(column.ExtendedProperties[name] as string);
        }

        private static string bytes(long value, int count)
        {
            char[] chars = new char[count];
            for (int i = count - 1; i >= 0; i--, value >>= 8)
                chars[i] = (char)(value & 0xFF);
            return new string(chars);
        }

        private static string dateFormat(DataColumn column, DataTypes type)
        {
            DateTimeFormat subType = (DateTimeFormat)property(column, "subType");
            return type == DataTypes.DATE ? GetDateFormatString(subType) : type == DataTypes.TIME ? GetTimeFormatString(subType) : GetTimestampFormatString();
        }

        /// <summary>One field of the row in its buffer layout.</summary>
        public static string FromColumn(DataRow row, DataColumn column)
        {
            DataTypes type = typeOf(column);
            object value = row[column];
            switch (type)
            {
                case DataTypes.PACKED:
                    return DataConversions.MapFromPacked(Convert.ToDecimal(value) * DataConversions.PowersOfTen[property(column, "scale")], property(column, "precision"));
                case DataTypes.INT32:
                    return DataConversions.DecimalToMemUnits(Convert.ToDecimal(value), property(column, "precision") - property(column, "scale"), property(column, "scale"));
                case DataTypes.INT64:
                    int precision = property(column, "precision");
                    long unscaled = (long)decimal.Truncate(Convert.ToDecimal(value) * DataConversions.PowersOfTen[property(column, "scale")]);
                    return bytes(unscaled, precision <= 4 ? 2 : (precision <= 9 ? 4 : 8));
                case DataTypes.DATE:
                case DataTypes.TIME:
                case DataTypes.TIMESTAMP:
                    return ((DateTime)value).ToString(dateFormat(column, type), CultureInfo.InvariantCulture);
                case DataTypes.CHAR:
                    return (Convert.ToString(value) ?? "").PadRight(property(column, "length")).Substring(0, property(column, "length"));
                case DataTypes.INT:
                    return bytes(Convert.ToInt64(value), column.DataType == typeof(short) ? 2 : 4);
                case DataTypes.INDICATOR:
                    return bytes(Convert.ToBoolean(value) ? 1 : 0, 2);
                case DataTypes.BYTES:
                    byte[] data = value as byte[] ?? new byte[0];
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < property(column, "length"); i++) sb.Append(i < data.Length ? (char)data[i] : '\0');
                    return sb.ToString();
                default:
                    throw new ArgumentException("Field type not supported: " + type);
            }
        }

        private static object toValue(DataColumn column, ref string buffer)
        {
            DataTypes type = typeOf(column);
            string field;
            switch (type)
            {
                case DataTypes.PACKED: field = take(ref buffer, property(column, "precision") / 2 + 1); return DataConversions.MapToPacked(field, property(column, "scale"));
                case DataTypes.INT32: field = take(ref buffer, property(column, "precision")); return DataConversions.MemUnitsToDecimal(field, property(column, "precision") - property(column, "scale"), property(column, "scale"));
                case DataTypes.INT64:
                    int precision = property(column, "precision");
                    field = take(ref buffer, precision <= 4 ? 2 : (precision <= 9 ? 4 : 8));
                    long unscaled = field.Length == 2 ? (short)number(field) : field.Length == 4 ? (int)number(field) : number(field);
                    return unscaled * DataConversions.InversePowersOfTen[property(column, "scale")];
                case DataTypes.DATE:
                case DataTypes.TIME:
                case DataTypes.TIMESTAMP:
                    string format = dateFormat(column, type);
                    return DateTime.ParseExact(take(ref buffer, format.Length), format, CultureInfo.InvariantCulture);
                case DataTypes.CHAR: return take(ref buffer, property(column, "length"));
                case DataTypes.INT:
                    if (column.DataType == typeof(short)) return (short)number(take(ref buffer, 2));
                    return (int)number(take(ref buffer, 4));
                case DataTypes.INDICATOR: return number(take(ref buffer, 2)) != 0;
                case DataTypes.BYTES:
                    field = take(ref buffer, property(column, "length"));
                    byte[] data = new byte[field.Length];
                    for (int i = 0; i < field.Length; i++) data[i] = (byte)field[i];
                    return data;
                default:
                    throw new ArgumentException("Field type not supported: " + type);
            }
        }

        private static string take(ref string buffer, int length)
        {
            string field = buffer.Substring(0, length);
            buffer = buffer.Substring(length);
            return field;
        }

        private static long number(string chars)
        {
            long value = 0;
            foreach (char c in chars) value = value * 256 + c;
            return value;
        }
    }
}

// Stand-in for the DataGate client's common types (CYRIVO.DataGate.Common): the error exception and
// numbers, date/time formats and field data types that the runtime names. The maker's library cannot be had.
using System;

namespace CYRIVO.DataGate.Common
{
    public enum dgErrorNumber
    {
        None = 0,
        Err_RecordNotFound,
        Err_RecordAtEOF,
        Err_KeyDoesNotExist,
        Err_RecordDeleted,
        RecordAlreadyExist,
        RecordAssoctdDltd,
        RecordFormatInUse,
        RowNotFound,
        ActiveRowNotFound = RowNotFound,
        NoTCPHostNameFromDatabaseName,
        DataGateNameAlreadyRegistered,
        DoNotStartUnlimitedUsersServerFound,
        NoSuchFileObject,
        ObjectAlreadyExists,
        DirectoryNotEmpty,
        FileHasDependents,
        InvalidQuery,
        LevelCheck,
        FileOpenedReadOnly,
        SpoolFileAlreadyOpen,
        SpoolFileNotClosed
    }

    /// <summary>The print spooler's error numbers.</summary>
    public static class ErrorException
    {
        public const dgErrorNumber SpoolFileAlreadyOpen = dgErrorNumber.SpoolFileAlreadyOpen;
        public const dgErrorNumber SpoolFileNotClosed = dgErrorNumber.SpoolFileNotClosed;
    }

    public class dgException : Exception
    {
        public dgErrorNumber Error { get; private set; }

        public dgException(dgErrorNumber error) : this(error, error.ToString()) { }

        public dgException(dgErrorNumber error, string message) : base(message)
        {
            Error = error;
        }
    }

    /// <summary>Date, time and timestamp formats of a field (its "subType").</summary>
    public enum DateTimeFormat
    {
        heISO = 0, heUSA, heEUR, heJIS, heYMD, heMDY, heDMY, Julian, heHMS
    }

    /// <summary>Field data types as the runtime names them (a column's "fieldType").</summary>
    public enum DataTypes
    {
        CHAR, ZONED, PACKED, INT, INT32, INT64, INDICATOR, BYTES, DATE, TIME, TIMESTAMP
    }
}

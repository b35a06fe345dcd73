// Stand-in for the DataGate client's option enums (CYRIVO.DataGate.Client): access modes, lock requests,
// read/seek/range modes, share types and XML options, as the runtime passes them. The maker's library cannot be had.
using System;

namespace CYRIVO.DataGate.Client
{
    [Flags]
    public enum AccessMode
    {
        NotDefined = 0,
        ReadOnly = 0x1,
        Update = 0x2,
        Delete = 0x4,
        SequentialOnly = 0x8,
        CacheWrites = 0x10,
        CommitmentControl = 0x20,
        PrintOnly = 0x40,
        PrintPreview = 0x80
    }

    [Flags]
    public enum ServerCursors { Default = 0, Static = 1 }

    public enum KeyUsages { Ascend = 0, Descend, AbsVal }

    public enum LockRequest { NoLock = 0, NoWait }

    public enum ReadRandomMode { ExactKey = 0 }

    public enum ReadSequentialMode { NextRecord = 0, PreviousRecord }

    public enum ReadEqualMode { NextEqual = 0, PreviousEqual }

    /// <summary>SETLL positions before the first record whose key is equal or greater; SETGT after the last equal one.</summary>
    public enum SeekMode { SetLL = 0, SetGT = 1 }

    public enum RangeMode { SetGreaterThanEqual = 0, SetGreaterThan }

    public enum RangeFirst { StartHere = 0, StartAfter }

    public enum RangeLast { EndHere = 0, EndBefore, EndAfter }

    public enum ShareTypes { ExclusiveUpdate = 0, ExclusiveRead = 1, ShareUpdate = 2, ShareNoUpdate = 3, ShareRead = 4 }

    public enum FileLocks { No = 0, Shared }

    public enum AdgConnectionState { Closed = 0, Open }

    public enum TransactionLevel { None = 0, Chg, Cs, All }

    [Flags]
    public enum XmlOptions
    {
        Definition = 0x2,
        Data = 0x4,
        Replace = 0x8,
        CreateLibraries = 0x10000,
        Logical = 0x1000000,
        All = Definition | Data | Replace | CreateLibraries | Logical
    }

    public enum AdgObjectTypes { File = 0, Directory, Member }

    public enum AdgSubTypes { PhysicalFile = 0, LogicalFile }

    public enum InitMemberOptions { ClearMember = 0 }
}

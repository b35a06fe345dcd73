// Stand-in for the DataGate client (CYRIVO.DataGate.Client): connection, file adapter, transactions and
// database objects. The maker's library and its server cannot be had.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using CYRIVO.DataGate.Common;
using CYRIVO.DataGate.DataLink;
using CYRIVO.DataGate.Providers;

namespace CYRIVO.DataGate.Client
{
    public interface IAdgTransaction : IDisposable
    {
        void Commit(string boundary);
        void Rollback();
    }

    public class AdgConnection : IDisposable
    {
        public AdgConnection(SourceProfile sp) { throw new NotImplementedException(); }
        public AdgConnection(SourceProfile sp, IExchange5250 exchange) { throw new NotImplementedException(); }

        public AdgConnectionState State { get { throw new NotImplementedException(); } }
        public OpenAccessRpg OpenAccessRpg { get; set; }
        public string TerminalDeviceName { get; set; }

        public void Open(OpenOptions options) { throw new NotImplementedException(); }
        public void Close() { throw new NotImplementedException(); }
        public void Dispose() { }
        public ProtoLevel GetPeerVersion() { throw new NotImplementedException(); }
        public int GetPeerAltCodePageID() { throw new NotImplementedException(); }
        public IAdgTransaction BeginAutoTransaction(TransactionLevel level, string text, string extraParms) { throw new NotImplementedException(); }
    }

    public class OpenAttributes
    {
        public string[] FormatIDs { get; set; }
        public ShareTypes ShareTypes { get; set; }
        public ServerCursors ServerCursor { get; set; }
        public int BlockingFactor { get; set; }
        public FileLocks FileLocks { get; set; }
        public int WaitForRecord { get; set; }
    }

    public class FileAdapter
    {
        public enum AdapterStatus { File_Closed = 0, File_Opened }

        public AdgConnection Connection { get; set; }
        public string FileName { get; set; }
        public string MemberName { get; set; }
        public AccessMode AccessMode { get; set; }
        public OpenAttributes OpenAttributes { get; set; } = new OpenAttributes();
        public AdapterStatus Status { get; private set; }
        public string LibraryName { get { throw new NotImplementedException(); } }
        public long RecordCount { get { throw new NotImplementedException(); } }
        public long RRN { get { throw new NotImplementedException(); } }
        public bool ExactSeek { get; private set; }
        public int CurrentFormatIndex { get { throw new NotImplementedException(); } }
        public int FormatRequested { get { throw new NotImplementedException(); } }
        public Hashtable ExtendedResults { get { throw new NotImplementedException(); } }

        public void Open(AdgDataSet dataSet) { throw new NotImplementedException(); }
        public void OpenSimpleQuery(ref AdgDataSet dataSet, string queryFileName, string select, string[] keyFields, KeyUsages[] keyUsages) { throw new NotImplementedException(); }
        public void Close() { throw new NotImplementedException(); }
        public void SetFormat(string formatName) { throw new NotImplementedException(); }
        public void ResetFormat() { throw new NotImplementedException(); }
        public string GetFormatName(int index) { throw new NotImplementedException(); }
        public void ReadRandomKey(AdgDataSet dataSet, ReadRandomMode mode, LockRequest lockRequest, AdgKeyTable key) { throw new NotImplementedException(); }
        public void ReadRandomRRN(AdgDataSet dataSet, ReadRandomMode mode, LockRequest lockRequest, uint rrn) { throw new NotImplementedException(); }
        public void CheckKey(AdgKeyTable key) { throw new NotImplementedException(); }
        public void ReadSequential(AdgDataSet dataSet, ReadSequentialMode mode, LockRequest lockRequest) { throw new NotImplementedException(); }
        public void ReadSequentialEqual(AdgDataSet dataSet, ReadEqualMode mode, LockRequest lockRequest, AdgKeyTable key) { throw new NotImplementedException(); }
        public void ReadRange(AdgDataSet dataSet, RangeMode mode, LockRequest lockRequest, AdgKeyTable firstKey, RangeFirst rangeFirst, AdgKeyTable lastKey, RangeLast rangeLast) { throw new NotImplementedException(); }
        public void SeekKey(SeekMode mode, AdgKeyTable key) { throw new NotImplementedException(); }
        public void SeekRRN(SeekMode mode, int rrn) { throw new NotImplementedException(); }
        public void SeekRange(RangeMode mode, AdgKeyTable firstKey, RangeFirst rangeFirst, AdgKeyTable lastKey, RangeLast rangeLast) { throw new NotImplementedException(); }
        public void ForceEOD() { throw new NotImplementedException(); }
        public void ReleaseCurrent() { throw new NotImplementedException(); }
        public void AddRecord(AdgDataSet dataSet) { throw new NotImplementedException(); }
        public void AddRecord(AdgDataSet dataSet, char[] optionIndicators) { throw new NotImplementedException(); }
        public void ChangeCurrent(AdgDataSet dataSet) { throw new NotImplementedException(); }
        public void DeleteCurrent() { throw new NotImplementedException(); }
        public void DeleteKey(AdgKeyTable key) { throw new NotImplementedException(); }
        public void DeleteRRN(uint rrn) { throw new NotImplementedException(); }
        public void DeleteRange(AdgKeyTable firstKey, RangeFirst rangeFirst, AdgKeyTable lastKey, RangeLast rangeLast) { throw new NotImplementedException(); }
        public PrintFormatProperties GetPrintProperties(string formatName) { throw new NotImplementedException(); }
        public void ResetPrintAttr() { throw new NotImplementedException(); }
    }

    public interface IDirectory : IDisposable
    {
        void Create();
        void Remove();
    }

    public interface IMember : IDisposable
    {
        void Create();
        void Clear();
        void Initialize(InitMemberOptions options, int recordCount);
        void Remove();
        void Rename(string newName);
    }

    public interface IFileObject : IDisposable
    {
        IEnumerable<string> BaseObjects { get; }
        AdgSubTypes AdgSubType { get; }
        void Remove();
        void Rename(string newName);
        void WriteXml(XmlWriter writer, XmlOptions options);
    }

    public interface ILibraryList
    {
        string[] CurrentUserLibraries { get; set; }
    }

    public static class AdgFactory
    {
        public static IDirectory NewDirectory(AdgConnection connection, string name) { throw new NotImplementedException(); }
        public static IMember NewMember(AdgConnection connection, string path) { throw new NotImplementedException(); }
        public static IFileObject NewFile(AdgConnection connection, string path) { throw new NotImplementedException(); }
        public static ILibraryList NewLibraryList(AdgConnection connection) { throw new NotImplementedException(); }
        public static void ReadXml(AdgConnection connection, string directory, AdgObjectTypes type, XmlReader reader, XmlOptions options) { throw new NotImplementedException(); }
    }

    public enum PaperOrientation { Portrait = 0, Landscape }

    public enum PrintTrueType { Default = 0 }

    public class PrintDevAttr
    {
        public string PrinterName { get; set; }
        public PaperOrientation Orientation { get; set; }
        public System.Drawing.Printing.PaperKind Size { get; set; }
        public System.Drawing.Printing.PaperSourceKind DefaultSource { get; set; }
        public int Length { get; set; }
        public int Width { get; set; }
        public int Scale { get; set; }
        public int Copies { get; set; }
        public System.Drawing.Printing.PrinterResolutionKind Quality { get; set; }
        public bool Color { get; set; }
        public System.Drawing.Printing.Duplex Duplex { get; set; }
        public int YResolution { get; set; }
        public PrintTrueType TTOption { get; set; }
        public bool Collate { get; set; }
        public string FormName { get; set; }
    }

    public class PrintFileOpenAttr : OpenAttributes
    {
        public PrintDevAttr DevAttr { get; set; }
        public bool Prompt { get; set; }
        public string DocumentName { get; set; }
        public string PrintToFileName { get; set; }
        public string FormType { get; set; }
        public bool SaveAfter { get; set; }
        public string UserData { get; set; }
        public bool ProcessMacros { get; set; }
    }

    public class PrintFormatProperties
    {
        public void SetValue(string fieldName, string propertyName, object value) { throw new NotImplementedException(); }
        public object GetValue(string fieldName, string propertyName) { throw new NotImplementedException(); }
    }
}

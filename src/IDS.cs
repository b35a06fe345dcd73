using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{

  /// <summary>Generated code will call out to these methods on within a DS subroutine object</summary>
  public interface IDS
  {
    /// <summary>Loads the DS's state from a source string</summary>
    /// <remarks>
    /// Should not load from a packed format
    /// 
    /// Used to load a template's constructor with user provided content
    /// </remarks>
    /// <param name="source"></param>
    void Load(string source);
    /// <summary>
    /// Counterpart of Load: returns the state as a string in the same unpacked form Load accepts.
    /// </summary>
    string Dump();
    void Clear();
    int Length { get; }
    /// <summary>
    /// ObjectToParm and ParmToObject move the structure to and from the parameters of an
    /// As400Program, addressed by indices and dim.
    /// </summary>
    void ObjectToParm(As400Program program, int[] indices, int dim);
    void ParmToObject(As400Program program, int[] indices, int dim);
  }

  /// <summary>
  /// For managing the buffer which will be in the native format of the server
  /// </summary>
  public interface IDS2 : IDS
  {
    /// <summary>
    /// Unlike Load, this reads the server's native layout.
    /// </summary>
    void LoadFromBuffer(string source);
    string DumpToBuffer();
    /// <summary>
    /// Size of the native buffer, kept apart from Length, which belongs to the string form.
    /// </summary>
    int BufferLength { get; }
  }

  /// <summary>
  /// For reading and writing the values of a system data area for the entire structure as a single flat string
  /// </summary>
  public interface IDSDataArea
  {
    /// <summary>
    /// Each call takes the data area, so one structure can be moved to or from different data
    /// areas.
    /// </summary>
    void In(IDataArea dataArea);
    void Out(IDataArea dataArea);
  }
}

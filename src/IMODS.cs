using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{

  /// <summary>Generated code will call out to these methods on within a DS subroutine object</summary>
  public interface IMODS : IDS
  {
    ///<summary>For reading the entire MODS into a single string</summary>
    /// <remarks>
    ///   ?data1, data2, data3; data4, data5, data6; data7, data8, data9, ...?
    ///   From left to right then down
    ///   Alt-delim is ';'
    /// </remarks>
    void LoadAll(string source);
    /// <summary>
    /// Counterpart of LoadAll, for the entire MODS rather than one occurrence.
    /// </summary>
    string DumpAll();
    int[] Occurance { get; set; }
    /// <summary>
    /// Sits beside LoadAll and DumpAll, which act on the entire MODS; Clear comes from IDS.
    /// </summary>
    void ClearAll();
  }

  /// <summary>
  /// For managing the MODS buffer which will be in the native format of the server
  /// </summary>
  public interface IMODS2 : IMODS, IDS, IDS2
  {
    /// <summary>
    /// Native-buffer counterparts of LoadAll and DumpAll.
    /// </summary>
    void LoadAllFromBuffer(string source);
    string DumpAllToBuffer();
  }

}

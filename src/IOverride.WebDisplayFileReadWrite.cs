/*
 * Contract for getting display files: a shared one by declared name, or a new one bound to a path
 * and data set, with an option to share the open data path.
 */
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public interface IWebDisplayFileProvider
  {
    IDisplayFile GetSharedFile(string DclFileName);
    CYRIVO.DataGate.Client.AdgDataSet Attach(IDisplayFile webDisplayFile);
    IDisplayFile GetNewWebDisplayFile(string DclFileName, string FilePath, CYRIVO.DataGate.Client.AdgDataSet dataSet, bool bShareOpenDataPath);
    /// <summary>
    /// Returns an int, and passes the format properties and the resolved ASP file path back through
    /// out parameters.
    /// </summary>
    int GetWRF(string filePath, int wrfOptions, int handlerType, out string formatProps, out string resolvedAspFilePath);
  }
}

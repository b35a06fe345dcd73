/*
 * Override hooks for database and print files. The database overrider applies overrides by file
 * name, and also gets, saves and closes shared file adapters keyed by declared file name.
 */
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public interface IDBFileOverrider
  {
    void ApplyOverrides(string fileName, DBFile file);
    CYRIVO.DataGate.Client.FileAdapter GetSharedFile(string fileName);
    void SaveSharedFile(CYRIVO.DataGate.Client.FileAdapter file, string dclFileName);
    /// <summary>
    /// Reports the outcome of closing the shared file as a bool.
    /// </summary>
    bool CloseSharedFile(string dclFileName);
  }

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public interface IPrintFileOverrider
  {
    // Utilized in 'overridable web report', for the time being.
    void ApplyOverrides(string fileName, PrintFile file);
  }
}

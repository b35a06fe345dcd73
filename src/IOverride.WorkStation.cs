/*
 * A provider exposes a workstation-file overrider. Callers get the overrider from the provider,
 * then apply overrides to a workstation file named by fileName.
 */
using CYRIVO.DataGate.Client;

namespace CYRIVO.VisualRPG.Runtime
{
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public interface IWorkStnFileOverrider
  {
    void ApplyOverrides(string fileName, WorkStnFile file);
  }

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public interface IWorkStnFileOverriderProvider
  {
    IWorkStnFileOverrider WorkStnFileOverrider { get; }
  }
}

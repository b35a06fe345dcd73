using System;

namespace CYRIVO.VisualRPG.Runtime {
  /// <summary>Encapsulates a method in a subroutine object that has no arguments.</summary>
  /// <remarks>It's a delegate.</remarks>
  [Obsolete("Use System.Action")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]  
  public delegate void Action();
}

namespace CYRIVO.VisualRPG.Runtime
{
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public enum WrfOptions
  {
    /// <summary>
    /// WrfNone is 0, so a default WrfOptions value allows direct ASP access.
    /// </summary>
    WrfNone = 0,      // if resolving an existing WRF, the extension isn't necessary. WRF extension will be looked for
                      // if no WRF exists, then an ASP will be resolved and accessed directly (which is the default)
    WrfRequired = 1   // translated ASP file not permitted. A member of a declared LDG for example, if
                      // ASP is required to be translated to WRF, then ASP will be prepared before WRF resolution
  }
}

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// Base class for (normal) subfiles.
    /// </summary>
    public abstract class Subfile : MemoryFile
    {
        //------------------------------------------------------------------------------
        public Subfile(string dclSubfileName)
            : base(dclSubfileName)
        {
        }
    }
}

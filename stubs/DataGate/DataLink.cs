// Stand-in for the DataGate 5250 data link (CYRIVO.DataGate.DataLink): the IBM i interactive exchange and the
// Open Access handler belong to the host system and cannot be had; these carry what they are given.
namespace CYRIVO.DataGate.DataLink
{
    public class ProtoLevel
    {
        public int Level { get; set; }
    }

    public class OpenAccessRpg
    {
        public ProtoLevel ProtoLevel { get; set; }
        public int CodePage { get; set; }
    }
}

namespace CYRIVO.DataGate.Providers
{
    /// <summary>The 5250 exchange of an interactive job (named here, where the runtime's Database finds it).</summary>
    public interface IExchange5250
    {
        int CodePage { get; }
    }
}

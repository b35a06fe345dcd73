// Stand-in for the DataGate 5250 data link (CYRIVO.DataGate.DataLink): the IBM i interactive exchange and the
// Open Access handler belong to the host system and cannot be had; these carry the code page and protocol
// level they are given.
namespace CYRIVO.DataGate.DataLink
{
    public class ProtoLevel
    {
    }

    public class OpenAccessRpg
    {
        public ProtoLevel ProtoLevel { get; set; }
        public int CodePage { get; set; }
    }

    public class Exchange5250 : CYRIVO.DataGate.Providers.IExchange5250
    {
        public Exchange5250(int codePage, bool skipInteractionBeforeOpenCompletes)
        {
            CodePage = codePage;
            SkipInteractionBeforeOpenCompletes = skipInteractionBeforeOpenCompletes;
        }

        public int CodePage { get; private set; }
        public bool SkipInteractionBeforeOpenCompletes { get; private set; }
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

/*
 * Implements I400Factory with a new Exchange5250 on each GetExchange5250 call, which takes the
 * code page and flag as given, and a new OarHandlerProvider on each GetOarHandlerProvider call.
 */
using CYRIVO.DataGate.DataLink;
using CYRIVO.DataGate.Providers;

namespace CYRIVO.VisualRPG.Runtime
{
  // The interactive connection's parts: the 5250 exchange and the Open Access display handler.
  internal class Default400Factory : I400Factory
  {
    public IOarHandlerProvider GetOarHandlerProvider(OpenAccessDspF handlerType)
    {
      return new OarHandlerProvider();
    }

    public IExchange5250 GetExchange5250(int codePage, bool skipInteractionBeforeOpenCompletes)
    {
      return new Exchange5250(codePage, skipInteractionBeforeOpenCompletes);
    }

    private class OarHandlerProvider : IOarHandlerProvider
    {
      /// <summary>
      /// Each provider holds one handler, and GetOpenAccessRpgHandler always returns that same
      /// object, so SetEnvironment's protocol level and code page reach code that fetched it
      /// earlier.
      /// </summary>
      private readonly OpenAccessRpg handler = new OpenAccessRpg();

      public OpenAccessRpg GetOpenAccessRpgHandler()
      {
        return handler;
      }

      public void SetEnvironment(ProtoLevel protoLevel, int codePage)
      {
        handler.ProtoLevel = protoLevel;
        handler.CodePage = codePage;
      }
    }
  }
}

/*
 * Internal factory contracts: one returns an OAR handler provider for a display-file handler type,
 * or a 5250 exchange for a code page; the provider returns the handler and takes protocol-level
 * and code-page settings.
 */
using CYRIVO.DataGate.DataLink;
using CYRIVO.DataGate.Providers;

namespace CYRIVO.VisualRPG.Runtime
{
  internal interface I400Factory
  {
    IOarHandlerProvider GetOarHandlerProvider(OpenAccessDspF handlerType);

    IExchange5250 GetExchange5250(int codePage, bool skipInteractionBeforeOpenCompletes);
  }

  internal interface IOarHandlerProvider
  {
    OpenAccessRpg GetOpenAccessRpgHandler();

    void SetEnvironment(ProtoLevel protoLevel, int codePage);
  }
}

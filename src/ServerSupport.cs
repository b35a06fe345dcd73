/*
 * Declares two enums, where zero is Start and None respectively.
 */
namespace CYRIVO.VisualRPG.Runtime
{
  public enum ServerSupport
  {
    Start = 0,
    DoNotStart = 1,
    StartIfUnlimitedUser = 2
  }

  public enum VirtualTerminal
  {
    None = 0,
    MonarchWeb = 1
  }
}

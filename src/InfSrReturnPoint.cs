/*
 * Enumerates return points with values zero to eight; the default value is StarDefault.
 */
namespace CYRIVO.VisualRPG.Runtime
{
  public enum InfSrReturnPoint
  {
    StarDefault = 0,
    StarDetL = 1,
    StarGetIn = 2,
    StarTotC = 3,
    StarTotL = 4,
    StarOfL = 5,
    StarDetC = 6,
    StarCancl = 7,
    Return = 8
  }
}

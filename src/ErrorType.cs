/*
 * Enumerates the kinds of error, with None as zero, so an unset ErrorType value reads as None.
 */
namespace CYRIVO.VisualRPG.Runtime
{
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public enum ErrorType
  {
    None = 0,
    InvalidInput = 1,
    InvalidSymbol = 2,
    InvalidLength = 3,
    DecimalLength = 4,
    NumberLength = 5
  }
}

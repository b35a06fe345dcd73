/*
 * Exception with a fixed message about record format fields whose types do not suit the operation.
 */
namespace CYRIVO.VisualRPG.Runtime {
  public class InvalidRecordFieldsException : AvrException {
    public InvalidRecordFieldsException()
      : base("Record Format contains fields with types not compatible for this operation") {
    }
  }
}

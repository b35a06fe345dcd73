/*
 * Exception thrown when a data structure's field types do not fit the requested operation.
 */
namespace CYRIVO.VisualRPG.Runtime
{
	public class InvalidDSFieldsException : AvrException
	{
		public InvalidDSFieldsException()
			: base("Data Structure contains fields with types not compatible for this operation") { }
	}
}

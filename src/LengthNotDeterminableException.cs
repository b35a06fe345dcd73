/*
 * Exception thrown when a data structure's length cannot be computed because it has varying-length
 * fields.
 */
namespace CYRIVO.VisualRPG.Runtime
{
	public class LengthNotDeterminableException : AvrException
	{
		public LengthNotDeterminableException()
			: base("Length could not be computed: Data Structure contains some varying length fields") { }
	}
}

/*
 * Exception naming a base class that lacks support for the IDS2 interface.
 */
namespace CYRIVO.VisualRPG.Runtime
{
	public class NotSupportedInBaseClassException : AvrException
	{
		public NotSupportedInBaseClassException(string className)
			: base(string.Format("Base class {0} does not support new interface IDS2", className))
		{ }
	}
}

/*
 * Exception that refuses a load or dump of a data structure holding incompatible fields.
 */
namespace CYRIVO.VisualRPG.Runtime
{
	public class LoadDumpNotAllowedException : AvrException
	{
		public LoadDumpNotAllowedException()
			: base("Load/Dump not allowed: Data Structure contains some incompatible fields")
		{ }
	}
}

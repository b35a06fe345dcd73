/*
 * Exception for a call given a multidimensional multiple occurrence data structure; its message
 * includes the rank it got.
 */
namespace CYRIVO.VisualRPG.Runtime
{
	public class CannotCallException : AvrException
	{
		public CannotCallException(int rank)
			: base(string.Format("Multidimensional Multiple Occurrence Data Structures are not supported in Call: Rank is {0}", rank))
		{ }
	}
}

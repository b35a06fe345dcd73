/*
 * Class-level attribute that holds one integer rank. Subclasses inherit it, and a class may carry
 * it at most once.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// For Internal Use Only
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	public class MODSRankAttribute : Attribute
	{
		private int rank;

		public MODSRankAttribute(int rank)
		{
			this.rank = rank;
		}

		public int Rank
		{
			get { return rank; }
		}
	}

}

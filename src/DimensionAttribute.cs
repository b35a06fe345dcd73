/*
 * Attribute that pairs a dimension number with an element count. It can go on classes, properties
 * and fields, and it repeats, so each dimension can be declared by its own instance.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// For Internal Use Only
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field,
		Inherited = true, AllowMultiple = true)]
	public class DimensionAttribute : Attribute
	{
		private int dimNumber;
		private int count;

		/// <summary>
		/// Both values are stored as given, with no range check.
		/// </summary>
		public DimensionAttribute(int dimNumber, int count)
		{
			this.dimNumber = dimNumber;
			this.count = count;
		}

		public int DimNumber
		{
			get { return dimNumber; }
		}

		public int Count
		{
			get { return count; }
		}
	}
}

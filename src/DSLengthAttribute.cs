/*
 * Class-level attribute that holds one integer length. Subclasses inherit it, and a class may
 * carry it at most once.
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
	public class DSLengthAttribute : Attribute
	{
		private int length;

		public DSLengthAttribute(int length)
		{
			this.length = length;
		}

		/// <summary>
		/// The value is fixed at construction and can only be read.
		/// </summary>
		public int Length
		{
			get { return length; }
		}
	}
}

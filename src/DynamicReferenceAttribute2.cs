/*
 * Assembly-level, repeatable attribute that records a referenced assembly name together with its
 * search position. When these are present, FindType uses them in preference to
 * DynamicReferenceAttribute.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// For Internal Use Only
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
	public class DynamicReferenceAttribute2 : Attribute
	{
		private string name;
		private int    index;

		public DynamicReferenceAttribute2(string assemblyName, int index)
		{
			name = assemblyName;
			this.index = index;
		}

		public string DynamicAssemblyName
		{
			get { return name; }
		}

		/// <summary>
		/// FindType stores each name at this index in an array sized by the number of these
		/// attributes, so indexes must run from 0 to count-1.
		/// </summary>
		public int Index
		{
			get { return index; }
		}
	}
}

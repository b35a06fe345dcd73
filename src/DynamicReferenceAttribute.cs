/*
 * Assembly-level, repeatable attribute that records one assembly name. ProcedureSupport.FindType
 * searches these names for a type when the assembly has no DynamicReferenceAttribute2 entries.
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
	public class DynamicReferenceAttribute : Attribute
	{
		private string name;

		public DynamicReferenceAttribute(string assemblyName)
		{
			name = assemblyName;
		}

		public string DynamicAssemblyName
		{
			get { return name; }
		}
	}
}

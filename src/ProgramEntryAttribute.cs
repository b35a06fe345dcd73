/*
 * Names the entry procedure of a class. FindEntryMethod falls back to this name, matched
 * case-insensitively, when the class has no public static *Entry method. The attribute is not
 * inherited.
 */
using System;

namespace CYRIVO.VisualRPG.Runtime
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class ProgramEntryAttribute : Attribute
	{
		private string entryProcedureName;

		public ProgramEntryAttribute(string entryProcedureName)
		{
			this.entryProcedureName = entryProcedureName;
		}

		public string EntryProcedureName
		{
			get { return entryProcedureName; }
		}
	}
}

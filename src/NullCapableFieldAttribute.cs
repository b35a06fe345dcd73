/*
 * Repeatable attribute for properties and fields that stores one function name. Nothing here
 * checks or resolves that name.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// For Internal Use Only
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class NullCapableFieldAttribute : Attribute
	{
		private string functionName;

		public NullCapableFieldAttribute(string funcName)
		{
			functionName = funcName;
		}

		public string FunctionName
		{
			get { return functionName; }
		}
	}
}

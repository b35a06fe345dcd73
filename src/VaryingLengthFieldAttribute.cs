/*
 * Repeatable attribute for properties and fields that holds a function name and a maximum length.
 * Both are stored exactly as given; this class neither validates the length nor resolves the name.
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
	public class VaryingLengthFieldAttribute : Attribute
	{
		private string functionName;
		private int    maxLength;

		public VaryingLengthFieldAttribute(string funcName, int maxLength)
		{
			functionName = funcName;
			this.maxLength = maxLength;
		}

		public string FunctionName
		{
			get { return functionName; }
		}

		public int MaxLength
		{
			get { return maxLength; }
		}
	}
}

/*
 * Marker attribute with no data. A class can carry it once, and subclasses do not inherit it.
 */
using System;
using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// For Internal Use Only
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class PrototypeAttribute : Attribute
	{
		public PrototypeAttribute() { }
	}

}

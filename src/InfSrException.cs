/*
 * Exception that carries an INFSR return point. The return point is either given directly or
 * parsed from its keyword text.
 */
using System;

namespace CYRIVO.VisualRPG.Runtime
{
	public class InfSrException : Exception
	{
		public InfSrReturnPoint ReturnPoint { get; private set; }

		public InfSrException(InfSrReturnPoint returnPoint)
		{
			ReturnPoint = returnPoint;
		}

		/// <summary>
		/// With no argument, the empty text maps to StarDefault.
		/// </summary>
		public InfSrException(string returnPointSring = "")
		{
			ReturnPoint = stringToReturnPoint(returnPointSring);
		}

		private InfSrReturnPoint stringToReturnPoint(string returnPointSring)
		{
			// Surrounding blanks are trimmed and the text is upper-cased first, so " *detl " gives
			// StarDetL. Any other text throws ArgumentException.
			switch (returnPointSring.Trim().ToUpper())
			{
				case "*DETL":   return InfSrReturnPoint.StarDetL;
				case "*GETIN":  return InfSrReturnPoint.StarGetIn;
				case "*TOTC":   return InfSrReturnPoint.StarTotC;
				case "*TOTL":   return InfSrReturnPoint.StarTotL;
				case "*OFL":    return InfSrReturnPoint.StarOfL;
				case "*DETC":   return InfSrReturnPoint.StarDetC;
				case "*CANCL":  return InfSrReturnPoint.StarCancl;
				case "":        return InfSrReturnPoint.StarDefault;
				default:        throw new ArgumentException("Bad INFSR return point");
			}
		}
	}
}

using System.ComponentModel;

namespace CYRIVO.VisualRPG.Runtime
{
    /// <summary>
    /// For Internal Use Only
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class NumericString
	{
		/// <summary>
		/// Normalises a keyed-in number to digits, at most one decimalPoint and an optional leading
		/// '-'. On error it sets et and returns "0"; on success et is left as passed in. A length
		/// of 0 turns off the truncation and length checks.
		/// </summary>
		public static string getNumericString(ref ErrorType et, string inputString, int length, int decimals,
			string validNonDigits, char decimalPoint, char thousandsSeparator, char dateSeperator, string currencySymbol)
		{
			string negativeSign = "";

			//Check for invalid strings multiple decimal points or mutiple - signs
			if (getCount(inputString, decimalPoint) > 1 || getCount(inputString, '-') > 1)
			{
				et = ErrorType.InvalidSymbol;
				return "0";
			}

			//assume negative sign in last position
			if (inputString.EndsWith("-"))
			{
				// A trailing '-' is moved to the front, so "12.5-" becomes "-12.5".
				inputString = inputString.Remove((inputString.Length - 1), 1);
				inputString = inputString.PadLeft((inputString.Length+1), '-');
			}

			//More + - checks
			if ((getCount(inputString, '+') + getCount(inputString, '-')) > 1)
			{
				// This check runs after the move, so a string holding both '+' and '-' is
				// rejected.
				et = ErrorType.InvalidSymbol;
				return "0";
			}

			inputString = inputString.TrimStart('0');

			//nulls may be sent in an empty string check to see if its empty and return 0
			inputString = inputString.Trim();

			int maxIndex = inputString.Length;

			// Empty or blank input gives "0" without setting et.
			if (maxIndex == 0)
			{
				inputString = "0";
				return inputString;
			}

			int i;
			bool signChecked = false;

			//assume negative sign at first position without parenthesis or CR, etc
			i = inputString.IndexOf("-", 0, maxIndex);
				
			if (i != -1)
			{
				if (i == 0 || i == (maxIndex - 1))
				{
					negativeSign = "-";
					inputString.Remove(i,1);
					signChecked = true;
				}
			}

			if (!signChecked)
			{
				i = inputString.IndexOf("+", 0, maxIndex);
				
				if (i != -1)
				{
					if (i == 0 || i == (maxIndex - 1))
					{
						inputString.Remove(i,1);
						signChecked = true;
					}
				}
			}

			if (!signChecked)
			{
				i = inputString.IndexOf("CR", 0, maxIndex); 

				if (i != -1)
				{
					// "CR" anywhere in the input marks the value negative and is removed.
					negativeSign = "-";
					inputString = inputString.Remove(i,2);
					//if hit - sign or CR sign the we assume its negative (SR0002)
				}
			}

			// we have done all the sign checking of the orginal string
				
			int validNonDigitsLength = 0; //used for currency length check

			if (validNonDigits != null)
			{
				// Trailing '0's in validNonDigits are dropped. The rest is matched against the
				// input from the right, one position each.
				validNonDigits = validNonDigits.TrimEnd('0');
				validNonDigitsLength = validNonDigits.Length;
			}

			string revResult = "";
			bool decimalDone = false; //only 1 decimal point % should be in a number

			char [] validNonDigitsChars = inputString.ToCharArray(0, inputString.Length); //we look at these characters from right to left
			char [] validNonDigitsArray = validNonDigits != null ? validNonDigits.ToCharArray(0, validNonDigits.Length) : new char[0];
						
			//Handle Non-Digits and currency
			for (int rightIndex = (inputString.Length - 1); rightIndex >= 0; rightIndex--)
			{
				char c = validNonDigitsChars[rightIndex];


				if (validNonDigitsLength > 0)
				{
					//can't have 0$0 or 0 $0 in an invariant
					char validNonDigit = validNonDigitsArray[(validNonDigitsLength -1)];

					validNonDigitsLength--;

					// A character equal to the mask character at the same position from the right
					// is dropped, unless it is '0', or a decimal point seen before any decimal
					// point has been kept.
					if (c == validNonDigit && c != '0' && (c != decimalPoint || decimalDone))
					{
						continue;
					}

				}

				if (c == decimalPoint || char.IsDigit(c))
				{
					if (c == decimalPoint)
					{
						decimalDone = true;
					}

					revResult += c;
					continue;
				}

				switch (c)
				{
					case '+':
						continue;
					case '-':
						continue;
				}

				// Separators, currency characters and anything in validNonDigits are dropped. Any
				// other character makes the whole input invalid.
				if (c != thousandsSeparator && c != dateSeperator
					&& ((validNonDigits == null) || (!stringHasChar(validNonDigits, c)))
					&& ((currencySymbol == null) || (!stringHasChar(currencySymbol, c))))
				{
					et = ErrorType.InvalidSymbol;
					return "0";
				}
			}
				
			//reverse the number back to normal
			string baseResult = "";

			for (int i2 = (revResult.Length - 1); i2 >= 0; i2--)
			{
				baseResult += revResult[i2];
			}

			//append sign here
			negativeSign += baseResult;
				

			//Number-Checking (Not-Base-Checking)

			i = negativeSign.IndexOf(decimalPoint, 0, negativeSign.Length); 

			//should look for a decimal first
			//then start truncating!
			int amountAfterDecimal = 0;
			if (i != -1)
			{
				amountAfterDecimal = negativeSign.Length - i - 1;
			
				inputString = inputString.TrimStart('0');

				amountAfterDecimal = negativeSign.Length - i - 1;

				//Extend Test
				if (amountAfterDecimal > decimals && length > 0)
				{
					//Test wheether it is an extend test.
					for (int j = 0; j < (amountAfterDecimal - decimals); j++)
					{
						if (negativeSign[i + decimals+1+j] != '0')
						{
							et = ErrorType.DecimalLength;
							return "0";
						}
					}

					negativeSign = negativeSign.Remove(i + decimals + 1, negativeSign.Length - (i+decimals+1));
					amountAfterDecimal = decimals;
				}

					//number of length = length+decimals+1(decimal)+1(-)
			}
			else
				amountAfterDecimal = 0;

			// Reached when no digit or decimal point survived the scan, such as input made only of
			// separators.
			if (negativeSign.Length == 0)
			{
				et = ErrorType.InvalidLength;
				return "0";
			}


			int fullLength = negativeSign.Length - amountAfterDecimal;
			
			if (negativeSign.StartsWith("-"))
			{
				fullLength--;
			}

			if (i != -1)
			{
				fullLength--;
			}

			// Integer digits may not exceed length - decimals. With length 5 and decimals 2,
			// "-123.45" counts 3 and passes, while "1234.5" counts 4 and fails.
			int lengthDifference = fullLength - (length - decimals);
	
			//ignore length if length is 0
			if ((length > 0) && (lengthDifference > 0))
			{
				et = ErrorType.InvalidLength;
				return "0";
			}

			return negativeSign;
		}

		private static bool stringHasChar(string inputString, char theChar)
		{
			string sss = inputString;

			for (int i = 0; i < sss.Length; i++)
			{
				if (sss[i] == theChar)
				{
					return true;
				}
			}

			return false;
		}

		public static int getCount(string inputString, char countChar)
		{
			int count = 0;

			string sss = inputString;

			for (int i = 0; i < sss.Length; i++)
			{
				if (sss[i] == countChar)
				{
					count++;
				}
			}

			return count;
		}
	}
}

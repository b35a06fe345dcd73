/*
 * Provides the abstract base for generated table classes. It keeps one AdgDataSet as the record
 * buffer and converts that buffer's rows to and from flat strings. Public operations such as
 * ChainKey, Update, Write, WriteSubfile, Insert, DeleteByRRN and Close each call a protected
 * worker. One form runs the InfSR handler and rethrows on failure; the other catches everything
 * and reports '1' or '0' through an out char. Writes call PrepareRow, fill the row, add or insert
 * it, then raise RowAddedEvent or RowInsertedEvent. The IsFound, IsEof and LastException setters
 * all write into the shared StatusCode.
 */
namespace CYRIVO.VisualRPG.Runtime {
	using System;
	using System.Data;
	using System.Text;
	using System.ComponentModel;

	using CYRIVO.DataGate.Client;
	using CYRIVO.DataGate.Common;

	// --------------------------------------------------------------------

	/// <summary>
	/// Runtime file/table class
	/// </summary>

	/// <description>
	/// The RpgFile class is the superclass for tables (database
	/// files). Each table in the database has a subclass of RpgFile.
	/// </description>

	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class RpgFile {

		/// <summary>
		/// Record buffer shared by every read and write path; loadRecord, dumpRecord and the write
		/// methods read its ActiveRow, CurrentFormatIndex and format tables.
		/// </summary>
		protected AdgDataSet dataSet;

		/// <summary>
		/// File name passed into FileNotOpenException and InvalidRRNException, so those errors name
		/// the declared file.
		/// </summary>
		public readonly string DclFileName;

		protected abstract AdgDataSet allocateBuffer();
		/// <summary>
		/// The write paths call this after dataSet.PrepareRow and before AddRow or InsertRow, so it
		/// must fill the prepared row for the named format.
		/// </summary>
		protected abstract void populateBuffer(string formatName);
		protected abstract void populateFields();

		/// <summary>
		/// Matches "*FILE" regardless of case; write then uses the first format table's name in its
		/// place.
		/// </summary>
		internal static bool isStarFile(string formatName) => formatName.Equals("*FILE", StringComparison.InvariantCultureIgnoreCase);

		bool isOpen;

		public bool IsOpen {
			get { return isOpen; }
			protected set { isOpen = value; }
		}
		bool isFound;
		public bool IsFound {
			get { return isFound; }
			// Only a false value touches StatusCode, setting it to 12; setting true leaves any
			// earlier code in place.
			protected set {
				isFound = value;
				if (!isFound) { StatusCode = 12; }

			}
		}

		[Obsolete("This property has been deprecated and will be removed in the next release.")]
		public bool IsError => false;

		bool isEof;
		public bool IsEof {
			get { return isEof; }
			// Works like IsFound but the other way round: true sets StatusCode to 11, and false
			// leaves it unchanged.
			protected set {
				isEof = value ;
				if (isEof) { StatusCode = 11; }
			}
		}
		bool isEqual;
		public bool IsEqual {
			get { return isEqual; }
			protected set { isEqual = value; }
		}

		AvrException lastException;
		public AvrException LastException {
			get { return lastException; }
			// Every assignment recomputes StatusCode, so assigning null resets it to 0.
			protected set {
				lastException = value;
				setStatusCodeFromLastException();
			}
		}
		/// <summary>
		/// Written by the IsFound, IsEof and LastException setters, by Close on failure and by
		/// callers directly; the last writer wins.
		/// </summary>
		public int StatusCode { get; set; }

		/// <summary>
		/// Holds the wrapped handler set by the constructor; it stays null when none is given, so
		/// the ?.Invoke calls below then do nothing before rethrowing.
		/// </summary>
		protected Action InfSR { get; private set; }

		// Extendable with future RPG-level exceptions
		protected virtual int setStatusCodeFromLastException() {
			// Checks run in order, the first match wins, and each one both stores and returns the
			// code. For example, a DataGateException whose inner dgException has Error
			// RecordFormatInUse yields 1221. A DataGateException carrying any other error, or no
			// dgException at all, falls through to 1299.
			if (lastException == null) return StatusCode = 0;
			if (lastException is TooManySubfileRecordsException) return StatusCode = 13;
			if (lastException is RecordAlreadyExistsInSubfileException) return StatusCode = 1021;
			if (lastException is FileNotOpenException) return StatusCode = 1211;
			if (lastException is FileAlreadyOpenException) return StatusCode = 1215;
			if (lastException is UpdateWithoutAPriorInputOperationException) return StatusCode = 1221;
			if (lastException is DataGateException && lastException.InnerException is dgException) {
				switch ((lastException.InnerException as dgException)?.Error) {
					case dgErrorNumber.RecordAlreadyExist: return StatusCode = 1021;
					case dgErrorNumber.RecordAssoctdDltd: return StatusCode = 1218;
					case dgErrorNumber.RecordFormatInUse: return StatusCode = 1221;
				}
			}

			// Any exception type not listed above ends here, including InvalidRRNException from
			// writeSubfile.
			return StatusCode = 1299;
		}


		public RpgFile(string dclFileName)
			: this(dclFileName, null) { }

		public RpgFile(string dclFileName, Action infSR) {
			DclFileName = dclFileName;

			// Handle the InfSR cancel runtime exception 
			if (infSR != null) InfSR = () => {
				try {
					infSR();
				}
				catch (InfSrException isex) {
					// A Return point is swallowed, so the caller's own rethrow of the original
					// exception goes ahead. StarCancl aborts the current thread, and any other
					// point is rethrown in place of the original exception.
					if (isex.ReturnPoint != InfSrReturnPoint.Return) {
						if (isex.ReturnPoint == InfSrReturnPoint.StarCancl) System.Threading.Thread.CurrentThread.Abort();
						throw;
					}
				}
			};
		}

		/// <summary>
		/// Fills one record of formatName from value, reading columns in table order. Each reader
		/// removes the characters it used from value through ref, so fields must sit back to back
		/// in that order.
		/// </summary>
		protected virtual void loadRecord(string formatName, string value, bool asBuffer) {
			// In buffer mode the string is first handed to RecordAsBuffer.BufferToRecord, and the
			// column loop below still runs over the same string.
			if (asBuffer) CYRIVO.Runtime.RecordAsBuffer.BufferToRecord(dataSet, formatName, value);
			DataRow curRow;

			DataTable curTable = ((DataSet)dataSet).Tables[formatName];
			// Writes into the ActiveRow when one exists; otherwise it adds a row and writes row 0,
			// which is that new row only when the table was empty.
			if (dataSet.ActiveRow != null)
				curRow = dataSet.ActiveRow;
			else {
				dataSet.AddRow(formatName);
				curRow = curTable.Rows[0];
			}

			for (int i = 0; i < curTable.Columns.Count; i++) {
				DataColumn column = curTable.Columns[i];
				// Loads only columns whose "direction" value has bit 4 set. For example, "6" is
				// loaded here and also dumped by dumpRecord, while "2" is skipped here.
				if ((int.Parse((string)column.ExtendedProperties["direction"]) & 4) == 4)
					curRow[i] = asBuffer ? getColumnValueFromBufferString(column, ref value) : getColumnValueFromString(column, ref value);
			}
		}

		/// <summary>
		/// Decodes the next field of a binary record buffer, picking the reader from "fieldType"
		/// and removing exactly that field's width from the front of buffer.
		/// </summary>
		private static object getColumnValueFromBufferString(DataColumn col, ref string buffer) {
			PropertyCollection propColl = col.ExtendedProperties;

			DataTypes dataType = (DataTypes)Enum.Parse(typeof(DataTypes), propColl["fieldType"] as string);
			// Zoned fields take their layout from "printDataType", so they decode as whatever type
			// that property names.
			if (dataType == DataTypes.ZONED)
				dataType = (DataTypes)Enum.Parse(typeof(DataTypes), propColl["printDataType"] as string);

			switch (dataType) {
				case DataTypes.PACKED:
				case DataTypes.INT32:
				case DataTypes.INT64:
					int precision = int.Parse(propColl["precision"] as string);
					int scale = int.Parse(propColl["scale"] as string);
					switch (dataType) {
						case DataTypes.PACKED:
							// Packed width is precision/2+1 characters: precision 7 gives 4
							// characters, and precision 6 also gives 4.
							var packedVal = HelperFunctions.MapToPacked(buffer.Substring(0, (precision / 2) + 1), scale);
							buffer = buffer.Remove(0, (precision / 2) + 1);
							return packedVal;
						case DataTypes.INT32:
							// INT32 reads precision characters through MemUnit.MemUnitsToDecimal
							// with precision - scale integer digits; for example, precision 9 and
							// scale 2 use 9 characters.
							var signedInt64 = MemUnit.MemUnitsToDecimal(buffer.Substring(0, precision), precision - scale, scale);
							buffer = buffer.Remove(0, precision); // Advance
							return signedInt64;
						default:
							// INT64 goes to stringToBinary, which sets its byte width from
							// precision.
							return stringToBinary(ref buffer, precision, scale);
					}

				case DataTypes.DATE:
				case DataTypes.TIME:
				case DataTypes.TIMESTAMP:

#region Asserting our own culture definition that contains the intended custom culture date settings.
				// "subType" holds the integer value of a DateTimeFormat, which picks the date or
				// time pattern; timestamps use a single fixed pattern.
				DateTimeFormat subType = (DateTimeFormat)int.Parse(propColl["subType"] as string);
				string formatString;
				switch (dataType) {
					case DataTypes.DATE: formatString = CYRIVO.Runtime.RecordAsBuffer.GetDateFormatString(subType); break;
					case DataTypes.TIME: formatString = CYRIVO.Runtime.RecordAsBuffer.GetTimeFormatString(subType); break;
					default: formatString = CYRIVO.Runtime.RecordAsBuffer.GetTimestampFormatString(); break;
				}

				// The field width equals the pattern length, so a pattern such as yyyy-MM-dd takes
				// 10 characters.
				string bufferSegment = buffer.Substring(0, formatString.Length);
				buffer = buffer.Remove(0, formatString.Length);

				// InvariantCulture is read-only, so it must be cloned before its calendar can be
				// changed.
				System.Globalization.CultureInfo runtimeCultureRPGIVNetCultureDef = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
				// Congregating all the necessary settings
				//Two digit year setting for using windows built-in Julian date library functions on our platform
				runtimeCultureRPGIVNetCultureDef.Calendar.TwoDigitYearMax = 2039;

				// ParseExact throws FormatException when the segment does not match the pattern,
				// and that exception leaves loadRecord.
				return System.DateTime.ParseExact(bufferSegment, formatString, runtimeCultureRPGIVNetCultureDef);
#endregion

				case DataTypes.CHAR: {
					// Character fields are copied unchanged, padding included, for their declared
					// "length".
					int length = int.Parse(propColl["length"] as string);
					string value = (buffer.Substring(0, length));
					buffer = buffer.Remove(0, length); // Advance
					return value;
				}
				case DataTypes.INT: {
					// The width follows the column's CLR type: a short column takes 2 characters,
					// and any other takes 4.
					bool isInt16 = col.DataType == typeof(short);
					int byteCount = isInt16 ? 2 : 4;
					string intBytes = buffer.Substring(0, byteCount);
					buffer = buffer.Remove(0, byteCount); // Advance
					// Narrowing the long turns the top bit into the sign: characters 255 and 254
					// give 65534, which becomes -2 as a short.
					if (isInt16)
						return (short)convertStringToIntBytes(intBytes);
					return (int)convertStringToIntBytes(intBytes);
				}
				case DataTypes.INDICATOR: {
					int byteCount = 2;
					string intBytes = buffer.Substring(0, byteCount);
					buffer = buffer.Remove(0, byteCount); // Advance
					// Indicators take 2 characters and are true for any non-zero value.
					return ((short)convertStringToIntBytes(intBytes)) != 0;
				}
				case DataTypes.BYTES: {
					int length = int.Parse(propColl["length"] as string);
					var byteVal = stringToByteArr(buffer.Substring(0, length));
					buffer = buffer.Remove(0, length); // Advance
					return byteVal;
				}

				// Any other type ends here with ArgumentException, including a zoned field whose
				// printDataType is not handled above.
				default: throw new ArgumentException(string.Format("Field type not supported: {0}", dataType.ToString()));
			}
		}

		// .NET Framework doesn't seem to have an overload to convert byte string to byte array
		private static byte[] stringToByteArr(string str) {
			int strLen = str.Length;
			var arrVal = new byte[strLen];
			// Each char is cast to byte, so one character maps to one byte and the array length
			// equals the string length.
			char[] strArr = str.ToCharArray();
			for (int charPos = 0; charPos < strLen; charPos++)
				arrVal[charPos] = (byte)strArr[charPos];

			return arrVal;
		}

		private static decimal stringToBinary(ref string buffer, int precision, int scale) { // Supporting Binary or Float
			// scale indexes FixedDecimal.inversePowersOfTen, so it is checked against
			// MaxDecimalDigits before the lookup.
			if (scale > (int)FixedDecimal.Limits.MaxDecimalDigits)
				throw new ArgumentException(
					string.Format("Digits is greater than {0}", (int)FixedDecimal.Limits.MaxDecimalDigits));

			decimal scaleRules = FixedDecimal.inversePowersOfTen[scale];

			// The raw integer from the bytes is multiplied by the table entry for scale; for
			// example, precision 5 and scale 2 read 4 bytes and then apply the entry at index 2.
			return convertStringToDecimalBytes(ref buffer, precision) * scaleRules;
		}
		private static decimal convertStringToDecimalBytes(ref string buffer, int precision) {
			// The width follows precision: up to 4 digits read 2 characters, 5 to 9 read 4, and 10
			// or more read 8.
			int numBytes = precision <= 4 ? 2 :
							(precision <= 9 ? 4 : 8);
			string intBytes = buffer.Substring(0, numBytes);
			buffer = buffer.Remove(0, numBytes); // Advance

			long intVal = convertStringToIntBytes(intBytes);
			if (numBytes == 2) intVal = (short)intVal;
			else if (numBytes == 4) intVal = (int)intVal;
			return (decimal)intVal;
		}

		/// <summary>
		/// Reads the characters as big-endian bytes: each step multiplies the total by 256 and adds
		/// the next character's code, so codes 1 and 2 yield 258.
		/// </summary>
		private static long convertStringToIntBytes(string value) {
			long signedVal = 0;
			for (int i = 0; i < value.Length; i++)
				signedVal = (signedVal * 256) + value[i];

			return signedVal;
		}

		/// <summary>
		/// Decodes the next field of the plain-text form by CLR type, taking one character for
		/// Char, "length" characters for String and "precision" characters for Decimal.
		/// </summary>
		private static object getColumnValueFromString(DataColumn column, ref string value) {
			if (column.DataType == typeof(Char)) {
				char result = value[0];
				value = value.Substring(1);
				return result;
			} else if (column.DataType == typeof(String)) {
				int length = Convert.ToInt32(column.ExtendedProperties["length"]);
				string result = value.Substring(0, length);
				value = value.Substring(length);
				return result;
			} else if (column.DataType == typeof(Decimal)) {
				int precision = Convert.ToInt32(column.ExtendedProperties["precision"]);
				int scale = Convert.ToInt32(column.ExtendedProperties["scale"]);
				string substr = value.Substring(0, precision);
				value = value.Substring(precision);
				// For example, precision 5 and scale 2 take 5 characters and pass 3 integer digits
				// and 2 decimals to MemUnit.
				return MemUnit.MemUnitsToDecimal(substr, precision - scale, scale);
			} else if (column.DataType == typeof(System.DateTime)) {
				int subType = Convert.ToInt32(column.ExtendedProperties["subType"]);
				string fieldType = (string)column.ExtendedProperties["fieldType"];
				// The text width is the length of the format string that GetFormatString returns
				// for this subtype and field type.
				string format = HelperFunctions.GetFormatString(subType, fieldType);
				int length = format.Length;

				string substr = value.Substring(0, length);
				value = value.Substring(length);
				// Julian subtypes pass a null format to GetDate; every other subtype passes the
				// format used for the width.
				return HelperFunctions.GetDate(substr.ToCharArray(), 0, ((subType == (int)DateTimeFormat.Julian) ? null : format));
			} else
				throw new InvalidRecordFieldsException();
		}

		/// <summary>
		/// Produces the current format's record text, the reverse of loadRecord. Buffer mode
		/// delegates to RecordAsBuffer.RecordToBuffer, and text mode joins dumpColumn output for
		/// row 0.
		/// </summary>
		protected virtual string dumpRecord(bool asBuffer) {
			if (asBuffer)
				return CYRIVO.Runtime.RecordAsBuffer.RecordToBuffer(dataSet, dataSet.GetFormatName(dataSet.CurrentFormatIndex)).ToString();

			StringBuilder sb = new StringBuilder();
			DataTable curTable = ((DataSet)dataSet).Tables[dataSet.CurrentFormatIndex];
			DataRow curRow = curTable.Rows[0];
			for (int i = 0; i < curTable.Columns.Count; i++) {
				DataColumn column = curTable.Columns[i];
				// Only columns with bit 2 of "direction" are written, so loadRecord and dumpRecord
				// can select different columns from the same table.
				if ((int.Parse((string)column.ExtendedProperties["direction"]) & 2) == 2) {
					object o = curRow[i];
					sb.Append(dumpColumn(column, o));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reverses getColumnValueFromString; for example, a Decimal with precision 5 and scale 2
		/// passes 3 integer and 2 decimal digits to MemUnit.DecimalToMemUnits.
		/// </summary>
		private string dumpColumn(DataColumn column, object value) {
			if (column.DataType == typeof(Char))
				return ((Char)value).ToString();
			else if (column.DataType == typeof(String))
				return (String)value;
			else if (column.DataType == typeof(Decimal)) {
				int precision = Convert.ToInt32(column.ExtendedProperties["precision"]);
				int scale = Convert.ToInt32(column.ExtendedProperties["scale"]);
				return MemUnit.DecimalToMemUnits((Decimal)value, precision - scale, scale);
			} else if (column.DataType == typeof(System.DateTime)) {
				int subType = Convert.ToInt32(column.ExtendedProperties["subType"]);
				// Julian dates are built by ConvertJulianToString with "/" as the separator
				// instead of a format pattern.
				if (subType == (int)DateTimeFormat.Julian)
					return DateTime.ConvertJulianToString((System.DateTime)value, "/");
				else {
					string fieldType = (string)column.ExtendedProperties["fieldType"];
					string format = HelperFunctions.GetFormatString(subType, fieldType);
					return ((System.DateTime)value).ToString(format);
				}
			} else
				throw new InvalidRecordFieldsException();
		}

		/// <summary>
		/// Every public operation below uses this wrapping: on failure, the form without err runs
		/// InfSR and then rethrows the original exception, unless the handler throws first.
		/// </summary>
		public virtual void ChainKey(string formatName, AdgKeyTable key, bool noLock) {
			try { chainKey(formatName, key, noLock); }
			catch { InfSR?.Invoke(); throw; }
		}
		/// <summary>
		/// The err form catches every exception, sets err to '1' and never calls InfSR; success
		/// sets '0'.
		/// </summary>
		public void ChainKey(string formatName, AdgKeyTable key, bool noLock, out char err) {
			try { chainKey(formatName, key, noLock); err = '0'; }
			catch { err = '1'; }
		}

		protected abstract void chainKey(string formatName, AdgKeyTable key, bool noLock);
		protected abstract void chainKey(string formatName, AdgKeyTable key, bool noLock, IDS intoDs);

		public virtual void ChainKey(string formatName, AdgKeyTable key, bool noLock, IDS intoDs) {
			try { chainKey(formatName, key, noLock, intoDs); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void ChainKey(string formatName, AdgKeyTable key, bool noLock, IDS intoDs, out char err) {
			try { chainKey(formatName, key, noLock, intoDs); err = '0'; }
			catch { err = '1'; }
		}

		public virtual void ChainRRN(string formatName, int rrn, bool noLock) {
			try { chainRRN(formatName, rrn, noLock); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void ChainRRN(string formatName, int rrn, bool noLock, out char err) {
			try { chainRRN(formatName, rrn, noLock); err = '0'; }
			catch { err = '1'; }
		}

		protected abstract void chainRRN(string formatName, int rrn, bool noLock);
		protected abstract void chainRRN(string formatName, int rrn, bool noLock, IDS intoDs);

		public virtual void ChainRRN(string formatName, int rrn, bool noLock, IDS intoDS) {
			try { chainRRN(formatName, rrn, noLock, intoDS); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void ChainRRN(string formatName, int rrn, bool noLock, IDS intoDS, out char err) {
			try { chainRRN(formatName, rrn, noLock, intoDS); err = '0'; }
			catch { err = '1'; }
		}

		protected abstract void deleteByRRN(string formatName, int rrn);

		public virtual void DeleteByRRN(string formatName, int rrn) {
			try { deleteByRRN(formatName, rrn); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void DeleteByRRN(string formatName, int rrn, out char err) {
			try { deleteByRRN(formatName, rrn); err = '0'; }
			catch { err = '1'; }
		}

		protected abstract void close();

		/// <summary>
		/// Only Close also sets StatusCode to 1217 before InfSR runs, so the handler sees that
		/// code.
		/// </summary>
		public virtual void Close() {
			try { close(); }
			catch { StatusCode = 1217; InfSR?.Invoke(); throw; }
		}
		public void Close(out char err) {
			try { close(); err = '0'; }
			catch { err = '1'; }
		}

		protected abstract void update(string formatName, char[] optionIndicators);

		/// <summary>
		/// Passes a null indicator array to the abstract overload.
		/// </summary>
		protected void update(string formatName) { update(formatName, (char[])null); }

		/// <summary>
		/// The leading "0" fills index 0, so optionsArray[n] is indicator n. After the update,
		/// indexes 1 to 99 are loaded back into indDS, so changes the update made to the array
		/// reach the caller.
		/// </summary>
		protected virtual void update(string formatName, IDS indDS) {
			StringBuilder sb = new StringBuilder("0");
			if (indDS is IDS2)
				sb.Append((indDS as IDS2).DumpToBuffer());
			else
				sb.Append(indDS.Dump());
			char[] optionsArray = sb.ToString().ToCharArray();

			update(formatName, optionsArray);

			// The dump must supply at least 99 characters; a shorter one makes this string
			// constructor throw ArgumentOutOfRangeException.
			var sOut = new string(optionsArray, 1, 99); ;
			if (indDS is IDS2)
				(indDS as IDS2).LoadFromBuffer(sOut);
			else
				indDS.Load(sOut);
		}

		/// <summary>
		/// Has no base behavior; the IDS overload below ends up here with its filled array unless a
		/// subclass overrides this.
		/// </summary>
		protected virtual void update(string formatName, char[] optionIndicators, IDS fromDS) { throw new NotImplementedException(); }
		/// <summary>
		/// Makes the same indicator round trip as update(formatName, IDS), but also passes fromDS
		/// to the array form.
		/// </summary>
		protected virtual void update(string formatName, IDS indDS, IDS fromDS) {
			StringBuilder sb = new StringBuilder("0");
			if (indDS is IDS2)
				sb.Append((indDS as IDS2).DumpToBuffer());
			else
				sb.Append(indDS.Dump());
			char[] optionsArray = sb.ToString().ToCharArray();

			update(formatName, optionsArray, fromDS);

			var sOut = new string(optionsArray, 1, 99); ;
			if (indDS is IDS2)
				(indDS as IDS2).LoadFromBuffer(sOut);
			else
				indDS.Load(sOut);
		}

		public virtual void Update(string formatName) {
			try { update(formatName); }
			catch { InfSR?.Invoke(); throw; }
		}
		public virtual void Update(string formatName, char[] optionIndicators) {
			try { update(formatName, optionIndicators); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void Update(string formatName, IDS indDS) {
			try { update(formatName, indDS); }
			catch { InfSR?.Invoke(); throw; }
		}
		public virtual void Update(string formatName, char[] optionIndicators, IDS fromDS) {
			try { update(formatName, optionIndicators, fromDS); }
			catch { InfSR?.Invoke(); throw; }
		}
		public virtual void Update(string formatName, IDS optionIndicators, IDS fromDS) {
			try { update(formatName, optionIndicators, fromDS); }
			catch { InfSR?.Invoke(); throw; }
		}

		public void Update(string formatName, out char err) {
			try { update(formatName); err = '0'; }
			catch { err = '1'; }
		}
		public void Update(string formatName, IDS indDS, out char err) {
			try { update(formatName, indDS); err = '0'; }
			catch { err = '1'; }
		}
		public void Update(string formatName, char[] optionIndicators, out char err) {
			try { update(formatName, optionIndicators); err = '0'; }
			catch { err = '1'; }
		}
		public void Update(string formatName, IDS optionIndicators, IDS fromDS, out char err) {
			try { update(formatName, optionIndicators, fromDS); err = '0'; }
			catch { err = '1'; }
		}
		public void Update(string formatName, char[] optionIndicators, IDS fromDS, out char err) {
			try { update(formatName, optionIndicators, fromDS); err = '0'; }
			catch { err = '1'; }
		}

		/// <summary>
		/// Has no base behavior, so UpdateFlds works only when a subclass overrides this.
		/// </summary>
		protected virtual void updateFlds(string formatName, string[] fieldNames) { throw new NotImplementedException(); }
		public virtual void UpdateFlds(string formatName, string[] fieldNames) {
			try { updateFlds(formatName, fieldNames); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void UpdateFlds(string formatName, string[] fieldNames, out char err) {
			try { updateFlds(formatName, fieldNames); err = '0'; }
			catch { err = '1'; }
		}

		/// <summary>
		/// Fills the prepared row through populateBuffer before adding it.
		/// </summary>
		protected void write(string formatName) {
			write(formatName, fmtName => {
				populateBuffer(fmtName);
				dataSet.AddRow(fmtName);
			});
		}

		/// <summary>
		/// The base ignores optionIndicators; Write(formatName) also calls this virtual, so an
		/// override serves both entry points.
		/// </summary>
		protected virtual void write(string formatName, char[] optionIndicators) { write(formatName); }

		protected void write(string formatName, IDS indDS) {
			string s; if (indDS is IDS2) s = (indDS as IDS2).DumpToBuffer(); else s = indDS.Dump();
			// Shifts the indicators so index n holds indicator n, as update does, but nothing is
			// copied back into indDS here.
			char[] optionsArray = ("0" + s).ToCharArray();

			write(formatName, optionsArray);
		}

		/// <summary>
		/// Fills the row from fromDS instead of the fields: IDS2 structures use loadRecord's buffer
		/// form, and all others use its text form.
		/// </summary>
		protected virtual void write(string formatName, char[] optionIndicators, IDS fromDS) {
			write(formatName, fmtName => {
				if (fromDS is IDS2) loadRecord(fmtName, (fromDS as IDS2).DumpToBuffer(), true);
				else loadRecord(fmtName, fromDS.Dump(), false);
				dataSet.AddRow(fmtName);
			});
		}

		/// <summary>
		/// Shared write sequence: PrepareRow, then the caller's fill and AddRow, then AcceptChanges
		/// so the row is no longer marked as added, then RowAddedEvent.
		/// </summary>
		private void write(string formatName, Action<string> loadBuffer) {
			// A "*FILE" write goes to the first format table, and the fill step and the event
			// receive that table's name.
			if (isStarFile(formatName)) formatName = dataSet.GetFormatTable(0).TableName;
			dataSet.PrepareRow(formatName);
			loadBuffer(formatName);
			dataSet.ActiveRow.AcceptChanges();
			RowAddedEvent?.Invoke(this, new RowAddedEventArgs(formatName));
		}

		public void Write(string formatName) {
			try { write(formatName, (char[])null); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void Write(string formatName, IDS indDS) {
			try { write(formatName, indDS); }
			catch { InfSR?.Invoke(); throw; }
		}
		public virtual void Write(string formatName, char[] optionIndicators) {
			try { write(formatName, optionIndicators); }
			catch { InfSR?.Invoke(); throw; }
		}
		public virtual void Write(string formatName, char[] optionIndicators, IDS fromDS) {
			try { write(formatName, optionIndicators, fromDS); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void Write(string formatName, char[] optionIndicators, IDS fromDS, out char err) {
			try { write(formatName, optionIndicators, fromDS); err = '0'; }
			catch { err = '1'; }
		}

		public void Write(string formatName, char[] optionIndicators, out char err) {
			try { write(formatName, optionIndicators); err = '0'; }
			catch { err = '1'; }
		}
		public void Write(string formatName, IDS indDS, out char err) {
			try { write(formatName, indDS); err = '0'; }
			catch { err = '1'; }
		}

		/// <summary>
		/// Raised by writeSubfile when it replaces a row and by insert, with the index passed to
		/// InsertRow.
		/// </summary>
		public event RowInsertedEventHandler RowInsertedEvent;
		/// <summary>
		/// Raised once per row added by write and writeSubfile, including every blank filler row.
		/// </summary>
		public event RowAddedEventHandler RowAddedEvent;

		protected void writeSubfile(string formatName, int rrn) {
			char[] optionIndicators = null;
			writeSubfile(formatName, rrn, optionIndicators);
		}

		protected void writeSubfile(string formatName, int rrn, IDS indDS) {
			string s; if (indDS is IDS2) s = (indDS as IDS2).DumpToBuffer(); else s = indDS.Dump();
			char[] optionsArray = ("0" + s).ToCharArray();

			writeSubfile(formatName, rrn, optionsArray);
		}

		/// <summary>
		/// Write a record to the current file/table.
		/// </summary>
		protected virtual void writeSubfile(string formatName, int rrn, char[] optionIndicators) {
			// Storing the exception in LastException sets StatusCode before the throw: 1211 here,
			// and 1299 for an invalid rrn below.
			if (!IsOpen) {
				var ex = LastException = new FileNotOpenException(DclFileName);
				throw ex;
			}

			var table = ((DataSet)dataSet).Tables[formatName];

			// The table is looked up with the name as given; only the later calls and events see
			// the upper-cased name.
			formatName = formatName.ToUpper();

			// rrn is 1-based, so values below 1 are rejected, and crrn is the 0-based row index.
			if (rrn < 1) {
				var ex = LastException = new InvalidRRNException(rrn, DclFileName);
				throw ex;
			}

			int curRowCount = table.Rows.Count;
			var crrn = rrn - 1;
			// For example, with 2 rows, rrn 2 gives crrn 1 and replaces row 1. rrn 5 gives crrn 4,
			// so rows 2 and 3 are added blank and the record lands at index 4.
			if (crrn < curRowCount) {
				// Replace a row already in the buffer.
				dataSet.PrepareRow(formatName);
				populateBuffer(formatName);
				// The old row is removed and the new one is inserted at the same index, so later
				// rows keep their positions.
				table.Rows.RemoveAt(crrn);
				dataSet.InsertRow(formatName, crrn);
				RowInsertedEvent?.Invoke(this, new RowInsertedEventArgs(formatName, crrn));
			} else {
				// Fill with empty rows until we get to the desired rrn, then add that row
				while (table.Rows.Count < crrn) {
					// Filler rows skip populateBuffer, so they are not filled from the fields.
					dataSet.PrepareRow(formatName);
					dataSet.AddRow(formatName);
					RowAddedEvent?.Invoke(this, new RowAddedEventArgs(formatName));
				}
				dataSet.PrepareRow(formatName);
				populateBuffer(formatName);
				dataSet.AddRow(formatName);
				RowAddedEvent?.Invoke(this, new RowAddedEventArgs(formatName));
			}

			// Marks the written row unchanged whichever branch ran.
			table.Rows[crrn].AcceptChanges();
		}

		public void WriteSubfile(string formatName, int rrn) {
			try { writeSubfile(formatName, rrn); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void WriteSubfile(string formatName, int rrn, out char err) {
			try { writeSubfile(formatName, rrn); err = '0'; }
			catch { err = '1'; }
		}

		public void WriteSubfile(string formatName, int rrn, IDS indDS) {
			try { writeSubfile(formatName, rrn, indDS); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void WriteSubfile(string formatName, int rrn, IDS indDS, out char err) {
			try { writeSubfile(formatName, rrn, indDS); err = '0'; }
			catch { err = '1'; }
		}

		public virtual void WriteSubfile(string formatName, int rrn, char[] optionIndicators) {
			try { writeSubfile(formatName, rrn, optionIndicators); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void WriteSubfile(string formatName, int rrn, char[] optionIndicators, out char err) {
			try { writeSubfile(formatName, rrn, optionIndicators); err = '0'; }
			catch { err = '1'; }
		}

		/// <summary>
		/// Fills a prepared row from the fields and inserts it at rrn exactly as given, raising
		/// RowInsertedEvent with the same index.
		/// </summary>
		protected virtual void insert(string formatName, int rrn) {
			dataSet.PrepareRow(formatName);
			populateBuffer(formatName);
			dataSet.InsertRow(formatName, rrn);
			RowInsertedEvent?.Invoke(this, new RowInsertedEventArgs(formatName, rrn));
		}

		public virtual void Insert(string formatName, int rrn) {
			try { insert(formatName, rrn); }
			catch { InfSR?.Invoke(); throw; }
		}
		public void Insert(string formatName, int rrn, out char err) {
			try { insert(formatName, rrn); err = '0'; }
			catch { err = '1'; }
		}

		/// <summary>
		/// Throws unless a subclass overrides it.
		/// </summary>
		protected virtual void populateBufferWithFields(string formatName, string[] fieldNames) => throw new Exception("The method or operation is not implemented.");

		/// <summary>
		/// Looks the table up by name; the DataTableCollection indexer returns null when no table
		/// has that name.
		/// </summary>
		public System.Data.DataTable GetDataTable(string tableName) => ((DataSet)dataSet).Tables[tableName];
		public System.Data.DataColumn GetDataColumn(string tableName, string columnName) => ((DataSet)dataSet).Tables[tableName].Columns[columnName];
	}
}

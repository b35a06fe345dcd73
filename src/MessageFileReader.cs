/*
 * Reads a binary message file laid out as a header (a ushort version, then three uint lengths for
 * the index, the first-level text and the second-level text), then the index records, then the two
 * text blocks in order. The constructors choose which sections to load, and unloaded sections are
 * skipped by seeking. A lookup binary-searches the sorted index by prefix and id, slices that
 * record's bytes out of a text block, and expands the & escapes. A missing section or record
 * yields the text "Message Text Not Retrieved" instead of an exception.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Text;

namespace CYRIVO.VisualRPG.Runtime
{
	public class MessageFileReader
	{
		/// <summary>
		/// Used only while InitializeMessageFile runs. The stream under it is closed when that
		/// method returns.
		/// </summary>
		BinaryReader	reader;

		/// <summary>
		/// Stays null when the block is not loaded, and GetString then returns the placeholder
		/// text.
		/// </summary>
		byte[]			firstLevelTextData;
		byte[]			secondLevelTextData;
		/// <summary>
		/// Derived from the index length even when the index itself is skipped.
		/// </summary>
		uint			recordCount;
		/// <summary>
		/// Sorted by prefix and then id. It is null when the index is not loaded, and FindRecord
		/// then finds nothing.
		/// </summary>
		ArrayList		recordList;

		const ushort	currentVersion = 1;

        [EditorBrowsable(EditorBrowsableState.Never)]
		public MessageFileReader(string fileName)
		{
			InitializeMessageFile(fileName, true, true, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public MessageFileReader(string fileName, bool loadIndex)
		{
			InitializeMessageFile(fileName, loadIndex, true, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public MessageFileReader(string fileName, bool loadIndex, bool loadFirstLevelText)
		{
			InitializeMessageFile(fileName, loadIndex, loadFirstLevelText, true);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public MessageFileReader(string fileName, bool loadIndex, bool loadFirstLevelText, bool loadSecondLevelText)
		{
			InitializeMessageFile(fileName, loadIndex, loadFirstLevelText, loadSecondLevelText);
        }

		public string GetMessageText(string prefix, int id)
		{
			byte severity = 0;
			return GetMessageText(prefix, id, out severity);
		}

		/// <summary>
		/// Severity is set to 0 when no record matches.
		/// </summary>
		public string GetMessageText(string prefix, int id, out byte severity)
		{
			MessageFileRecord record = FindRecord(prefix, id);
			if (record == null)
			{
				severity = 0;
				return "Message Text Not Retrieved";
			}

			severity       = record.Severity;
			// The record's offset counts from the start of the first-level block, not from the
			// start of the file.
			string message = GetString(firstLevelTextData, record.TextOffsetFirst, record.TextLengthFirst);

			return InsertReplacementValues(message, null);
		}
		
		public string GetMessageText(string prefix, int id, object[] replacementValues)
		{
			byte severity = 0;
			return GetMessageText(prefix, id, out severity, replacementValues);
		}

		public string GetMessageText(string prefix, int id, out byte severity, object[] replacementValues)
		{
			MessageFileRecord record = FindRecord(prefix, id);
			if (record == null)
			{
				severity = 0;
				return "Message Text Not Retrieved";
			}

			severity       = record.Severity;
			string message = GetString(firstLevelTextData, record.TextOffsetFirst, record.TextLengthFirst);

			return InsertReplacementValues(message, replacementValues);
		}

		/// <summary>
		/// Works like GetMessageText but reads the second-level block and reports no severity.
		/// </summary>
		public string GetSecondMessageText(string prefix, int id)
		{
			MessageFileRecord record = FindRecord(prefix, id);
			if (record == null) return "Message Text Not Retrieved";

			string message = GetString(secondLevelTextData, record.TextOffsetSecond, record.TextLengthSecond);

			return InsertReplacementValues(message, null);
		}

		public string GetSecondMessageText(string prefix, int id, object[] replacementValues)
		{
			MessageFileRecord record = FindRecord(prefix, id);
			if (record == null) return "Message Text Not Retrieved";

			string message = GetString(secondLevelTextData, record.TextOffsetSecond, record.TextLengthSecond);

			return InsertReplacementValues(message, replacementValues);
		}
		
		/// <summary>
		/// Each byte becomes the char with the same code. For example, offset 10 and length 3 read
		/// bytes 10, 11 and 12. A range that runs past the loaded block throws
		/// IndexOutOfRangeException.
		/// </summary>
		private string GetString(byte[] data, ulong offset, ushort length)
		{
			if (data == null) return "Message Text Not Retrieved";

			StringBuilder builder = new StringBuilder(length+1);
			for (ulong i = offset; i < offset + length; ++i)
			{
				char c = Convert.ToChar(data[i]);
				builder.Append(c);
			}

			return builder.ToString();
		}
		
		/// <summary>
		/// Binary search that relies on the list having been sorted with the same comparison it
		/// uses here. For example, with 5 records the first probe is at index 2.
		/// </summary>
		private MessageFileRecord FindRecord(string prefix, int id)
		{
			if (recordList == null) return null;

			int first = 0;
			int last  = (int)recordCount - 1;

			while (first <= last)
			{
				int mid = first + ((last - first) / 2);
				
				MessageFileRecord record = (MessageFileRecord)recordList[mid];
				int cmp = record.CompareTo(prefix, id);

				if (cmp == 0)
				{
					return record;
				}
				else if (cmp < 0) // goes after me
				{
					first = mid + 1;
				}
				else
				{
					last = mid - 1;
				}
			}

			return null;
		}

		/// <summary>
		/// Expands escapes: &amp;&amp; becomes &amp;, &amp;n or &amp;N becomes Environment.NewLine,
		/// &amp;t or &amp;T becomes a tab, and &amp;1 to &amp;9 become replacementValues[0] to [8]
		/// via ToString. Any other pair, a trailing &amp;, or a number with no matching value is
		/// left as it is. For example, "File &amp;1&amp;n" with {"A"} gives "File A" followed by a
		/// newline.
		/// </summary>
		private string InsertReplacementValues(string text, object[] replacementValues)
		{
			for (int x = 0; x < text.Length; ++x)
			{	
				if (text[x] == '&' && x < (text.Length - 1))
				{
					char c = text[x+1];
					if (c == '&') // escape &
					{
						// Only the first & is removed. The loop then steps past the & that is
						// kept, so "&&1" stays the literal "&1".
						text = text.Remove(x, 1);
					}
					else if (c == 'n' || c == 'N') // escape newline
					{
						text = text.Remove(x, 2);
						text = text.Insert(x, Environment.NewLine);
						// Moves x to the last inserted character, so the loop's ++x resumes after
						// the newline.
						x += Environment.NewLine.Length - 1;
					}
					else if (c == 't' || c == 'T') // escape tab
					{
						text = text.Remove(x, 2);
						text = text.Insert(x, "\t");
					}
					else
					{
						// The digit '1' (code 49) gives index 0. A '0' gives -1 and is skipped.
						int index = (c - 48) - 1;

						if (replacementValues != null && index >= 0 && index <= (replacementValues.Length - 1))
						{
							text = text.Remove(x, 2);
							string replacementValue = replacementValues[index].ToString();
							text = text.Insert(x, replacementValue);
							// The inserted value is skipped, so any & inside it is not expanded
							// again.
							x += replacementValue.Length - 1;
						}
					}
				}
			}

			return text;
		}

		private void InitializeMessageFile(string fileName, bool loadIndex, bool loadFirstLevelText, bool loadSecondLevelText)
		{
			// Cleared first so that a failed read leaves no index behind.
			recordList = null;
			
			using FileStream instream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			reader = new BinaryReader(instream);
			
			// Read only to move past the header field.
			ushort version = reader.ReadUInt16();

			uint indexLength           = reader.ReadUInt32();
			uint textLengthFirstLevel  = reader.ReadUInt32();
			uint textLengthSecondLevel = reader.ReadUInt32();

			// Each record takes MessageFileRecord.Length bytes. For example, an index length of
			// 180 gives 10 records. Trailing bytes that do not fill a whole record are not
			// counted.
			recordCount = indexLength / MessageFileRecord.Length;

			if (loadIndex)
			{
				recordList = new ArrayList();
				
				for (uint i = 0; i < recordCount; ++i)
				{
					MessageFileRecord tmp = new MessageFileRecord();
					tmp.Read(reader);
					recordList.Add(tmp);
				}
				
				// Sorting orders records with MessageFileRecord.CompareTo, which FindRecord's
				// binary search requires.
				recordList.Sort();
			}
			else
			{
				// Skipping the index keeps the stream aligned with the first text block.
				reader.BaseStream.Seek(indexLength, SeekOrigin.Current);
			}

			if (loadFirstLevelText)
			{
				firstLevelTextData = reader.ReadBytes((int)textLengthFirstLevel);
			}
			else
			{
				reader.BaseStream.Seek(textLengthFirstLevel, SeekOrigin.Current);
			}

			if (loadSecondLevelText)
			{
				// This is the last section, so no seek is needed when it is skipped.
				secondLevelTextData = reader.ReadBytes((int)textLengthSecondLevel);
			}
		}
	}
}

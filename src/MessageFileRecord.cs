/*
 * One 18-byte index entry of the message file. Read fills it in this order: a 3-char prefix, a
 * 16-bit id, a severity byte, two 32-bit text offsets and two 16-bit text lengths. Records order
 * by prefix (case-sensitive, culture-aware) and then by id, and both the reader's sort and its
 * binary search depend on that order.
 */
using System;
using System.IO;

namespace CYRIVO.VisualRPG.Runtime
{
	class MessageFileRecord : IComparable
	{
		/// <summary>
		/// Equals the bytes that Read consumes: 3+2+1+4+4+2+2 = 18.
		/// </summary>
		public static uint Length = 18;

   		public string Prefix;		// 3 bytes
		public int    MessageID;	// 2 bytes
		public byte   Severity;		// 1 bytes

		public ulong  TextOffsetFirst;	// 4 bytes
		public ulong  TextOffsetSecond;	// 4 bytes
	
		public ushort TextLengthFirst;	// 2 bytes
		public ushort TextLengthSecond;	// 2 bytes

		public MessageFileRecord() { }

		public int CompareTo(object o)
		{
			MessageFileRecord record = (MessageFileRecord)o;
			return CompareTo(record.Prefix, record.MessageID);
		}

		public int CompareTo(string otherPrefix, int otherID)
		{
			int cmp = string.Compare(Prefix, otherPrefix, false);
			if (cmp != 0) return cmp;

			if (MessageID == otherID)
			{
				return 0;
			}
			else if (MessageID < otherID)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}

		/// <summary>
		/// Prints every field to the console, one line each.
		/// </summary>
		public void Output()
		{
			Console.WriteLine("Prefix:    {0}", Prefix);
			Console.WriteLine("ID:        {0}", MessageID);
			Console.WriteLine("Severity:  {0}", Severity);
			Console.WriteLine("Offset 1:  {0}", TextOffsetFirst);
			Console.WriteLine("Offset 2:  {0}", TextOffsetSecond);
			Console.WriteLine("Length 1:  {0}", TextLengthFirst);
			Console.WriteLine("Length 2:  {0}", TextLengthSecond);
			Console.WriteLine();
		}

		/// <summary>
		/// Returns false if any read throws, for example at end of stream. Fields read before the
		/// failure keep their values.
		/// </summary>
		public bool Read(BinaryReader reader)
		{
			try
			{
				// Three chars are three bytes only when the prefix is single-byte in the reader's
				// encoding.
				char[]	prefexChars = reader.ReadChars(3);
				Prefix        = new string(prefexChars);
				MessageID       = reader.ReadUInt16();
				Severity        = reader.ReadByte();

				TextOffsetFirst  = reader.ReadUInt32();
				TextOffsetSecond = reader.ReadUInt32();

				TextLengthFirst  = reader.ReadUInt16();
				TextLengthSecond = reader.ReadUInt16();
			}
			catch (Exception) 
			{
				return false;
			}
			
			return true;
		}

	}
}

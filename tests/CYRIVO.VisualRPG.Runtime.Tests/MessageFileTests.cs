/*
 * Builds a binary message file in a temporary path and checks first- and second-level texts,
 * replacement values and severities read back through MessageFileReader. Each test instance
 * creates its own file in the constructor, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Text;
using CYRIVO.VisualRPG.Runtime;
using Xunit;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // Message file texts, first and second level, with replacement values.
    public class MessageFileTests : IDisposable
    {
        private readonly string path = Path.GetTempFileName();

        public MessageFileTests()
        {
            // The layout InitializeMessageFile reads: version, index length, text lengths, 18-byte index records, texts.
            var messages = new[] {
                ("USR", 2, (byte)30, "Order &1 is closed", "Reopen it&Nfirst"),
                ("USR", 1, (byte)10, "Customer &1 has &2 orders && more", "Second level for &1")
            };
            var first = new MemoryStream();
            var second = new MemoryStream();
            // ASCII makes each char one byte, so the three-letter prefix takes 3 of the 18 index
            // bytes: 3 + 2 + 1 + 4 + 4 + 2 + 2.
            using (var writer = new BinaryWriter(File.Create(path), Encoding.ASCII))
            {
                writer.Write((ushort)1);
                writer.Write((uint)(messages.Length * 18));
                writer.Write((uint)messages[0].Item4.Length + (uint)messages[1].Item4.Length);
                writer.Write((uint)messages[0].Item5.Length + (uint)messages[1].Item5.Length);
                foreach (var m in messages)
                {
                    writer.Write(m.Item1.ToCharArray());
                    writer.Write((ushort)m.Item2);
                    writer.Write(m.Item3);
                    // Offsets are relative to each text block and are taken before the text is
                    // appended: message 2 starts at 0 in both blocks, and message 1 at 18 and 16,
                    // the lengths of message 2's texts.
                    writer.Write((uint)first.Length);
                    writer.Write((uint)second.Length);
                    writer.Write((ushort)m.Item4.Length);
                    writer.Write((ushort)m.Item5.Length);
                    first.Write(Encoding.ASCII.GetBytes(m.Item4));
                    second.Write(Encoding.ASCII.GetBytes(m.Item5));
                }
                // All first-level texts follow the index, then all second-level texts.
                writer.Write(first.ToArray());
                writer.Write(second.ToArray());
            }
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void FirstAndSecondLevelTextsWithReplacementValues()
        {
            var reader = new MessageFileReader(path);
            byte severity;
            // &1 and &2 take the replacement values, and "&&" becomes a single "&".
            Assert.Equal("Customer C01 has 5 orders & more", reader.GetMessageText("USR", 1, out severity, new object[] { "C01", 5 }));
            Assert.Equal(10, severity);
            // Without replacement values, &1 stays in the text.
            Assert.Equal("Order &1 is closed", reader.GetMessageText("USR", 2));
            // &N becomes Environment.NewLine.
            Assert.Equal("Reopen it" + Environment.NewLine + "first", reader.GetSecondMessageText("USR", 2));
            Assert.Equal("Second level for X", reader.GetSecondMessageText("USR", 1, new object[] { "X" }));
            Assert.Equal("Second level for X", new MessageFileReader(path, true, false).GetSecondMessageText("USR", 1, new object[] { "X" }));
        }

        [Fact]
        public void UnknownMessageIsNotRetrieved()
        {
            var reader = new MessageFileReader(path);
            byte severity;
            // An unknown number, or an unknown prefix as below, yields this fixed text with
            // severity 0.
            Assert.Equal("Message Text Not Retrieved", reader.GetMessageText("USR", 3, out severity));
            Assert.Equal(0, severity);
            Assert.Equal("Message Text Not Retrieved", reader.GetSecondMessageText("ABC", 1));
        }
    }
}

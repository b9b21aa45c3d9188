/*
 * Checks the Io readers and writers against real temporary files: byte-level reading and writing
 * in both byte orders, BinaryStream, the File text helpers, in-place string edits, CSV and
 * tree-format parsing, NUL-separated strings, language files and PackBits decompression. TempFile
 * makes a file with optional text, and OnOtherThread runs a read on a new thread, so readers can
 * be checked for giving the same result away from the test thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CoreLib;
using CoreLib.Io;
using CoreLib.Localization;
using Xunit;
using File = CoreLib.Io.File;

namespace CoreLib.Tests
{
    public class IoTests
    {
        static string TempFile(string text = null)
        {
            // Path.GetTempFileName creates the file empty, so the path exists even when no text is
            // given.
            string path = Path.GetTempFileName();
            if (text != null) System.IO.File.WriteAllText(path, text);
            return path;
        }

        static T OnOtherThread<T>(Func<T> work)
        {
            T result = default(T);
            Exception error = null;
            // An exception cannot cross threads, so the worker stores it, and after Join it is
            // thrown again as the inner exception.
            var t = new Thread(() => { try { result = work(); } catch (Exception e) { error = e; } });
            t.Start();
            t.Join();
            if (error != null) throw new Exception("failed on a second thread", error);
            return result;
        }

        [Fact]
        public void ByteReader_ReadsLittleAndBigEndianNumbersStringsAndPosition()
        {
            string path = TempFile();
            // Read in order: 1, 2 little-endian is 513; 1, 2 big-endian is 258; FE FF FF FF
            // little-endian is -2; 0, 0, 1, 0 big-endian is 256; length 2 then h, i is "hi"; x and
            // its 0 end at position 17, and the 9 is the last of 18 bytes.
            System.IO.File.WriteAllBytes(path, new byte[] { 1, 2, 1, 2, 0xFE, 0xFF, 0xFF, 0xFF, 0, 0, 1, 0, 2, (byte)'h', (byte)'i', (byte)'x', 0, 9 });
            // Streaming and loading the whole file first must read the same.
            foreach (bool loadAll in new[] { false, true })
                using (var reader = new ByteReader(path, loadAll))
                {
                    Assert.Equal(513, reader.ReadInt16());
                    Assert.Equal(258, reader.ReadInt16BigEndian());
                    Assert.Equal(-2, reader.ReadInt32());
                    Assert.Equal(256, reader.ReadInt32BigEndian());
                    Assert.Equal("hi", reader.ReadPascalString());
                    Assert.Equal("x", reader.ReadNullTerminatedPascalString());
                    Assert.Equal(17, reader.Position);
                    Assert.Equal(9, reader.ReadByte());
                    Assert.Equal(18, reader.Length);
                    // Reads past the end are checked only in streaming mode.
                    if (!loadAll)
                    {
                        Assert.Throws<EndOfStreamException>(() => reader.ReadInt16());
                        Assert.Throws<EndOfStreamException>(() => reader.ReadByte());
                        Assert.Throws<EndOfStreamException>(() => reader.ReadBytes(2));
                    }
                }
        }

        class Item : IStreamable
        {
            /// <summary>
            /// 0x0102 written little-endian is the bytes 2 then 1.
            /// </summary>
            public void Write(BinaryStream stream) { stream.WriteUInt16(0x0102); }
        }

        [Fact]
        public void BinaryStream_WritesLittleEndianAndReadsBack()
        {
            string path = TempFile();
            using (var stream = new BinaryStream(path))
            {
                stream.WriteInt32(-5);
                stream.Write(new Item());
                // An array is written item by item with no count, as the byte dump shows: three
                // items, each 2 then 1.
                stream.Write(new[] { new Item(), new Item() });
                stream.WriteByte(7);
                // With no argument a zero byte is written.
                stream.WriteByte();
                stream.WriteBytes(new byte[] { 8, 9 });
                Assert.Equal(14, stream.Position);
            }
            Assert.Equal(new byte[] { 0xFB, 0xFF, 0xFF, 0xFF, 2, 1, 2, 1, 2, 1, 7, 0, 8, 9 }, System.IO.File.ReadAllBytes(path));
            // FileMode.Open reads without truncating, so the file stays 14 bytes long.
            using (var stream = new BinaryStream(path, FileMode.Open))
            {
                Assert.Equal(-5, stream.ReadInt32());
                Assert.Equal(4, stream.Position);
            }
            Assert.Equal(14, new FileInfo(path).Length);
        }

        [Fact]
        public void ByteWriter_StringsAndPaddedPascalStringsReadBackWithByteReader()
        {
            string path = TempFile();
            using (var writer = new ByteWriter(path))
            {
                writer.WriteString("AB");
                writer.WriteAsPaddedPascalString("ab", 4);
                // A pad width shorter than the text still keeps the whole text: abc reads back
                // intact.
                writer.WriteAsPaddedPascalString("abc", 2);
                writer.WriteInt32BigEndian(77);
            }
            using (var reader = new ByteReader(path))
            {
                Assert.Equal("AB", reader.ReadString());
                Assert.Equal("ab", reader.ReadPaddedPascalString(4));
                Assert.Equal(12, reader.Position);
                Assert.Equal("abc", reader.ReadPaddedPascalString(2));
                Assert.Equal(77, reader.ReadInt32BigEndian());
            }
        }

        [Fact]
        public void File_WritesReadsAndCleansLines()
        {
            string path = TempFile();
            // Each line is trimmed of spaces and tabs, and blank lines and lines starting with #
            // are dropped.
            File.WriteAllText(path, "  a = 1  \r\n\r\n   \r\n# comment\r\n\tb\t\r\n");
            Assert.Equal(new List<string> { "a = 1", "b" }, File.ReadAndCleanLines(path));
            // TryReadAllText returns the raw text, leading spaces included.
            Assert.Equal(FileError.Success, File.TryReadAllText(path, out string text));
            Assert.StartsWith("  a = 1", text);
            // A missing file gives FileNotFound and sets the out list to null.
            Assert.Equal(FileError.FileNotFound, File.TryReadAllLines(path + ".missing", out List<string> lines));
            Assert.Null(lines);
        }

        [Fact]
        public void FastString_EditsTheStringInPlace()
        {
            // Built at run time because the edits change the string object itself, and a literal
            // would be interned and shared with other code.
            string s = new string(' ', 2) + "ab" + new string(' ', 3);
            string same = s;
            // Shrinks the string in place, so every reference to it, same here, sees the new
            // length.
            FastString.ChangeTrim(s);
            Assert.Equal("ab", same);
            Assert.Equal(2, same.Length);
            s.ChangeToUpper();
            Assert.Equal("AB", same);
            string t = "x(1,2)".NewClone();
            // Trims the listed characters from both ends.
            t.ChangeTrim('(', ')', 'x');
            Assert.Equal("1,2", t);
            // ChangeReplace returns the string, so calls chain; ReplaceWithNewString writes into
            // the existing string and is refused when the new text is longer, so 9 fits where long
            // does not.
            t.ChangeReplace(',', ';').ReplaceWithNewString("9");
            Assert.Equal("9", t);
            Assert.Throws<ArgumentException>(() => t.ReplaceWithNewString("long"));
        }

        [Fact]
        public void FastString_ShrunkStringsSurviveGarbageCollection()
        {
            var kept = new List<string>();
            // Many strings are shrunk among fresh allocations, and every fifth is kept; after a
            // full collection each kept one must still hold its trimmed text.
            for (int i = 0; i < 50000; i++)
            {
                string s = new string(' ', i % 7) + "v" + i + new string(' ', i % 31);
                s.ChangeTrim();
                if (i % 5 == 0) kept.Add(s);
                // Arrays of varying size put other objects in the heap between the edited strings.
                var garbage = new byte[i % 64];
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            for (int i = 0; i < kept.Count; i++)
                Assert.Equal("v" + (i * 5), kept[i]);
        }

        /// <summary>
        /// Takes one parsed CSV row: DataTypes makes the interpreter read column 0 as a string, 1
        /// as an int and 2 as a float, and SkipHeader drops the first line.
        /// </summary>
        public class Row : IDataSetter
        {
            public object[] Values = new object[3];
            public int NumColumns => 3;
            public DataType[] DataTypes => new[] { DataType.String, DataType.Int, DataType.Float };
            public void SetValue(int pos, object val) { Values[pos] = val; }
            public void SetValue(int pos, int value) { Values[pos] = value; }
            public void SetValue(int pos, float value) { Values[pos] = value; }
            public void SetValue(int pos, string value) { Values[pos] = value; }
            public InformationDemands Demands => InformationDemands.None;
            public void SendDemands(string data, InformationDemands description) { }
            public bool SkipHeader => true;
        }

        [Fact]
        public void CsvInterpreter_ReadsTypedRowsWithSigns()
        {
            // The third row's count 1-2 reads as -12, as asserted below.
            string path = TempFile("name;count;value\r\nfirst;12;2.5\r\nsecond;-12;-0.5\r\nthird;1-2;3\r\n");
            var rows = CsvInterpreter<Row>.GetData(path);
            Assert.Equal(3, rows.Count);
            Assert.Equal(new object[] { "first", 12, 2.5f }, rows[0].Values);
            Assert.Equal(new object[] { "second", -12, -0.5f }, rows[1].Values);
            Assert.Equal(-12, rows[2].Values[1]);
            Assert.Equal("second;-12;-0.5\r", CsvInterpreter<Row>.GetLine(2));
            // A missing file throws with its path in the message.
            Assert.Contains(path + ".missing", Assert.Throws<Exception>(() => CsvInterpreter<Row>.GetData(path + ".missing")).Message);
        }

        [Fact]
        public void TreeParser_ParsesLooksUpAndSavesAFileThatReadsBackTheSame()
        {
            // The text covers a comment, a quoted value with a space, a list whose closing brace
            // touches its last item, an empty list and a nested block two levels deep.
            string path = TempFile("# settings\r\nsize = 12\r\nname = \"Two words\"\r\nlist = { a b c }\r\ntight = { d e}\r\nafter = \"f g\"\r\nempty = { }\r\nsub = {\r\n\tkey = value\r\n\tdeeper = { x = 1 }\r\n}\r\n");
            var tree = new TreeParser(path);
            // The tree is named after the file without its extension.
            Assert.Equal(Path.GetFileNameWithoutExtension(path), tree.Name);
            Action<Branch> check = t =>
            {
                Assert.Equal("12", t.GetLeafValue("size"));
                Assert.Equal("Two words", t.GetLeafValue("name"));
                // A missing leaf gives a question mark and the key, not null.
                Assert.Equal("? missing", t.GetLeafValue("missing"));
                Assert.Equal(new List<string> { "a", "b", "c" }, t.GetTwigValues("list"));
                Assert.Equal(new List<string> { "d", "e" }, t.GetTwigValues("tight"));
                Assert.Equal("f g", t.GetLeafValue("after"));
                Assert.Empty(t.GetTwigValues("empty"));
                Assert.Equal("value", t.GetBranch("sub").GetLeafValue("key"));
                Assert.Equal("1", t.GetBranch("sub").GetBranch("deeper").GetLeafValue("x"));
                // Only sub is a branch; list, tight and empty are twigs.
                Assert.Single(t.Branches);
            };
            check(tree);
            // Save writes to the same path; the file must gain no root wrapper and must parse back
            // to the same tree.
            tree.Save();
            Assert.DoesNotContain("root", System.IO.File.ReadAllText(path));
            check(new TreeParser(path));
        }

        [Fact]
        public void StringReader_ReadsNulSeparatedStringsOnAnyThread()
        {
            // Two NULs in a row give an empty string between them; the end of the file ends the
            // last string, and after it null.
            string path = TempFile("ab\0\0c");
            Func<List<string>> read = () =>
            {
                var reader = new CoreLib.Io.StringReader(path);
                var list = new List<string>();
                string s;
                while ((s = reader.ReadNextString()) != null) list.Add(s);
                return list;
            };
            Assert.Equal(new List<string> { "ab", "", "c" }, read());
            Assert.Equal(new List<string> { "ab", "", "c" }, OnOtherThread(read));
        }

        [Fact]
        public void RawLanguageFile_ParsesLinesAndSavesThemBackOnAnyThread()
        {
            // Each line is a key and fields split by ^; saving must give back the exact text.
            string text = "K1^first^second\r\nK2^tail\r\nK3^x\r\n";
            string path = TempFile(text);
            Assert.Equal(text, new RawLanguageFile(path).GetSaveString());
            Assert.Equal(text, OnOtherThread(() => new RawLanguageFile(path).GetSaveString()));
            string saved = TempFile(new RawLanguageFile(path).GetSaveString());
            Assert.Equal(text, new RawLanguageFile(saved).GetSaveString());
            // A last line with no line break gets CRLF on saving.
            Assert.Equal("A^a\r\nB^b\r\n", new RawLanguageFile(TempFile("A^a\r\nB^b")).GetSaveString());
        }

        [Fact]
        public void Compression_DecompressesPackBits()
        {
            // PackBits: FE repeats the next byte three times, 02 copies three literal bytes, 80 is
            // skipped, and FF repeats 5 twice, eight bytes in all.
            byte[] packed = { 0xFE, 0xAA, 0x02, 1, 2, 3, 0x80, 0xFF, 5 };
            byte[] expected = { 0xAA, 0xAA, 0xAA, 1, 2, 3, 5, 5 };
            Assert.Equal(expected, Compression.DecompressRLE(packed, 8));
            string path = TempFile();
            System.IO.File.WriteAllBytes(path, packed);
            using (var reader = new ByteReader(path))
                Assert.Equal(expected, Compression.DecompressRLE(reader, 8));
            // The pointer overload needs an unsafe block and a pinned array.
            unsafe
            {
                fixed (byte* p = packed)
                    Assert.Equal(expected, Compression.DecompressRLE(p, 8));
            }
        }
    }
}

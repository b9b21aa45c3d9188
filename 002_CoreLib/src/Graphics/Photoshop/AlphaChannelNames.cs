/*
 * Parses and writes a list of Pascal-style names that fill one resource block, with a pad byte
 * keeping the block at an even size. The constructor reads names until it has used Length bytes.
 * MeasureLength recomputes Length from Names, and WriteDataInternal checks that Length to decide
 * on the pad byte, so measuring must come first.
 */
using System.Collections.Generic;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class AlphaChannelNames : Resource
    {
        public List<string> Names = new List<string>();

        public AlphaChannelNames(ByteReader stream) : base(stream)
        {
            // End offset of the block; names are read until the position reaches it.
            int read = Length + stream.Position;
            while (stream.Position < read)
            {
                Names.Add(stream.ReadPascalString());
            }
            // Skips the pad byte after an odd-length block; with Length 5 the reader moves one
            // more byte.
            if (Length % 2 == 1) stream.Position += 1;
        }

        public override int MeasureLength()
        {
            Length = 0;
            // A length byte plus the chars per name; an odd total gets its pad byte on write.
            foreach (string name in Names) Length += 1 + name.Length;
            return Length;
        }
        public override void WriteDataInternal(BinaryStream stream)
        {
            foreach (string name in Names) stream.WritePascalString(name);
            // Uses the Length left by MeasureLength: names "ab" and "c" give 3 + 2 = 5, which is
            // odd, so one extra byte follows.
            if (Length % 2 == 1) stream.WriteByte();
        }

        public override string ToString() { return "Alpha channel names"; }
        public override short Id { get { return 1006; } }

    }
}

/*
 * Holds 32-bit big-endian integers that fill one resource block and writes them back in the same
 * order. MeasureLength sets Length to four bytes per value, so three values give 12.
 */
using System.Collections.Generic;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class AlphaIdentifiers : Resource
    {
        public const short ResourceId = 1053;
        public const string ResourceName = "Alpha identifiers";

        public override int MeasureLength()
        {
            return Length = Values.Count * 4;
        }
        public List<int> Values = new List<int>();

        public AlphaIdentifiers(ByteReader stream) : base(stream)
        {
            // End offset of the block; values are read until the position reaches it.
            int read = stream.Position + Length;
            while (stream.Position < read)
            {
                Values.Add(stream.ReadInt32BigEndian());
            }
        }

        public override void WriteDataInternal(BinaryStream stream)
        {
            // Writes in list order, matching the order the constructor read them.
            foreach (int value in Values) stream.WriteInt32BigEndian(value);
        }
        public override string ToString() { return ResourceName; }
        public override short Id { get { return ResourceId; } }
    }
}

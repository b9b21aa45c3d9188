/*
 * Reads and writes one boolean flag plus a filler byte. The Length constant is 1, so MeasureLength
 * reports one byte while reading and writing each handle two; the second is the pad after the
 * odd-length block.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class ICCUntagged : Resource
    {
        public const int Length = 1;
        public const short ResourceId = 1041;
        public const string ResourceName = "ICC Untagged";

        public bool Untagged;

        public override int MeasureLength() { return Length; }
        public ICCUntagged(ByteReader stream) : base(stream)
        {
            Untagged = stream.ReadBool();
            // Skips the pad byte that follows the one-byte flag.
            stream.SkipByte();
        }

        public override void WriteDataInternal(BinaryStream stream)
        {
            stream.WriteBool(Untagged);
            // Writes the pad byte so the output matches the two bytes read.
            stream.WriteByte();
        }

        public override string ToString() { return ResourceName; }
        public override short Id { get { return ResourceId; } }
    }
}

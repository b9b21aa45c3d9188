/*
 * Skips the block's content on read, keeping only its Length, and writes no data back;
 * MeasureLength reports the Length found on read.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class ColorHalftoneInfo : Resource
    {
        public const short ResourceId = 1013;
        public const string ResourceName = "Color halftone info";

        public override int MeasureLength() { return Length; }
        public ColorHalftoneInfo(ByteReader stream) : base(stream)
        {
            stream.Position += Length;
            // Odd-length blocks carry one pad byte, which is skipped so the reader lands after it.
            if (Length % 2 == 1) stream.Position += 1;
        }

        public override void WriteDataInternal(BinaryStream stream)
        {

        }
        public override string ToString() { return ResourceName; }
        public override short Id { get { return ResourceId; } }
    }
}

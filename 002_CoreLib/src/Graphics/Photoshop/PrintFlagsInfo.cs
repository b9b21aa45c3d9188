/*
 * Parses a fixed layout: two skipped bytes, a one-byte crop-marks setting, a filler byte, a
 * big-endian 32-bit bleed width and a 16-bit scale, ten bytes in all. Writing rebuilds the same
 * layout with the value 1 in the leading two bytes.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class PrintFlagsInfo : Resource
    {
        public byte CenterCropMarks;
        public int BleedWidth;
        public short BleedWidthScale;


        public PrintFlagsInfo(ByteReader stream) : base(stream)
        {
            // The leading two bytes are not kept; the writer puts 1 there.
            stream.Position += 2;
            CenterCropMarks = stream.ReadByte();
            // Filler byte between the setting and the bleed width.
            stream.Position += 1;
            BleedWidth = stream.ReadInt32BigEndian();
            BleedWidthScale = stream.ReadInt16BigEndian();
        }

        public override int MeasureLength() { return Length; }
        public override void WriteDataInternal(BinaryStream stream)
        {
            stream.WriteInt16BigEndian(1);
            stream.WriteByte(CenterCropMarks);
            stream.WriteByte(0);
            stream.WriteInt32BigEndian(BleedWidth);
            stream.WriteInt16BigEndian(BleedWidthScale);
        }

        public override short Id { get { return 10000; } }
        public override string ToString() { return "Print flags information"; }
    }
}

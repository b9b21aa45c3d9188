/*
 * Maps nine one-byte flags to booleans and adds a filler byte, a ten-byte payload. Writing emits
 * the flags in the same order, followed by a zero byte. MeasureLength returns the Length from the
 * read.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class PrintFlags : Resource
    {
        public bool Labels;
        public bool CropMarks;
        public bool ColorBars;
        public bool RegistrationData;
        public bool Negative;
        public bool Flip;
        public bool Interpolate;
        public bool Caption;
        /// <summary>
        /// Ninth flag, read and written but given no meaning here.
        /// </summary>
        public bool Unknown;

        public PrintFlags(ByteReader stream) : base(stream)
        {
            // A flag is true only when its byte is exactly 1; any other value, such as 2 or 255,
            // reads as false.
            Labels = stream.ReadByte() == 1;
            CropMarks = stream.ReadByte() == 1;
            ColorBars = stream.ReadByte() == 1;
            RegistrationData = stream.ReadByte() == 1;
            Negative = stream.ReadByte() == 1;
            Flip = stream.ReadByte() == 1;
            Interpolate = stream.ReadByte() == 1;
            Caption = stream.ReadByte() == 1;
            Unknown = stream.ReadByte() == 1;
            // Skips the tenth byte, which carries no flag.
            stream.Position += 1;
        }

        public override int MeasureLength() { return Length; }
        public override void WriteDataInternal(BinaryStream stream)
        {
            // The order must match the constructor's reads, since each flag's meaning comes from
            // its position.
            stream.WriteBool(Labels, CropMarks, ColorBars, RegistrationData, Negative, Flip, Interpolate, Caption, Unknown);
            stream.WriteByte(0);
        }

        public override string ToString() { return "Print Flags"; }
        public override short Id { get { return 1011; } }
    }
}

/*
 * Reads and writes one boolean flag followed by one filler byte, a two-byte payload; MeasureLength
 * returns the Length from the read rather than recomputing it.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class Copyright : Resource
    {
        public bool Copyrighted;

        public Copyright(ByteReader stream) : base(stream)
        {
            Copyrighted = stream.ReadBool();
            // Steps over the filler byte that follows the flag.
            stream.Position += 1;
        }

        public override int MeasureLength() { return Length; }
        public override void WriteDataInternal(BinaryStream stream)
        {
            stream.WriteBool(Copyrighted);
            // Writes a zero filler byte so the output matches the two bytes read.
            stream.WriteByte(0);
        }

        public override string ToString() { return "Copyright"; }
        public override short Id { get { return 1034; } }
    }
}

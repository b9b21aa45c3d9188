/*
 * Keeps a resource the reader has no class for as raw bytes with the ID it was found under, so it
 * can be written back unchanged with its pad byte.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class UnknownResource : Resource
    {
        public byte[] unknownData;
        private readonly short id;

        /// <summary>
        /// The caller passes the ID, which Id returns because the payload alone does not carry it.
        /// </summary>
        public UnknownResource(ByteReader stream, short id) : base(stream)
        {
            this.id = id;
            unknownData = stream.ReadBytes(Length);
            // Odd lengths carry one pad byte: with Length 3, a fourth byte is skipped.
            if (Length % 2 == 1) stream.Position += 1;
        }

        public override int MeasureLength()
        {
            return Length;
        }
        public override void WriteDataInternal(BinaryStream stream)
        {
            stream.WriteBytes(unknownData);
            // Mirrors the read-side pad so the output keeps the same size.
            if (Length % 2 == 1) stream.WriteByte(0);
        }

        public override short Id { get { return id; } }
        public override string ToString() { return "Unknown"; }
    }
}

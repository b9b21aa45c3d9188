/*
 * Stores the resource's payload as one big-endian 32-bit integer, read on construction and written
 * back as is.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class GlobalAngle : Resource
    {
        /// <summary>
        /// This constant is what MeasureLength returns, fixing the size at four bytes.
        /// </summary>
        public const int Length = 4;
        public const short ResourceId = 1037;
        public const string ResourceName = "Global Angle";

        public int Value;

        public override int MeasureLength() { return Length; }
        public GlobalAngle(ByteReader stream) : base(stream) { Value = stream.ReadInt32BigEndian(); }
        public override void WriteDataInternal(BinaryStream stream) { stream.WriteInt32BigEndian(Value); }
        public override string ToString() { return ResourceName; }
        public override short Id { get { return ResourceId; } }
    }
}

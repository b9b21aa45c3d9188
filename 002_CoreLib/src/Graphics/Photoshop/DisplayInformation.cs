namespace CoreLib.Graphics.Photoshop
{
    /// <summary>
    /// Photoshop image resource.
    /// </summary>
    public sealed class DisplayInformation : Resource
    {
        /// <summary>
        /// Color space (<see cref="ColorSpace"/>).
        /// </summary>
        public ColorSpace ColorSpace;

        /// <summary>
        /// Four 16-bit values specifying the color component values.<para/>
        /// Range is 0 to 10000.
        /// </summary>
        public short[] Data = new short[4];

        /// <summary>
        /// Opacity, range from 0 to 100
        /// </summary>
        public short Opacity;

        /// <summary>
        /// Kind
        /// </summary>
        public byte Kind;

        /// <summary>
        /// <see cref="Resource.Id"/> 1007.
        /// </summary>
        public override short Id => 1007;

        /// <summary>
        /// Used for reading.
        /// </summary>
        /// <param name="stream"></param>
        public DisplayInformation(Io.ByteReader stream) : base(stream)
        {
            // Fields are read in exactly the order WriteDataInternal writes them, and every
            // multi-byte value is big-endian.
            ColorSpace = (ColorSpace)stream.ReadInt16BigEndian();

            // The body is 14 bytes: 2 for ColorSpace, 8 for these four components, 2 for Opacity,
            // 1 for Kind and 1 trailing byte.
            for (int i = 0; i < 4; i++) Data[i] = stream.ReadInt16BigEndian();

            Opacity = stream.ReadInt16BigEndian();
            Kind = stream.ReadByte();
            // Skips the trailing byte so the position ends after the 14-byte body.
            stream.Position += 1;
        }

        /// <summary>
        /// <see cref="Resource.MeasureLength"/> returns the resource length.
        /// </summary>
        /// <returns></returns>
        public override int MeasureLength() => Length;

        /// <summary>
        /// Must mirror the reading constructor field for field; Data needs at least four elements
        /// or the loop throws.
        /// </summary>
        public override void WriteDataInternal(Io.BinaryStream stream)
        {
            stream.WriteInt16BigEndian((short)ColorSpace);

            for (int i = 0; i < 4; i++) stream.WriteInt16BigEndian(Data[i]);

            stream.WriteInt16BigEndian(Opacity);
            stream.WriteByte(Kind);
            // Trailing byte matching the one skipped when reading.
            stream.WriteByte();
        }

        /// <summary>
        /// Returns "Display Information"
        /// </summary>
        /// <returns></returns>
        public override string ToString() => "Display Information";
    }
}

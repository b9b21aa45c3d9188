/*
 * Reads and writes a fixed-layout resource with two resolution blocks, horizontal then vertical.
 * Each block is a 32-bit resolution followed by two 16-bit enum codes, all big-endian. The
 * constructor and WriteDataInternal use the same field order, so a resource that was read writes
 * back the same 16 bytes.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class ResolutionInformation : Resource
    {
        public int HorizontalResolution { get; private set; }
        public int VerticalResolution { get; private set; }
        public ResolutionMeasurement HorizontalResolutionMeasurement { get; private set; }
        public ResolutionMeasurement VerticalResolutionMeasurement { get; private set; }
        public MeasurementUnit WidthUnit { get; private set; }
        public MeasurementUnit HeightUnit { get; private set; }

        public override short Id => 0x03ED;

        public override string ToString()
        {
            return "Resolution Information";
        }

        /// <summary>
        /// Each enum field takes whatever code the stream holds. A code with no named member is
        /// kept as its number and written back unchanged.
        /// </summary>
        public ResolutionInformation(ByteReader stream) : base(stream)
        {
            HorizontalResolution = stream.ReadInt32BigEndian();
            HorizontalResolutionMeasurement = (ResolutionMeasurement)stream.ReadInt16BigEndian();
            WidthUnit = (MeasurementUnit)stream.ReadInt16BigEndian();
            VerticalResolution = stream.ReadInt32BigEndian();
            VerticalResolutionMeasurement = (ResolutionMeasurement)stream.ReadInt16BigEndian();
            HeightUnit = (MeasurementUnit)stream.ReadInt16BigEndian();
        }

        /// <summary>
        /// Returns the Length the resource was read with, not a count of the 16 bytes that
        /// WriteDataInternal writes.
        /// </summary>
        public override int MeasureLength()
        {
            return Length;
        }

        public override void WriteDataInternal(BinaryStream stream)
        {
            stream.WriteInt32BigEndian(HorizontalResolution);
            stream.WriteInt16BigEndian((short)HorizontalResolutionMeasurement);
            stream.WriteInt16BigEndian((short)WidthUnit);
            stream.WriteInt32BigEndian(VerticalResolution);
            stream.WriteInt16BigEndian((short)VerticalResolutionMeasurement);
            stream.WriteInt16BigEndian((short)HeightUnit);
        }
    }
}

/*
 * Keeps the block as a list of big-endian 16-bit values, read as Length / 2 entries and written
 * back in order. MeasureLength resets Length to two bytes per entry.
 */
using System.Collections.Generic;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class LayerStateInformation : Resource
    {
        /// <summary>
        /// Private, so the values are set only by the constructor.
        /// </summary>
        private List<short> vals;

        public LayerStateInformation(ByteReader stream) : base(stream)
        {
            // Integer division drops a trailing odd byte: Length 7 gives 3 values, and the seventh
            // byte is not read here.
            int elements = Length / 2;
            vals = new List<short>(elements);
            for (int i = 0; i < elements; i++)
            {
                vals.Add(stream.ReadInt16BigEndian());
            }
        }

        public override int MeasureLength() { return Length = vals.Count * 2; }
        public override void WriteDataInternal(BinaryStream stream)
        {
            foreach (short val in vals) stream.WriteInt16BigEndian(val);
        }

        public override string ToString() { return "Layer state information"; }
        public override short Id { get { return 1024; } }

    }
}

/*
 * Writes the lightmap to its path in the layout the constructor reads: a header of cumulative
 * block offsets followed by each block's data in row-major order.
 */
using System;
using CoreLib;
using CoreLib.Graphics;
using CoreLib.Io;
using File = CoreLib.Io.File;

namespace MapUtility
{
    public partial class Lightmap : IEquatable<Lightmap>
    {
        #region Writing
        public void Write()
        {
            using (BinaryStream outStream = new BinaryStream(path))
            {
                //Write new offsets
                if (Settings.LmOffsetsAreFourBytes)
                    Write4ByteOffsets(outStream);
                else
                    Write3ByteOffsets(outStream);
                //Write the data
                foreach (MapBlock mb in Blocks)
                    outStream.Write(mb);
            }

        }

        void Write4ByteOffsets(BinaryStream outStream)
        {
            // Offsets start at 0 and add each block's StreamLength, giving NumOffsets entries;
            // e.g. blocks of 40 and 60 bytes give 0, 40, 100.
            outStream.WriteInt32(0);
            int sinceStart = 0;
            foreach (MapBlock mb in Blocks)
            {
                sinceStart += mb.StreamLength;
                outStream.WriteInt32(sinceStart);
            }
        }
        void Write3ByteOffsets(BinaryStream outStream)
        {
            // Each offset is stored as its low three bytes, least significant first, so offsets
            // must stay below 2^24; the even-length padding matches the constructor's rounding of
            // the header size.
            outStream.WriteBytes(new byte[3]);
            int sinceStart = 0;
            foreach (MapBlock mb in Blocks)
            {
                sinceStart += mb.StreamLength;
                outStream.WriteByte((byte)((sinceStart) & 0xFF));
                outStream.WriteByte((byte)((sinceStart >> 8) & 0xFF));
                outStream.WriteByte((byte)(sinceStart >> 16 & 0xFF));
            }
            while (outStream.Position % 2 != 0) outStream.WriteByte();
        }
        #endregion
    }
}

using System;

namespace CoreLib.Graphics.Photoshop
{
    using CoreLib.Io;

    /// <summary>
    /// http://www.adobe.com/devnet-apps/photoshop/fileformatashtml/
    /// https://www.adobe.com/devnet-apps/photoshop/fileformatashtml/#50577409_11353
    /// </summary>
    public struct LayerMaskData
    {
        public bool HasMask { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Bottom { get; set; }
        public int Right { get; set; }
        public byte DefaultColor { get; set; }
        public LayerMaskFlags Flags { get; set; }

        /// <summary>
        /// Reads a layer mask record: a big-endian length, then, when that length is not zero, the
        /// mask fields.
        /// </summary>
        public LayerMaskData(ByteReader stream)
            : this()
        {
            var size = stream.ReadInt32BigEndian();

            // A length of 0 means the layer has no mask; every field then keeps its default and
            // HasMask stays false.
            if (size != 0)
            {
                this.HasMask = true;
                this.Top = stream.ReadInt32BigEndian();
                this.Left = stream.ReadInt32BigEndian();
                this.Bottom = stream.ReadInt32BigEndian();
                this.Right = stream.ReadInt32BigEndian();
                this.DefaultColor = stream.ReadByte();
                this.Flags = (LayerMaskFlags)stream.ReadByte();
                // Skips the rest of the record after the 18 bytes read (2 pad bytes in a 20-byte
                // record; the real user mask and parameters in a longer one).
                stream.Position += size - 18;
            }
        }

    }

}

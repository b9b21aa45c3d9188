using System.IO;

namespace CoreLib.Io
{
    /// <summary>
    /// A file opened for writing (ByteWriter's writes, saved on Dispose) or, with a FileMode, for
    /// reading (ByteReader's reads).
    /// </summary>
    public class BinaryStream : ByteWriter
    {
        private ByteReader reader;

        public BinaryStream(string path) : base(path)
        {
        }

        public BinaryStream(string path, FileMode mode) : base(path)
        {
            reader = new ByteReader(new FileStream(path, mode, FileAccess.Read));
        }

        /// <summary>
        /// The read position, or the count of bytes written so far.
        /// </summary>
        public int Position => reader != null ? reader.Position : Length;

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        public override void Dispose(bool disposing)
        {
            if (reader == null)
            {
                base.Dispose(disposing);
                return;
            }
            reader.Dispose();
        }
    }
}

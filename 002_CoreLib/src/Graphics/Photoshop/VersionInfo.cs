/*
 * Reads and writes a version number, a merged-data flag, writer and reader names and a file
 * version, then a pad byte when Length is odd. MeasureLength recomputes Length from the two names,
 * and WriteDataInternal checks that Length for the pad, so measuring must come first.
 */
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class VersionInfo : Resource
    {
        public const short ResourceId = 1057;
        public const string ResourceName = "Verion Info";

        public int Version;
        public bool HasRealMergedData;
        public string WriterName;
        public string ReaderName;
        public int FileVersion;

        /// <summary>
        /// Fixed parts take 9 + 8 = 17 bytes and each character takes two: names of 5 and 3
        /// characters give 17 + 16 = 33, which is odd, so a pad byte follows.
        /// </summary>
        public override int MeasureLength() { return Length = 9 + 2 * (WriterName.Length + ReaderName.Length) + 8; }
        public VersionInfo(ByteReader stream) : base(stream)
        {
            Version = stream.ReadInt32BigEndian();
            HasRealMergedData = stream.ReadBool();
            WriterName = stream.ReadString();
            ReaderName = stream.ReadString();
            FileVersion = stream.ReadInt32BigEndian();
            // Skips the pad byte after an odd Length, as the writer adds one.
            if (Length % 2 == 1) stream.SkipByte();
        }

        public override void WriteDataInternal(BinaryStream stream)
        {
            stream.WriteInt32BigEndian(Version);
            stream.WriteBool(HasRealMergedData);
            stream.WriteString(WriterName);
            stream.WriteString(ReaderName);
            stream.WriteInt32BigEndian(FileVersion);
            // Pad byte after the odd-length block, as the reader skips it.
            if (Length % 2 == 1) stream.WriteByte();
        }


        public override string ToString() { return ResourceName; }
        public override short Id { get { return ResourceId; } }

    }
}

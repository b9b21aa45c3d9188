using System.Collections.Generic;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    /// <summary>
    /// Although multiple of these can exist in one file, only one is supported at this time.
    /// </summary>
    public sealed class LayerResources
    {
        private List<LayerResource> resources = new List<LayerResource>();

        public LayerResources(ByteReader stream)
        {
            // The four bytes before the first block are skipped unread.
            stream.SkipFourBytes();

            while (true)
            {
                string resourceName = stream.ReadPascalString(4);
                // Reading stops at the first block whose signature is not "8BIM", and the stream
                // is rewound so the next reader starts at those four bytes.
                if (resourceName != "8BIM")
                {
                    stream.Position -= 4;
                    break;
                }

                // Unknown resource keys yield null, which is still added to the list.
                resources.Add(LayerResource.MakeResource(stream));
            }
        }
    }

    public abstract class LayerResource
    {
        public abstract string Key { get; }

        public static LayerResource MakeResource(ByteReader stream)
        {
            // An unrecognised key skips its block body by the big-endian length and returns null.
            string resourceKey = stream.ReadPascalString(4);

            switch (resourceKey)
            {
                case Patterns.ResourceKey:
                    return new Patterns(stream);
                default:
                    int length = stream.ReadInt32BigEndian();
                    stream.Position += length;
                    return null;
            }
        }
    }

    public sealed class Patterns : LayerResource
    {
        public const string ResourceKey = "Patt";

        public string Name;
        public string Id;
        public string PaletteForXml;
        public string ImageData;

        public override string Key
        {
            get { return ResourceKey; }
        }

        // Just skip for now
        public Patterns(ByteReader stream)
        {
            // The big-endian length covers the rest of the block, which is skipped whole.
            int totalLength = stream.ReadInt32BigEndian();
            stream.Position += totalLength;
        }
    }
}

/*
 * Parses a Photoshop PSD file through FileReader. FileReader reads the header, skips the color
 * mode data, then passes one shared ByteReader in turn to Resources, Layers and LayerResources,
 * each continuing from where the previous one stopped. The position after those sections is kept
 * so the main image can be decoded later by seeking back to it. PsdFile holds the parsed
 * properties behind protected setters, and FileWriter has only an empty constructor.
 */
using System;
using System.Collections.Generic;
using CoreLib.Io;

namespace CoreLib.Graphics.Photoshop
{
    public abstract class PsdFile
    {
        /// <summary>
        /// Byte offset of the composite image data, recorded once all preceding sections have been
        /// consumed.
        /// </summary>
        protected int imageDataStart;

        public short NumChannels { get; protected set; }
        public int ImageWidth { get; protected set; }
        public int ImageHeight { get; protected set; }
        public short Depth { get; protected set; }
        public ColorMode ColorMode { get; protected set; }
        public Layers Layers { get; protected set; }
        public Resources Resources { get; protected set; }
        public LayerResources LayerResources { get; protected set; }

        public Cached<ImageData> MainImage;
    }

    public sealed class FileWriter : PsdFile
    {
        public FileWriter()
        { }
    }
    public sealed class FileReader : PsdFile
    {
        private ByteReader stream;

        public FileReader(string path)
        {
            stream = new ByteReader(path, true);
            ReadHeader();

            // Skip color mode data
            int length = stream.ReadInt32BigEndian();
            // The color mode section is length-prefixed: the big-endian length says how many bytes
            // follow, so the position jumps past them.
            stream.Position += length;

            // Order matters here, because each section reader starts at the stream's current
            // position and leaves it at the end of its own section.
            Resources = new Resources(stream);
            Layers = new Layers(stream);
            LayerResources = new LayerResources(stream);

            imageDataStart = stream.Position;

            MainImage = new Cached<ImageData>(() =>
                {
                    List<Channel> channels = new List<Channel>();
                    channels.Add(new Channel(ChannelType.Red));
                    channels.Add(new Channel(ChannelType.Green));
                    channels.Add(new Channel(ChannelType.Blue));

                    ColorType type;

                    ImageData output = null;
                    switch (ColorMode)
                    {
                        case ColorMode.GrayScale:
                            output = new ImageData<GrayscaleData>(ImageWidth, ImageHeight);
                            type = ColorType.Grayscale;
                            break;
                        case ColorMode.RGB:
                            type = ColorType.Rgb;
                            break;
                        case ColorMode.IndexedColor:
                        default:
                            type = ColorType.Argb;
                            break;
                    }

                    // Seeks back because other reads on the shared stream may have moved its
                    // position since construction.
                    stream.Position = imageDataStart;
                    Layer.LoadImage(stream, channels, ImageWidth, ImageHeight, true, type);

                    return output;
                });
        }

        private void ReadHeader()
        {
            // Offset 12 passes the 4-byte signature, 2-byte version and 6 reserved bytes at the
            // start of the PSD header.
            stream.Position = 12;
            NumChannels = stream.ReadInt16BigEndian();
            // In the header, height comes before width.
            ImageHeight = stream.ReadInt32BigEndian();
            ImageWidth = stream.ReadInt32BigEndian();
            Depth = stream.ReadInt16BigEndian();
            ColorMode = (ColorMode)stream.ReadInt16BigEndian();
            
            if (ColorMode != ColorMode.RGB)
                throw new NotSupportedException("Only RGB is supported");
        }
    }
}

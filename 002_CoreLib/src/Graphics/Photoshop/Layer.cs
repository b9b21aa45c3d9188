/*
 * Reads one layer record from a layer section and later decodes that layer's pixel planes into an
 * ImageData. The constructor consumes the record header and keeps the reader. SetRange must then
 * be called when the reader sits at the layer's channel data, so that the start offset is known
 * and the reader skips past that data. LoadPic finally seeks back to that offset and decodes the
 * planes once. The static LoadImage is shared by the layer path and a main-image path that reads
 * its own compression flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreLib.Io;
using System.Drawing;

namespace CoreLib.Graphics.Photoshop
{
    public sealed class Layer : IEnumerable<Channel>
    {
        Range location;
        List<Channel> channels = new List<Channel>();
        ByteReader stream;
        bool picLoaded = false;

        public Layer(ByteReader stream)
        {
            this.stream = stream;

            // Edges come in top, left, bottom, right order; FromLTRB makes width right - left, so
            // left 10 and right 110 give a width of 100.
            var top = stream.ReadInt32BigEndian();
            var left = stream.ReadInt32BigEndian();
            var bottom = stream.ReadInt32BigEndian();
            var right = stream.ReadInt32BigEndian();
            Bounds = Rectangle.FromLTRB(left, top, right, bottom);

            var numChannels = stream.ReadInt16BigEndian();

            // Each entry gives a channel id and its byte length; SetRange sums these lengths to
            // skip the pixel data.
            for (int i = 0; i < numChannels; i++) {
                var channel = new Channel();

                channel.Id = (ChannelType)stream.ReadInt16BigEndian();
                channel.Length = stream.ReadInt32BigEndian();
                channels.Add(channel);
            }

            //Blend mode signature
            stream.Position += 4;

            var keyword = stream.ReadPascalString(4);

            // Picks the first BlendMode whose Keyword attribute equals the four-character key; if
            // none matches, the property keeps the enum's default value.
            foreach (var item in Enum.GetValues(typeof(BlendMode))) {
                if (((BlendMode)item).GetEnumAttribute<KeywordAttribute, BlendMode>().Keyword == keyword) {
                    this.BlendMode = (BlendMode)item;
                    break;
                }
            }

            Opacity = stream.ReadByte();
            Clipping = (ClippingOption)stream.ReadByte();

            byte flags = stream.ReadByte();

            // Bit 0 of the flags byte marks transparency protection and bit 1 marks visibility, so
            // 0x03 sets both.
            TransparencyProtected = (flags & 1) != 0;
            Visible = (flags & 2) != 0;

            stream.Position += 1; // unused

            var extraLength = stream.ReadInt32BigEndian();

            //extra data
            var extraDataStart = stream.Position;


            LayerMask = new LayerMaskData(stream);
            //Blending Ranges data
            stream.Position += 4;

            GrayBlendSource = new BlendingRange(stream);
            GrayBlendDestination = new BlendingRange(stream);

            // Every channel except UserSupplied gets a source and a destination blending range,
            // read in channel order.
            foreach (var item in channels) {
                if (item.Id != ChannelType.UserSupplied) {
                    item.SourceRange = new BlendingRange(stream);
                    item.DestinationRange = new BlendingRange(stream);
                }
            }

            this.ColorType = Channel.GetColorType(channels);

            Name = stream.ReadPaddedPascalString(4);

            // Seeking to extraDataStart + extraLength leaves the reader after the whole extra
            // block even if the mask, ranges and name used fewer bytes, so the next layer record
            // starts at the right place.
            stream.Position = extraDataStart + extraLength;
        }


        /// <summary>
        /// Builds an empty layer with no reader; LoadPic then never decodes, and channels come only
        /// from AddChannel.
        /// </summary>
        public Layer()
        {
        }

        /// <summary>
        /// Records the current position as the start of this layer's channel data, advances past
        /// the sum of the channel lengths, and stores the end; with channels of 100 and 60 bytes, a
        /// start of 500 gives an end of 660.
        /// </summary>
        public void SetRange(ByteReader stream)
        {
            location.Start = stream.Position;

            var length = 0;
            foreach (var item in channels) length += item.Length;

            stream.Position += length;

            location.End = stream.Position;
        }

        internal void SetRange(int start, int end)
        {
            location = new Range(start, end);
        }

        public void LoadPic()
        {
            LoadPic(ColorType);
        }

        /// <summary>
        /// The flag is set before the checks, so a layer without a reader or with zero width or
        /// height is marked loaded and leaves PictureData unset; later calls return at once.
        /// </summary>
        public void LoadPic(ColorType type)
        {
            if (picLoaded) return;
            picLoaded = true;

            if (stream == null) return;

            if (Bounds.Width == 0 || Bounds.Height == 0) return;
            

            // Decoding starts at the offset SetRange recorded, so SetRange must come first.
            stream.Position = location.Start;

            PictureData = LoadImage(stream, channels, Bounds.Width, Bounds.Height, type);
        }

        #region undocumented
        #region Layer info
        Rectangle bounds;
        BlendMode mode;
        byte opacity;
        ClippingOption protection;
        bool transparencyProtected;
        bool visible;
        LayerMaskData layerMask;
        BlendingRange graySource;
        BlendingRange grayDestination;
        string name;
        ImageData pic;
        ColorType colorType;

        public Rectangle Bounds { get => bounds; set => bounds = value; }

        public BlendMode BlendMode { get => mode; set => mode = value; }

        /// <summary>
        /// 0 = transparent ... 255 = opaque
        /// </summary>
        public byte Opacity { get => opacity; set => opacity = value; }

        public ClippingOption Clipping { get => protection; set => protection = value; }

        public bool TransparencyProtected { get => transparencyProtected; set => transparencyProtected = value; }
        public bool Visible { get => visible; set => visible = value; }
        public LayerMaskData LayerMask { get => layerMask; set => layerMask = value; }
        public BlendingRange GrayBlendSource { get => graySource; set => graySource = value; }
        public BlendingRange GrayBlendDestination { get => grayDestination; set => grayDestination = value; }
        

        public string Name
        { get => name; set => name = value; }
        #endregion

        public ImageData PictureData { get => pic; set => pic = value; }

        public ColorType ColorType { get => colorType; private set => colorType = value; }

        public void AddChannel(Channel c)
        {
            channels.Add(c);
        }
        #endregion


        IEnumerator IEnumerable.GetEnumerator()
        {
            return channels.GetEnumerator();
        }

        public IEnumerator<Channel> GetEnumerator()
        {
            return channels.GetEnumerator();
        }

        public static ImageData LoadImage(ByteReader stream, List<Channel> channels, int width, int height, ColorType type)
        {
            return LoadImage(stream, channels, width, height, false, type);
        }

        /// <summary>
        /// Chooses the pixel type from the color type, decodes one plane per channel into a
        /// dictionary keyed by channel id, then interleaves the planes pixel by pixel into the
        /// result.
        /// </summary>
        public static ImageData LoadImage(ByteReader stream, List<Channel> channels, int width, int height, bool IsMainImage, ColorType type)
        {
            ImageData res;
            switch (type) {
                case ColorType.Rgb:
                    res = new ImageData<RgbData>(width, height);
                    break;
                case ColorType.Grayscale:
                case ColorType.DuoColor:
                    res = new ImageData<GrayscaleData>(width, height);
                    break;
                case ColorType.Argb:
                default:
                    res = new ImageData<ArgbData>(width, height);
                    break;
            }

            var depthPlanes = new Dictionary<ChannelType, byte[][]>(channels.Count);
            bool rle = false;
            // Only the main-image path reads a compression flag, once, and applies it to every
            // plane; layer planes use the other DecodeData overload.
            if (IsMainImage) rle = stream.ReadInt16Bool();
            // Grayscale decodes a single plane under the UserSupplied key, whatever channels are
            // listed.
            if (type == ColorType.Grayscale) {
                var channel = new Channel(ChannelType.UserSupplied);
                if (IsMainImage)
                    depthPlanes.Add(channel.Id, Channel.DecodeData(stream, width, height, rle));
                else depthPlanes.Add(channel.Id, Channel.DecodeData(stream, width, height));
            } else {
                // Dictionary.Add throws if two channels share an id.
                foreach (var channel in channels) {
                    if (IsMainImage)
                        depthPlanes.Add(channel.Id, Channel.DecodeData(stream, width, height, rle));
                    else depthPlanes.Add(channel.Id, Channel.DecodeData(stream, width, height));
                }
            }

            // Planes are indexed [row][column], matching v as the row and u as the column in
            // img[u, v].
            if (type == ColorType.Grayscale)
            {
                var strenghs = depthPlanes[ChannelType.UserSupplied];
                var grayData = new GrayscaleData();

                var img = (ImageData<GrayscaleData>) res;
                for (int v = 0; v < height; v++)
                    for (int u= 0; u < width; u++)
                    {
                        grayData.Strength = strenghs[v][u];
                        img[u, v] = grayData;
                    }

            }
            else if (depthPlanes.ContainsKey(ChannelType.TransparencyMask)){
                // A transparency channel means a four-plane ARGB image; the red, green and blue
                // planes must also be present or the lookup throws.
                var ac = depthPlanes[ChannelType.TransparencyMask];
                var rc = depthPlanes[ChannelType.Red];
                var gc = depthPlanes[ChannelType.Green];
                var bc = depthPlanes[ChannelType.Blue];

                var img = (ImageData<ArgbData>)res;
                var argb = new ArgbData();
                for (int v = 0; v < height; v++)
                    for (int u = 0; u < width; u++) {
                        argb.A = ac[v][u];
                        argb.R = rc[v][u];
                        argb.G = gc[v][u];
                        argb.B = bc[v][u];
                        img[u, v] = argb;
                    }
            }
            else {
                // Without a transparency plane the pixels are plain RGB.
                var rc = depthPlanes[ChannelType.Red];
                var gc = depthPlanes[ChannelType.Green];
                var bc = depthPlanes[ChannelType.Blue];
                var rgb = new RgbData();

                var img = (ImageData<RgbData>)res;
                for (int v = 0; v < height; v++)
                    for (int u = 0; u < width; u++) {
                        rgb.R = rc[v][u];
                        rgb.G = gc[v][u];
                        rgb.B = bc[v][u];
                        img[u, v] = rgb;
                    }
            }
            return res;
        }
    }
}

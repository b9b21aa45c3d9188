/*
 * Loads a grid of compressed map blocks from a lightmap .tbl file and renders rectangular block
 * ranges of it into images. The constructor reads a header of cumulative block offsets, 3 or 4
 * bytes each as Settings chooses, and hands each block's raw bytes to a MapBlock. Rendering
 * methods decompress every block they touch, walk its quadtree of Leaf nodes and discard the
 * decompressed data again. The smooth grayscale layer blends each leaf with its right, bottom and
 * bottom-right neighbours, so adjacent blocks are decompressed around each draw. Colored output
 * maps gray through the shared static Scales palette or an id-to-color table built in the static
 * constructor, and Convert turns any result into a WPF BitmapSource.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media;
using System.Drawing;
using CoreLib;
using CoreLib.Graphics;
using CoreLib.Io;
using File = CoreLib.Io.File;

namespace MapUtility
{
    public partial class Lightmap : IEquatable<Lightmap>
    {
        /// <summary>
        /// Atlas cells per row in tiles.bmp; an index.tbl entry p maps to cell (p % 256, p / 256).
        /// </summary>
        const int BlocksInRow = 256;


        #region Properties
        public int Width;
        public int Height;
        private string path;

        /// <summary>
        /// Row-major grid: the block at column x, row y sits at index y * Width + x, the layout the
        /// indexer, the renderers and the writer all share.
        /// </summary>
        MapBlock[] Blocks;

        public int NumBlocks { get { return Height * Width; } }
        /// <summary>
        /// One more offset than blocks, because block i's byte length is offsets[i + 1] -
        /// offsets[i]; e.g. offsets 0, 40, 100 give blocks of 40 and 60 bytes.
        /// </summary>
        public int NumOffsets { get { return NumBlocks + 1; } }

        public static Colorscales Colorscales = new Colorscales();

        private LightmapOptions _options;
        public LightmapOptions options { get { return _options; } private set { _options = value; } }


        static IdToColor idToColor;

        public MapBlock this[int x, int y]
        {
            get { return Blocks[y * Width + x]; }
            set { Blocks[y * Width + x] = value; }
        }
        #endregion

        static Lightmap()
        {
            // ColorIndexColor and GetTrueColoredGrayscaleLayer use the Black scale until Scales is
            // assigned.
            Scales = Colorscales.Black;
            // The id-to-color table is loaded from IdToColor.IdMapPath when that file exists,
            // otherwise built with the true flag.
            if (System.IO.File.Exists(IdToColor.IdMapPath))
                idToColor = new IdToColor(IdToColor.IdMapPath);
            else
                idToColor = new IdToColor(true);
        }

        /// <summary>
        /// Any option other than LightMap1 to LightMap3 falls to the default branch and loads
        /// lightmap4.tbl with the Lm4 dimensions. The file is opened with FileMode.Open, so it must
        /// exist, and every block's bytes are read here.
        /// </summary>
        public Lightmap(LightmapOptions lightmap, string folder)
        {
            options = lightmap;
            switch (lightmap)
            {
                case LightmapOptions.LightMap1:
                    Width = Settings.Lm1Width;
                    Height = Settings.Lm1Height;
                    path = folder + "\\lightmap1.tbl";
                    break;
                case LightmapOptions.LightMap2:
                    Width = Settings.Lm2Width;
                    Height = Settings.Lm2Height;
                    path = folder + "\\lightmap2.tbl";
                    break;
                case LightmapOptions.LightMap3:
                    Width = Settings.Lm3Width;
                    Height = Settings.Lm3Height;
                    path = folder + "\\lightmap3.tbl";
                    break;
                default:
                    Width = Settings.Lm4Width;
                    Height = Settings.Lm4Height;
                    path = folder + "\\lightmap4.tbl";
                    break;
            }
            Blocks = new MapBlock[NumBlocks];

            using (var br = new System.IO.BinaryReader(new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
            {
                int[] offsets;
                int offsetBytes;
                if (Settings.LmOffsetsAreFourBytes)
                {
                    offsets = Read4ByteOffsets(br);
                    offsetBytes = 4;
                }
                else
                {
                    offsets = Read3ByteOffsets(br);
                    offsetBytes = 3;
                }


                // Block offsets count from the end of the header, which is NumOffsets entries of
                // offsetBytes each; a 3-byte header is rounded up to an even size, e.g. 5 offsets
                // take 15 bytes and data starts at 16, matching the padding Write3ByteOffsets
                // emits.
                int offset = NumOffsets * offsetBytes;
                if (!Settings.LmOffsetsAreFourBytes) while (offset % 2 != 0) offset++;

                for (int iy = 0; iy < Height; iy++)
                {
                    for (int ix = 0; ix < Width; ix++)
                    {
                        int length = offsets[iy * Width + ix + 1] - offsets[iy * Width + ix];
                        // Each block is read by seeking to header end plus its offset, so the read
                        // does not depend on where the previous block ended.
                        br.BaseStream.Position = offsets[iy * Width + ix] + offset;
                        // Coordinates are narrowed to ushort, so columns and rows beyond 65535
                        // would not fit.
                        Blocks[iy * Width + ix] = new MapBlock((ushort)ix, (ushort)iy, this, br.ReadBytes(length));
                    }
                }
            }
        }
        /// <summary>
        /// Reads NumOffsets little-endian Int32 values and leaves the stream at the end of the
        /// header.
        /// </summary>
        private int[] Read4ByteOffsets(System.IO.BinaryReader br)
        {
            int[] ret = new int[NumOffsets];
            for (int i = 0; i < NumOffsets; i++)
            {
                ret[i] = br.ReadInt32();
            }
            br.BaseStream.Position = NumOffsets * 4;
            return ret;
        }


        /// <summary>
        /// Each entry is 3 little-endian bytes: reading an Int32, keeping the low 24 bits and
        /// stepping back one byte advances 3 bytes per entry. E.g. bytes 10 00 00 20 read as
        /// 0x20000010, masked to 0x10 = 16, and the trailing 20 is reread as the next entry's first
        /// byte.
        /// </summary>
        int[] Read3ByteOffsets(System.IO.BinaryReader br)
        {
            int[] ret = new int[NumOffsets];
            for (int i = 0; i < NumOffsets; i++)
            {
                ret[i] = br.ReadInt32() & 0xFFFFFF;
                br.BaseStream.Position -= 1;
            }
            // Padding to an even size is applied by the constructor, not here.
            br.BaseStream.Position = NumOffsets * 3;
            return ret;
        }


        /// <summary>
        /// Creates a lightmap whose blocks are all null; rendering and Write dereference every
        /// block, so the caller must fill them through the indexer first.
        /// </summary>
        public Lightmap(int width, int height, string path)
        {
            Width = width;
            Height = height;
            this.path = path;
            Blocks = new MapBlock[NumBlocks];
        }
        /// <summary>
        /// Palette indexed by gray &gt;&gt; 2, e.g. gray 200 picks entry 50.
        /// </summary>
        public static Colorscales.Color Scales { get; set; }

        /// <summary>
        /// Discards each block's decompressed data after drawing it.
        /// </summary>
        public ImageData<T> GetColoring<T>(int x, int y, int captureWidth, int captureHeight, Func<Leaf, T> colorer) where T : struct, IColorData
        {
            return GetColoring(x, y, captureWidth, captureHeight, colorer, true);
        }
        /// <summary>
        /// Clamps the range to the map, e.g. Width 100, x 95, captureWidth 10 draws 5 columns, and
        /// returns null when nothing is left. Each block is decompressed, its leaf quadtree drawn
        /// at its pixel position (Global.BlockWidth by Global.BlockHeight per block), and its data
        /// discarded when discardData is true.
        /// </summary>
        public ImageData<T> GetColoring<T>(int x, int y, int captureWidth, int captureHeight, Func<Leaf, T> colorer, bool discardData) where T : struct, IColorData
        {
            if (x + captureWidth > Width)
                captureWidth = Width - x;
            if (y + captureHeight > Height)
                captureHeight = Height - y;
            if (captureWidth <= 0 || captureHeight <= 0)
                return null;
            var ret = new ImageData<T>(captureWidth * Global.BlockWidth, captureHeight * Global.BlockHeight);

            for (int _x = 0; _x < captureWidth; _x++)
            {
                for (int _y = 0; _y < captureHeight; _y++)
                {
                    int blockX = x + _x;
                    int blockY = y + _y;
                    Blocks[blockY * Width + blockX].Decompress();
                    DrawGenericLeafData(_x * Global.BlockWidth, _y * Global.BlockHeight, Blocks[blockY * Width + blockX], colorer, ret);
                    if (discardData)
                        Blocks[blockY * Width + blockX].DiscardData();
                }
            }
            return ret;
        }

        /// <summary>
        /// Recurses into the four children of a split leaf, each half the parent's Shift per axis;
        /// an unsplit leaf is filled as one Shift by Shift square with colorer's color.
        /// </summary>
        private void DrawGenericLeafData<T>(int x, int y, Leaf l, Func<Leaf, T> colorer, ImageData<T> ret)
            where T : struct, IColorData
        {
            if (l.HasChildren)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Child 3 lands at (x, y), child 2 at (x + half, y), child 1 at (x, y + half)
                    // and child 0 at (x + half, y + half).
                    Point p = new Point(x + ((i == 0 || i == 2) ? (l.Shift >> 1) : 0), y + ((i == 0 || i == 1) ? (l.Shift >> 1) : 0));
                    DrawGenericLeafData(p.X, p.Y, l.Children[i], colorer, ret);
                }
            }
            else
            {
                T pixel = colorer.Invoke(l);
                ret.FillRectangle(x, y, l.Shift, l.Shift, pixel);
            }
        }
        /// <summary>
        /// Returns null both for an empty clamped range and when no block in the range has a border
        /// province id, so callers can skip the layer.
        /// </summary>
        public ImageData<ArgbData> GetBorderLayer(int x, int y, int width, int height)
        {
            if (x + width > Width)
                width = Width - x;
            if (y + height > Height)
                height = Height - y;
            if (width <= 0 || height <= 0)
                return null;

            //If all borders are not present, we except to have nothing
            bool allFalse = true;
            // Stops at the first block with a border id; blocks decompressed up to then stay
            // loaded until GetColoring, which runs with discardData true, discards them.
            for (int _x = x; _x < x + width; _x++)
            {
                for (int _y = y; _y < y + height; _y++)
                {
                    Blocks[_y * Width + _x].Decompress();
                    if (Blocks[_y * Width + _x].ProvinceIds.Any(id => id.IsBorder))
                    {
                        allFalse = false;
                        break;
                    }
                }
                if (!allFalse)
                    break;
            }
            if (allFalse)
            {
                // With no border found every block in the range was decompressed, so each one is
                // discarded here.
                for (int _x = x; _x < x + width; _x++)
                {
                    for (int _y = y; _y < y + height; _y++)
                    {
                        Blocks[_y * Width + _x].DiscardData();
                    }
                }
                return null;
            }
            // Border leaves are blue when IsTypeOne holds and red otherwise; all other leaves get
            // ArgbData(0, 0xFF, 0xFF, 0xFF).
            return GetColoring<ArgbData>(x, y, width, height, (l) =>
            {
                if (!l.OwnerId.IsBorder)
                    return new ArgbData(0, 0xFF, 0xFF, 0xFF);
                return l.OwnerId.IsTypeOne ? RgbData.Blue : RgbData.Red;
            });
        }


        /// <summary>
        /// E.g. a simple gray of 200 picks Scales entry 200 &gt;&gt; 2 = 50.
        /// </summary>
        public static RgbData ColorIndexColor(Leaf l)
        {
            return Scales[(int)ColorBySimpleGrayscale(l) >> 2];
        }

        /// <summary>
        /// Looks the owning province id up in the shared id-to-color table.
        /// </summary>
        public static RgbData ColorByProvinceId(Leaf l)
        {
            return idToColor[l.OwnerId.ownerId];
        }

        /// <summary>
        /// Returns DeepGrayscaleColor at level 0, when any of the right, bottom or bottom-right
        /// neighbours is missing, or when all four share one GrayscaleColor; a leaf whose
        /// neighbours differ yields gray 0.
        /// </summary>
        public static GrayscaleData ColorBySimpleGrayscale(Leaf l)
        {
            if (l.Level == 0)
                return l.DeepGrayscaleColor;
            var r = l.RightNeighbor;
            var b = l.BottomNeighbor;
            var br = l.BottomRightNeighbor;
            if (r == null || b == null || br == null)
                return l.DeepGrayscaleColor;
            if (r.GrayscaleColor == b.GrayscaleColor && b.GrayscaleColor == br.GrayscaleColor && br.GrayscaleColor == l.GrayscaleColor)
                return l.DeepGrayscaleColor;
            return new GrayscaleData(0);
        }

        public ImageData<GrayscaleData> GetTrueGrayscaleLayer(int x, int y, int captureWidth, int captureHeight)
        {
            return GetTrueGrayscaleLayer(x, y, captureWidth, captureHeight, true);
        }
        /// <summary>
        /// DrawLeaf reads neighbour leaves that may lie in the block to the right, below or
        /// below-right, so those blocks are decompressed before each draw and discarded right after
        /// regardless of discardData; only the current block follows the flag.
        /// </summary>
        public ImageData<GrayscaleData> GetTrueGrayscaleLayer(int x, int y, int captureWidth, int captureHeight, bool discardData)
        {
            if (x + captureWidth > Width)
                captureWidth = Width - x;
            if (y + captureHeight > Height)
                captureHeight = Height - y;
            if (captureWidth <= 0 || captureHeight <= 0)
                return null;
            var ret = new ImageData<GrayscaleData>(captureWidth * Global.BlockWidth, captureHeight * Global.BlockHeight);
            for (int _x = 0; _x < captureWidth; _x++)
            {
                for (int _y = 0; _y < captureHeight; _y++)
                {
                    int blockX = x + _x;
                    int blockY = y + _y;
                    Blocks[blockY * Width + blockX].Decompress();
                    // In the last column the right neighbour wraps to column 0 of the same row; in
                    // the last row no blocks below are loaded.
                    int rightBlockX = (blockX < Width - 1) ? blockX + 1 : 0;
                    //Get the rightmiddle and bottommiddle
                    Blocks[blockY * Width + rightBlockX].Decompress();
                    if (blockY + 1 < Height)
                    {
                        Blocks[(blockY + 1) * Width + blockX].Decompress();
                        Blocks[(blockY + 1) * Width + rightBlockX].Decompress();
                    }
                    DrawLeaf(_x * Global.BlockWidth, _y * Global.BlockHeight, Blocks[blockY * Width + blockX], ret);
                    Blocks[blockY * Width + rightBlockX].DiscardData();
                    if (blockY + 1 < Height)
                    {
                        Blocks[(blockY + 1) * Width + blockX].DiscardData();
                        Blocks[(blockY + 1) * Width + rightBlockX].DiscardData();
                    }
                    if (discardData)
                        Blocks[blockY * Width + blockX].DiscardData();
                }
            }
            return ret;
        }

        /// <summary>
        /// Draws a leaf as a bilinear gradient from its own DeepGrayscaleColor at the top-left
        /// towards those of its right, bottom and bottom-right neighbours, so colors blend across
        /// leaf and block edges. Level 0 leaves write one pixel; leaves lacking a neighbour, or
        /// whose four corners match, are filled flat.
        /// </summary>
        static void DrawLeaf(int x, int y, Leaf l, ImageData<GrayscaleData> canvas)
        {

            if (l.HasChildren)
            {
                int xPlus = l.Shift >> 1;
                int yPlus = l.Shift >> 1;
                DrawLeaf(x, y, l.TopLeftChild, canvas);
                DrawLeaf(x + xPlus, y, l.TopRightChild, canvas);
                DrawLeaf(x, y + yPlus, l.BottomLeftChild, canvas);
                DrawLeaf(x + xPlus, y + yPlus, l.BottomRightChild, canvas);
                return;
            }
            if (l.Level == 0)
            {
                canvas[x, y] = l.DeepGrayscaleColor;
                return;
            }
            var br = l.BottomRightNeighbor;
            var b = l.BottomNeighbor;
            var r = l.RightNeighbor;
            if (br == null || b == null || r == null)
            {
                canvas.FillRectangle(x, y, l.Shift, l.Shift, l.DeepGrayscaleColor);
                return;
            }
            byte topLeft = l.DeepGrayscaleColor;
            byte topRight = r.DeepGrayscaleColor;
            byte bottomLeft = b.DeepGrayscaleColor;
            byte bottomRight = br.DeepGrayscaleColor;
            if (topLeft == topRight && topRight == bottomLeft && bottomLeft == bottomRight)
            {
                canvas.FillRectangle(x, y, l.Shift, l.Shift, topLeft);
                return;
            }
            //Now for the fun part
            byte[,] c = new byte[2, l.Shift + 1];
            //Sets constant colors
            c[0, 0] = topLeft;
            // Row 0 holds the left edge and row 1 the right edge, indexed from the top (0) to the
            // bottom corner (Shift); the bottom corners belong to the leaf below and serve only as
            // interpolation targets.
            c[0, l.Shift] = bottomLeft;
            c[1, l.Shift] = bottomRight;
            c[1, 0] = topRight;
            int diff = bottomLeft - topLeft;
            int diff2 = bottomRight - topRight;
            for (int _x = 1; _x < l.Shift; _x++)
            {
                // Rounds to the nearest step. For example, topLeft=10, bottomLeft=20 and Shift=4
                // give 12, 15 and 17 at y=1, 2 and 3.
                c[0, _x] = (Byte)(topLeft + ((diff * _x + .5) / l.Shift));
                c[1, _x] = (Byte)(topRight + ((diff2 * _x + .5) / l.Shift));
            }
            // Each row runs from its left edge value towards its right edge value; __x stops at
            // Shift - 1, so the right value itself is drawn by the next leaf. E.g. left 10, right
            // 30, Shift 4 give 10, 15, 20, 25.
            for (int __y = 0; __y < l.Shift; __y++)
            {
                //colorPicker for x-axis gradient
                int __diff = c[1, __y] - c[0, __y];
                for (int __x = 0; __x < l.Shift; __x++)
                {
                    canvas[x + __x, y + __y] = (Byte)(c[0, __y] + ((__diff * __x + .5) / l.Shift));
                }
            }
        }

        /// <summary>
        /// Clamps the range itself, renders the grayscale layer with block data discarded, then
        /// maps each pixel through Scales by value &gt;&gt; 2.
        /// </summary>
        public ImageData<RgbData> GetTrueColoredGrayscaleLayer(int x, int y, int captureWidth, int captureHeight)
        {
            if (x + captureWidth > Width)
                captureWidth = Width - x;
            if (y + captureHeight > Height)
                captureHeight = Height - y;
            if (captureWidth <= 0 || captureHeight <= 0)
                return null;
            var grayscale = GetTrueGrayscaleLayer(x, y, captureWidth, captureHeight);
            var ret = new ImageData<RgbData>(grayscale.Width, grayscale.Height);

            for (int _x = 0; _x < grayscale.Width; _x++)
            {
                for (int _y = 0; _y < grayscale.Height; _y++)
                {
                    ret[_x, _y] = Scales[(int)grayscale[_x, _y] >> 2];
                }
            }

            return ret;
        }
        /// <summary>
        /// Frees the GDI bitmap handle returned by GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converts image data to a BitmapSource
        /// </summary>
        /// <returns>A converted BitmapSource</returns>
        public static BitmapSource Convert<T>(ImageData<T> value) where T : struct, IColorData
        {
            IntPtr hBitmap = value.InternalBitmap.Data.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // The BitmapSource holds its own copy; the GDI bitmap is freed at once.
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Equal only with matching dimensions and the very same MapBlock instance in every cell,
        /// so two lightmaps loaded separately from one file compare unequal.
        /// </summary>
        public bool Equals(Lightmap other)
        {
            if (Width != other.Width)
                return false;
            if (Height != other.Height)
                return false;
            for (int i = 0; i < Blocks.Length; i++)
                if (!ReferenceEquals(Blocks[i], other.Blocks[i]))
                    return false;
            return true;
        }


    }
}

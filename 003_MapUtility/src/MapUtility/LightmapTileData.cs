/*
 * Loads a per-block tile index and a tile atlas image, then composes tile images for ranges of
 * blocks. LoadTileData must run before CreateTilesImage can draw anything; until it finds both
 * index.tbl and tiles.bmp under Global.RootPath, the atlas stays null and CreateTilesImage returns
 * a fully transparent canvas.
 */
using System;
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
        /// Atlas cell per block, indexed [x, y]; (0, 0) means the block has no tile.
        /// </summary>
        Point[,] tiles;
        ImageData<ArgbData> tilesPic;
        /// <summary>
        /// Runs only once per lightmap, since tiles is set at the start even when the files are
        /// missing.
        /// </summary>
        public void LoadTileData()
        {
            if (tiles != null)
                return;
            tiles = new Point[Width, Height];
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    tiles[x, y] = new Point();
                }
            }
            if (!File.Exists(Global.RootPath + "\\index.tbl"))
                return;
            if (!File.Exists(Global.RootPath + "\\tiles.bmp"))
                return;
            Bitmap tilesBitmap = (Bitmap)Bitmap.FromFile(Global.RootPath + "\\tiles.bmp");
            // Pure green atlas pixels become transparent.
            tilesBitmap.MakeTransparent(Color.FromArgb(0, 255, 0));
            tilesPic = ImageData<ArgbData>.ToData(tilesBitmap);
            // ToData copies the pixels, so the bitmap (and its hold on tiles.bmp) can go.
            tilesBitmap.Dispose();
            using (BinaryStream bs = new BinaryStream(Global.RootPath + "\\index.tbl", System.IO.FileMode.Open))
            {
                // index.tbl holds one Int32 per block, read column by column (x outer, y inner); 0
                // means no tile, and other values pick an atlas cell, e.g. 300 gives (300 % 256,
                // 300 / 256) = (44, 1).
                for (int x = 0; x < Width; x++)
                {
                    for (int y = 0; y < Height; y++)
                    {
                        int pos = bs.ReadInt32();
                        if (pos == 0)
                            continue;
                        int pX = pos % BlocksInRow;
                        int pY = (pos) / BlocksInRow;
                        tiles[x, y] = new Point(pX, pY);
                    }
                }
            }
        }
        public ImageData<ArgbData> CreateTilesImage(int xBlock, int yBlock, int width, int height)
        {
            return CreateTilesImage(xBlock, yBlock, width, height, new ImageData<ArgbData>(width * Global.BlockWidth, height * Global.BlockHeight));
        }
        /// <summary>
        /// Clears the canvas to transparent, then copies one block-sized atlas cell per block; the
        /// range is not clamped, so xBlock + width and yBlock + height must stay within the map.
        /// </summary>
        public ImageData<ArgbData> CreateTilesImage(int xBlock, int yBlock, int width, int height, ImageData<ArgbData> canvas)
        {
            canvas.FillRectangle(0, 0, canvas.Width, canvas.Height, ArgbData.Transparent);
            if (tilesPic == null)
                return canvas;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Point p = tiles[xBlock + x, yBlock + y];
                    if (p.X == 0 && p.Y == 0)
                        continue;
                    ImageData<ArgbData>.Copy(tilesPic, p.X * Global.BlockWidth, p.Y * Global.BlockHeight, canvas, x * Global.BlockWidth, y * Global.BlockHeight, Global.BlockWidth, Global.BlockHeight);
                }
            }
            return canvas;
        }
    }
}

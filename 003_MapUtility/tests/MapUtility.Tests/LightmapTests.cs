/*
 * Exercises the lightmap reader and writer on the small 8 by 8 block map that MapFiles.Write
 * produces, each test running its checks inside Isolated.Run on the written folder. Open points
 * Global.RootPath and the Lightmap at the map folder under Settings.GamePath, so it is only called
 * inside Isolated.Run. Blocks are decoded with Decompress before their leaves, ids or shades are
 * read, and are turned back with FinishedToRaw before Write. The tests cover both offset widths
 * and id layouts, the grayscale, id, border and tile images, every zoom level with a colour scale,
 * and an exact write and reread.
 */
using System;
using System.IO;
using System.Linq;
using CoreLib.Graphics;
using Xunit;

namespace MapUtility.Tests
{
    /// <summary>
    /// The calls MapViewer's -extract, -extract(a,...) and viewer window make, on the map MapFiles
    /// writes. ids.csv colours: 1 (10,20,30), 2 (40,50,60), 3 (70,80,90), 4 (1,2,3).
    /// </summary>
    public class LightmapTests
    {
        /// <summary>Opens a lightmap as App.ExtractImages and Display do.</summary>
        static Lightmap Open(LightmapOptions option)
        {
            // Global.RootPath must name this map folder before loading, since Colorscales reads
            // colorscales.csv from it, as ReadsColourScales shows.
            Global.RootPath = Settings.GamePath + @"\map";
            return new Lightmap(option, Settings.GamePath + @"\map");
        }

        [Theory]
        [InlineData(4, true)]
        [InlineData(3, false)]
        public void DecodesBlocksWithEitherOffsetWidthAndIdLayout(int offsetWidth, bool newIds)
        {
            // Each case writes a fresh map folder and checks it inside Isolated.Run; the cases are
            // a four-byte offset width with the new id layout and a three-byte width with the old
            // one, and both must decode to the same blocks.
            Isolated.Run(MapFiles.Write(offsetWidth, newIds, false), () =>
            {
                Lightmap lm;
                // Loads while another reader shares the file for reading only, as a read-only file allows.
                using (File.OpenRead(Path.Combine(Settings.GamePath, "map", "lightmap1.tbl")))
                    lm = Open(LightmapOptions.LightMap1);
                // The map is 8 by 8 blocks; the images in the next test show each block is 32
                // pixels wide.
                Assert.Equal(8, lm.Width);
                Assert.Equal(8, lm.Height);

                // Block (1,0) is split into leaves owned by provinces 1 and 2: ProvinceIds lists
                // those two ids, and Children gives the shades of its four leaves.
                MapBlock quarters = lm[1, 0];
                quarters.Decompress();
                Assert.Equal(new[] { new PixelOwnership(1), new PixelOwnership(2) }, quarters.ProvinceIds);
                Assert.Equal(2, quarters.BottomRightChild.OwnerId.ownerId);
                Assert.Equal(1, quarters.TopLeftChild.OwnerId.ownerId);
                Assert.Equal(new byte[] { 60, 50, 30, 30 }, quarters.Children.Select(c => c.GrayscaleColor));

                MapBlock deep = lm[2, 0];
                deep.Decompress();
                // FindCoordinates takes map pixels, not block-local ones: block (2,0) begins at x
                // 64, so (94, 31) is its local pixel (30, 31), a level-0 leaf, while (64, 16)
                // falls in a level-4 leaf.
                Leaf pixel = deep.FindCoordinates(64 + 30, 31);
                Assert.Equal(0, pixel.Level);
                Assert.Equal(2, pixel.OwnerId.ownerId);
                Assert.Equal(4, pixel.GrayscaleColor);
                Leaf big = deep.FindCoordinates(64, 16);
                Assert.Equal(4, big.Level);
                Assert.Equal(4, big.OwnerId.ownerId);
                Assert.Equal(52, big.GrayscaleColor);

                // Block (3,0) holds a border: its second id carries the border flag, which the
                // bottom-right leaf shows and the top-left leaf does not.
                MapBlock border = lm[3, 0];
                border.Decompress();
                Assert.Equal(new PixelOwnership(2, true, 3), border.ProvinceIds[1]);
                Assert.True(border.BottomRightChild.OwnerId.IsBorder);
                Assert.False(border.TopLeftChild.OwnerId.IsBorder);

                // A block that was never split has no children and keeps one owner and one shade
                // for the whole block.
                MapBlock plain = lm[5, 5];
                plain.Decompress();
                Assert.False(plain.HasChildren);
                Assert.Equal(3, plain.OwnerId.ownerId);
                Assert.Equal(10, plain.GrayscaleColor);
            });
        }

        [Fact]
        public void DrawsTheLayersThatExtractSaves()
        {
            Isolated.Run(MapFiles.Write(4, true, true), () =>
            {
                var lm = Open(LightmapOptions.LightMap1);

                // Shades 10 (block 0,0) and 30 (top-left leaf of block 1,0) blend across the leaf.
                ImageData<GrayscaleData> gray = lm.GetTrueGrayscaleLayer(0, 0, 4, 4, false);
                // Four blocks of 32 pixels give a 128-pixel-wide image.
                Assert.Equal(128, gray.Width);
                Assert.Equal(40, (int)gray[0, 0]);
                Assert.Equal(80, (int)gray[16, 0]);
                Assert.Equal(60, (int)gray[16, 16]);
                // Pixel (5, 40) lies in block (0,1), one row of blocks down, and has the same grey
                // 40 as (0,0).
                Assert.Equal(40, (int)gray[5, 40]);

                // The id image covers blocks 0 to 3 of row 0, colouring each pixel with its
                // owner's ids.csv colour: in block (2,0) pixel (94, 31) gets province 2's colour
                // and (95, 30) province 3's.
                ImageData<RgbData> ids = lm.GetColoring<RgbData>(0, 0, 4, 1, Lightmap.ColorByProvinceId, false);
                Assert.Equal(new RgbData(10, 20, 30), ids[5, 5]);
                Assert.Equal(new RgbData(10, 20, 30), ids[32 + 5, 5]);
                Assert.Equal(new RgbData(40, 50, 60), ids[32 + 20, 5]);
                Assert.Equal(new RgbData(40, 50, 60), ids[64 + 30, 31]);
                Assert.Equal(new RgbData(70, 80, 90), ids[64 + 31, 30]);
                Assert.Equal(new RgbData(1, 2, 3), ids[64 + 5, 20]);
                Assert.Equal(new RgbData(40, 50, 60), ids[96 + 20, 5]);

                // The border layer gives the border leaf at (116, 5) in block (3,0) one colour and
                // the non-border pixel (101, 5) in the same block another.
                ImageData<ArgbData> borders = lm.GetBorderLayer(0, 0, 4, 1);
                Assert.Equal(new ArgbData(255, 0, 0, 255), borders[96 + 20, 5]);
                Assert.Equal(new ArgbData(0, 255, 255, 255), borders[96 + 5, 5]);
                // Rows 1 to 7, which hold none of the border leaves checked above, give null
                // rather than an image.
                Assert.Null(lm.GetBorderLayer(0, 1, 8, 7));

                // Tile data is loaded by its own call, ahead of CreateTilesImage.
                lm.LoadTileData();
                ImageData<ArgbData> tiles = lm.CreateTilesImage(0, 0, 4, 4);
                Assert.Equal(new ArgbData(255, 255, 0, 0), tiles[5, 32 + 5]);
                Assert.Equal(new ArgbData(255, 0, 0, 255), tiles[64 + 5, 64 + 20]);
                // A pixel with no tile has alpha 0, and the whole lower-right 4 by 4 blocks are
                // transparent.
                Assert.Equal(0, tiles[5, 5].A);
                Assert.True(lm.CreateTilesImage(4, 4, 4, 4).RegionIsTransparent());
            });
        }

        [Fact]
        public void ViewerLoadsEachZoomWithAColourScale()
        {
            Isolated.Run(MapFiles.Write(4, true, true), () =>
            {
                // Every zoom level loads with width 8 >> the option's value, so each is half the
                // one before; its last block still shows province 3's colour, so ids survive the
                // shrinking.
                foreach (LightmapOptions option in Enum.GetValues(typeof(LightmapOptions)))
                {
                    var level = Open(option);
                    Assert.Equal(8 >> (int)option, level.Width);
                    Assert.Equal(new RgbData(70, 80, 90), level.GetColoring(level.Width - 1, level.Height - 1, 1, 1, Lightmap.ColorByProvinceId)[0, 0]);
                }
                // Water runs from (0,0,23) at 0 to (63,0,23) at 21: grey 40 is step 10.
                Lightmap.Scales = Lightmap.Colorscales.Water;
                ImageData<RgbData> colored = Open(LightmapOptions.LightMap1).GetTrueColoredGrayscaleLayer(0, 0, 2, 2);
                // Both pixels are grey 40 in DrawsTheLayersThatExtractSaves, so both get the same
                // Water colour.
                Assert.Equal(new RgbData(30, 0, 23), colored[0, 0]);
                Assert.Equal(new RgbData(30, 0, 23), colored[5, 40]);
            });
        }

        [Theory]
        [InlineData(4, true)]
        [InlineData(3, false)]
        public void WritesALightmapBackAndReadsIt(int offsetWidth, bool newIds)
        {
            Isolated.Run(MapFiles.Write(offsetWidth, newIds, false), () =>
            {
                string path = Path.Combine(Settings.GamePath, "map", "lightmap1.tbl");
                byte[] original = File.ReadAllBytes(path);
                var lm = Open(LightmapOptions.LightMap1);
                // Every block is decoded and turned back to raw form before Write; untouched, the
                // rewrite must match the original file byte for byte.
                for (int x = 0; x < lm.Width; x++)
                    for (int y = 0; y < lm.Height; y++)
                    {
                        lm[x, y].Decompress();
                        lm[x, y].FinishedToRaw();
                    }
                lm.Write();
                Assert.Equal(original, File.ReadAllBytes(path));

                // The changed shade reaches Write only after FinishedToRaw rebuilds the block's
                // raw data.
                lm[5, 5].GrayscaleColor = 33;
                lm[5, 5].FinishedToRaw();
                lm.Write();
                // A fresh Lightmap rereads the file, showing the change kept and the border and
                // deep blocks unaltered.
                var back = Open(LightmapOptions.LightMap1);
                back[5, 5].Decompress();
                Assert.Equal(33, back[5, 5].GrayscaleColor);
                back[3, 0].Decompress();
                Assert.Equal(new PixelOwnership(2, true, 3), back[3, 0].ProvinceIds[1]);
                back[2, 0].Decompress();
                Assert.Equal(4, back[2, 0].FindCoordinates(64 + 30, 31).GrayscaleColor);
            });
        }
    }
}

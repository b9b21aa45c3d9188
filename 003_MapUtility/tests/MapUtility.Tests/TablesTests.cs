/*
 * Reads the map tables MapFiles writes: adjacent.tbl neighbour lists, province colours from
 * ids.csv in the current directory or from a built-in formula, and colour gradients from
 * colorscales.csv under Global.RootPath, which fall back to white-to-black when that file is
 * missing.
 */
using System;
using System.IO;
using CoreLib.Graphics;
using Xunit;

namespace MapUtility.Tests
{
    /// <summary>adjacent.tbl, ids.csv with the built-in id colours, and colorscales.csv.</summary>
    public class TablesTests
    {
        [Fact]
        public void ReadsAdjacency()
        {
            string dir = MapFiles.Write(4, true, false);
            var adjacency = new AdjacentReader(Path.Combine(dir, "game", "map", "adjacent.tbl"));
            // Six provinces: province 0 has no neighbours, and adjacency[p, i] is the i-th entry
            // of p's list, so adjacency[2, 1] is 3.
            Assert.Equal(6, adjacency.NumProvinces);
            Assert.Empty(adjacency[0]);
            Assert.Equal(new ushort[] { 1, 3 }, adjacency[2]);
            Assert.Equal(3, adjacency[2, 1]);
            Assert.Equal(new ushort[] { 4 }, adjacency[5]);
        }

        [Fact]
        public void MapsIdsAndColoursFromIdsCsvOrTheFormula()
        {
            string dir = MapFiles.Write(4, true, true);
            // ColorToId(true) reads ids.csv from the current directory, here dir, while IdToColor
            // can also be given the file path.
            Environment.CurrentDirectory = dir;
            Assert.Equal(1, new ColorToId(true)[10, 20, 30]);
            Assert.Equal(new RgbData(40, 50, 60), new IdToColor("ids.csv")[2]);

            // In the game folder the ids.csv colours no longer apply and the built-in formula
            // gives id 1 (128,0,0) and id 8 (64,0,0).
            Environment.CurrentDirectory = Path.Combine(dir, "game");
            var toId = new ColorToId(true);
            var toColor = new IdToColor(true);
            Assert.Equal(new RgbData(0, 0, 0), toColor[0]);
            Assert.Equal(new RgbData(128, 0, 0), toColor[1]);
            Assert.Equal(new RgbData(64, 0, 0), toColor[8]);
            // Each of the first 4000 ids must round-trip from colour back to id, so the formula
            // must not give two of them one colour.
            for (ushort id = 0; id < 4000; id++)
            {
                Assert.True(toId.TryGetValue(toColor[id], out ushort back));
                Assert.Equal(id, back);
            }
        }

        [Fact]
        public void ReadsColourScales()
        {
            Global.RootPath = Path.Combine(MapFiles.Write(4, true, false), "game", "map");
            var scales = new Colorscales();
            // Water's 65 entries come from colorscales.csv: early entries step red by 3 (1 gives
            // 3, 42 gives 126) with blue at 23, reaching (255,255,23) at 64.
            Assert.Equal(new RgbData(0, 0, 23), scales.Water[0]);
            Assert.Equal(new RgbData(3, 0, 23), scales.Water[1]);
            Assert.Equal(new RgbData(126, 0, 23), scales.Water[42]);
            Assert.Equal(new RgbData(190, 127, 23), scales.Water[53]);
            Assert.Equal(new RgbData(255, 255, 23), scales.Water[64]);
            Assert.Equal(0, scales.Black[64].B);
            Assert.Equal(22, scales.DarkOrange[64].B);
            Assert.Equal(25, scales.BorderOutline[64].B);
            Assert.Equal(new RgbData(255, 255, 255), scales.Plain[0]);
            Assert.Equal(new RgbData(0, 0, 0), scales.Plain[64]);
            Assert.Equal("Water", scales.Water.ToString());

            // Without colorscales.csv every gradient runs white to black, as Plain does.
            File.Delete(Path.Combine(Global.RootPath, "colorscales.csv"));
            scales = new Colorscales();
            // Without the file, Water starts white and Black ends black, and BorderOutline equals
            // Plain at the index checked.
            Assert.Equal(new RgbData(255, 255, 255), scales.Water[0]);
            Assert.Equal(new RgbData(0, 0, 0), scales.Black[64]);
            Assert.Equal(scales.Plain[30], scales.BorderOutline[30]);
            Assert.Equal("Border outline", scales.BorderOutline.ToString());
        }
    }
}

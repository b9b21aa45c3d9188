using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace MapUtility.Tests
{
    /// <summary>
    /// Writes a small synthetic map: settings.txt and ids.csv in the folder, and under game/map
    /// lightmap1..4.tbl (8x8, 4x4, 2x2, 1x1 blocks), adjacent.tbl, index.tbl, tiles.bmp and
    /// colorscales.csv. Lightmap1's blocks: (0,0) one leaf of province 1; (1,0) quarters of 1 (left)
    /// and 2 (right); (2,0) a tree down to 1-px leaves with provinces 1..5; (3,0) province 2 with a
    /// border towards 3 in its right half; all others one leaf of province 3. Shades are 10 unless
    /// said otherwise. Tiles: sheet tile 1 (red) at block (0,1), tile 2 (green key on top, blue
    /// below) at block (2,2).
    /// </summary>
    public static class MapFiles
    {
        public static string Write(int offsetWidth, bool newIds, bool idsCsv)
        {
            string dir = Path.Combine(Path.GetTempPath(), "maputility-" + Guid.NewGuid().ToString("N"));
            string map = Path.Combine(dir, "game", "map");
            Directory.CreateDirectory(map);
            File.WriteAllLines(Path.Combine(dir, "settings.txt"), new[] {
                "# synthetic map", "GamePath=" + Path.Combine(dir, "game"), " Lightmap1Width = 8", "Lightmap1Height=8",
                "NumLightmaps=4", "LightmapOffsetWidth=" + offsetWidth, "IdsAreNewWay=" + (newIds ? "true" : "false") });
            if (idsCsv)
                File.WriteAllLines(Path.Combine(dir, "ids.csv"), new[] { "# id;R;G;B", "1;10;20;30", "2;40;50;60", "3;70;80;90", "4;1;2;3", "5;4;5;6" });

            var blocks = new List<byte[]>();
            for (int i = 0; i < 64; i++)
                blocks.Add(Leaf(3, 10));
            blocks[0] = Leaf(1, 10);
            blocks[1] = Block(new ushort[] { 1, 2 }, new byte[] { 0x01 }, new[] { 1, 0, 1, 0 }, new[] { 60, 50, 30, 30 });
            var owners = new int[16];
            var shades = new int[16];
            for (int i = 0; i < 16; i++) { owners[i] = i % 5; shades[i] = i * 4; }
            blocks[2] = Block(new ushort[] { 1, 2, 3, 4, 5 }, new byte[] { 0x1F, 0, 0 }, owners, shades);
            // Border: base = entry 0 (province 2), neighbour index 1 of 2's sorted list {1, 3}, type one.
            ushort border = newIds ? (ushort)(0x4000 | (4 << 8) | (1 << 1) | 1) : (ushort)((4 << 9) | (15 << 5) | (1 << 1) | 1);
            blocks[3] = Block(new ushort[] { 2, border }, new byte[] { 0x01 }, new[] { 1, 0, 1, 0 }, new[] { 10, 10, 10, 10 });
            Lightmap(Path.Combine(map, "lightmap1.tbl"), offsetWidth, blocks);
            for (int n = 2, size = 4; n <= 4; n++, size /= 2)
            {
                var uniform = new List<byte[]>();
                for (int i = 0; i < size * size; i++)
                    uniform.Add(Leaf(3, 10));
                Lightmap(Path.Combine(map, "lightmap" + n + ".tbl"), offsetWidth, uniform);
            }

            // Neighbours: 1 {2,3}, 2 {3,1,1}, 3 {1,2}, 4 {5}, 5 {4}; the header holds cumulative counts.
            var adjacent = new List<int> { 0, 0, 2, 5, 7, 8, 9 };
            foreach (int id in new[] { 2, 3, 3, 1, 1, 1, 2, 5, 4 })
                adjacent.AddRange(new[] { id, 0, 0 });
            WriteInts(Path.Combine(map, "adjacent.tbl"), adjacent);

            var index = new int[64];
            index[0 * 8 + 1] = 1;   // column-major: x * height + y
            index[2 * 8 + 2] = 2;
            WriteInts(Path.Combine(map, "index.tbl"), index);
            using (var tiles = new Bitmap(96, 32, PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < 96; x++)
                    for (int y = 0; y < 32; y++)
                        tiles.SetPixel(x, y, x < 32 || (x >= 64 && y < 16) ? Color.FromArgb(0, 255, 0) : x < 64 ? Color.Red : Color.Blue);
                tiles.Save(Path.Combine(map, "tiles.bmp"), ImageFormat.Bmp);
                // libgdiplus opens the program's "<GamePath>\map\tiles.bmp" by that literal name.
                tiles.Save(Path.Combine(dir, "game") + "\\map\\tiles.bmp", ImageFormat.Bmp);
            }

            // 26 scales of 6 lines from line 2: stops R;G;B;position, with B = the scale's number.
            var scales = new List<string> { "colour scales", "" };
            for (int k = 0; k < 26; k++)
                scales.AddRange(new[] { "0;0;" + k + ";0", "63;0;" + k + ";21", "126;0;" + k + ";42", "255;255;" + k + ";64", "", "" });
            File.WriteAllLines(Path.Combine(map, "colorscales.csv"), scales);
            return dir;
        }

        /// <summary>A block of one leaf, as the program's writer lays it out.</summary>
        static byte[] Leaf(ushort id, int shade)
        {
            return Block(new[] { id }, new byte[] { 0 }, new int[1], new[] { shade });
        }

        /// <summary>
        /// Id list (the last marked), quadtree bits, owner indexes (1, 2, 4 or 8 bits each, none for
        /// one id) and 6-bit shades packed four to three bytes.
        /// </summary>
        static byte[] Block(ushort[] ids, byte[] tree, int[] owners, int[] shades)
        {
            var data = new List<byte>();
            for (int i = 0; i < ids.Length; i++)
            {
                int id = ids[i] | (i == ids.Length - 1 ? 0x8000 : 0);
                data.Add((byte)id);
                data.Add((byte)(id >> 8));
            }
            data.AddRange(tree);
            if (ids.Length > 1)
            {
                int width = ids.Length == 2 ? 1 : ids.Length <= 4 ? 2 : ids.Length <= 16 ? 4 : 8;
                for (int i = 0; i < owners.Length; i += 8 / width)
                {
                    int b = 0;
                    for (int j = 0; j < 8 / width && i + j < owners.Length; j++)
                        b |= owners[i + j] << (j * width);
                    data.Add((byte)b);
                }
            }
            for (int i = 0; i < shades.Length; i += 4)
            {
                int bits = 0;
                for (int j = 0; j < 4 && i + j < shades.Length; j++)
                    bits |= shades[i + j] << (j * 6);
                data.AddRange(new[] { (byte)bits, (byte)(bits >> 8), (byte)(bits >> 16) });
            }
            return data.ToArray();
        }

        /// <summary>Offsets (4 bytes, or 3 padded to an even length) from the data area, then the blocks.</summary>
        static void Lightmap(string path, int offsetWidth, List<byte[]> blocks)
        {
            var file = new List<byte>();
            int sum = 0;
            for (int i = 0; i <= blocks.Count; i++)
            {
                file.AddRange(BitConverter.GetBytes(sum).Take(offsetWidth));
                if (i < blocks.Count)
                    sum += blocks[i].Length;
            }
            if (file.Count % 2 != 0)
                file.Add(0);
            blocks.ForEach(file.AddRange);
            File.WriteAllBytes(path, file.ToArray());
        }

        static void WriteInts(string path, IEnumerable<int> values)
        {
            var bytes = new List<byte>();
            foreach (int v in values)
                bytes.AddRange(BitConverter.GetBytes(v));
            File.WriteAllBytes(path, bytes.ToArray());
        }
    }
}

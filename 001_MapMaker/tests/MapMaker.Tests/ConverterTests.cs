/*
 * Runs the Converter program's Main on bitmaps written to a temp folder and reads back the text
 * map it writes there. Each pixel's colour becomes a number followed by a semicolon, and each
 * pixel row becomes one line. The local Convert function is called twice, each time after map.bmp
 * is rewritten, so the second run replaces the first run's map.map. In both runs the output has
 * 100 lines of 100 values, whatever the picture's size.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace MapMaker.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void TurnsMapBmpIntoMapMap()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mapmaker-converter");
            Directory.CreateDirectory(dir);
            // The five colours come out as 0 to 4. White also comes out as 4, the same as the
            // fifth colour.
            var colours = new[] { Color.FromArgb(0, 0, 0), Color.FromArgb(127, 127, 127), Color.FromArgb(255, 201, 14), Color.FromArgb(136, 0, 21), Color.FromArgb(128, 0, 21) };
            using (var bmp = new Bitmap(100, 100, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < 100; x++)
                    for (int y = 0; y < 100; y++) bmp.SetPixel(x, y, Color.White);
                for (int i = 0; i < colours.Length; i++) bmp.SetPixel(i, 0, colours[i]);
                bmp.SetPixel(7, 99, colours[3]);
                bmp.Save(Path.Combine(dir, "map.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
            }
            string[] Convert()
            {
                string cwd = Environment.CurrentDirectory;
                // Main is called with an empty argument array while the working directory is dir,
                // where map.bmp was just saved. The finally restores the old directory even when
                // Main throws.
                Environment.CurrentDirectory = dir;
                try { Assembly.Load("Converter").GetType("MapMaker.Program").GetMethod("Main").Invoke(null, new object[] { new string[0] }); }
                finally { Environment.CurrentDirectory = cwd; }
                // Splitting on '\n' and trimming '\r' accepts either line ending. A count of
                // exactly 100 entries also means no newline follows the last row.
                return File.ReadAllText(Path.Combine(dir, "map.map")).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            }

            string[] lines = Convert();
            Assert.Equal(100, lines.Length);
            Assert.Equal("0;1;2;3;4;" + string.Concat(Enumerable.Repeat("4;", 95)), lines[0]);
            Assert.Equal(string.Concat(Enumerable.Repeat("4;", 7)) + "3;" + string.Concat(Enumerable.Repeat("4;", 92)), lines[99]);
            Assert.All(lines.Skip(1).Take(98), l => Assert.Equal(string.Concat(Enumerable.Repeat("4;", 100)), l));

            // A picture wider than the map is read as far as the map goes.
            using (var bmp = new Bitmap(120, 90, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
                bmp.SetPixel(99, 89, colours[2]);
                bmp.Save(Path.Combine(dir, "map.bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
            }
            lines = Convert();
            Assert.Equal(100, lines.Length);
            Assert.Equal(string.Concat(Enumerable.Repeat("4;", 99)) + "2;", lines[89]);
        }
    }
}

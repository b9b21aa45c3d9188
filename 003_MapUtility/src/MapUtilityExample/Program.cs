using System;
using System.Drawing.Imaging;
using System.IO;
using CoreLib.Graphics;
using MapUtility;

namespace MapUtilityExample
{
    /// <summary>
    /// Decodes a map folder and saves its layers as PNG, as MapViewer's -extract does: one image per
    /// smallest-lightmap-sized piece of lightmap1, into "exported maps". The folder given (else a
    /// small synthetic map that the tests' writer makes) holds settings.txt, whose GamePath names the
    /// folder that holds "map".
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Environment.CurrentDirectory = args.Length > 0 ? args[0] : MapUtility.Tests.MapFiles.Write(4, true, true);
            Global.RootPath = Settings.GamePath + @"\map";
            var lm1 = new Lightmap(LightmapOptions.LightMap1, Global.RootPath);
            lm1.LoadTileData();
            Directory.CreateDirectory("exported maps");
            int w = Settings.SmallestLmWidth, h = Settings.SmallestLmHeight;
            for (int x = 0; x < lm1.Width; x += w)
                for (int y = 0; y < lm1.Height; y += h)
                {
                    string name = string.Format("exported maps/map_{0}_{1}.", x, y);
                    lm1.GetTrueGrayscaleLayer(x, y, w, h, false).InternalBitmap.Data.Save(name + "colorscales.png", ImageFormat.Png);
                    lm1.GetColoring<RgbData>(x, y, w, h, Lightmap.ColorByProvinceId, false).InternalBitmap.Data.Save(name + "ProvID.png", ImageFormat.Png);
                    ImageData<ArgbData> tiles = lm1.CreateTilesImage(x, y, Math.Min(w, lm1.Width - x), Math.Min(h, lm1.Height - y));
                    if (!tiles.RegionIsTransparent())
                        tiles.InternalBitmap.Data.Save(name + "tiles.png", ImageFormat.Png);
                    ImageData<ArgbData> borders = lm1.GetBorderLayer(x, y, w, h);
                    if (borders != null)
                        borders.InternalBitmap.Data.Save(name + "borders.png", ImageFormat.Png);
                }
            Console.WriteLine("Layers written to " + Path.GetFullPath("exported maps"));
        }
    }
}

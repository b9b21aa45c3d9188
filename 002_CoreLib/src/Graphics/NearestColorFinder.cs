using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CoreLib.Graphics
{
    /// <summary>
    /// Maps colours to the closest palette entry by Euclidean RGB distance. Results are cached per
    /// input colour, so repeated lookups are dictionary hits.
    /// </summary>
    public class NearestColorFinder
    {
        Color[] palette;
        Dictionary<Color, int> paletteMap = new Dictionary<Color, int>();

        public NearestColorFinder(IEnumerable<Color> source)
        {
            palette = source.ToArray();
        }

        public int GetNearestColorByIndex(Color color)
        {
            if (!paletteMap.TryGetValue(color, out int resIndex))
            {
                double num = Convert.ToDouble(color.R);
                double num2 = Convert.ToDouble(color.G);
                double num3 = Convert.ToDouble(color.B);
                // 500 exceeds the largest RGB distance (about 441.7), so any non-empty palette
                // produces a match.
                double num4 = 500.0;
                for (int i = 0; i < palette.Length; i++)
                {
                    Color color2 = palette[i];
                    double val = Convert.ToDouble(color2.R) - num;
                    double val2 = Convert.ToDouble(color2.G) - num2;
                    double val3 = Convert.ToDouble(color2.B) - num3;
                    double num5 = Math.Sqrt(Math.Pow(val3, 2.0) + Math.Pow(val2, 2.0) + Math.Pow(val, 2.0));
                    if (num5 == 0.0)
                    {
                        resIndex = i;
                        break;
                    }

                    if (num5 < num4)
                    {
                        num4 = num5;
                        resIndex = i;
                    }
                }

                // With an empty palette, index 0 is cached and returned, and GetNearestColor then
                // throws on indexing.
                paletteMap.Add(color, resIndex);
            }

            return resIndex;
        }

        public Color GetNearestColor(Color color)
        {
            return palette[GetNearestColorByIndex(color)];
        }
    }
}

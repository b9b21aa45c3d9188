/*
 * Maps a color to the palette entry closest in straight-line RGB distance, ignoring alpha. Each
 * result is cached by the queried Color, so a repeat query skips the scan, and GetNearestColor
 * returns the palette entry at the index found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CoreLib.Graphics
{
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
                double red = Convert.ToDouble(color.R);
                double green = Convert.ToDouble(color.G);
                double blue = Convert.ToDouble(color.B);
                // Starts above the largest possible distance, about 441.7 for black to white, so
                // the first candidate always replaces it; an empty palette leaves the index at 0.
                double nearestDistance = 500.0;
                for (int i = 0; i < palette.Length; i++)
                {
                    Color candidate = palette[i];
                    double redDifference = Convert.ToDouble(candidate.R) - red;
                    double greenDifference = Convert.ToDouble(candidate.G) - green;
                    double blueDifference = Convert.ToDouble(candidate.B) - blue;
                    double distance = Math.Sqrt(Math.Pow(blueDifference, 2.0) + Math.Pow(greenDifference, 2.0) + Math.Pow(redDifference, 2.0));
                    if (distance == 0.0)
                    {
                        resIndex = i;
                        break;
                    }

                    // Strict less-than keeps the earlier entry on ties. With a palette of black
                    // and white, (200,200,200) is about 346 from black and 95 from white, so the
                    // result is index 1.
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        resIndex = i;
                    }
                }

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

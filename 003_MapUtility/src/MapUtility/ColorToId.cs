using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using CoreLib.Io;
using CoreLib;
using CoreLib.Graphics;

namespace MapUtility
{
    /// <summary>
    /// Used to identify provinces via their colors in the ids table
    /// </summary>
    public class ColorToId
    {
        /// <summary>
        /// The color to id values
        /// </summary>
        public Dictionary<RgbData, ushort> provinceColors = new Dictionary<RgbData,ushort>(3000);

        /// <summary>
        /// Load id colors from file
        /// </summary>
        /// <param name="path">path to file to load</param>
        public ColorToId(string path)
        {
            FromFile(path);
        }

        /// <summary>
        /// Create an empty color to id table
        /// </summary>
        public ColorToId()
        {

        }

        /// <summary>
        /// Creates a new colortoid table
        /// </summary>
        /// <param name="loadDefault">should ids formula or export from file be used?</param>
        public ColorToId(bool loadDefault)
        {
            if(loadDefault)
            {
                if(CoreLib.Io.File.Exists(IdToColor.IdMapPath))
                    FromFile(IdToColor.IdMapPath);
                else
                {
                    ushort id;
                    // Builds a default table for ids 0 to 3999 from a fixed bit shuffle instead of
                    // a file.
                    for(id = 0; id < 4000; ++id)
                    {
                        // Spreads the 12 id bits into three 4-bit groups, one group per colour
                        // channel.
                        int u = ((id & (1 << 9))  >> 1 )
                                | ((id & (1 << 6)) << 3)
                                | ((id & (1 << 3)) << 7)
                                | ((id & (1 << 0)) << 11)

                                | ((id & (1 << 10)) >> 6)
                                | ((id & (1 << 7)) >> 2)
                                | ((id & (1 << 4)) << 2)
                                | ((id & (1 << 1)) << 6)
                                
                                | ((id & (1 << 11)) >> 11)
                                | ((id & (1 << 8)) >> 7)
                                | ((id & (1 << 5)) >> 3)
                                | ((id & (1 << 2)) << 1);

                        // Moves each 4-bit group into the top nibble of its channel byte, so each
                        // channel value is a multiple of 16.
                        u = (u & (0xF00)) << 12
                            | (u & (0xF0)) << 8
                            | (u & (0xF)) << 4;

                        // Alpha is forced to 255 so Color.FromArgb yields an opaque colour; only
                        // R, G and B are kept.
                        u |= unchecked((int)(0xff << 24)); // default alpha

                        Color col = Color.FromArgb(u);

                        AddValue(new RgbData(col.R, col.G, col.B), id);
                    }
                }
            }
        }

        /// <summary>
        /// Load the ids table from file path
        /// </summary>
        /// <param name="path">path to file to load</param>
        void FromFile(string path)
        {
            List<string> lines = CoreLib.Io.File.ReadAndCleanLines(path);
            string[] pieces;
            ushort Id;
            byte R, G, B;
            foreach(string line in lines)
            {
                pieces = line.Split(';');

                // A short line is skipped; later lines still load.
                if(pieces.Length < 4)
                    continue;

                Id = ushort.Parse(pieces[0]);
                R = byte.Parse(pieces[1]);
                G = byte.Parse(pieces[2]);
                B = byte.Parse(pieces[3]);

                // Only the first colour seen for an id is kept; a colour already in the table with
                // another id makes Add throw.
                if(!provinceColors.ContainsValue(Id))
                {
                    provinceColors.Add(new RgbData(R, G, B), Id);
                }
            }
        }

        /// <summary>
        /// Finds the provinceid associated with this color.
        /// 
        /// Notifies user and waits for input if id is unknown.
        /// 
        /// Automatically adds this color as 0 if not found so error isn't generated next time.
        /// </summary>
        /// <param name="color">the color to identify</param>
        /// <returns>the province id</returns>
        public ushort this[RgbData color]
        {
            get
            {
                try
                {
                    return provinceColors[color];
                }
                catch(KeyNotFoundException)
                {
                    Console.WriteLine("Color not found in id table!");
                    Console.WriteLine(color.ToString());
                    Console.WriteLine("Press any key to continue, or forcibly close the program now");
                    Console.ReadKey();

                    // The unknown colour is stored as id 0, so it is reported only once and then
                    // silently maps to 0.
                    provinceColors.Add(color, 0);
                    return 0;
                }
            }
        }

        /// <summary>
        /// See <see cref="ColorToId.this[RgbData]"/>
        /// </summary>
        /// <param name="R">red value of color</param>
        /// <param name="G">green value of color</param>
        /// <param name="B">blue value of color</param>
        /// <returns>the province id</returns>
        public ushort this[byte R, byte G, byte B]
        {
            get
            {
                return this[new RgbData(R, G, B)];
            }
        }

        /// <summary>
        /// Tries to get a value from the color to id table.
        /// </summary>
        /// <param name="key">the color to find</param>
        /// <param name="value">the color value found</param>
        /// <returns>was the color found?</returns>
        public bool TryGetValue(RgbData key, out ushort value)
        {
            return provinceColors.TryGetValue(key, out value);
        }

        /// <summary>Adds entry to the table</summary>
        /// <param name="key">the color of the province/key value</param>
        /// <param name="value">the province id/value</param>
        public void AddValue(RgbData key, ushort value)
        {
            // Throws if the colour is already present.
            provinceColors.Add(key, value);
        }
    }
}

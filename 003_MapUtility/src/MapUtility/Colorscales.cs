/*
 * Builds 27 named colour gradients, each a 65-entry lookup from position 0 to 64 to an RGB value.
 * The outer constructor reads colorscales.csv under Global.RootPath and passes four stop lines per
 * gradient to the nested Color constructor. It assigns the results to properties in a fixed order
 * and then names them. Color parses each stop as red;green;blue;position and places the stops at
 * their positions. It linearly interpolates between neighbouring stops and pads before the first
 * stop and after the last with those stops' colours.
 */
using System;
using System.Collections.Generic;
using CoreLib.Graphics;
using System.IO;

namespace MapUtility
{
    public class Colorscales
    {
        public Color Black { get; private set; }
        public Color Green { get; private set; }
        public Color Orange { get; private set; }
        public Color LightBlue { get; private set; }
        public Color LightGray { get; private set; }
        public Color LightBrown { get; private set; }
        public Color DarkYellow { get; private set; }
        public Color Yellow { get; private set; }
        public Color DarkGray { get; private set; }
        public Color LightYellow { get; private set; }
        public Color Gray { get; private set; }
        public Color DarkGreen { get; private set; }
        public Color Blue { get; private set; }
        public Color LightRed { get; private set; }
        public Color White { get; private set; }
        public Color DarkBrown { get; private set; }
        public Color Red { get; private set; }
        public Color LightGreen { get; private set; }
        public Color LightOrange { get; private set; }
        public Color Brown { get; private set; }
        public Color DarkBlue { get; private set; }
        public Color DarkRed { get; private set; }
        public Color DarkOrange { get; private set; }
        public Color Water { get; private set; }
        public Color Border { get; private set; }
        public Color BorderOutline { get; private set; }
        /// <summary>
        /// Plain is not read from the file; the constructor builds it from fixed white-to-black
        /// stops after the file-based gradients.
        /// </summary>
        public Color Plain { get; private set; }

        public Colorscales()
        {
            string[] scaleLines;
            try
            {
                // Only a missing file is caught, so any other read error propagates out of the
                // constructor. A file with fewer than 156 lines makes the loop below index past
                // the end of the array.
                scaleLines = File.ReadAllLines(Global.RootPath + "\\colorscales.csv");
            }
            catch (FileNotFoundException)
            {
                // Without the file every gradient takes Plain's stops, white at 0 to black at 64.
                scaleLines = new string[156];
                // 156 entries is the minimum the loop reads, since gradient 25 uses entries 152 to
                // 155. Each copy fills the four stop entries of one block, starting at 2, 8 and so
                // on up to 152.
                for (int line = 2; line < scaleLines.Length; line += 6)
                    new[] { "255;255;255;0", "192;192;192;21", "128;128;128;42", "0;0;0;64" }.CopyTo(scaleLines, line);
            }
            int i;
            string line1, line2, line3, line4;
            for (int index = 0; index < 26; index++)
            {
                // The first two entries are skipped. Each gradient is then a block of six entries
                // whose first four are its stops, and the last two of each block are never read.
                // For index 3, i = 20, so entries 20 to 23 are read.
                i = (index * 6) + 2;
                line1 = scaleLines[i];
                line2 = scaleLines[i + 1];
                line3 = scaleLines[i + 2];
                line4 = scaleLines[i + 3];
                Color color = new Color(line1, line2, line3, line4);
                // The case number alone fixes which property a block fills, so reordering blocks
                // in the file swaps gradients.
                switch (index)
                {
                    case 0:
                        Black = color;
                        break;
                    case 1:
                        Green = color;
                        break;
                    case 2:
                        Orange = color;
                        break;
                    case 3:
                        LightBlue = color;
                        break;
                    case 4:
                        LightGray = color;
                        break;
                    case 5:
                        LightBrown = color;
                        break;
                    case 6:
                        DarkYellow = color;
                        break;
                    case 7:
                        Yellow = color;
                        break;
                    case 8:
                        DarkGray = color;
                        break;
                    case 9:
                        LightYellow = color;
                        break;
                    case 10:
                        Gray = color;
                        break;
                    case 11:
                        DarkGreen = color;
                        break;
                    case 12:
                        Blue = color;
                        break;
                    case 13:
                        LightRed = color;
                        break;
                    case 14:
                        White = color;
                        break;
                    case 15:
                        DarkBrown = color;
                        break;
                    case 16:
                        Red = color;
                        break;
                    case 17:
                        LightGreen = color;
                        break;
                    case 18:
                        LightOrange = color;
                        break;
                    case 19:
                        Brown = color;
                        break;
                    case 20:
                        DarkBlue = color;
                        break;
                    case 21:
                        DarkRed = color;
                        break;
                    case 22:
                        DarkOrange = color;
                        break;
                    case 23:
                        Water = color;
                        break;
                    case 24:
                        Border = color;
                        break;
                    case 25:
                        BorderOutline = color;
                        break;
                    default:
                        break;
                }
            }
            Plain = new Color("255;255;255;0", "192;192;192;21", "128;128;128;42", "0;0;0;64");
            // Every property is set by now because the loop runs cases 0 to 25 exactly once each.
            // These names are what ToString returns.
            Black.Name = "Black";
            Green.Name = "Green";
            Orange.Name = "Orange";
            LightBlue.Name = "Light blue";
            LightGray.Name = "Light gray";
            LightBrown.Name = "Light brown";
            DarkYellow.Name = "Dark yellow";
            Yellow.Name = "Yellow";
            DarkGray.Name = "Dark gray";
            LightYellow.Name = "Light yellow";
            Gray.Name = "Gray";
            DarkGreen.Name = "Dark green";
            Blue.Name = "Blue";
            LightRed.Name = "Light red";
            White.Name = "White";
            DarkBrown.Name = "Dark brown";
            Red.Name = "Red";
            LightGreen.Name = "Light green";
            LightOrange.Name = "Light orange";
            Brown.Name = "Brown";
            DarkBlue.Name = "Dark blue"; 
            DarkRed.Name = "Dark red";
            DarkOrange.Name = "Dark orange";
            Water.Name = "Water";
            Border.Name = "Border";
            BorderOutline.Name = "Border outline";
            Plain.Name = "Plain";
        }

        public class Color
        {
            /// <summary>
            /// Returns the colour at position id; valid ids are 0 to 64, and others throw from the
            /// list.
            /// </summary>
            public RgbData this[int id]
            {
                get { return scales[id]; }
            }

            public string Name { get; set; }

            /// <summary>
            /// Holds exactly 65 entries after construction, one per position from 0 to 64.
            /// </summary>
            List<RgbData> scales = new List<RgbData>(65);

            public override string ToString()
            {
                // Falls back to the type name when no Name has been set.
                return Name ?? base.ToString();
            }

            /// <summary>
            /// Each line must be red;green;blue;position with all four fields parsable as bytes,
            /// and a position above 64 throws when it is used as an index. Filling only happens
            /// from a stop to a next stop at a higher position, because otherwise the filler loop
            /// has no iterations.
            /// </summary>
            public Color(string line1, string line2, string line3, string line4)
            {
                // Pre-filling all 65 slots lets stops and interpolated values be written by index
                // at any position.
                for (int index = 0; index < 65; index++)
                    scales.Add(new RgbData());
                // Row i holds stop i: columns 0 to 2 are red, green and blue, and column 3 is its
                // position.
                byte[,] paletteData = new byte[4, 4];
                string sourceLine;
                string[] inputValues;

                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            sourceLine = line1;
                            break;
                        case 1:
                            sourceLine = line2;
                            break;
                        case 2:
                            sourceLine = line3;
                            break;
                        case 3:
                            sourceLine = line4;
                            break;
                        default:
                            sourceLine = line1;
                            break;
                    }

                    inputValues = sourceLine.Split(';');
                    for (int j = 0; j < 4; j++)
                    {
                        // byte.Parse throws on a field outside 0 to 255 or one that is not
                        // numeric; fields after the fourth are ignored.
                        paletteData[i, j] = byte.Parse(inputValues[j]);
                    }

                    // Each stop is written at its own position, so stops keep their exact colour
                    // and interpolation fills only the slots between them.
                    scales[paletteData[i, 3]] = new RgbData(paletteData[i, 0], paletteData[i, 1], paletteData[i, 2]);
                }

                float step;
                Stack<byte> blues = new Stack<byte>();
                Stack<byte> reds = new Stack<byte>();
                Stack<byte> greens = new Stack<byte>();
                // Walks the three gaps between consecutive stops: 0 to 1, 1 to 2 and 2 to 3.
                for (int i = 0; i < 3; i++)
                {
                    int currentIndex = paletteData[i, 3];
                    int currentLocation = paletteData[i + 1, 3];
                    // Two stops at the same position leave no gap to fill, and skipping them also
                    // avoids dividing by zero.
                    if (currentLocation - currentIndex == 0) continue;

                    int delta;

                    for (int j = 0; j < 3; j++)
                    {
                        int initialValue = paletteData[i, j];
                        // With the fallback stops, white at 0 to gray 192 at 21 gives a red step
                        // of (192 - 255) / 21 = -3. Position 1 therefore gets 252 and position 20
                        // gets 195.
                        step = ((float)(paletteData[i + 1, j] - paletteData[i, j])) /
                               (currentLocation - currentIndex);

                        delta = 0;
                        for (int fillerIndex = currentIndex + 1; fillerIndex < currentLocation; fillerIndex++)
                        {
                            delta++;
                            // The byte cast truncates. Between gray 192 at 21 and 128 at 42 the
                            // step is about -3.05, so position 22 computes 188.95 and stores 188.
                            float newValue = initialValue + (delta * step);
                            switch (j)
                            {
                                case 0:
                                    reds.Push((byte) newValue);
                                    break;
                                case 1:
                                    greens.Push((byte) newValue);
                                    break;
                                case 2:
                                    blues.Push((byte) newValue);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // All three stacks get one value per filler position, pushed in rising
                    // position order, so popping yields the highest position first. Writing
                    // downward from just below the next stop lines each value up with its slot.
                    // The loop empties every stack before the next gap.
                    while (reds.Count != 0)
                    {
                        scales[--currentLocation] = new RgbData(reds.Pop(), greens.Pop(), blues.Pop());
                    }
                    // Positions before the first stop take its colour; for example, a first stop
                    // at 5 fills positions 0 to 4. This padding is redone for every non-empty gap
                    // and writes the same values each time.
                    if (paletteData[0, 3] > 0)
                        for (int index = 0; index < paletteData[0, 3]; index++)
                        {
                            scales[index] = new RgbData(paletteData[0, 0], paletteData[0, 1], paletteData[0, 2]);
                        }
                    // The upper pad counts down from 64 to just above the last stop, so with the
                    // last stop at 64 nothing is written.
                    if (paletteData[3, 3] < 64)
                        for (int index = 64; index > paletteData[3, 3]; index--)
                        {
                            scales[index] = new RgbData(paletteData[3, 0], paletteData[3, 1], paletteData[3, 2]);
                        }
                }
            }
        }
    }
}

using System.Drawing;
using System.IO;

namespace MapMaker
{
    class Program
    {
        private enum Obstacle
        {
            /// <summary>
            /// Values are stored and written as these numbers (Wall 0 to None 4), so reordering the
            /// members changes the file format.
            /// </summary>
            Wall,
            Door,
            Chest,
            Guard,
            None
        }

        // Get the Obstacle type associated to a color
        static Obstacle GetObstacleType(Color color)
        {
            // Only these exact RGB values at full opacity match; any other colour, including near
            // shades, becomes None.
            if (color == Color.FromArgb(0, 0, 0))
                return Obstacle.Wall;

            if (color == Color.FromArgb(127, 127, 127))
            {
                return Obstacle.Door;
            }

            if (color == Color.FromArgb(255, 201, 14))
            {
                return Obstacle.Chest;
            }

            if (color == Color.FromArgb(136, 0, 21))
            {
                return Obstacle.Guard;
            }

            return Obstacle.None;
        }

        // Load the map data based on a bitmap
        static void MakeNumMap(byte[,] map, string filePath)
        {
            var mapImage = new Bitmap(filePath);

            // Only the part of the picture that the map holds is read.
            for (byte i = 0; i < mapImage.Width && i < map.GetLength(0); i++)
            {
                for (byte j = 0; j < mapImage.Height && j < map.GetLength(1); j++)
                {
                    // The map is indexed [x, y], so the first index is the pixel column.
                    map[i, j] = (byte)GetObstacleType(mapImage.GetPixel(i, j));
                } // End inner for
            } // End outer for

            mapImage.Dispose();
        }

        // Write the num map to a map file
        static void WriteNumMap(byte[,] map, string filePath)
        {
            var mapStream = new StreamWriter(filePath);

            // Outer loop over y makes each output line one picture row, each value followed by a
            // semicolon.
            for (byte j = 0; j < map.GetLength(1); j++)
            {
                for (byte i = 0; i < map.GetLength(0); i++)
                {
                    mapStream.Write("{0};", map[i, j]);
                }

                // Row 99 gets no line break, so a 100-row map has no trailing newline.
                if (j + 1 != 100)
                    mapStream.WriteLine();
            }

            mapStream.Close();
        }

        public static void Main(string[] args)
        {
            var map = new byte[100, 100];

            MakeNumMap(map, "map.bmp");
            WriteNumMap(map, "map.map");
        }
    }
}

using System;
using CoreLib.Io;
using CoreLib.Graphics;

//
// Class: Global
//
// Description: Used by many classes in the namespace MapUtility for the sole purpose of being accessible to many classes.
// 
namespace MapUtility
{
    public static class Global
    {
        /// <summary>
        /// Size in pixels of one map cell as drawn.
        /// </summary>
        public const int BlockWidth = 32, BlockHeight = 32;
        public const int TilesBlocksPerRow = 256;
        public static ColorToId ColorToId;

        public static IdToColor IdToColor;

        public static string RootPath = "map";

        // Adjacent Table must lazy-initialize for command line users. We don't want them to NEED adjacent.tbl.
        private static AdjacentReader adjTable;
        /// <summary>
        /// The table is read on first use, so only callers that need adjacency require
        /// adjacent.tbl. Without the file, the first access throws.
        /// </summary>
        public static AdjacentReader AdjacentTable
        {
            get { 
                if (Global.adjTable == null) { 
                    if (!File.Exists(RootPath + "\\adjacent.tbl")) { 
                        Console.WriteLine("You must first make adjacent.tbl"); 
                        throw new Exception("Missing file!"); 
                }
                    adjTable = new AdjacentReader(RootPath + "\\adjacent.tbl");
            }
                return adjTable; }
        }

        /// <summary>
        /// Both color maps are built from the generated defaults, not from ids.csv.
        /// </summary>
        static Global()
        {
            ColorToId = new ColorToId(true);
            IdToColor = new IdToColor(true);
        }

        public const string ImageListingPath = "images.txt";

        private static System.IO.TextWriter log;

        public static System.IO.TextWriter Log
        {
            // Falls back to the console when no log has been set.
            get { if (log == null) log = Console.Out; return log; }
        }

        public static void SetLog(System.IO.TextWriter newLog)
        {
            log = newLog;
        }
    }
}

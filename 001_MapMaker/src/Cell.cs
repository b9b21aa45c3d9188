/*
 * Groups a list of tiles, initialized empty so tiles can be added directly.
 */
using System.Collections.Generic;

namespace MapMaker
{
    public class Cell
    {
        public List<Tile> tilTiles { get; set; } = new List<Tile>();
    }
}

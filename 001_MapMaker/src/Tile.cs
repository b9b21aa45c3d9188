/*
 * One tile in a map cell: an image and a position within it, which SelectController builds from a
 * chip area's top-left plus an offset. Clone returns a new Tile with all four properties copied,
 * while the image objects stay shared.
 */
using System.Drawing;

namespace MapMaker
{
    public class Tile
    {
        public MapChipsImg mciMapChipsImg { get; set; }
        public Point poiPosition { get; set; }

        public bool bolPreDeleteFlg { get; set; }
        public MapChipsImg mciFlexMapChipsImg { get; set; } = null;

        public Tile(MapChipsImg i_mciMapChipsImg, Point i_poiPosition)
        {
            mciMapChipsImg = i_mciMapChipsImg;
            poiPosition = i_poiPosition;
            bolPreDeleteFlg = false;
        }
        public Tile Clone()
        {
            Tile temp = new Tile(mciMapChipsImg, poiPosition);
            temp.bolPreDeleteFlg = bolPreDeleteFlg;
            temp.mciFlexMapChipsImg = mciFlexMapChipsImg;
            return temp;
        }
    }
}

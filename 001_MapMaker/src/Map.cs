/*
 * Holds a 25x25-tile map with one work layer and two layers, all made at that size.
 */
using System.Collections.Generic;
using System.Drawing;

namespace MapMaker
{
    public class Map
    {
        public List<Layer> lyrLayers { get; set; } = new List<Layer>();
        public Layer lyrWork { get; set; }
        public Size sizSize { get; set; }

        public Map()
        {
            // The size is set first because each layer below is built from it.
            this.sizSize = new Size(25, 25);
            this.lyrWork = new Layer(this.sizSize);
            this.lyrLayers.Add(new Layer(this.sizSize));
            this.lyrLayers.Add(new Layer(this.sizSize));
        }
    }
}

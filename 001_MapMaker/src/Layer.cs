/*
 * Holds a grid of cells indexed [x, y] in tiles, with every slot filled with its own new Cell so
 * callers can read any cell without a null check.
 */
using System.Drawing;

namespace MapMaker
{
    public class Layer
    {
        public Cell[,] celCells { get; set; }
        public Layer(Size i_sizSize)
        {
            celCells = new Cell[i_sizSize.Width, i_sizSize.Height];
            for (int i = 0; i <= i_sizSize.Width - 1; i++)
            {
                for (int ii = 0; ii <= i_sizSize.Height - 1; ii++)
                    celCells[i, ii] = new Cell();
            }
        }
    }
}

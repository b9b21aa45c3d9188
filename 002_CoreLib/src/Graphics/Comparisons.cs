/*
 * Orders points by X, then by Y when X ties: (1,5) sorts before (2,0), and (1,2) before (1,3).
 */
using System;
using System.Collections.Generic;

namespace CoreLib.Graphics
{
    public sealed class Comparisons : System.Collections.Generic.IComparer<System.Drawing.Point>
    {
        #region IComparer<Point> Members

        public int Compare(System.Drawing.Point one, System.Drawing.Point two)
        {
            if (one.X == two.X) return one.Y.CompareTo(two.Y);
            else return one.X.CompareTo(two.X);
        }

        #endregion
    }
}

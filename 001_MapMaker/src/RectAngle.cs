/*
 * Models a rectangle picked on screen and snaps it outward to whole map tiles whose side is
 * Program.sysSystem.intChipWidth pixels. Each constructor orders the two given points into a
 * left-up and a right-bottom corner, optionally converts them to client coordinates, and feeds
 * them through setPoiLUCrd and setPoiRBCrd. Those setters derive the tile index and then the
 * tile-aligned edge pixel for each corner, and the sizes are taken from the edges. The hit tests,
 * overlap and containment checks, drawing and Rectangle conversion all work on these snapped
 * edges, except InPointStandard, which uses the raw corners.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{
    public class RectAngle
    {
        /// <summary>
        /// The raw corners, in pixels, after min/max ordering and any client conversion.
        /// </summary>
        public Point poiLUCrd { get; set; }
        public Point poiRBCrd { get; set; }
        /// <summary>
        /// Outer pixel edges of the covered tiles; the right-bottom edge lies one full tile past
        /// the right-bottom tile's origin.
        /// </summary>
        public Point poiLUEdgeCrd { get; set; }
        public Point poiRBEdgeCrd { get; set; }
        public Point poiLUTile { get; set; }
        public Point poiRBTile { get; set; }
        /// <summary>
        /// sizSize is in pixels between the edges, so it is always a whole multiple of the chip
        /// width; sizSizeTile is the same extent counted in tiles.
        /// </summary>
        public Size sizSize { get; set; }
        public Size sizSizeTile { get; set; }
        public RectAngle() { }
        /// <summary>
        /// With no form the points are used as they are; with a form they are treated as screen
        /// points and converted into that form's client area.
        /// </summary>
        public RectAngle(Point i_poiStartCrd,Point i_poiEndCrd, Form i_frmForm = null)
        {
            if (i_frmForm == null)
            {
                // Start and end may be given in any order, e.g. a drag from (70,50) to (40,10)
                // gives left-up (40,10) and right-bottom (70,50).
                setPoiLUCrd(new Point(Math.Min(i_poiStartCrd.X, i_poiEndCrd.X), Math.Min(i_poiStartCrd.Y, i_poiEndCrd.Y)));
                setPoiRBCrd(new Point(Math.Max(i_poiStartCrd.X, i_poiEndCrd.X), Math.Max(i_poiStartCrd.Y, i_poiEndCrd.Y)));
            }
            else
            {
                setPoiLUCrd(i_frmForm.PointToClient(new Point(Math.Min(i_poiStartCrd.X, i_poiEndCrd.X), Math.Min(i_poiStartCrd.Y, i_poiEndCrd.Y))));
                setPoiRBCrd(i_frmForm.PointToClient(new Point(Math.Max(i_poiStartCrd.X, i_poiEndCrd.X), Math.Max(i_poiStartCrd.Y, i_poiEndCrd.Y))));
            }
            // Size must be computed after both setters have run, since it reads both edges; with
            // chip 32, corners (40,10) and (70,50) give tiles (1,0) and (2,1), edges (32,0) and
            // (96,64), and a size of 64x64.
            sizSize = new Size(poiRBEdgeCrd.X - poiLUEdgeCrd.X, poiRBEdgeCrd.Y - poiLUEdgeCrd.Y);
            // Exact division, because the edge span is a multiple of the chip width; the example
            // above gives 2x2 tiles.
            sizSizeTile = new Size(sizSize.Width / Program.sysSystem.intChipWidth, sizSize.Height / Program.sysSystem.intChipWidth);
        }
        /// <summary>
        /// Here the flag works the other way round: true keeps the points as given, and false
        /// converts them into the tab page's client coordinates.
        /// </summary>
        public RectAngle(Point i_poiStartCrd, Point i_poiEndCrd,TabPage i_tbpPage, bool i_bolUnOffsetFlg = false)
        {
            if (i_bolUnOffsetFlg)
            {
                setPoiLUCrd(new Point(Math.Min(i_poiStartCrd.X, i_poiEndCrd.X), Math.Min(i_poiStartCrd.Y, i_poiEndCrd.Y)));
                setPoiRBCrd(new Point(Math.Max(i_poiStartCrd.X, i_poiEndCrd.X), Math.Max(i_poiStartCrd.Y, i_poiEndCrd.Y)));
            }
            else
            {
                setPoiLUCrd(i_tbpPage.PointToClient(new Point(Math.Min(i_poiStartCrd.X, i_poiEndCrd.X), Math.Min(i_poiStartCrd.Y, i_poiEndCrd.Y))));
                setPoiRBCrd(i_tbpPage.PointToClient(new Point(Math.Max(i_poiStartCrd.X, i_poiEndCrd.X), Math.Max(i_poiStartCrd.Y, i_poiEndCrd.Y))));
            }
            sizSize = new Size(poiRBEdgeCrd.X - poiLUEdgeCrd.X, poiRBEdgeCrd.Y - poiLUEdgeCrd.Y);
            sizSizeTile = new Size(sizSize.Width / Program.sysSystem.intChipWidth, sizSize.Height / Program.sysSystem.intChipWidth);
        }
        /// <summary>
        /// The order matters: the tile is derived from the new corner, and the edge is derived from
        /// that tile.
        /// </summary>
        protected void setPoiLUCrd(Point i_poiLUCrd)
        {
            poiLUCrd = i_poiLUCrd;
            setPoiLUTile(poiLUCrd);
            setPoiLUEdgeCrd(poiLUTile);
        }
        protected void setPoiRBCrd(Point i_poiRBCrd)
        {
            poiRBCrd = i_poiRBCrd;
            setPoiRBTile(poiRBCrd);
            setPoiRBEdgeCrd(poiRBTile);
        }
        private void setPoiLUEdgeCrd(Point i_poiLUTile)
        {
            poiLUEdgeCrd = new Point(i_poiLUTile.X * Program.sysSystem.intChipWidth, i_poiLUTile.Y * Program.sysSystem.intChipWidth);
        }
        /// <summary>
        /// Adds one tile so the right-bottom tile is fully enclosed, e.g. tile 2 with chip 32 gives
        /// edge 96.
        /// </summary>
        private void setPoiRBEdgeCrd(Point i_poiRBTile)
        {
            poiRBEdgeCrd = new Point((i_poiRBTile.X + 1) * Program.sysSystem.intChipWidth, (i_poiRBTile.Y + 1) * Program.sysSystem.intChipWidth);
        }
        /// <summary>
        /// Integer division truncates toward zero, so a negative coordinate gets one subtracted to
        /// land left of or above tile 0; e.g. X = -5 with chip 32 gives 0 - 1 = -1.
        /// </summary>
        private void setPoiLUTile(Point i_poiLUCrd)
        {
            poiLUTile = new Point((0 <= i_poiLUCrd.X ? i_poiLUCrd.X / Program.sysSystem.intChipWidth : i_poiLUCrd.X / Program.sysSystem.intChipWidth - 1)
                ,(0 <= i_poiLUCrd.Y ? i_poiLUCrd.Y / Program.sysSystem.intChipWidth : i_poiLUCrd.Y / Program.sysSystem.intChipWidth - 1));
        }
        private void setPoiRBTile(Point i_poiRBCrd)
        {
            poiRBTile = new Point((0 <= i_poiRBCrd.X ? i_poiRBCrd.X / Program.sysSystem.intChipWidth : i_poiRBCrd.X / Program.sysSystem.intChipWidth - 1)
                ,(0 <= i_poiRBCrd.Y ? i_poiRBCrd.Y / Program.sysSystem.intChipWidth : i_poiRBCrd.Y / Program.sysSystem.intChipWidth - 1));
        }

        /// <summary>
        /// Outlines the tile-snapped area, not the raw corners.
        /// </summary>
        public static void drawRectAngle( Graphics i_graMapChips, Pen i_Pen,RectAngle i_rcARectAngle)
        {
            i_graMapChips.DrawRectangle(i_Pen, i_rcARectAngle.poiLUEdgeCrd.X, i_rcARectAngle.poiLUEdgeCrd.Y, i_rcARectAngle.sizSize.Width, i_rcARectAngle.sizSize.Height);

        }
        public Rectangle ToRectangle()
        {
            return new Rectangle(poiLUEdgeCrd.X, poiLUEdgeCrd.Y, sizSize.Width, sizSize.Height);
        }
        /// <summary>
        /// Uses the last tile's origin as the end point, so the right-bottom edge comes back to the
        /// rectangle's far side; e.g. (32,0,64,64) with chip 32 gives end (64,32), tile (2,1) and
        /// edge (96,64). When a form is passed, the points are converted to client coordinates
        /// first.
        /// </summary>
        public static RectAngle ToRectAngle(Rectangle i_rcaRectAngle, Form frmForm = null)
        {
            return new RectAngle(i_rcaRectAngle.Location, new Point(i_rcaRectAngle.Location.X + i_rcaRectAngle.Width - Program.sysSystem.intChipWidth, i_rcaRectAngle.Location.Y + i_rcaRectAngle.Height - Program.sysSystem.intChipWidth),frmForm);
        }
        /// <summary>
        /// Inclusive on all four edges; InPointEX below is the strict variant, so a point exactly
        /// on an edge is outside.
        /// </summary>
        public bool InPoint(Point i_poiPoint)
        {
            return ((poiLUEdgeCrd.X <= i_poiPoint.X) & (i_poiPoint.X <= poiRBEdgeCrd.X) & (poiLUEdgeCrd.Y <= i_poiPoint.Y) & (i_poiPoint.Y <= poiRBEdgeCrd.Y));
        }
        /// <summary>
        /// Tests against the raw corners instead of the snapped edges.
        /// </summary>
        public bool InPointStandard(Point i_poiPoint)
        {
            return ((poiLUCrd.X <= i_poiPoint.X) & (i_poiPoint.X <= poiRBCrd.X) & (poiLUCrd.Y <= i_poiPoint.Y) & (i_poiPoint.Y <= poiRBCrd.Y));
        }
        public bool InPointEX(Point i_poiPoint)
        {
            return ((poiLUEdgeCrd.X < i_poiPoint.X) & (i_poiPoint.X < poiRBEdgeCrd.X) & (poiLUEdgeCrd.Y < i_poiPoint.Y) & (i_poiPoint.Y < poiRBEdgeCrd.Y));

        }
        /// <summary>
        /// Tests corners of each rectangle inside the other, in both directions, to cover one
        /// rectangle enclosing the other; then the edges, for equal rectangles and for two that
        /// cross without holding a corner. Adjacent tiles, touching at an edge, do not overlap.
        /// </summary>
        public bool Overlap(RectAngle i_rcARectAngle)
        {
            if (InPointEX(i_rcARectAngle.poiLUEdgeCrd) | InPointEX(i_rcARectAngle.poiRBEdgeCrd) |
                InPointEX(new Point(i_rcARectAngle.poiLUEdgeCrd.X, i_rcARectAngle.poiRBEdgeCrd.Y)) |
                InPointEX(new Point(i_rcARectAngle.poiRBEdgeCrd.X, i_rcARectAngle.poiLUEdgeCrd.Y))) return true;
            else if(i_rcARectAngle.InPointEX(poiLUEdgeCrd) | i_rcARectAngle.InPointEX(poiRBEdgeCrd) |
                i_rcARectAngle.InPointEX(new Point(poiLUEdgeCrd.X, poiRBEdgeCrd.Y)) |
                i_rcARectAngle.InPointEX(new Point(poiRBEdgeCrd.X, poiLUEdgeCrd.Y))) return true;
            else return poiLUEdgeCrd.X < i_rcARectAngle.poiRBEdgeCrd.X & i_rcARectAngle.poiLUEdgeCrd.X < poiRBEdgeCrd.X &
                poiLUEdgeCrd.Y < i_rcARectAngle.poiRBEdgeCrd.Y & i_rcARectAngle.poiLUEdgeCrd.Y < poiRBEdgeCrd.Y;
        }
        /// <summary>
        /// True when all four snapped corners of the argument lie within this rectangle, edges
        /// included, so an equal rectangle counts as inside.
        /// </summary>
        public bool InRectAngle(RectAngle i_rcARectAngle)
        {
            if (InPoint(i_rcARectAngle.poiLUEdgeCrd) & InPoint(i_rcARectAngle.poiRBEdgeCrd) &
                InPoint(new Point(i_rcARectAngle.poiLUEdgeCrd.X, i_rcARectAngle.poiRBEdgeCrd.Y)) &
                InPoint(new Point(i_rcARectAngle.poiRBEdgeCrd.X, i_rcARectAngle.poiLUEdgeCrd.Y)))
                return true;
            else return false;
        }
    }
}

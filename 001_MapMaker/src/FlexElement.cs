/*
 * Models a rectangle anchored at a top-left pixel point and derives its tile indices and half-tile
 * edge coordinates from Program.sysSystem.intChipWidth. The constructors convert the given point
 * into client coordinates when a form or tab page is given, then setPoiLUCrd fills every point in
 * one pass, and the size is taken from the two edge points. The static helpers draw a RectAngle's
 * edge box and build a RectAngle from a Rectangle; ToRectangle and InPoint both work on the edge
 * points, not the raw pixel points.
 */
using System.Drawing;
using System.Security.Policy;
using System.Windows.Forms;

namespace MapMaker
{
    /// <summary>
    /// 左上始まりの矩形を扱うクラスです
    /// </summary>
    public class FlexElement
    {
        /// <summary>
        /// 左上座標
        /// </summary>
        public Point poiLUCrd { get; set; }
        /// <summary>
        /// 右下座標
        /// </summary>
        public Point poiRBCrd { get; set; }

        /// <summary>
        /// 左上座標が属する外側のタイル
        /// </summary>
        public Point poiLUEdgeCrd { get; set; }
        /// <summary>
        /// 右下座標が属する外側のタイル
        /// </summary>
        public Point poiRBEdgeCrd { get; set; }

        /// <summary>
        /// 左上座標が属するタイル
        /// </summary>
        public Point poiLUTile { get; set; }
        /// <summary>
        /// 右下座標が属するタイル
        /// </summary>
        public Point poiRBTile { get; set; }

        /// <summary>
        /// 矩形で扱うサイズを決めるやつ
        /// </summary>
        public Size sizSize { get; set; }

        /// <summary>
        /// Leaves every point at (0, 0) and the size empty.
        /// </summary>
        public FlexElement()
        {

        }

        /// <summary>
        /// 左上座標を指定して、扱う座標を決める
        /// </summary>
        /// <param name="i_poiStartCrd"></param>
        public FlexElement(Point i_poiStartCrd, Form i_frmForm = null)
        {
            // Without a form the point is used as given; with one it is converted from screen to
            // that form's client coordinates.
            if (i_frmForm == null)
            {
                setPoiLUCrd(new Point(i_poiStartCrd.X, i_poiStartCrd.Y));
            }
            else
            {
                setPoiLUCrd(i_frmForm.PointToClient(new Point(i_poiStartCrd.X, i_poiStartCrd.Y)));
            }

            // The right-bottom edge is always half a chip beyond the left-top edge here, so the
            // size is (w/2, w/2), e.g. (16, 16) for a chip width of 32.
            this.sizSize = new Size(this.poiRBEdgeCrd.X - this.poiLUEdgeCrd.X, this.poiRBEdgeCrd.Y - this.poiLUEdgeCrd.Y);
        }

        public FlexElement(Point i_poiStartCrd, TabPage i_tbpPage)
        {
            // Same as above, but client coordinates are those of the tab page.
            setPoiLUCrd(i_tbpPage.PointToClient(new Point(i_poiStartCrd.X, i_poiStartCrd.Y)));

            this.sizSize = new Size(this.poiRBEdgeCrd.X - this.poiLUEdgeCrd.X, this.poiRBEdgeCrd.Y - this.poiLUEdgeCrd.Y);
        }

        //左上座標をセットするとともに、他の項目も自動で計算してセットするメソッド
        protected void setPoiLUCrd(Point i_poiLUCrd)
        {
            this.poiLUCrd = i_poiLUCrd;
            // The tile must be set before the edge, because setPoiLUEdgeCrd reads poiLUTile.
            setPoiLUTile(this.poiLUCrd);
            setPoiLUEdgeCrd(this.poiLUTile);

            // The right-bottom point starts equal to the left-top one, and its edge uses
            // poiRBTile, already set by setPoiLUTile.
            this.poiRBCrd = i_poiLUCrd;
            setPoiRBEdgeCrd(this.poiRBTile);
        }

        //左上座標とタイルから左上が属する外側のタイルの座標を出すメソッド
        private void setPoiLUEdgeCrd(Point i_poiLUTile)
        {
            // Snaps down to a multiple of half a chip: with chip width 32 and x = 50, the tile is
            // 1, 50/16 = 3 is odd, so the edge is 32 + 16 = 48; for y = 70, 70/16 = 4 is even,
            // giving 2*32 = 64.
            this.poiLUEdgeCrd = new Point(
                i_poiLUTile.X * Program.sysSystem.intChipWidth + this.poiLUCrd.X / (Program.sysSystem.intChipWidth / 2) % 2 * Program.sysSystem.intChipWidth / 2,
                i_poiLUTile.Y * Program.sysSystem.intChipWidth + this.poiLUCrd.Y / (Program.sysSystem.intChipWidth / 2) % 2 * Program.sysSystem.intChipWidth / 2);
        }

        private void setPoiRBEdgeCrd(Point i_poiRBTile)
        {
            // Same snapping as the left-top edge plus half a chip, still read from poiLUCrd; for x
            // = 50 with width 32 this gives 64.
            this.poiRBEdgeCrd = new Point(
                i_poiRBTile.X * Program.sysSystem.intChipWidth + this.poiLUCrd.X / (Program.sysSystem.intChipWidth / 2) % 2 * Program.sysSystem.intChipWidth / 2 + Program.sysSystem.intChipWidth / 2,
                i_poiRBTile.Y * Program.sysSystem.intChipWidth + this.poiLUCrd.Y / (Program.sysSystem.intChipWidth / 2) % 2 * Program.sysSystem.intChipWidth / 2 + Program.sysSystem.intChipWidth / 2);
        }

        private void setPoiLUTile(Point i_poiLUCrd)
        {
            // Integer division: x = 50 with width 32 is tile 1, and a point at x = -10 still gives
            // tile 0 because C# division truncates toward zero.
            this.poiLUTile = new Point(i_poiLUCrd.X / Program.sysSystem.intChipWidth, i_poiLUCrd.Y / Program.sysSystem.intChipWidth);
            this.poiRBTile = new Point(i_poiLUCrd.X / Program.sysSystem.intChipWidth, i_poiLUCrd.Y / Program.sysSystem.intChipWidth);
        }

        /// <summary>
        /// 四角の矩形を描写するメソッド
        /// </summary>
        /// <param name="i_graMapChips"></param>
        /// <param name="i_Pen"></param>
        /// <param name="i_rcaRectAngle"></param>
        public static void drawRectAngle(Graphics i_graMapChips, Pen i_Pen, RectAngle i_rcaRectAngle)
        {
            // Draws from the rectangle's left-top edge with its stored size, so the frame covers
            // the snapped cells rather than the raw mouse points.
            i_graMapChips.DrawRectangle(i_Pen, i_rcaRectAngle.poiLUEdgeCrd.X, i_rcaRectAngle.poiLUEdgeCrd.Y, i_rcaRectAngle.sizSize.Width, i_rcaRectAngle.sizSize.Height);
        }

        /// <summary>
        /// Rectangleに変換するメソッド
        /// </summary>
        /// <returns>変換したRectangle</returns>
        public Rectangle ToRectangle()
        {
            // Uses the snapped edge point, not poiLUCrd, as the location.
            return new Rectangle(this.poiLUEdgeCrd.X, this.poiLUEdgeCrd.Y, this.sizSize.Width, this.sizSize.Height);
        }

        /// <summary>
        /// Rectangleクラスの値からRectAngleを生成するメソッド、フォームを指定すると、そのフォームから見た場所になる
        /// </summary>
        /// <param name="i_rcaRectAngle">変換元</param>
        /// <param name="frmForm">初期フォームを変更する場合は、ユーザーの気持ちを込めて指定しよう？</param>
        /// <returns></returns>
        public static RectAngle ToRectAngle(Rectangle i_rcaRectAngle, Form frmForm = null)
        {
            // The right-bottom point is pulled back by half a chip so it lies inside the last half
            // cell: Rectangle(32, 64, 64, 32) with width 32 gives (80, 80).
            return new RectAngle(i_rcaRectAngle.Location, new Point(i_rcaRectAngle.Location.X + i_rcaRectAngle.Width - Program.sysSystem.intChipWidth / 2, i_rcaRectAngle.Location.Y + i_rcaRectAngle.Height - Program.sysSystem.intChipWidth / 2), frmForm);
        }

        /// <summary>
        /// 引数に指定したポイントが、コピー先のマップチップの線を含んだ四角に入っているか確認する
        /// </summary>
        /// <param name="i_poiPoint"></param>
        /// <returns></returns>
        public bool InPoint(Point i_poiPoint)
        {
            // Both ends are inclusive, so a point exactly on the right-bottom edge counts as
            // inside; the non-short-circuit & evaluates all four comparisons.
            return (poiLUEdgeCrd.X <= i_poiPoint.X & i_poiPoint.X <= poiRBEdgeCrd.X & (poiLUEdgeCrd.Y <= i_poiPoint.Y & i_poiPoint.Y <= poiRBEdgeCrd.Y));
        }
    }
}

/*
 * A map rectangle plus rcADrawDisable, a region around its start point sized from the chip
 * palette's selected tab. The two-point constructor picks a drawing size from that tab and expands
 * it around the start point. The cursor constructor only builds a degenerate rectangle at one
 * point.
 */
using System.Drawing;

namespace MapMaker
{
    /// <summary>
    /// 追加エリアを扱うクラス
    /// </summary>
    public class DrawArea : RectAngle
    {
        /// <summary>
        /// Left null by the cursor constructor; set by the two-point constructor or by a subclass
        /// such as DeleteArea.
        /// </summary>
        public RectAngle rcADrawDisable;

        public DrawArea(Point i_poiStartCrd, Point i_poiEndCrd, frmMapMain i_frmMapMainInstance) : base(i_poiStartCrd, i_poiEndCrd)
        {
            var sizDrawSize = new Size();

            // A null cbxFlexTileFlg selects the rcARedZone size; when present, checked forces one
            // chip and unchecked also uses rcARedZone.
            if (((MyTabPage)i_frmMapMainInstance.frmMapChipsInstance.tbcTabs.SelectedTab).cbxFlexTileFlg == null)
            {
                sizDrawSize = (((MyTabPage)i_frmMapMainInstance.frmMapChipsInstance.tbcTabs.SelectedTab).pnlChild.picChild.rcARedZone.sizSize);
            }
            else
            {
                if (((MyTabPage)i_frmMapMainInstance.frmMapChipsInstance.tbcTabs.SelectedTab).cbxFlexTileFlg.Checked)
                {
                    sizDrawSize = (new Size(Program.sysSystem.intChipWidth, Program.sysSystem.intChipWidth));
                }
                else
                {
                    sizDrawSize = (((MyTabPage)i_frmMapMainInstance.frmMapChipsInstance.tbcTabs.SelectedTab).pnlChild.picChild.rcARedZone.sizSize);
                }
            }
            // Each corner sits one size minus one chip from the start point; chip 32 and size
            // 96x64 at (320,160) give (256,128)-(384,192).
            this.rcADrawDisable = new RectAngle(new Point(i_poiStartCrd.X - sizDrawSize.Width + Program.sysSystem.intChipWidth, i_poiStartCrd.Y - sizDrawSize.Height + Program.sysSystem.intChipWidth),
                                                new Point(i_poiStartCrd.X + sizDrawSize.Width - Program.sysSystem.intChipWidth, i_poiStartCrd.Y + sizDrawSize.Height - Program.sysSystem.intChipWidth));
        }

        /// <summary>
        /// カーソル用
        /// </summary>
        /// <param name="i_poiCursorCrd">カーソル座標</param>
        /// <param name="i_frmMapMainInstance">インスタンス</param>
        public DrawArea(Point i_poiCursorCrd, frmMapMain i_frmMapMainInstance) : base(i_poiCursorCrd, i_poiCursorCrd)
        {
        }
    }
}

/*
 * A one-chip delete cursor that fills in the disabled rectangle itself, because the base cursor
 * constructor leaves it unset.
 */
using System.Drawing;

namespace MapMaker
{
    /// <summary>
    /// 削除エリアを扱うクラス
    /// </summary>
    class DeleteArea : DrawArea
    {
        // 描画不可エリアの定義
        public DeleteArea(Point i_poiCursorCrd, frmMapMain i_frmMapMainInstance) : base(i_poiCursorCrd, i_frmMapMainInstance)
        {
            Size sizDrawSize = new Size(Program.sysSystem.intChipWidth, Program.sysSystem.intChipWidth);

            // With the size equal to one chip, both corners reduce to the cursor point, giving a
            // zero-extent rectangle; a cursor at (64,32) yields (64,32)-(64,32).
            this.rcADrawDisable = new RectAngle(new Point(i_poiCursorCrd.X - sizDrawSize.Width + Program.sysSystem.intChipWidth, i_poiCursorCrd.Y - sizDrawSize.Height + Program.sysSystem.intChipWidth),
                                                new Point(i_poiCursorCrd.X + sizDrawSize.Width - Program.sysSystem.intChipWidth, i_poiCursorCrd.Y + sizDrawSize.Height - Program.sysSystem.intChipWidth));
        }
    }
}

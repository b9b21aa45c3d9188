/*
 * Turns mouse input on the map form into a rectangular tile selection and applies edits to that
 * area. MouseDown anchors a selection at the click, MouseMove stretches it from that anchor and
 * clamps it to the map, auto-scrolling on a timer while the cursor is outside the panel, and
 * MouseUp ends the drag. The row and column insert and delete methods rebuild each layer of both
 * mapMap and mapWholeMap around the selection's tile span, then resize the picture, recreate the
 * work layer, reassign the active layer and redraw. Fill and Paste stamp the chip tab's selected
 * area (rcARedZone) into the active layer, and Copy creates the tab they can read from. The timer
 * and its running flag are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;

namespace MapMaker
{
    public class SelectController
    {
        // ********************************
        // *			フィールド			*
        // ********************************
        /// <summary>
        /// マップのフォーム
        /// </summary>
        private frmMapMain frmForm { get; set; }
        /// <summary>
        /// 選択範囲
        /// </summary>
        public RectAngle rcASelectedArea { get; set; }
        /// <summary>
        /// クリック時のマウスポインタ位置（pic座標系）
        /// </summary>
        private Point poiSelectMouseDown { get; set; }
        // 任意の間隔ごとに作業を行います
        public static System.Timers.Timer timMyTimer = new System.Timers.Timer();
        // 作業中かどうか
        public static bool bolTimerAriving = false;
        /// <summary>
        /// 選択中フラグ
        /// </summary>
        private bool bolSelectingFlg { get; set; } = false;
        // ********************************
        // *			コンストラクタ		*
        // ********************************
        public SelectController(frmMapMain i_frmForm)
        {
            frmForm = i_frmForm;
            // Starts at the same origin rectangle that KeepSelectionInField resets to, so the edit
            // methods have a selection to read before any click.
            rcASelectedArea = new RectAngle(new Point(0, 0), new Point(0, 0), null);
        }
        // -----------------------------------------------------------------------------------------------

        // -----------------------------------------------------------------------------------------------
        // マウスがクリックされたときの処理
        public void MouseDown()
        {
            // 左クリックされた場合
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                // 選択モード開始
                bolSelectingFlg = true;
                // 選択範囲初期化
                rcASelectedArea = new RectAngle(frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)), frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)), null);
                // クリック位置保存
                poiSelectMouseDown = frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position));
            }
            // Redraws on every press, including non-left ones, which leave the selection
            // unchanged.
            frmForm.DrawMap();

            // rcARedZoneと選択範囲のサイズを比べる
            Size rzSize = ((MyTabPage)Program.sysSystem.frmMapMainInstance.frmMapChipsInstance
                .tbcTabs.SelectedTab).pnlChild.picChild.rcARedZone.sizSizeTile;
            // The fill menu item is enabled only when the selection is at least as large as the
            // chip area on both axes, because Fill places only whole copies of that area. For
            // example, a 2x2 chip area and a 3x1 selection fail on height (1 < 2), so the item is
            // disabled.
            if (rzSize.Width <= rcASelectedArea.sizSizeTile.Width && rzSize.Height <= rcASelectedArea.sizSizeTile.Height)
            frmForm.塗りつぶしToolStripMenuItem.Enabled = true;
            else frmForm.塗りつぶしToolStripMenuItem.Enabled=false;

        }
        // -----------------------------------------------------------------------------------------------
        // マウスが移動されたときの処理
        public void MouseMove()
        {
            // 選択モードなら
            if (bolSelectingFlg == true)
            {
                // The anchor saved on MouseDown stays fixed, and only the opposite corner follows
                // the cursor, so the drag can go in any direction from the click.
                rcASelectedArea = new RectAngle(poiSelectMouseDown, frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)), null);
                // 座標補正
                if (rcASelectedArea.poiLUTile.X < 0) rcASelectedArea = new RectAngle(new Point(0, rcASelectedArea.poiLUCrd.Y), rcASelectedArea.poiRBCrd, null);
                // The clamps test tile coordinates but rebuild the rectangle from pixel
                // coordinates, and each clamp reads the rectangle the previous one produced. The
                // right edge is set to the pixel origin of the last column: with a 20-wide map and
                // 32-pixel chips, X becomes 19 * 32 = 608.
                if (frmForm.mapMap.sizSize.Width <= rcASelectedArea.poiRBTile.X) rcASelectedArea = new RectAngle(rcASelectedArea.poiLUCrd, new Point((frmForm.mapMap.sizSize.Width - 1) * Program.sysSystem.intChipWidth, rcASelectedArea.poiRBCrd.Y), null);
                if (rcASelectedArea.poiLUTile.Y < 0) rcASelectedArea = new RectAngle(new Point(rcASelectedArea.poiLUCrd.X, 0), rcASelectedArea.poiRBCrd, null);
                // The bottom clamp also multiplies by intChipWidth, so a row is treated as being
                // as tall as a chip is wide, the same as in the picture size below.
                if (frmForm.mapMap.sizSize.Height <= rcASelectedArea.poiRBTile.Y) rcASelectedArea = new RectAngle(rcASelectedArea.poiLUCrd, new Point(rcASelectedArea.poiRBCrd.X, (frmForm.mapMap.sizSize.Height - 1) * Program.sysSystem.intChipWidth), null);
                // はみ出た場合
                if (frmForm.PointToClient(Cursor.Position).X < 0 || frmForm.pnlMapMain.ClientSize.Width < frmForm.PointToClient(Cursor.Position).X || frmForm.PointToClient(Cursor.Position).Y < 0 || frmForm.pnlMapMain.ClientSize.Height < frmForm.PointToClient(Cursor.Position).Y)
                {
                    // 0.5秒ごとにTimerProc05_ExtendWidthHeightを呼び出す
                    if (bolTimerAriving == false)
                    {
                        // Scrolls one step at once, then every 500 ms. The flag stops each later
                        // move outside the panel from starting another timer.
                        TimerProc05_ExtendWidthHeight();
                        // A fresh timer replaces the old one. The flag only becomes false again
                        // after a Stop, so the replaced timer is no longer running.
                        timMyTimer = new System.Timers.Timer(500);
                        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the
                        // scroll is marshalled onto the form's UI thread with Invoke before it
                        // touches any control.
                        timMyTimer.Elapsed += (timersender, timere) => frmForm.Invoke(new Action(TimerProc05_ExtendWidthHeight));
                        timMyTimer.Start();
                        bolTimerAriving = true;
                    }
                    // Redraws on each move while outside, so the clamped selection keeps following
                    // the cursor as the view scrolls.
                    frmForm.DrawMap();
                }
                else
                {
                    // Back inside the panel, auto-scroll stops, and the next exit starts a new
                    // timer.
                    frmForm.DrawMap();
                    timMyTimer.Stop();
                    bolTimerAriving = false;

                    // rcARedZoneと選択範囲のサイズを比べる
                    Size rzSize = ((MyTabPage)Program.sysSystem.frmMapMainInstance.frmMapChipsInstance
                        .tbcTabs.SelectedTab).pnlChild.picChild.rcARedZone.sizSizeTile;
                    // Same size check as on MouseDown. It is refreshed only while the cursor is
                    // inside the panel, not during auto-scroll.
                    if (rzSize.Width <= rcASelectedArea.sizSizeTile.Width && rzSize.Height <= rcASelectedArea.sizSizeTile.Height)
                        frmForm.塗りつぶしToolStripMenuItem.Enabled = true;
                    else frmForm.塗りつぶしToolStripMenuItem.Enabled = false;
                }
            }
        }
        // ------------------------------------------------------------------------------------------------
        // 今の選択範囲からはみ出ているよ！という表現をしている最中に呼び出される。
        // マウスがはみ出た方向にスクロールする。
        private void TimerProc05_ExtendWidthHeight()
        {
            // AutoScrollPosition reads back negative offsets but is set with positive ones, hence
            // the negations. Each check moves one chip width toward the side the cursor left. For
            // example, a view scrolled to 320 with 32-pixel chips reads -320, and is set to 320 -
            // 32 = 288. Each check reads the position the previous one set, so a diagonal exit
            // scrolls both axes in one tick.
            if (frmForm.PointToClient(Cursor.Position).X < 0) frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X - Program.sysSystem.intChipWidth, -frmForm.pnlMapMain.AutoScrollPosition.Y);
            if (frmForm.pnlMapMain.ClientSize.Width < frmForm.PointToClient(Cursor.Position).X) frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X + Program.sysSystem.intChipWidth, -frmForm.pnlMapMain.AutoScrollPosition.Y);
            if (frmForm.PointToClient(Cursor.Position).Y < 0) frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y - Program.sysSystem.intChipWidth);
            if (frmForm.pnlMapMain.ClientSize.Height < frmForm.PointToClient(Cursor.Position).Y) frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y + Program.sysSystem.intChipWidth);
            // Read back after all four sets, so the form's own positive copy of the scroll offset
            // matches the position the panel actually took.
            frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
        }
        // -----------------------------------------------------------------------------------------------
        // マウスがクリック解除されたときの処理
        public void MouseUp()
        {
            // Only a drag that began with a left press is ended here. Stopping the timer keeps
            // auto-scroll from continuing after release.
            if (bolSelectingFlg == true)
            {
                bolSelectingFlg = false;
                timMyTimer.Stop();
                bolTimerAriving = false;
            }
        }
        // -----------------------------------------------------------------------------------------------
        // 行挿入処理
        public void InsertRow()
        {
            // mapMap and mapWholeMap are rebuilt with the same layer index i, so mapWholeMap needs
            // at least as many layers as mapMap.
            for(int i=0;i<frmForm.mapMap.lyrLayers.Count;i++)
            {
                // The new layer is taller by the selection's height in tiles; the width is
                // unchanged.
                Layer lyrMap = new Layer(new Size(frmForm.mapMap.sizSize.Width, frmForm.mapMap.sizSize.Height + rcASelectedArea.sizSizeTile.Height));
                // Rows below the selection move down by the selection height, filled from the
                // bottom up. For example, with 10 rows and selected rows 3..4 (height 2), new rows
                // 11..5 take old rows 9..3.
                for (int j = frmForm.mapMap.sizSize.Height + rcASelectedArea.sizSizeTile.Height - 1; rcASelectedArea.poiRBTile.Y < j; j--)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Width; k++)
                        lyrMap.celCells[k, j] = frmForm.mapMap.lyrLayers[i].celCells[k, j - rcASelectedArea.sizSizeTile.Height];
                }
                // The selected rows, 4 and 3 in that example, get new empty cells. The selection's
                // old content is now below them.
                for (int j = rcASelectedArea.poiRBTile.Y; rcASelectedArea.poiLUTile.Y <= j; j--)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Width; k++)
                        lyrMap.celCells[k, j] = new Cell();
                }
                // Rows above the selection, 2..0 in that example, keep their index.
                for (int j = rcASelectedArea.poiLUTile.Y - 1; 0 <= j; j--)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Width; k++)
                        lyrMap.celCells[k, j] = frmForm.mapMap.lyrLayers[i].celCells[k, j];
                }
                // Replaces the layer object in the list. Any earlier reference to the old layer,
                // such as lyrActive, now points at a detached layer.
                frmForm.mapMap.lyrLayers[i] = lyrMap;

                // Same three passes for mapWholeMap, using that map's own width and height.
                Layer lyrWholeMap = new Layer(new Size(frmForm.mapWholeMap.sizSize.Width, frmForm.mapWholeMap.sizSize.Height + rcASelectedArea.sizSizeTile.Height));
                for (int j = frmForm.mapWholeMap.sizSize.Height + rcASelectedArea.sizSizeTile.Height - 1; rcASelectedArea.poiRBTile.Y < j; j--)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Width; k++)
                        lyrWholeMap.celCells[k, j] = frmForm.mapWholeMap.lyrLayers[i].celCells[k, j - rcASelectedArea.sizSizeTile.Height];
                }
                for (int j = rcASelectedArea.poiRBTile.Y; rcASelectedArea.poiLUTile.Y <= j; j--)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Width; k++)
                        lyrWholeMap.celCells[k, j] = new Cell();
                }
                for (int j = rcASelectedArea.poiLUTile.Y - 1; 0 <= j; j--)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Width; k++)
                        lyrWholeMap.celCells[k, j] = frmForm.mapWholeMap.lyrLayers[i].celCells[k, j];
                }
                frmForm.mapWholeMap.lyrLayers[i] = lyrWholeMap;
            }
            // Sizes change only after the loop, because every layer's copy above reads the old
            // height; updating them inside the loop would shift later layers wrongly.
            frmForm.mapMap.sizSize = new Size(frmForm.mapMap.sizSize.Width, frmForm.mapMap.sizSize.Height + rcASelectedArea.sizSizeTile.Height);
            frmForm.mapWholeMap.sizSize = new Size(frmForm.mapWholeMap.sizSize.Width, frmForm.mapWholeMap.sizSize.Height + rcASelectedArea.sizSizeTile.Height);
            // Pixel size of the picture, with intChipWidth used for both axes.
            frmForm.picMapMain.Size = new Size(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth);
            // The work layer is recreated empty at the new size rather than resized, so its
            // contents are discarded.
            frmForm.mapMap.lyrWork = new Layer(frmForm.mapMap.sizSize);
            // lyrActive still referred to a replaced layer. It is reset to the layer for the
            // largest checked clbLayers item under Max, mapped to an index by
            // getClbLayersIndexFromKey.
            frmForm.lyrActive = frmForm.mapMap.lyrLayers[frmForm.getClbLayersIndexFromKey(frmForm.clbLayers.CheckedItems.Cast<KeyValuePair>().Max().Key)];
            frmForm.DrawMap();
        }
        // -----------------------------------------------------------------------------------------------
        // Col挿入処理
        public void InsertCol()
        {
            for (int i = 0; i < frmForm.mapMap.lyrLayers.Count; i++)
            {
                // The new layer is wider by the selection's width in tiles. Here j walks columns
                // (the first index) and k walks rows.
                Layer lyrMap = new Layer(new Size(frmForm.mapMap.sizSize.Width + rcASelectedArea.sizSizeTile.Width, frmForm.mapMap.sizSize.Height));
                // Columns right of the selection move right by its width. For example, with 8
                // columns and selected column 2 (width 1), new columns 8..3 take old columns 7..2.
                for (int j = frmForm.mapMap.sizSize.Width + rcASelectedArea.sizSizeTile.Width - 1; rcASelectedArea.poiRBTile.X < j; j--)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Height; k++)
                        lyrMap.celCells[j, k] = frmForm.mapMap.lyrLayers[i].celCells[j - rcASelectedArea.sizSizeTile.Width, k];
                }
                // The selected columns become empty, and columns left of them keep their index.
                for (int j = rcASelectedArea.poiRBTile.X; rcASelectedArea.poiLUTile.X <= j; j--)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Height; k++)
                        lyrMap.celCells[j, k] = new Cell();
                }
                for (int j = rcASelectedArea.poiLUTile.X - 1; 0 <= j; j--)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Height; k++)
                        lyrMap.celCells[j, k] = frmForm.mapMap.lyrLayers[i].celCells[j, k];
                }
                frmForm.mapMap.lyrLayers[i] = lyrMap;


                // Same passes for mapWholeMap, using its own height for the rows.
                Layer lyrWholeMap = new Layer(new Size(frmForm.mapWholeMap.sizSize.Width + rcASelectedArea.sizSizeTile.Width, frmForm.mapWholeMap.sizSize.Height));
                for (int j = frmForm.mapWholeMap.sizSize.Width + rcASelectedArea.sizSizeTile.Width - 1; rcASelectedArea.poiRBTile.X < j; j--)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Height; k++)
                        lyrWholeMap.celCells[j, k] = frmForm.mapWholeMap.lyrLayers[i].celCells[j - rcASelectedArea.sizSizeTile.Width, k];
                }
                for (int j = rcASelectedArea.poiRBTile.X; rcASelectedArea.poiLUTile.X <= j; j--)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Height; k++)
                        lyrWholeMap.celCells[j, k] = new Cell();
                }
                for (int j = rcASelectedArea.poiLUTile.X - 1; 0 <= j; j--)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Height; k++)
                        lyrWholeMap.celCells[j, k] = frmForm.mapWholeMap.lyrLayers[i].celCells[j, k];
                }
                frmForm.mapWholeMap.lyrLayers[i] = lyrWholeMap;
            }
            // As with rows, the sizes are updated only after every layer has been rebuilt from the
            // old width.
            frmForm.mapMap.sizSize = new Size(frmForm.mapMap.sizSize.Width + rcASelectedArea.sizSizeTile.Width, frmForm.mapMap.sizSize.Height);
            frmForm.mapWholeMap.sizSize = new Size(frmForm.mapWholeMap.sizSize.Width + rcASelectedArea.sizSizeTile.Width, frmForm.mapWholeMap.sizSize.Height);
            frmForm.picMapMain.Size = new Size(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth);
            frmForm.mapMap.lyrWork = new Layer(frmForm.mapMap.sizSize);
            frmForm.lyrActive = frmForm.mapMap.lyrLayers[frmForm.getClbLayersIndexFromKey(frmForm.clbLayers.CheckedItems.Cast<KeyValuePair>().Max().Key)];
            frmForm.DrawMap();
            
        }
        // -----------------------------------------------------------------------------------------------
        // 行削除処理
        public void DeleteRow()
        {
            for (int i = 0; i < frmForm.mapMap.lyrLayers.Count; i++)
            {
                // The new layer is shorter by the selection's height. A selection covering every
                // row leaves a height of 0.
                Layer lyrMap = new Layer(new Size(frmForm.mapMap.sizSize.Width, frmForm.mapMap.sizSize.Height - rcASelectedArea.sizSizeTile.Height));
                // Rows above the selection are copied unchanged.
                for (int j = 0; j < rcASelectedArea.poiLUTile.Y; j++)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Width; k++)
                        lyrMap.celCells[k, j] = frmForm.mapMap.lyrLayers[i].celCells[k, j];
                }
                // From the selection's top row on, each row takes the row one selection-height
                // further down, which closes the gap. For example, with 10 rows and selected rows
                // 3..4, new rows 3..7 take old rows 5..9.
                for (int j = rcASelectedArea.poiLUTile.Y; j < frmForm.mapMap.sizSize.Height - rcASelectedArea.sizSizeTile.Height; j++)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Width; k++)
                        lyrMap.celCells[k, j] = frmForm.mapMap.lyrLayers[i].celCells[k, j + rcASelectedArea.sizSizeTile.Height];
                }
                frmForm.mapMap.lyrLayers[i] = lyrMap;


                // Same two passes for mapWholeMap.
                Layer lyrWholeMap = new Layer(new Size(frmForm.mapWholeMap.sizSize.Width, frmForm.mapWholeMap.sizSize.Height - rcASelectedArea.sizSizeTile.Height));
                for (int j = 0; j < rcASelectedArea.poiLUTile.Y; j++)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Width; k++)
                        lyrWholeMap.celCells[k, j] = frmForm.mapWholeMap.lyrLayers[i].celCells[k, j];
                }
                for (int j = rcASelectedArea.poiLUTile.Y; j < frmForm.mapWholeMap.sizSize.Height - rcASelectedArea.sizSizeTile.Height; j++)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Width; k++)
                        lyrWholeMap.celCells[k, j] = frmForm.mapWholeMap.lyrLayers[i].celCells[k, j + rcASelectedArea.sizSizeTile.Height];
                }
                frmForm.mapWholeMap.lyrLayers[i] = lyrWholeMap;
            }
            // Sizes shrink only after the loop, for the same reason as in the insert methods.
            frmForm.mapMap.sizSize = new Size(frmForm.mapMap.sizSize.Width, frmForm.mapMap.sizSize.Height - rcASelectedArea.sizSizeTile.Height);
            frmForm.mapWholeMap.sizSize = new Size(frmForm.mapWholeMap.sizSize.Width, frmForm.mapWholeMap.sizSize.Height - rcASelectedArea.sizSizeTile.Height);
            frmForm.picMapMain.Size = new Size(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth);
            // The smaller picture may pull the view's scroll back; the form's copy follows it.
            frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
            // The work layer is recreated empty at the reduced size.
            frmForm.mapMap.lyrWork = new Layer(frmForm.mapMap.sizSize);
            // Must run after sizSize shrinks, because it tests the selection against the new size.
            // For example, deleting rows 8..9 of 10 leaves height 8; the bottom row 9 is then at
            // or past 8, so the selection resets to the origin.
            KeepSelectionInField();
            frmForm.lyrActive = frmForm.mapMap.lyrLayers[frmForm.getClbLayersIndexFromKey(frmForm.clbLayers.CheckedItems.Cast<KeyValuePair>().Max().Key)];
            frmForm.DrawMap();
        }
        /// <summary>
        /// A selection no longer inside the field, after it shrinks, goes back to the first cell,
        /// as at the start.
        /// </summary>
        internal void KeepSelectionInField()
        {
            // Only the bottom-right tile is tested; either coordinate at or beyond the new width
            // or height causes the reset.
            if (frmForm.mapMap.sizSize.Width <= rcASelectedArea.poiRBTile.X | frmForm.mapMap.sizSize.Height <= rcASelectedArea.poiRBTile.Y) rcASelectedArea = new RectAngle(new Point(0, 0), new Point(0, 0), null);
        }
        // -----------------------------------------------------------------------------------------------
        // Col削除処理
        public void DeleteCol()
        {
            for (int i = 0; i < frmForm.mapMap.lyrLayers.Count; i++)
            {
                // The new layer is narrower by the selection's width. Columns left of the
                // selection keep their index.
                Layer lyrMap = new Layer(new Size(frmForm.mapMap.sizSize.Width - rcASelectedArea.sizSizeTile.Width, frmForm.mapMap.sizSize.Height));
                for (int j = 0; j < rcASelectedArea.poiLUTile.X; j++)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Height; k++)
                        lyrMap.celCells[j, k] = frmForm.mapMap.lyrLayers[i].celCells[j, k];
                }
                // Each column from the selection's left edge on takes the column one
                // selection-width further right. For example, with 8 columns and selected columns
                // 2..3, new columns 2..5 take old columns 4..7.
                for (int j = rcASelectedArea.poiLUTile.X; j < frmForm.mapMap.sizSize.Width - rcASelectedArea.sizSizeTile.Width; j++)
                {
                    for (int k = 0; k < frmForm.mapMap.sizSize.Height; k++)
                        lyrMap.celCells[j, k] = frmForm.mapMap.lyrLayers[i].celCells[j + rcASelectedArea.sizSizeTile.Width, k];
                }
                frmForm.mapMap.lyrLayers[i] = lyrMap;


                // Same two passes for mapWholeMap, using its own height.
                Layer lyrWholeMap = new Layer(new Size(frmForm.mapWholeMap.sizSize.Width - rcASelectedArea.sizSizeTile.Width, frmForm.mapWholeMap.sizSize.Height));
                for (int j = 0; j < rcASelectedArea.poiLUTile.X; j++)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Height; k++)
                        lyrWholeMap.celCells[j, k] = frmForm.mapWholeMap.lyrLayers[i].celCells[j, k];
                }
                for (int j = rcASelectedArea.poiLUTile.X; j < frmForm.mapWholeMap.sizSize.Width - rcASelectedArea.sizSizeTile.Width; j++)
                {
                    for (int k = 0; k < frmForm.mapWholeMap.sizSize.Height; k++)
                        lyrWholeMap.celCells[j, k] = frmForm.mapWholeMap.lyrLayers[i].celCells[j + rcASelectedArea.sizSizeTile.Width, k];
                }
                frmForm.mapWholeMap.lyrLayers[i] = lyrWholeMap;
            }
            // Sizes shrink after every layer has been rebuilt.
            frmForm.mapMap.sizSize = new Size(frmForm.mapMap.sizSize.Width - rcASelectedArea.sizSizeTile.Width, frmForm.mapMap.sizSize.Height);
            frmForm.mapWholeMap.sizSize = new Size(frmForm.mapWholeMap.sizSize.Width - rcASelectedArea.sizSizeTile.Width, frmForm.mapWholeMap.sizSize.Height);
            frmForm.picMapMain.Size = new Size(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth);
            // The smaller picture may pull the view's scroll back; the form's copy follows it.
            frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
            frmForm.mapMap.lyrWork = new Layer(frmForm.mapMap.sizSize);
            // Called after the width shrinks, so a selection now past the right edge resets to the
            // origin.
            KeepSelectionInField();
            frmForm.lyrActive = frmForm.mapMap.lyrLayers[frmForm.getClbLayersIndexFromKey(frmForm.clbLayers.CheckedItems.Cast<KeyValuePair>().Max().Key)];
            frmForm.DrawMap();
        }
        
        // ---------------------------------------------------------------------
        // 塗りつぶし処理
        public void Fill()
        {
            // The size in tiles of the area selected on the current chip tab, which is the unit of
            // one stamp.
            Size rzSizeTile = ((MyTabPage)frmForm.frmMapChipsInstance.tbcTabs.SelectedTab).pnlChild.picChild.rcARedZone.sizSizeTile;
            MyPictureBox picSelectedTab = ((MyTabPage)frmForm.frmMapChipsInstance.tbcTabs.SelectedTab).pnlChild.picChild;
            // Steps across the selection in chip-area-sized strides and places only whole copies;
            // a partial remainder at the right or bottom is left untouched. For example, with
            // selected columns 0..4 and a 2-wide chip area, the bound is 4 + 1 - 2 = 3, so i takes
            // 0 and 2, and column 4 is not filled.
            for (int i = rcASelectedArea.poiLUTile.X; i <= rcASelectedArea.poiRBTile.X + 1 - rzSizeTile.Width; i += rzSizeTile.Width)
            {
                for (int j = rcASelectedArea.poiLUTile.Y; j <= rcASelectedArea.poiRBTile.Y + 1 - rzSizeTile.Height; j += rzSizeTile.Height)
                {
                    for (int k = 0; k < rzSizeTile.Width; k++)
                    {
                        for (int l = 0; l < rzSizeTile.Height; l++)
                        {
                            // 隊列貼り付けの場合
                            if (picSelectedTab.GetType() == typeof(CopyPictureBox))
                            {
                                for (int m = 0; m < ((CopyPictureBox)picSelectedTab).lyrLayer.celCells[k, l].tilTiles.Count; m++)
                                    frmForm.lyrActive.celCells[i + k, j + l].tilTiles.Add(((CopyPictureBox)picSelectedTab).lyrLayer.celCells[k, l].tilTiles[m].Clone());
                            }
                            // 普通のマップチップの場合
                            else
                                frmForm.lyrActive.celCells[i + k, j + l].tilTiles.Add
                                (new Tile(picSelectedTab.mciImg, new Point(picSelectedTab.rcARedZone.poiLUTile.X + k, picSelectedTab.rcARedZone.poiLUTile.Y + l)));

                        }
                    }
                }
            }
            frmForm.DrawMap();
        }
        // --------------------------------------------------------------------------------------------
        // コピー処理
        public void Copy(bool i_bolAllTile, bool i_bolCut = false)
        {
            // フォーム上全てのCopyTabPageを削除
            foreach (MyTabPage item in frmForm.frmMapChipsInstance.tbcTabs.TabPages)
                if (item.Name == "Copy") frmForm.frmMapChipsInstance.tbcTabs.TabPages.Remove(item);

            // 新しいCopyTabPageを作成
            CopyTabPage tbpCopy = new CopyTabPage(frmForm.frmMapChipsInstance.tbcTabs, frmForm.frmMapChipsInstance.intMaxTabPageIndex, frmForm, i_bolAllTile, i_bolCut);
            // The new tab is added and selected, so Fill and Paste read from it next. The counter
            // passed to its constructor then advances for the next tab.
            frmForm.frmMapChipsInstance.tbcTabs.TabPages.Add(tbpCopy);
            frmForm.frmMapChipsInstance.tbcTabs.SelectedTab = tbpCopy;
            frmForm.frmMapChipsInstance.intMaxTabPageIndex++;
        }
        // --------------------------------------------------------------------------------------------
        // 貼り付け処理
        public void Paste()
        {
            // Paste stamps the chip area once at the selection's top-left corner, whatever the
            // selection size. Cells past the map's right or bottom edge are dropped.
            Size rzSizeTile = ((MyTabPage)frmForm.frmMapChipsInstance.tbcTabs.SelectedTab).pnlChild.picChild.rcARedZone.sizSizeTile;
            MyPictureBox picSelectedTab = ((MyTabPage)frmForm.frmMapChipsInstance.tbcTabs.SelectedTab).pnlChild.picChild;
            // Uses & rather than &&. Both operands are plain comparisons, so the loop ends when
            // either the chip area is used up or the map edge is reached. For example, with a
            // 10-wide map, a selection starting at column 8 and a 4-wide chip area, k takes only 0
            // and 1.
            for (int k = 0; k < rzSizeTile.Width & rcASelectedArea.poiLUTile.X + k < frmForm.mapMap.sizSize.Width; k++)
            {
                // The same bound is applied to rows against the map's height.
                for (int l = 0; l < rzSizeTile.Height & rcASelectedArea.poiLUTile.Y + l < frmForm.mapMap.sizSize.Height; l++)
                {
                    // 隊列貼り付けの場合
                    if (picSelectedTab.GetType() == typeof(CopyPictureBox))
                    {
                        // Copied tiles are cloned, so the pasted cells do not share Tile objects
                        // with the copy tab's layer.
                        for (int m = 0; m < ((CopyPictureBox)picSelectedTab).lyrLayer.celCells[k, l].tilTiles.Count; m++)
                            frmForm.lyrActive.celCells[rcASelectedArea.poiLUTile.X + k, rcASelectedArea.poiLUTile.Y + l].tilTiles.Add(((CopyPictureBox)picSelectedTab).lyrLayer.celCells[k, l].tilTiles[m].Clone());
                    }
                    // 普通のマップチップの場合
                    else
                        frmForm.lyrActive.celCells[rcASelectedArea.poiLUTile.X + k, rcASelectedArea.poiLUTile.Y + l].tilTiles.Add
                        (new Tile(picSelectedTab.mciImg, new Point(picSelectedTab.rcARedZone.poiLUTile.X + k, picSelectedTab.rcARedZone.poiLUTile.Y + l)));
                }
            }
            // A single redraw after the whole area has been stamped.
            frmForm.DrawMap();
        }
    }
}

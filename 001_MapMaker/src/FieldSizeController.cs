/*
 * Lets the user drag the right or bottom edge of the map field to change its width or height in
 * whole chips. The mouse-move handlers first call ChangeMouseCursor to rebuild the 16-pixel grab
 * strips and pick a cursor. While a drag flag is set, they then either resize the field to the
 * cursor at once, or start a shared 500 ms timer. That timer keeps scrolling and adding one column
 * or row while the cursor stays past the panel edge, or keeps scrolling back while it stays near
 * the left or top. Growing copies cells from the whole-map layers into the visible mapMap layers,
 * so columns or rows trimmed earlier come back. The mouse-up handlers trim mapMap to the line
 * position that the line-draw methods snap and store, and width and height share one static timer
 * and its running flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;

namespace MapMaker
{
    /// <summary>
    /// Holds the drag state for both edges; the owning form passes itself in, and this class reads
    /// and rewrites that form's map layers, picture size, scroll position and cursor directly.
    /// </summary>
    class FieldSizeController
    {
        // インスタンス取得用
        private frmMapMain frmForm;

        /// <summary>
        /// Grab strip for the right edge: 8 pixels either side of the field's right edge, from the
        /// top down to the field's bottom, run through PnlScrollUnOffset. ChangeMouseCursor
        /// rebuilds it, and so does the end of each width drag move; its edges decide which branch
        /// a drag takes and whether mouse-up trims.
        /// </summary>
        public RectAngle rcASizeChangeAreaVertical { get; set; }
        /// <summary>
        /// Grab strip for the bottom edge, built the same way: 8 pixels either side of the bottom
        /// edge, across the field width.
        /// </summary>
        public RectAngle rcASizeChangeAreaHorizontal { get; set; }
        /// <summary>
        /// Static, so one timer serves width and height drags alike. Each start replaces it with a
        /// new 500 ms instance whose Elapsed handler runs the step on the form's thread through
        /// Invoke.
        /// </summary>
        public static System.Timers.Timer timMyTimer = new System.Timers.Timer();
        /// <summary>
        /// True while a repeat timer started by a drag handler is meant to run, so that mouse moves
        /// do not start a second one. Both Extend...ButSmallerThanPnl methods, the stop branches
        /// and both mouse-up handlers clear it.
        /// </summary>
        public static bool bolTimerAriving = false;


        /// <summary>
        /// Set by ChangeMouseCursor when the left-right resize cursor is shown; after that method
        /// runs, it and the height flag are never both true.
        /// </summary>
        public bool bolFieldWidthChangeCursorFlg { get; set; } = false;
        /// <summary>
        /// Set by ChangeMouseCursor when the up-down resize cursor is shown; while it is true,
        /// ChangeMouseCursor will not switch to the width cursor.
        /// </summary>
        public bool bolFieldHeightChangeCursorFlg { get; set; } = false;
        /// <summary>
        /// マップの横サイズを変更する時の線を、描画するフラグ
        /// </summary>
        public bool bolFieldWidthChangingFlg { get; set; } = false;

        /// <summary>
        /// Height counterpart of the width drag flag. This class only reads it and clears it in
        /// picMapMain_MouseUp_HeightChange; while it is false, the height move handler and the
        /// height line draw do nothing.
        /// </summary>
        public bool bolFieldHeightChangingFlg { get; set; } = false;

        /// <summary>
        /// X of the resize line in PnlScrollOffset coordinates, written by WidthChangeLineDraw and
        /// TimerProc05_ExtendWidth; picMapMain_MouseUp_WidthChange reads it to find the new width.
        /// </summary>
        public int intWidthChangeLinePos { get; set; } = 0;
        /// <summary>
        /// Y of the resize line, the height counterpart, read by picMapMain_MouseUp_HeightChange.
        /// </summary>
        public int intHeightChangeLinePos { get; set; } = 0;

        #region public FieldSizeController(frmMapMain i_frmForm)
        /// <summary>
        /// 各変数
        /// </summary>
        /// <param name="i_frmForm">相手のフォーム</param>
        public FieldSizeController(frmMapMain i_frmForm)
        {
            // The instance methods reach the map, panel, picture box and scroll helpers through
            // this reference.
            frmForm = i_frmForm;
        }
        #endregion

        #region public void picMapMain_MouseMove_WidthChange()
        /// <summary>
        /// マウス位置が、マップフィールドの右端かどうかを判定する
        /// </summary>
        /// <returns></returns>
        public void picMapMain_MouseMove_WidthChange()
        {
            //画像のサイズ変更モードに入れる？
            ChangeMouseCursor();

            // Branches are tested in order on the cursor's X in form client coordinates. Past the
            // panel's right edge it starts auto-extension, and right of the grab strip it resizes
            // at once. Inside the field, or near the left edge while unscrolled, it stops the
            // timer; otherwise, near the left edge, it starts scrolling back.
            if (bolFieldWidthChangingFlg)
            {
                // マップサイズ横幅を変更できるか？
                // マウスが、実質ウインドウ幅を超えて移動していて、タイマーが動いていない時の処理
                if (new Point(frmForm.pnlMapMain.ClientSize.Width, 0).X + 8 < frmForm.PointToClient(Cursor.Position).X)
                {
                    // Only the first move past the edge acts; later moves while the timer runs
                    // skip this block, so the timer alone keeps extending.
                    if (!bolTimerAriving)
                    {
                        // Resizes first to the panel's right edge in whole chips, so the field
                        // fills the visible width before column-by-column growth starts; this call
                        // also stops the timer and clears the flag.
                        ExtendWidthButSmallerThanPnlWidth(true);
                        // One step is taken at once, rather than waiting 500 ms for the first
                        // tick.
                        TimerProc05_ExtendWidth();
                        timMyTimer = new System.Timers.Timer(500);
                        // Elapsed is raised on a thread-pool thread, so the step goes through
                        // Invoke before it touches controls or map arrays. AutoReset keeps its
                        // default, so ticks repeat until Stop.
                        timMyTimer.Elapsed += (timersender, timere) => frmForm.Invoke(new Action(TimerProc05_ExtendWidth));
                        timMyTimer.Start();

                        // Set after Start, so the next mouse move sees the timer as running.
                        bolTimerAriving = true;
                    }
                }
                // マウスが、実質ウインドウ幅を超えて移動していて、かつ切除タイマーが動いていない時の処理
                else if (rcASizeChangeAreaVertical.poiRBCrd.X + 8 < frmForm.PointToClient(Cursor.Position).X &
                    frmForm.PointToClient(Cursor.Position).X < frmForm.PnlScrollUnOffset(new Point(frmForm.pnlMapMain.ClientSize.Width, 0)).X - 8)
                {
                    // The cursor is right of the strip but short of the panel's right edge, so the
                    // width follows the cursor, rounded to the nearest chip, with no timer.
                    ExtendWidthButSmallerThanPnlWidth(false);
                }
                // ウインドウ画面のすぐ左側より左にスクロールが来ていて、かつスクロールタイマーが動いていない時の処理
                else if (frmForm.poiPnlScroll.X == 0 & frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)).X < Program.sysSystem.intChipWidth * 2 | //停止中
                    Program.sysSystem.intChipWidth * 2 <= frmForm.PointToClient(Cursor.Position).X & frmForm.PointToClient(Cursor.Position).X < rcASizeChangeAreaVertical.poiLUCrd.X - 8)//マウス移動中
                {
                    // & binds tighter than |, so the branch condition reads (unscrolled and near
                    // the left edge) or (between two chips from the left and the strip's left
                    // side). This block scrolls one chip left only when the offset cursor X is
                    // under two chips, e.g. under 64 with 32-pixel chips; either way it then stops
                    // the repeat timer.
                    if (frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)).X < Program.sysSystem.intChipWidth * 2)
                    {
                        // AutoScrollPosition reads back negative offsets but is set with positive
                        // ones, hence the negations; subtracting one chip scrolls one chip toward
                        // the left.
                        frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X - Program.sysSystem.intChipWidth, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                        // ゼロ以下にならないようにするための処理
                        if (frmForm.AutoScrollPosition.X > 0)
                            frmForm.AutoScrollPosition = new Point(0, frmForm.AutoScrollPosition.Y);
                        // poiPnlScroll is kept as the positive scroll amount after each scroll
                        // change, since later branches and the extend step compare it with zero.
                        frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                    }
                    // Moving back inside the field ends any extend or scroll-back repetition.
                    bolTimerAriving = false;
                    timMyTimer.Stop();
                }
                // ウインドウ画面のすぐ左側より左にいて、かつスクロールタイマーが動いていない時
                else if (frmForm.PointToClient(Cursor.Position).X < Program.sysSystem.intChipWidth * 2)
                {
                    // Reached when the cursor is within two chips of the form's left edge and the
                    // previous branch did not take it. It scrolls back one chip now and then every
                    // 500 ms; no cells are removed until mouse-up.
                    if (!bolTimerAriving)
                    {
                        // 切除
                        TimerProc05_CutWidth();

                        //スクロールタイマーを開始
                        timMyTimer = new System.Timers.Timer(500);
                        timMyTimer.Elapsed += (timersender, timere) => frmForm.Invoke(new Action(TimerProc05_CutWidth));
                        timMyTimer.Start();

                        bolTimerAriving = true;
                    }
                }


                // The strip is rebuilt after the branches because the field width or the scroll
                // position may have just changed; DrawMap then repaints with the new size.
                rcASizeChangeAreaVertical
            = new RectAngle(frmForm.PnlScrollUnOffset(new Point(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth - 8, 0)),
            frmForm.PnlScrollUnOffset(new Point(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth + 8, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth)));
                frmForm.DrawMap();
            }
        }
        #endregion

        #region public void picMapMain_MouseMove_HeightChange()
        /// <summary>
        /// マウス位置が、マップフィールドの下端かどうかを判定する
        /// </summary>
        /// <returns></returns>
        public void picMapMain_MouseMove_HeightChange()
        {
            //画像のサイズ変更モードに入れる？
            ChangeMouseCursor();

            // Same branch order as the width handler, applied to Y: the panel's bottom edge, the
            // bottom grab strip and the top edge.
            if (bolFieldHeightChangingFlg)
            {
                // マップサイズ縦幅を変更できるか？
                // マウスが、実質ウインドウ高さを超えて移動していて、タイマーが動いていない時の処理
                if (new Point(0, frmForm.pnlMapMain.ClientSize.Height).Y + 8 < frmForm.PointToClient(Cursor.Position).Y)
                {
                    // Only the first move past the bottom edge sets up the timer; later moves
                    // leave it to the ticks.
                    if (!bolTimerAriving)
                    {
                        // Fills the visible height in whole chips first; the call also stops the
                        // timer and clears its flag before the new timer is made.
                        ExtendHeightButSmallerThanPnlHeight(true);
                        TimerProc05_ExtendHeight();
                        timMyTimer = new System.Timers.Timer(500);
                        // The height step runs on the form's thread every 500 ms until stopped.
                        timMyTimer.Elapsed += (timersender, timere) => frmForm.Invoke(new Action(TimerProc05_ExtendHeight));
                        timMyTimer.Start();

                        bolTimerAriving = true;
                    }
                }
                // マウスが、実質ウインドウ高さを超えて移動していて、かつ切除タイマーが動いていない時の処理
                else if (rcASizeChangeAreaHorizontal.poiRBCrd.Y + 8 < frmForm.PointToClient(Cursor.Position).Y &
                    frmForm.PointToClient(Cursor.Position).Y < frmForm.PnlScrollUnOffset(new Point(0, frmForm.pnlMapMain.ClientSize.Height)).Y - 8)
                {
                    // The cursor is below the strip but above the panel's bottom edge, so the
                    // height follows the cursor, rounded to the nearest chip.
                    ExtendHeightButSmallerThanPnlHeight(false);
                }
                // ウインドウ画面のすぐ上側より上にスクロールが来ていて、かつスクロールタイマーが動いていない時の処理
                else if (frmForm.poiPnlScroll.Y == 0 & frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)).Y < Program.sysSystem.intChipWidth * 2 | //停止中
                    Program.sysSystem.intChipWidth * 2 <= frmForm.PointToClient(Cursor.Position).Y & frmForm.PointToClient(Cursor.Position).Y < rcASizeChangeAreaHorizontal.poiLUCrd.Y - 8)//マウス移動中
                {
                    // Scrolls one chip up only when the offset cursor Y is under two chips, e.g.
                    // under 64 with 32-pixel chips.
                    if (frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)).Y < Program.sysSystem.intChipWidth * 2)
                    {
                        // The negations turn the negative read-back into the positive value the
                        // setter takes; subtracting one chip scrolls up.
                        frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y - Program.sysSystem.intChipWidth);
                        // ゼロ以下にならないようにするための処理
                        if (frmForm.AutoScrollPosition.Y > 0)
                            frmForm.AutoScrollPosition = new Point(frmForm.AutoScrollPosition.X, 0);
                        frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                    }
                    // Moving back inside the field stops any repeating height step.
                    bolTimerAriving = false;
                    timMyTimer.Stop();
                }
                // ウインドウ画面のすぐ上側より上にいて、かつスクロールタイマーが動いていない時
                else if (frmForm.PointToClient(Cursor.Position).Y < Program.sysSystem.intChipWidth * 2)
                {
                    // Near the top edge, this starts repeated upward scrolling; rows are trimmed
                    // only on mouse-up.
                    if (!bolTimerAriving)
                    {
                        // 切除
                        TimerProc05_CutHeight();

                        //スクロールタイマーを開始
                        timMyTimer = new System.Timers.Timer(500);
                        timMyTimer.Elapsed += (timersender, timere) => frmForm.Invoke(new Action(TimerProc05_CutHeight));
                        timMyTimer.Start();

                        bolTimerAriving = true;
                    }
                }


                // The bottom strip is rebuilt from the possibly changed height and scroll before
                // the repaint.
                rcASizeChangeAreaHorizontal
                = new RectAngle(frmForm.PnlScrollUnOffset(new Point(0, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth - 8)),
                frmForm.PnlScrollUnOffset(new Point(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth + 8)));
                frmForm.DrawMap();
            }
        }
        #endregion

        #region private void ExtendWidthButSmallerThanPnlWidth(bool i_bolExtendBeyondPnlWidthFlg = false)
        /// <summary>
        /// 横幅拡張処理。ウインドウの横幅より超える分は、横幅の更新ができない
        /// </summary>
        /// <param name="i_bolExtendBeyondPnlWidthFlg">Pnlの横幅を超えるかどうかのフラグ</param>
        /// <returns></returns>
        private void ExtendWidthButSmallerThanPnlWidth(bool i_bolExtendBeyondPnlWidthFlg = false)
        {
            int intFieldSize;
            // The target width in cells is the offset cursor X rounded to the nearest chip: with
            // 32-pixel chips, X 100 gives (100 + 16) / 32 = 3 cells, and X 112 gives 4.
            intFieldSize = (frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)).X + Program.sysSystem.intChipWidth / 2) / Program.sysSystem.intChipWidth;
            // Past the panel edge, the width is instead the panel's right edge in offset
            // coordinates, floored: e.g. 500 / 32 = 15 cells.
            if (i_bolExtendBeyondPnlWidthFlg) intFieldSize = frmForm.PnlScrollOffset(new Point(frmForm.pnlMapMain.ClientSize.Width, 0)).X / Program.sysSystem.intChipWidth;

            //マップ描画用レイヤー紐づけ
            for (int j = 0; j < frmForm.mapMap.lyrLayers.Count; j++)
            {
                // This is the new visible array for this layer, at the target width and the
                // current height.
                Cell[,] celLayer = new Cell[intFieldSize, frmForm.mapMap.sizSize.Height];

                // 表示用一時レイヤーに、空のレイヤーを代入
                frmForm.mapMap.lyrWork.celCells = new Cell[intFieldSize, frmForm.mapMap.sizSize.Height];

                // 編集用レイヤーに、更新するレイヤー全体セルと一時レイヤーを代入する
                for (int x = 0; x < intFieldSize; x++)
                {
                    for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++)
                    {
                        // Columns the whole map still holds are copied back from it, so trimmed
                        // cells return; columns beyond its width start as fresh cells.
                        if (x < frmForm.mapWholeMap.sizSize.Width) celLayer[x, y] = frmForm.mapWholeMap.lyrLayers[j].celCells[x, y];
                        else celLayer[x, y] = new Cell();
                        // The visible work layer is cleared over the new width; it is reallocated
                        // on each layer pass, so after the loop it is simply empty.
                        frmForm.mapMap.lyrWork.celCells[x, y] = new Cell();
                    }
                }

                // 編集用レイヤーを、マップ描画用レイヤーに代入
                frmForm.mapMap.lyrLayers[j].celCells = celLayer;

                // マップ描画レイヤーを、マップ全体レイヤーに代入
                GrowWholeLayer(frmForm.mapWholeMap.lyrLayers[j], intFieldSize, frmForm.mapWholeMap.lyrLayers[j].celCells.GetLength(1));
                // Both whole-map arrays must reach the target width before the copy below writes
                // into them; otherwise indexing past their old width would throw.
                GrowWholeLayer(frmForm.mapWholeMap.lyrWork, intFieldSize, frmForm.mapMap.sizSize.Height);
                for (int x = 0; x < intFieldSize; x++)
                {
                    for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++)
                    {
                        // The whole-map layer takes the visible cells for columns below the target
                        // width; columns past it are left as they were.
                        frmForm.mapWholeMap.lyrLayers[j].celCells[x, y] = celLayer[x, y];
                        // The whole-map work layer is emptied over the same range.
                        frmForm.mapWholeMap.lyrWork.celCells[x, y] = new Cell();
                    }
                }
            }

            // 表示部分拡張
            frmForm.picMapMain.Size = new Size(intFieldSize * Program.sysSystem.intChipWidth, frmForm.picMapMain.Size.Height);

            // 可変用サイズ
            frmForm.mapMap.sizSize = new Size(intFieldSize, frmForm.mapMap.sizSize.Height);

            // 全体レイヤーのサイズより、可変用サイズが大きかったら
            if (frmForm.mapWholeMap.sizSize.Width < frmForm.mapMap.sizSize.Width) frmForm.mapWholeMap.sizSize = new Size(frmForm.mapMap.sizSize.Width, frmForm.mapWholeMap.sizSize.Height);

            // タイマー用のフラグを着け外しする
            bolTimerAriving = false;
            // The resize itself stops the repeat timer; the width move handler starts a new one
            // afterwards when the cursor is past the panel edge.
            timMyTimer.Stop();
        }
        #endregion

        #region private void ExtendHeightButSmallerThanPnlHeight(bool i_bolExtendBeyondPnlHeightFlg = false)
        /// <summary>
        /// 縦幅拡張処理。ウインドウの高さより超える分は、高さの更新ができない
        /// </summary>
        /// <param name="i_bolExtendBeyondPnlHeightFlg">Pnlの高さを超えるかどうかのフラグ</param>
        /// <returns></returns>
        private void ExtendHeightButSmallerThanPnlHeight(bool i_bolExtendBeyondPnlHeightFlg = false)
        {
            int intFieldSize;
            // The target height is the offset cursor Y rounded to the nearest chip, e.g. Y 100
            // with 32-pixel chips gives 3 rows.
            intFieldSize = (frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)).Y + Program.sysSystem.intChipWidth / 2) / Program.sysSystem.intChipWidth;
            // Past the panel's bottom, the height is the panel's bottom edge in offset
            // coordinates, floored to whole chips.
            if (i_bolExtendBeyondPnlHeightFlg) intFieldSize = frmForm.PnlScrollOffset(new Point(0, frmForm.pnlMapMain.ClientSize.Height)).Y / Program.sysSystem.intChipWidth;

            //マップ描画用レイヤー紐づけ
            for (int j = 0; j < frmForm.mapMap.lyrLayers.Count; j++)
            {
                // This is the new visible array for this layer, at the current width and the
                // target height.
                Cell[,] celLayer = new Cell[frmForm.mapMap.sizSize.Width, intFieldSize];

                // 表示用一時レイヤーに、空のレイヤーを代入
                frmForm.mapMap.lyrWork.celCells = new Cell[frmForm.mapMap.sizSize.Width, intFieldSize];

                // 編集用レイヤーに、更新するレイヤー全体セルと一時レイヤーを代入する
                for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                {
                    for (int y = 0; y < intFieldSize; y++)
                    {
                        // Rows still held by the whole map are restored from it; rows below its
                        // height start as fresh cells.
                        if (y < frmForm.mapWholeMap.sizSize.Height) celLayer[x, y] = frmForm.mapWholeMap.lyrLayers[j].celCells[x, y];
                        else celLayer[x, y] = new Cell();
                        frmForm.mapMap.lyrWork.celCells[x, y] = new Cell();
                    }
                }

                // 編集用レイヤーを、マップ描画用レイヤーに代入
                frmForm.mapMap.lyrLayers[j].celCells = celLayer;

                // マップ描画レイヤーを、マップ全体レイヤーに代入
                GrowWholeLayer(frmForm.mapWholeMap.lyrLayers[j], frmForm.mapWholeMap.lyrLayers[j].celCells.GetLength(0), intFieldSize);
                // The whole-map layer and work layer are grown to the target height before the
                // copy, so the writes below stay in bounds.
                GrowWholeLayer(frmForm.mapWholeMap.lyrWork, frmForm.mapMap.sizSize.Width, intFieldSize);
                for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                {
                    for (int y = 0; y < intFieldSize; y++)
                    {
                        // Visible cells are written back into the whole map; rows past the target
                        // height keep their old contents.
                        frmForm.mapWholeMap.lyrLayers[j].celCells[x, y] = celLayer[x, y];
                        frmForm.mapWholeMap.lyrWork.celCells[x, y] = new Cell();
                    }
                }
            }

            // 表示部分拡張
            frmForm.picMapMain.Size = new Size(frmForm.picMapMain.Size.Width, intFieldSize * Program.sysSystem.intChipWidth);

            // 可変用サイズ
            frmForm.mapMap.sizSize = new Size(frmForm.mapMap.sizSize.Width, intFieldSize);

            // 全体レイヤーのサイズより、可変用サイズが大きかったら
            if (frmForm.mapWholeMap.sizSize.Height < frmForm.mapMap.sizSize.Height) frmForm.mapWholeMap.sizSize = new Size(frmForm.mapWholeMap.sizSize.Width, frmForm.mapMap.sizSize.Height);

            // タイマー用のフラグを着け外しする
            bolTimerAriving = false;
            // The timer is stopped and its flag cleared, and the height move handler restarts it
            // when needed.
            timMyTimer.Stop();
        }
        #endregion

        #region private static void GrowWholeLayer(Layer i_lyrWhole, int i_intWidth, int i_intHeight)
        /// <summary>
        /// A whole-map layer smaller than the new field (columns or rows were deleted, or the work
        /// layer after rows or columns were inserted) is grown to it first, never shrunk; its cells
        /// keep their places and the new ones are empty.
        /// </summary>
        private static void GrowWholeLayer(Layer i_lyrWhole, int i_intWidth, int i_intHeight)
        {
            // There is nothing to do when the array already covers both sizes; a request smaller
            // in one dimension never shrinks it.
            if (i_intWidth <= i_lyrWhole.celCells.GetLength(0) & i_intHeight <= i_lyrWhole.celCells.GetLength(1)) return;
            // Each dimension takes the larger of the requested and current sizes, e.g. a 10 by 8
            // array asked for 12 by 6 becomes 12 by 8.
            Layer lyrGrown = new Layer(new Size(Math.Max(i_intWidth, i_lyrWhole.celCells.GetLength(0)), Math.Max(i_intHeight, i_lyrWhole.celCells.GetLength(1))));
            // Old cells are copied to the same indices, so the loop covers only the old bounds.
            for (int x = 0; x < i_lyrWhole.celCells.GetLength(0); x++)
                for (int y = 0; y < i_lyrWhole.celCells.GetLength(1); y++) lyrGrown.celCells[x, y] = i_lyrWhole.celCells[x, y];
            // Only the cell array is swapped in; the caller's Layer object stays the same and only
            // its celCells changes.
            i_lyrWhole.celCells = lyrGrown.celCells;
        }
        #endregion

        #region private void TimerProc05_ExtendWidth()
        /// <summary>
        /// マップ編集の横サイズ拡張処理
        /// </summary>
        /// <returns></returns>
        private void TimerProc05_ExtendWidth()
        {
            // Each tick re-checks that the cursor is still past the panel's right edge plus 8
            // pixels; if the user moved back, the tick does nothing, but the timer keeps firing
            // until a move handler stops it.
            if (new Point(frmForm.pnlMapMain.ClientSize.Width, 0).X + 8 < frmForm.PointToClient(Cursor.Position).X)
            {
                intWidthChangeLinePos = frmForm.PnlScrollOffset(frmForm.PointToClient(new Point(frmForm.pnlMapMain.ClientSize.Width, 0))).X;
                // The line position is the panel's right edge in offset coordinates, floored to a
                // chip multiple: 500 with 32-pixel chips gives 500 - 20 = 480.
                intWidthChangeLinePos = intWidthChangeLinePos - intWidthChangeLinePos % Program.sysSystem.intChipWidth;
                // 最初にプラス追加
                if ((frmForm.poiPnlScroll.X == 0 & frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth < frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)).X) |
                    (0 < frmForm.poiPnlScroll.X & frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth <= frmForm.PnlScrollOffset(new Point(frmForm.pnlMapMain.ClientSize.Width, 0)).X))
                {
                    // A column is added when, unscrolled, the field's pixel width lies left of the
                    // offset cursor, or, scrolled, the field ends at or before the panel's right
                    // edge in offset coordinates; otherwise the tick only scrolls.
                    for (int j = 0; j < frmForm.mapMap.lyrLayers.Count; j++)
                    {
                        // One column wider than the current field, at the same height.
                        Cell[,] celLayer = new Cell[frmForm.mapMap.sizSize.Width + 1, frmForm.mapMap.sizSize.Height];


                        for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                        {
                            for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) celLayer[x, y] = frmForm.mapMap.lyrLayers[j].celCells[x, y];
                        }

                        // 表示部分の右端用
                        for (int x = 0; x < frmForm.mapMap.sizSize.Height; x++)
                        {
                            // The new last column is restored from the whole map when the whole
                            // map is wider than the field, and starts empty otherwise; the loop
                            // variable here walks rows.
                            if (frmForm.mapMap.sizSize.Width < frmForm.mapWholeMap.sizSize.Width) celLayer[frmForm.mapMap.sizSize.Width, x] = frmForm.mapWholeMap.lyrLayers[j].celCells[frmForm.mapMap.sizSize.Width, x];
                            else celLayer[frmForm.mapMap.sizSize.Width, x] = new Cell();
                        }
                        // The visible layer switches to the wider array before the whole map is
                        // updated from it.
                        frmForm.mapMap.lyrLayers[j].celCells = celLayer;
                        // マップ描画レイヤーを、マップ全体レイヤーに代入
                        if (celLayer.GetLength(0) < frmForm.mapWholeMap.sizSize.Width)
                        {
                            // When the whole map is wider than the new array, it keeps its own
                            // array and its columns past the field, and only the old field columns
                            // are copied back. Otherwise the else branch hands it this same array,
                            // so both layers share one array.
                            for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                            {
                                for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) frmForm.mapWholeMap.lyrLayers[j].celCells[x, y] = celLayer[x, y];
                            }
                        }
                        else frmForm.mapWholeMap.lyrLayers[j].celCells = celLayer;
                    }

                    // 一時ファイル用の拡張
                    Cell[,] celWork = new Cell[frmForm.mapMap.sizSize.Width + 1, frmForm.mapMap.sizSize.Height];

                    // The work layer grows the same way, but its new column is always empty rather
                    // than taken from the whole map.
                    for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                    {
                        for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) celWork[x, y] = frmForm.mapMap.lyrWork.celCells[x, y];
                    }

                    // 表示部分の右端用
                    for (int x = 0; x < frmForm.mapMap.sizSize.Height; x++) celWork[frmForm.mapMap.sizSize.Width, x] = new Cell();
                    frmForm.mapMap.lyrWork.celCells = celWork;

                    // マップ描画レイヤーを、マップ全体レイヤーに代入
                    if (celWork.GetLength(0) < frmForm.mapWholeMap.sizSize.Width)
                    {
                        // Same rule as for the layers: copy back into a wider whole work array,
                        // otherwise share this one.
                        for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                        {
                            for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) frmForm.mapWholeMap.lyrWork.celCells[x, y] = celWork[x, y];
                        }
                    }
                    else frmForm.mapWholeMap.lyrWork.celCells = celWork;



                    // 表示部分拡張
                    frmForm.picMapMain.Size = new Size(frmForm.picMapMain.Size.Width + Program.sysSystem.intChipWidth, frmForm.picMapMain.Size.Height);
                    // 可変用サイズ
                    frmForm.mapMap.sizSize = new Size(frmForm.mapMap.sizSize.Width + 1, frmForm.mapMap.sizSize.Height);
                    // 全体レイヤーのサイズより、可変用サイズが大きかったら
                    if (frmForm.mapWholeMap.sizSize.Width < frmForm.mapMap.sizSize.Width) frmForm.mapWholeMap.sizSize = new Size(frmForm.mapMap.sizSize.Width, frmForm.mapWholeMap.sizSize.Height);
                }

                // Scrolling happens on each tick that passes the edge check, whether or not a
                // column was added, so the view walks right one chip per tick.
                frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X + Program.sysSystem.intChipWidth, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                // poiPnlScroll follows the new scroll amount so the next tick's unscrolled test is
                // correct.
                frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                frmForm.DrawMap();
            }
        }
        #endregion

        #region private void TimerProc05_ExtendHeight()
        /// <summary>
        /// マップ編集の縦サイズ拡張処理
        /// </summary>
        /// <returns></returns>
        private void TimerProc05_ExtendHeight()
        {
            // Each tick acts only while the cursor is still more than 8 pixels below the panel's
            // bottom.
            if (new Point(0, frmForm.pnlMapMain.ClientSize.Height).Y + 8 < frmForm.PointToClient(Cursor.Position).Y)
            {
                // The line is set to the panel's bottom in offset coordinates, then floored to a
                // chip multiple on the next line.
                intHeightChangeLinePos = frmForm.PnlScrollOffset(frmForm.PointToClient(new Point(0, frmForm.pnlMapMain.ClientSize.Height))).Y;
                intHeightChangeLinePos = intHeightChangeLinePos - intHeightChangeLinePos % Program.sysSystem.intChipWidth;
                // 最初にプラス追加
                if ((frmForm.poiPnlScroll.Y == 0 & frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth < frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position)).Y) |
                    (0 < frmForm.poiPnlScroll.Y & frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth <= frmForm.PnlScrollOffset(new Point(0, frmForm.pnlMapMain.ClientSize.Height)).Y))
                {
                    // A row is added when, unscrolled, the field's pixel height is above the
                    // offset cursor, or, scrolled, the field ends at or above the panel's bottom
                    // in offset coordinates.
                    for (int j = 0; j < frmForm.mapMap.lyrLayers.Count; j++)
                    {
                        // One row taller than the current field.
                        Cell[,] celLayer = new Cell[frmForm.mapMap.sizSize.Width, frmForm.mapMap.sizSize.Height + 1];


                        for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                        {
                            for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) celLayer[x, y] = frmForm.mapMap.lyrLayers[j].celCells[x, y];
                        }

                        // 表示部分の下端用
                        for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                        {
                            // The new bottom row comes from the whole map when the whole map is
                            // taller than the field, and is empty otherwise.
                            if (frmForm.mapMap.sizSize.Height < frmForm.mapWholeMap.sizSize.Height) celLayer[x, frmForm.mapMap.sizSize.Height] = frmForm.mapWholeMap.lyrLayers[j].celCells[x, frmForm.mapMap.sizSize.Height];
                            else celLayer[x, frmForm.mapMap.sizSize.Height] = new Cell();
                        }
                        frmForm.mapMap.lyrLayers[j].celCells = celLayer;
                        // マップ描画レイヤーを、マップ全体レイヤーに代入
                        if (celLayer.GetLength(1) < frmForm.mapWholeMap.sizSize.Height)
                        {
                            // A taller whole map keeps its array and gets the old field rows
                            // copied back; otherwise it takes this array.
                            for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                            {
                                for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) frmForm.mapWholeMap.lyrLayers[j].celCells[x, y] = celLayer[x, y];
                            }
                        }
                        else frmForm.mapWholeMap.lyrLayers[j].celCells = celLayer;
                    }

                    // 一時ファイル用の拡張
                    Cell[,] celWork = new Cell[frmForm.mapMap.sizSize.Width, frmForm.mapMap.sizSize.Height + 1];

                    // The work layer gains an empty bottom row and is written back to the whole
                    // map by the same rule.
                    for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                    {
                        for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) celWork[x, y] = frmForm.mapMap.lyrWork.celCells[x, y];
                    }

                    // 表示部分の下端用
                    for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++) celWork[x, frmForm.mapMap.sizSize.Height] = new Cell();
                    frmForm.mapMap.lyrWork.celCells = celWork;

                    // マップ描画レイヤーを、マップ全体レイヤーに代入
                    if (celWork.GetLength(1) < frmForm.mapWholeMap.sizSize.Height)
                    {
                        for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                        {
                            for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) frmForm.mapWholeMap.lyrWork.celCells[x, y] = celWork[x, y];
                        }
                    }
                    else frmForm.mapWholeMap.lyrWork.celCells = celWork;

                    // 表示部分拡張
                    frmForm.picMapMain.Size = new Size(frmForm.picMapMain.Size.Width, frmForm.picMapMain.Size.Height + Program.sysSystem.intChipWidth);
                    // 可変用サイズ
                    frmForm.mapMap.sizSize = new Size(frmForm.mapMap.sizSize.Width, frmForm.mapMap.sizSize.Height + 1);
                    // 全体レイヤーのサイズより、可変用サイズが大きかったら
                    if (frmForm.mapWholeMap.sizSize.Height < frmForm.mapMap.sizSize.Height) frmForm.mapWholeMap.sizSize = new Size(frmForm.mapWholeMap.sizSize.Width, frmForm.mapMap.sizSize.Height);
                }

                // This scrolls down one chip on every passing tick, added row or not.
                frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y + Program.sysSystem.intChipWidth);
                frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                frmForm.DrawMap();
            }
        }
        #endregion

        #region private void TimerProc05_CutWidth()
        /// <summary>
        /// マップ編集の横サイズ切除処理
        /// </summary>
        /// <returns></returns>
        private void TimerProc05_CutWidth()
        {
            // Runs per tick while the cursor stays within two chips of the form's left edge; it
            // only scrolls one chip left, and the trimming itself waits for
            // picMapMain_MouseUp_WidthChange.
            if (frmForm.PointToClient(Cursor.Position).X < Program.sysSystem.intChipWidth * 2)
            {
                frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X - Program.sysSystem.intChipWidth, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                // The stored scroll amount is refreshed so the move handler's unscrolled test sees
                // the new position.
                frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                frmForm.DrawMap();
            }
        }
        #endregion

        #region private void TimerProc05_CutHeight()
        /// <summary>
        /// マップ編集の縦サイズ切除処理
        /// </summary>
        /// <returns></returns>
        private void TimerProc05_CutHeight()
        {
            // The upward counterpart: while the cursor stays within two chips of the top, each
            // tick scrolls up one chip; rows are trimmed on mouse-up.
            if (frmForm.PointToClient(Cursor.Position).Y < Program.sysSystem.intChipWidth * 2)
            {
                frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y - Program.sysSystem.intChipWidth);
                frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                frmForm.DrawMap();
            }
        }
        #endregion

        /// <summary>
        /// マウス位置に応じて、サイズ変更用のマウスカーソルに切り替える。
        /// </summary>
        public void ChangeMouseCursor()
        {
            // Both strips are rebuilt from the current field size. For example, with 32-pixel
            // chips and a 20 by 15 field, the right strip runs from (632, 0) to (648, 480) before
            // PnlScrollUnOffset, and the bottom strip from (0, 472) to (640, 488).
            rcASizeChangeAreaVertical
= new RectAngle(frmForm.PnlScrollUnOffset(new Point(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth - 8, 0)),
frmForm.PnlScrollUnOffset(new Point(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth + 8, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth)));
            rcASizeChangeAreaHorizontal
= new RectAngle(frmForm.PnlScrollUnOffset(new Point(0, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth - 8)),
frmForm.PnlScrollUnOffset(new Point(frmForm.mapMap.sizSize.Width * Program.sysSystem.intChipWidth, frmForm.mapMap.sizSize.Height * Program.sysSystem.intChipWidth + 8)));

            // Width wins while the cursor is in the right strip or a width drag runs, unless the
            // height cursor flag from the previous call is still set. So where the strips overlap
            // at the corner, whichever cursor was shown first stays.
            if ((rcASizeChangeAreaVertical.InPointStandard(frmForm.PointToClient(Cursor.Position)) | bolFieldWidthChangingFlg) & !bolFieldHeightChangeCursorFlg)
            {
                frmForm.pnlMapMain.Cursor = Cursors.SizeWE;
                bolFieldWidthChangeCursorFlg = true;
                bolFieldHeightChangeCursorFlg = false;
            }
            else if (rcASizeChangeAreaHorizontal.InPointStandard(frmForm.PointToClient(Cursor.Position)) | bolFieldHeightChangingFlg)
            {
                // The height cursor is used in the bottom strip or during a height drag, including
                // the corner when the width cursor was blocked above.
                frmForm.pnlMapMain.Cursor = Cursors.SizeNS;
                bolFieldWidthChangeCursorFlg = false;
                bolFieldHeightChangeCursorFlg = true;
            }
            else
            {
                // Outside both strips with no drag, both flags are cleared, which also lets the
                // width cursor be chosen on the next call.
                frmForm.pnlMapMain.Cursor = Cursors.Arrow;
                bolFieldWidthChangeCursorFlg = false;
                bolFieldHeightChangeCursorFlg = false;
            }
        }

        #region public void picMapMain_MouseUp_WidthChange()
        /// <summary>
        /// マップフィールドの、横の切り取りを行う
        /// </summary>
        /// <returns></returns>
        public void picMapMain_MouseUp_WidthChange()
        {
            // サイズ変更状態だったら
            if (bolFieldWidthChangingFlg & frmForm.PointToClient(Cursor.Position).X < rcASizeChangeAreaVertical.poiLUCrd.X - 8)
            {
                //フィールドの大きさを、指定した大きさにする。
                int intWidthChangeLineX = intWidthChangeLinePos;
                // The trim runs only when the cursor is released more than 8 pixels left of the
                // right strip. The new width in cells comes from the stored line position, at
                // least one chip: a line at 320 with 32-pixel chips gives (320 + 16) / 32 = 10,
                // and a line at 0 is raised to 32 and gives 1.
                int intWidthChangeCellX = ((intWidthChangeLineX < Program.sysSystem.intChipWidth ? Program.sysSystem.intChipWidth : intWidthChangeLineX)
                    + Program.sysSystem.intChipWidth / 2) / Program.sysSystem.intChipWidth;
                for (int j = 0; j < frmForm.mapMap.lyrLayers.Count; j++)
                {
                    // The trimmed array holds columns 0 through intWidthChangeCellX, one more than
                    // the width set below.
                    Cell[,] celLayer = new Cell[intWidthChangeCellX + 1, frmForm.mapMap.sizSize.Height];
                    for (int x = 0; x <= intWidthChangeCellX; x++)
                    {
                        // Only mapMap is cut; the whole-map layers keep the removed columns, so a
                        // later extension can restore them.
                        for (int y = 0; y < frmForm.mapMap.sizSize.Height; y++) celLayer[x, y] = frmForm.mapMap.lyrLayers[j].celCells[x, y];
                    }
                    frmForm.mapMap.lyrLayers[j].celCells = celLayer;
                }
                // Scrolls left by the removed width, e.g. going from 20 to 10 cells at 32 pixels
                // scrolls back 320 pixels.
                frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X - (frmForm.mapMap.sizSize.Width - intWidthChangeCellX) * Program.sysSystem.intChipWidth, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                // The field size takes the new width only after the scroll above has used the old
                // width.
                frmForm.mapMap.sizSize = new Size(intWidthChangeCellX, frmForm.mapMap.sizSize.Height);

                // 全体レイヤーのサイズより、可変用サイズが大きかったら
                if (frmForm.mapWholeMap.sizSize.Width < frmForm.mapMap.sizSize.Width) frmForm.mapWholeMap.sizSize = new Size(frmForm.mapMap.sizSize.Width, frmForm.mapWholeMap.sizSize.Height);
                // Runs after the new width is stored in sizSize.
                frmForm.slcSelectController.KeepSelectionInField();
            }

            // 状態フラグをオフにする
            bolFieldWidthChangingFlg = false;

            // 描画
            ChangeMouseCursor();
            // ChangeMouseCursor above ran with the drag flag already cleared, so the cursor
            // depends on position alone; the timer is stopped on each release, whether or not a
            // trim happened.
            timMyTimer.Stop();
            bolTimerAriving = false;
            frmForm.DrawMap();
        }
        #endregion

        #region public void picMapMain_MouseUp_HeightChange()
        /// <summary>
        /// マップフィールドの、縦の切り取りを行う
        /// </summary>
        /// <returns></returns>
        public void picMapMain_MouseUp_HeightChange()
        {
            // サイズ変更状態だったら
            if (bolFieldHeightChangingFlg & frmForm.PointToClient(Cursor.Position).Y < rcASizeChangeAreaHorizontal.poiLUCrd.Y - 8)
            {
                //フィールドの大きさを、指定した大きさにする。
                int intHeightChangeLineY = intHeightChangeLinePos;
                // The trim requires release more than 8 pixels above the bottom strip; a line at
                // 480 with 32-pixel chips gives 15 rows, and a line at 0 gives 1.
                int intHeightChangeCellY = ((intHeightChangeLineY < Program.sysSystem.intChipWidth ? Program.sysSystem.intChipWidth : intHeightChangeLineY) + Program.sysSystem.intChipWidth / 2) / Program.sysSystem.intChipWidth;
                for (int j = 0; j < frmForm.mapMap.lyrLayers.Count; j++)
                {
                    // It keeps rows 0 through intHeightChangeCellY of the visible layer; the
                    // whole-map layers keep the cut rows.
                    Cell[,] celLayer = new Cell[frmForm.mapMap.sizSize.Width, intHeightChangeCellY + 1];
                    for (int x = 0; x < frmForm.mapMap.sizSize.Width; x++)
                    {
                        for (int y = 0; y <= intHeightChangeCellY; y++) celLayer[x, y] = frmForm.mapMap.lyrLayers[j].celCells[x, y];
                    }
                    frmForm.mapMap.lyrLayers[j].celCells = celLayer;
                }
                // Scrolls up by the removed height, computed from the old height before sizSize
                // changes on the following lines.
                frmForm.pnlMapMain.AutoScrollPosition = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y - (frmForm.mapMap.sizSize.Height - intHeightChangeCellY) * Program.sysSystem.intChipWidth);
                frmForm.poiPnlScroll = new Point(-frmForm.pnlMapMain.AutoScrollPosition.X, -frmForm.pnlMapMain.AutoScrollPosition.Y);
                frmForm.mapMap.sizSize = new Size(frmForm.mapMap.sizSize.Width, intHeightChangeCellY);

                // 全体レイヤーのサイズより、可変用サイズが大きかったら
                if (frmForm.mapWholeMap.sizSize.Height < frmForm.mapMap.sizSize.Height) frmForm.mapWholeMap.sizSize = new Size(frmForm.mapWholeMap.sizSize.Width, frmForm.mapMap.sizSize.Height);
                // The selection is checked after the new height is stored.
                frmForm.slcSelectController.KeepSelectionInField();
            }

            // 状態フラグをオフにする
            bolFieldHeightChangingFlg = false;

            // 描画
            ChangeMouseCursor();
            // The drag ends on each release: the timer stops, the flag is cleared and the map is
            // repainted.
            timMyTimer.Stop();
            bolTimerAriving = false;
            frmForm.DrawMap();
        }
        #endregion

        #region public void WidthChangeLineDraw(Pen i_pen)
        /// <summary>
        /// マップの横サイズを変更する位置に、線を描画する
        /// </summary>
        /// <returns></returns>
        public void WidthChangeLineDraw(Pen i_pen)
        {
            if (bolFieldWidthChangingFlg)
            {
                // The cursor is taken in offset coordinates, the same space the stored line
                // position uses.
                Point poiLine = frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position));
                // Snaps to the nearest chip multiple with a floor of one chip: X 100 with 32-pixel
                // chips gives (100 + 16) / 32 * 32 = 96, and X 10 gives 32.
                intWidthChangeLinePos = ((poiLine.X < Program.sysSystem.intChipWidth ? Program.sysSystem.intChipWidth : poiLine.X) + Program.sysSystem.intChipWidth / 2) / Program.sysSystem.intChipWidth * Program.sysSystem.intChipWidth;
                // A line that would sit past the panel's visible right edge is pulled back to that
                // edge, floored to a chip multiple.
                if (frmForm.pnlMapMain.ClientSize.Width < frmForm.PnlScrollUnOffset(new Point(intWidthChangeLinePos, 0)).X)
                {
                    intWidthChangeLinePos = frmForm.PnlScrollOffset(new Point(frmForm.pnlMapMain.ClientSize.Width, 0)).X - frmForm.PnlScrollOffset(new Point(frmForm.pnlMapMain.ClientSize.Width, 0)).X % Program.sysSystem.intChipWidth;
                }
                // While scrolled, the line is kept at least two chips right of the visible left
                // edge, the same two-chip margin the move handler uses for scrolling back.
                if (frmForm.poiPnlScroll.X != 0 & frmForm.PnlScrollUnOffset(new Point(intWidthChangeLinePos, 0)).X < Program.sysSystem.intChipWidth * 2) intWidthChangeLinePos = frmForm.PnlScrollOffset(new Point(0, 0)).X + Program.sysSystem.intChipWidth * 2;
                // Drawn on graMapMainBuff over the full picture height; the stored value is what
                // the mouse-up handler turns into the new width.
                frmForm.graMapMainBuff.DrawLine(i_pen, intWidthChangeLinePos, 0, intWidthChangeLinePos, frmForm.picMapMain.Height);
            }
        }
        #endregion

        #region public void HeightChangeLineDraw(Pen i_pen)
        /// <summary>
        /// マップの縦サイズを変更する位置に、線を描画する
        /// </summary>
        /// <returns></returns>
        public void HeightChangeLineDraw(Pen i_pen)
        {
            if (bolFieldHeightChangingFlg)
            {
                // Same steps as the width line, applied to Y.
                Point poiLine = frmForm.PnlScrollOffset(frmForm.PointToClient(Cursor.Position));
                // Rounds to the nearest chip multiple with a one-chip floor, e.g. Y 200 with
                // 32-pixel chips gives (200 + 16) / 32 * 32 = 192.
                intHeightChangeLinePos = ((poiLine.Y < Program.sysSystem.intChipWidth ? Program.sysSystem.intChipWidth : poiLine.Y) + Program.sysSystem.intChipWidth / 2) / Program.sysSystem.intChipWidth * Program.sysSystem.intChipWidth;
                // A line below the panel's visible bottom is pulled back to that bottom, floored
                // to a chip multiple.
                if (frmForm.pnlMapMain.ClientSize.Height < frmForm.PnlScrollUnOffset(new Point(0, intHeightChangeLinePos)).Y)
                {
                    intHeightChangeLinePos = frmForm.PnlScrollOffset(new Point(0, frmForm.pnlMapMain.ClientSize.Height)).Y - frmForm.PnlScrollOffset(new Point(0, frmForm.pnlMapMain.ClientSize.Height)).Y % Program.sysSystem.intChipWidth;
                }
                // While scrolled vertically, the line stays at least two chips below the visible
                // top.
                if (frmForm.poiPnlScroll.Y != 0 & frmForm.PnlScrollUnOffset(new Point(0, intHeightChangeLinePos)).Y < Program.sysSystem.intChipWidth * 2) intHeightChangeLinePos = frmForm.PnlScrollOffset(new Point(0, 0)).Y + Program.sysSystem.intChipWidth * 2;
                // Drawn across the full picture width; picMapMain_MouseUp_HeightChange reads the
                // stored Y.
                frmForm.graMapMainBuff.DrawLine(i_pen, 0, intHeightChangeLinePos, frmForm.picMapMain.Width, intHeightChangeLinePos);
            }
        }
        #endregion
    }
}

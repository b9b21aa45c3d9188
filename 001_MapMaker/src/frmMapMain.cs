/*
 * Edits a tile map shown in a scrollable picture box. Mouse events on the picture go, by the
 * toolbar button last pressed, to drawing, deleting or the selection controller, but only while
 * the cursor is not on a size-change strip at the field's right or bottom edge. Edits are staged:
 * drawing stamps tiles into mapMap.lyrWork, and deleting only sets bolPreDeleteFlg; mouse-up then
 * moves the work tiles into the active layer or removes the flagged tiles. DrawMap rebuilds one
 * bitmap per call, stacking checked layers by list index with the work layer on top. The layer
 * list picks what shows and which layer is active, and several edits end by copying the visible
 * map cell by cell into mapWholeMap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics; //for Debug.Print("")

namespace MapMaker
{
    public partial class frmMapMain : Form
    {
        //オリジナルフィールド
        public frmMapChips frmMapChipsInstance = null;
        /// <summary>
        /// Last landing area of a draw or delete stroke; the mouse-move handlers skip any cursor
        /// inside its rcADrawDisable, so one spot is not stamped again on every move event.
        /// </summary>
        public DrawArea draDrawArea;
        /// <summary>
        /// Chip sheet that the plain draw path on mouse-down paints straight onto graMapMain,
        /// before the full redraw.
        /// </summary>
        public Image imgMapChips { get; set; }

        /// <summary>
        /// Graphics created once from picMapMain in the constructor; only the mouse-down draw path
        /// paints on it directly.
        /// </summary>
        public Graphics graMapMain { get; set; }
        /// <summary>
        /// Graphics on the bitmap that DrawMap is building; it is disposed at the end of DrawMap,
        /// so it is only usable during that call and the helpers it invokes.
        /// </summary>
        public Graphics graMapMainBuff { get; set; }

        /// <summary>
        /// Map being edited; its lyrLayers are indexed by the same numbers as clbLayers rows, and
        /// lyrWork holds the uncommitted stroke.
        /// </summary>
        public Map mapMap { get; set; }
        /// <summary>
        /// Layer that receives committed draws and deletes; DrawLayer always paints it in colour.
        /// </summary>
        public Layer lyrActive { get; set; }
        /// <summary>
        /// Highest clbLayers row index that the key/index lookups scan up to.
        /// </summary>
        public int intLayerIndexMax { get; set; }
        /// <summary>
        /// Row index of the item last toggled in clbLayers, restored if the user unchecks every
        /// layer.
        /// </summary>
        public int intLastCheckedLayerIndex { get; set; }
        /// <summary>
        /// Name of the checked toolbar button; the mouse handlers compare it with the literal
        /// button names.
        /// </summary>
        private string strPushedTsbName { get; set; }
        /// <summary>
        /// Dotted field outline, recomputed on every DrawMap.
        /// </summary>
        private RectAngle rcAField { get; set; }
        /// <summary>
        /// Receives the visible map's cells via TraceMainMapToWholeMap after draws, fills, pastes
        /// and cuts.
        /// </summary>
        public Map mapWholeMap { get; set; }
        private FieldSizeController fscFieldSizeController { get; set; }
        public FlexTileController ftcFlexTileController { get; set; }
        public SelectController slcSelectController { get; set; }
        /// <summary>
        /// Current panel scroll position in pixels, refreshed by pnlMapMain_Scroll and used to move
        /// between panel and map coordinates.
        /// </summary>
        public Point poiPnlScroll { get; set; } = new Point(0, 0);

        /// <summary>
        /// Order matters here: controls must exist before the chip window, maps and graphics are
        /// set up, and clbLayers must be filled before lyrActive picks layer 0.
        /// </summary>
        public frmMapMain()
        {
            // The chip window is created with this form as owner and shown at once, so it sits
            // beside the map from the start.
            InitializeComponent();

            //clbLayes周辺
            frmMapChipsInstance = new frmMapChips(this);
            frmMapChipsInstance.Show();
            // Putting the picture box inside the auto-scrolling panel lets the panel scroll it
            // once DrawMap sizes it to the field.
            pnlMapMain.Controls.Add(picMapMain);

            mapMap = new Map();
            mapWholeMap = new Map();

            // Graphics taken from the picture box itself; later changes to picMapMain.Image do not
            // redirect it.
            graMapMain = picMapMain.CreateGraphics();
            // The starting image path is taken from application settings, relative to the
            // executable folder.
            picMapMain.Image = Image.FromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Settings.Default.strDefaultImgPath));

            //空の作業レイヤーを作る.OnMouse動作のテンポラリ用
            draDrawArea = new DrawArea(new Point(0, 0), new Point(0, 0), this);

            //clbLayersに初期値を付ける
            MakeLayersClb();
            // Layer 0 matches the row that MakeLayersClb checks.
            lyrActive = mapMap.lyrLayers[0];

            // Drawing is the starting tool, so the toolbar and strPushedTsbName must agree.
            tsbDraw.Checked = true;
            strPushedTsbName = tsbDraw.Name;

            // The three controllers take this form, so they are built after the maps and the layer
            // list they read.
            fscFieldSizeController = new FieldSizeController(this);

            ftcFlexTileController = new FlexTileController(this);

            slcSelectController = new SelectController(this);

            // Right-edge strip 16 px wide centred on the field's right edge and as tall as the
            // field; with 20 columns of 32 px it runs from x = 632 to x = 648. Scroll is still
            // zero here, so the unoffset changes nothing.
            fscFieldSizeController.rcASizeChangeAreaVertical = new RectAngle(
                PnlScrollUnOffset(new Point(mapMap.sizSize.Width * Program.sysSystem.intChipWidth - 8, 0))
                , PnlScrollUnOffset(new Point(mapMap.sizSize.Width * Program.sysSystem.intChipWidth + 8, mapMap.sizSize.Height * Program.sysSystem.intChipWidth)));

            // Bottom-edge strip built the same way: from y = height in pixels minus 8 to plus 8,
            // across the full field width.
            fscFieldSizeController.rcASizeChangeAreaHorizontal = new RectAngle(
                PnlScrollUnOffset(new Point(0, mapMap.sizSize.Height * Program.sysSystem.intChipWidth - 8))
                , PnlScrollUnOffset(new Point(mapMap.sizSize.Width * Program.sysSystem.intChipWidth, mapMap.sizSize.Height * Program.sysSystem.intChipWidth + 8)));
        }

        private void frmMapMain_Load(object sender, EventArgs e)
        {
        }

        private void picMapMain_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Tool actions run only when neither size-change cursor flag is set, so dragging an edge
        /// never paints or deletes; the size-change tracking below runs on every move.
        /// </summary>
        private void picMapMain_MouseMove(object sender, MouseEventArgs e)
        {
            if (!fscFieldSizeController.bolFieldWidthChangeCursorFlg & !fscFieldSizeController.bolFieldHeightChangeCursorFlg)
            {
                switch (strPushedTsbName)
                {
                    case "tsbSelect":
                        slcSelectController.MouseMove();
                        break;

                    case "tsbDraw":
                        picMapMain_MouseMove_Draw();
                        break;

                    case "tsbDelete":
                        picMapMain_MouseMove_Delete();
                        break;

                    case "tsbDeleteAllTiles":
                        picMapMain_MouseMove_DeleteAllTiles();
                        break;
                }
            }

            // These run unconditionally so the controller can update its cursor flags as the
            // pointer enters or leaves a strip.
            fscFieldSizeController.picMapMain_MouseMove_WidthChange();
            fscFieldSizeController.picMapMain_MouseMove_HeightChange();
        }

        /// <summary>
        /// Same routing as mouse-move: tool action first unless on a strip, then the size-change
        /// flags are armed.
        /// </summary>
        private void picMapMain_MouseDown(object sender, MouseEventArgs e)
        {
            if (!fscFieldSizeController.bolFieldWidthChangeCursorFlg & !fscFieldSizeController.bolFieldHeightChangeCursorFlg)
            {
                switch (strPushedTsbName)
                {
                    case "tsbSelect":
                        slcSelectController.MouseDown();
                        break;

                    case "tsbDraw":
                        picMapMain_MouseDown_Draw();
                        break;

                    case "tsbDelete":
                        picMapMain_MouseDown_Delete();
                        break;

                    case "tsbDeleteAllTiles":
                        picMapMain_MouseDown_DeleteAllTiles();
                        break;
                }
            }

            // This runs after the tool switch, so a press that starts a resize never reaches a
            // tool.
            picMapMain_MouseDown_WidthHeightChange();
        }

        private void picMapMain_MouseDown_WidthHeightChange()
        {
            ///<summary>マップ横幅or縦幅変更領域をクリックされているときは、フラグを立てる</summary>

            if (fscFieldSizeController.bolFieldWidthChangeCursorFlg)
                fscFieldSizeController.bolFieldWidthChangingFlg = true;

            // The two checks are independent; where both strips meet, both width and height
            // changes start.
            if (fscFieldSizeController.bolFieldHeightChangeCursorFlg)
                fscFieldSizeController.bolFieldHeightChangingFlg = true;
        }

        /// <summary>
        /// Also called from the wheel handler with null arguments; neither argument is read.
        /// </summary>
        private void pnlMapMain_Scroll(object sender, ScrollEventArgs e)
        {
            //スクロールしたときの位置を格納する
            //同時にpicMapMainを再描画する（Scroll⇒draw.Width/Height格納がある前にpicMapMain->Paintがあるので）
            poiPnlScroll = new Point
                (
                    pnlMapMain.HorizontalScroll.Value
                    , pnlMapMain.VerticalScroll.Value
                );

            // DrawMap ignores the paint arguments, so passing nulls is enough to force a full
            // redraw.
            frmMapMain_Paint(null, null);
        }

        /// <summary>
        /// Adds the scroll position: with scroll (64, 32), point (10, 10) becomes (74, 42).
        /// PnlScrollUnOffset is the inverse.
        /// </summary>
        public Point PnlScrollOffset(Point i_poiPoint)
        {
            return new Point
                (
                    i_poiPoint.X + poiPnlScroll.X
                    , i_poiPoint.Y + poiPnlScroll.Y
                );
        }

        public Point PnlScrollUnOffset(Point i_poiPoint)
        {
            return new Point
                (
                    i_poiPoint.X - poiPnlScroll.X
                    , i_poiPoint.Y - poiPnlScroll.Y
                );
        }

        /// <summary>
        /// Commits the staged stroke of the active tool, unless a resize is under way, then ends
        /// any resize.
        /// </summary>
        private void picMapMain_MouseUp(object sender, MouseEventArgs e)
        {
            if (!fscFieldSizeController.bolFieldWidthChangeCursorFlg & !fscFieldSizeController.bolFieldHeightChangeCursorFlg)
            {
                switch (strPushedTsbName)
                {
                    case "tsbSelect":
                        slcSelectController.MouseUp();
                        break;

                    case "tsbDraw":
                        picMapMain_MouseUp_Draw();
                        break;

                    case "tsbDelete":
                        picMapMain_MouseUp_Delete();
                        break;

                    case "tsbDeleteAllTiles":
                        picMapMain_MouseUp_DeleteAllTiles();
                        break;
                }
            }

            fscFieldSizeController.picMapMain_MouseUp_WidthChange();
            fscFieldSizeController.picMapMain_MouseUp_HeightChange();
        }

        /// <summary>
        /// Every form paint rebuilds the map bitmap rather than reusing the last one.
        /// </summary>
        private void frmMapMain_Paint(object sender, PaintEventArgs e)
        {
            DrawMap();
        }

        public void DrawMap()
        {
            // Bitmap exactly the field's size: 20 x 15 cells of 32 px give 640 x 480. Chips are
            // square, so intChipWidth serves for both sides.
            Bitmap bmp = new Bitmap
                (
                    Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width * Program.sysSystem.intChipWidth
                    , Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height * Program.sysSystem.intChipWidth
                );

            graMapMainBuff = Graphics.FromImage(bmp);
            // White fill so empty cells and removed tiles leave no trace of an earlier frame.
            graMapMainBuff.FillRectangle(Brushes.White, 0, 0, mapMap.sizSize.Width * Program.sysSystem.intChipWidth, mapMap.sizSize.Height * Program.sysSystem.intChipWidth);

            //本来表示レイヤを下から描画
            for (int i = 0; i <= intLayerIndexMax; i++)
            {
                // Layers are stacked by row index: for each i from 0 up, a layer is drawn only if
                // its row is checked, so higher rows cover lower ones.
                foreach (KeyValuePair pair in clbLayers.CheckedItems)
                {
                    if (getClbLayersIndexFromKey(pair.Key) == i)
                    {
                        // The row index from the lookup is also the index into lyrLayers.
                        if (mapMap.lyrLayers[i] != null)
                            DrawLayer(mapMap.lyrLayers[i]);
                    }
                }
            }

            //作業レイヤを最前で描画
            DrawLayer(mapMap.lyrWork);

            Pen aqPen = new Pen(Color.Blue, 3f);
            aqPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            // Corner points are one cell short of the bitmap size, as RectAngle takes cell corner
            // positions.
            rcAField = new RectAngle(new Point(0, 0), new Point((mapMap.sizSize.Width - 1) * Program.sysSystem.intChipWidth, (mapMap.sizSize.Height - 1) * Program.sysSystem.intChipWidth));
            RectAngle.drawRectAngle(graMapMainBuff, aqPen, rcAField);
            // The resize strips are drawn with the same dotted blue pen on the same buffer.
            fscFieldSizeController.WidthChangeLineDraw(aqPen);
            fscFieldSizeController.HeightChangeLineDraw(aqPen);

            // The red selection frame is drawn last so it stays above all tiles.
            if (slcSelectController.rcASelectedArea != null)
            {
                Pen rdPen = new Pen(Color.Red, 2f);
                RectAngle.drawRectAngle(graMapMainBuff, rdPen, slcSelectController.rcASelectedArea);
            }

            // Assigning the bitmap makes the AutoSize picture box resize to the field, which the
            // panel then scrolls.
            picMapMain.Image = bmp;
            graMapMainBuff.Dispose();
        }

        /// <summary>
        /// Draws every tile of one layer onto graMapMainBuff in list order, so later tiles in a
        /// cell cover earlier ones.
        /// </summary>
        private void DrawLayer(Layer i_lyrLayer)
        {
            Image img = null;
            DrawArea drwra;
            Point poiTilePos, poiTilePosCrd;
            Rectangle rcTarget;

            for (int x = 0; x <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width - 1; x++)
            {
                for (int y = 0; y <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height - 1; y++)
                {
                    // Tiles flagged for deletion are skipped, so a delete stroke shows its effect
                    // before mouse-up removes them.
                    for (int i = 0; i <= i_lyrLayer.celCells[x, y].tilTiles.Count() - 1; i++)
                    {
                        if (!i_lyrLayer.celCells[x, y].tilTiles[i].bolPreDeleteFlg)
                        {
                            // The active and work layers are always in colour; other layers turn
                            // gray only when the checkbox is ticked.
                            if (i_lyrLayer == lyrActive | i_lyrLayer == mapMap.lyrWork)
                                img = i_lyrLayer.celCells[x, y].tilTiles[i].mciMapChipsImg.imgColorful;
                            else
                            {
                                if (cbxGrayFlg.Checked)
                                    img = i_lyrLayer.celCells[x, y].tilTiles[i].mciMapChipsImg.imgGray;
                                else
                                    img = i_lyrLayer.celCells[x, y].tilTiles[i].mciMapChipsImg.imgColorful;
                            }

                            //通常描画
                            if (i_lyrLayer.celCells[x, y].tilTiles[i].mciFlexMapChipsImg == null)
                            {
                                // Both corners are the same cell, so the target is one chip at
                                // pixel (x * chip, y * chip).
                                drwra = new DrawArea(
                                    Common.OffsetEX(new Point(0, 0), x * Program.sysSystem.intChipWidth, y * Program.sysSystem.intChipWidth),
                                    Common.OffsetEX(new Point(0, 0), x * Program.sysSystem.intChipWidth, y * Program.sysSystem.intChipWidth), this);

                                poiTilePos = i_lyrLayer.celCells[x, y].tilTiles[i].poiPosition;
                                // poiPosition is the tile's cell position in the chip sheet; with
                                // chip 32, (3, 2) selects the source pixels starting at (96, 64).
                                poiTilePosCrd = new Point(poiTilePos.X * Program.sysSystem.intChipWidth, poiTilePos.Y * Program.sysSystem.intChipWidth);

                                rcTarget = new RectAngle(poiTilePosCrd, poiTilePosCrd).ToRectangle();

                                graMapMainBuff.DrawImage(img, drwra.ToRectangle(), rcTarget, GraphicsUnit.Pixel);
                            }
                            //フレキシル描画
                            else
                            {
                                // Tiles with a flexible image are drawn by the flex controller,
                                // which receives the chosen colour or gray image and the cell and
                                // tile index.
                                ftcFlexTileController.DrawFlexTiles(i_lyrLayer, img, x, y, i);
                            }
                        }
                    }
                }
            }
        }

        private void pnlMapMain_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Adds two rows with keys 0 and 1 labelled by number, sets the scan limit to 1 and checks
        /// row 0 only.
        /// </summary>
        private void MakeLayersClb()
        {
            for (int i = 0; i <= 1; i++)
            {
                KeyValuePair kvp = new KeyValuePair(i, "レイヤ" + i.ToString());
                clbLayers.Items.Add(kvp);
                intLayerIndexMax = 1;
            }

            clbLayers.SetItemChecked(0, true);
            intLastCheckedLayerIndex = 0;
        }

        /// <summary>
        /// Redraws the map; the designer's ItemCheck wiring takes an ItemCheckEventHandler.
        /// </summary>
        private void clbLayers_ItemCheck(object sender, EventArgs e)
        {
            DrawMap();
        }

        private void clbLayers_ValueMemberChanged(object sender, ItemCheckEventArgs e)
        {
        }

        private void clbLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ItemCheck fires before the check state changes, so this records the row being toggled,
        /// not its new state.
        /// </summary>
        private void clbLayers_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            intLastCheckedLayerIndex = e.Index;
        }

        private void cbxGrayFlg_CheckedChanged(object sender, EventArgs e)
        {
            DrawMap();
        }

        /// <summary>
        /// Takes the largest item under the ordering of this KeyValuePair type and returns its Key.
        /// </summary>
        private int getMaxLayersKey()
        {
            return clbLayers.Items.Cast<KeyValuePair>().Max().Key;
        }

        private int getMaxLayersIndex()
        {
            return getClbLayersIndexFromKey(getMaxLayersKey());
        }

        /// <summary>
        /// Row index of the largest checked item; it throws if nothing is checked, which the
        /// selection handler rules out first.
        /// </summary>
        private int getMaxLayersSelectedKeyIndex()
        {
            return getClbLayersIndexFromKey(clbLayers.CheckedItems.Cast<KeyValuePair>().Max().Key);
        }

        /// <summary>
        /// Linear scan of rows 0 to intLayerIndexMax; with keys 0 and 1 in order, key 1 gives 1. No
        /// match gives -1.
        /// </summary>
        public int getClbLayersIndexFromKey(int i_intKey)
        {
            for (int i = 0; i <= intLayerIndexMax; i++)
                if (clbLayers.Items[i] != null)
                    if (((KeyValuePair)clbLayers.Items[i]).Key == i_intKey)
                        return i;

            return -1;
        }

        /// <summary>
        /// Returns the key at the given row when that key lies between 0 and intLayerIndexMax,
        /// otherwise -1.
        /// </summary>
        private int getClbLayersKeyFromIndex(int i_intIndex)
        {
            //ClickListのIndexは常に0から始まり、Listに値が入っているときは必ず連続して入っているので
            //Key同インデックスを走査すればいい
            for (int i = 0; i <= intLayerIndexMax; i++)
                if (clbLayers.Items[i] != null)
                    if (((KeyValuePair)clbLayers.Items[i_intIndex]).Key == i)
                        return ((KeyValuePair)clbLayers.Items[i_intIndex]).Key;

            return -1;
        }

        /// <summary>
        /// Runs after a click has changed the checks; unchecking the last layer is undone by
        /// checking the last toggled row again.
        /// </summary>
        private void clbLayers_SelectedValueChanged(object sender, EventArgs e)
        {
            if (clbLayers.CheckedItems.Count == 0)
            {
                MessageBox.Show("少なくとも1つのレイヤを選択する必要があります。");
                clbLayers.SetItemChecked(intLastCheckedLayerIndex, true);
            }
            else
            {
                // The active layer becomes the highest checked row, so checking a higher layer
                // moves editing to it.
                lyrActive = mapMap.lyrLayers[getMaxLayersSelectedKeyIndex()];
                DrawMap();
            }
        }

        /// <summary>
        /// Makes the four tool buttons act as a radio group; each clicked item is cast to
        /// ToolStripButton, which all four items are.
        /// </summary>
        private void tlsToolBar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            //すべてのボタンチェックをはずす
            tsbSelect.Checked = false;
            tsbDraw.Checked = false;
            tsbDelete.Checked = false;
            tsbDeleteAllTiles.Checked = false;

            //チェックをつける
            ((ToolStripButton)e.ClickedItem).Checked = true;

            //押されているボタンの名称を格納
            strPushedTsbName = e.ClickedItem.Name;
        }

        /// <summary>
        /// Left button starts a stroke from the tab chosen in the chip window; right button throws
        /// away the uncommitted work layer. Control.MouseButtons gives the current button state,
        /// not the event's button.
        /// </summary>
        private void picMapMain_MouseDown_Draw()
        {
            ///<summary>
            //Mouseダウン時動作：作業レイヤに着地エリアのタイルを置く</summary>

            //左クリック時の動作
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                //選択されているタブを返す
                MyPictureBox picTmp = ((MyTabPage)frmMapChipsInstance.tbcTabs.SelectedTab).pnlChild.picChild;

                //コピータブのとき
                if (frmMapChipsInstance.tbcTabs.SelectedTab.GetType() == typeof(CopyTabPage))
                {
                    // A copy tab stamps tiles copied earlier instead of a chip rectangle.
                    picMapMain_MouseDown_Draw_Copy((CopyPictureBox)picTmp);
                }
                //フレキシルのとき
                else if (((MyTabPage)frmMapChipsInstance.tbcTabs.SelectedTab).cbxFlexTileFlg.Checked)
                {
                    // Flexible tiles are handled by the flex controller.
                    ftcFlexTileController.picMapMain_MouseDown_Draw(picTmp);
                }
                //通常
                else
                {
                    //picChildから赤点線矩形を取得（原点が左上とは限らない）
                    RectAngle rcArea = picTmp.rcARedZone;

                    // The second corner adds the red zone's size less one chip: a 96 x 64 zone
                    // with chip 32 gives an area of 3 x 2 cells from the cursor.
                    DrawArea drwra = new DrawArea(
                        this.PointToClient(PnlScrollOffset(Cursor.Position)),
                        this.PointToClient(new Point(PnlScrollOffset(Cursor.Position).X + rcArea.sizSize.Width - Program.sysSystem.intChipWidth,
                       PnlScrollOffset(Cursor.Position).Y + rcArea.sizSize.Height - Program.sysSystem.intChipWidth)),
                        this);

                    // No stamping over any cell of the work layer that already has tiles in this
                    // stroke.
                    if (!ChkExistTilesInDrawArea(mapMap.lyrWork, drwra))
                    {
                        draDrawArea = drwra;
                        //メインの作業用画像面に画像を書き込み
                        graMapMain.DrawImage(imgMapChips, draDrawArea.ToRectangle(), rcArea.ToRectangle(), GraphicsUnit.Pixel);

                        //作業レイヤにタイルを追加する
                        for (int x = 0; x <= (draDrawArea.sizSize.Width / Program.sysSystem.intChipWidth) - 1; x++)
                        {
                            for (int y = 0; y <= (draDrawArea.sizSize.Height / Program.sysSystem.intChipWidth) - 1; y++)
                            {
                                var cellX = draDrawArea.poiLUTile.X + x;
                                var cellY = draDrawArea.poiLUTile.Y + y;

                                // Cells outside the field are dropped, so a stamp at the edge is
                                // clipped.
                                if (0 <= cellX & cellX < mapMap.sizSize.Width & 0 <= cellY & cellY < mapMap.sizSize.Height)
                                    mapMap.lyrWork.celCells[cellX, cellY].tilTiles.Add(new Tile(picTmp.mciImg, Common.OffsetEX(picTmp.rcARedZone.poiLUTile, x, y)));
                            }
                        }
                    }
                }

                //再描画
                DrawMap();
            }

            //右クリック時の動作
            if ((Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right)
            {
                //作業レイヤのみ初期化
                mapMap.lyrWork = new Layer(mapMap.sizSize);

                // Replacing the work layer drops the stroke before mouse-up can commit it.
                DrawMap();
            }
        }

        /// <summary>
        /// Stamps the copy tab's layer: cell (x, y) of that layer goes to the area's top-left cell
        /// plus (x, y), each tile added as a Clone.
        /// </summary>
        private void picMapMain_MouseDown_Draw_Copy(CopyPictureBox i_picActive)
        {
            //i_picActiveから赤点線矩形を取得（原点が左上とは限らない）
            RectAngle rcArea = i_picActive.rcARedZone;

            DrawArea drwra = new DrawArea(
                this.PointToClient(PnlScrollOffset(Cursor.Position)),
                this.PointToClient(new Point(PnlScrollOffset(Cursor.Position).X + rcArea.sizSize.Width - Program.sysSystem.intChipWidth,
                PnlScrollOffset(Cursor.Position).Y + rcArea.sizSize.Height - Program.sysSystem.intChipWidth)),
               this);

            // Same overlap rule as plain drawing; a covered area adds nothing.
            if (!ChkExistTilesInDrawArea(mapMap.lyrWork, drwra))
            {
                draDrawArea = drwra;

                //作業レイヤにタイルを追加する
                for (int x = 0; x <= (draDrawArea.sizSize.Width / Program.sysSystem.intChipWidth) - 1; x++)
                {
                    for (int y = 0; y <= (draDrawArea.sizSize.Height / Program.sysSystem.intChipWidth) - 1; y++)
                    {
                        var cellX = draDrawArea.poiLUTile.X + x;
                        var cellY = draDrawArea.poiLUTile.Y + y;

                        // Only field cells receive tiles; the source cell index comes from the
                        // loop offset, not from the target.
                        if (0 <= cellX & cellX < mapMap.sizSize.Width & 0 <= cellY & cellY < mapMap.sizSize.Height)
                            for (int i = 0; i <= i_picActive.lyrLayer.celCells[x, y].tilTiles.Count - 1; i++)
                                mapMap.lyrWork.celCells[cellX, cellY].tilTiles.Add(i_picActive.lyrLayer.celCells[x, y].tilTiles[i].Clone());
                    }
                }
                //再描画
                DrawMap();
            }
        }

        /// <summary>
        /// Left click flags the top tile of one cell; right click clears every flag in the active
        /// layer, cancelling the stroke.
        /// </summary>
        private void picMapMain_MouseDown_Delete()
        {
            ///<summary>
            //Mouseダウン時動作:前面タイルを削除する</summary>

            //左クリック時の動作
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                // The cursor is converted to client coordinates before the scroll offset is added,
                // the reverse of the draw path's order. A cell outside the field is skipped, as in
                // the mouse-move variant.
                draDrawArea = new DeleteArea(PnlScrollOffset(this.PointToClient(Cursor.Position)), this);

                //画像を1つでも持っているタイルについては、保持フラグを立てた画像を被せる
                if (0 <= draDrawArea.poiLUTile.X & draDrawArea.poiLUTile.X < mapMap.sizSize.Width & 0 <= draDrawArea.poiLUTile.Y & draDrawArea.poiLUTile.Y < mapMap.sizSize.Height
                    && lyrActive.celCells[draDrawArea.poiLUTile.X, draDrawArea.poiLUTile.Y].tilTiles.Count != 0)
                {
                    List<Tile> lstTile = lyrActive.celCells[draDrawArea.poiLUTile.X, draDrawArea.poiLUTile.Y].tilTiles;
                    // The top tile is the last in the list, the one drawn on top.
                    lstTile[lstTile.Count - 1].bolPreDeleteFlg = true;

                    //再描画
                    DrawMap();
                }
            }

            //右クリック時の動作
            if ((Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right)
            {
                // Clearing the flags restores the tiles both on screen and for the coming
                // mouse-up.
                AllPutBackPreDelete();
                //再描画
                DrawMap();
            }
        }

        /// <summary>
        /// Like single delete, but every tile in the clicked cell is flagged.
        /// </summary>
        private void picMapMain_MouseDown_DeleteAllTiles()
        {
            ///<summary>
            //Mouseダウン時動作:全タイルを削除する</summary>

            //左クリック時の動作
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                draDrawArea = new DeleteArea(PnlScrollOffset(this.PointToClient(Cursor.Position)), this);

                //画像を1つでも持っているタイルについては、保持フラグを立てた画像を被せる
                if (0 <= draDrawArea.poiLUTile.X & draDrawArea.poiLUTile.X < mapMap.sizSize.Width & 0 <= draDrawArea.poiLUTile.Y & draDrawArea.poiLUTile.Y < mapMap.sizSize.Height
                    && lyrActive.celCells[draDrawArea.poiLUTile.X, draDrawArea.poiLUTile.Y].tilTiles.Count != 0)
                {
                    List<Tile> lstTile = lyrActive.celCells[draDrawArea.poiLUTile.X, draDrawArea.poiLUTile.Y].tilTiles;

                    foreach (Tile item in lstTile)
                    {
                        item.bolPreDeleteFlg = true;
                    }

                    //再描画
                    DrawMap();
                }
            }

            //右クリック時の動作
            if ((Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right)
            {
                AllPutBackPreDelete();
                //再描画
                DrawMap();
            }
        }

        /// <summary>
        /// Clears bolPreDeleteFlg in all cells of the active layer only.
        /// </summary>
        private void AllPutBackPreDelete()
        {
            for (int x = 0; x < mapMap.sizSize.Width; x++)
            {
                for (int y = 0; y < mapMap.sizSize.Height; y++)
                {
                    foreach (Tile item in lyrActive.celCells[x, y].tilTiles)
                        item.bolPreDeleteFlg = false;
                }
            }
        }

        /// <summary>
        /// Continues a draw stroke while the left button is held; the same three source paths as
        /// mouse-down, without painting straight to graMapMain.
        /// </summary>
        private void picMapMain_MouseMove_Draw()
        {
            ///<summary>
            //Mouseダウン時動作：作業レイヤに着地エリアのタイルを置く</summary>

            //ダウン時のみ動作
            //pic座標系で、描画禁止エリアにカーソルが入っていないとき
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left & !draDrawArea.rcADrawDisable.InPoint(this.PointToClient(PnlScrollOffset(Cursor.Position))))
            {
                //選択されているタブを返す
                MyPictureBox picTmp = ((MyTabPage)frmMapChipsInstance.tbcTabs.SelectedTab).pnlChild.picChild;

                //コピータブのとき
                if (frmMapChipsInstance.tbcTabs.SelectedTab.GetType() == typeof(CopyTabPage))
                {
                    // The copy path does not redraw itself; the DrawMap below covers it.
                    MouseMove_Draw_Copy((CopyPictureBox)picTmp);
                }
                //フレキシルのとき
                else if (((MyTabPage)frmMapChipsInstance.tbcTabs.SelectedTab).cbxFlexTileFlg.Checked)
                {
                    ftcFlexTileController.picMapMain_MouseMove_Draw(picTmp);
                }
                //通常
                else
                {
                    //picChildから赤点線矩形を取得（原点が左上とは限らない）
                    RectAngle rcArea = picTmp.rcARedZone;

                    //次の着地点があるのか判定する
                    DrawArea drwra = new DrawArea(
                        this.PointToClient(PnlScrollOffset(Cursor.Position)),
                        this.PointToClient(new Point(PnlScrollOffset(Cursor.Position).X + rcArea.sizSize.Width - Program.sysSystem.intChipWidth,
                        PnlScrollOffset(Cursor.Position).Y + rcArea.sizSize.Height - Program.sysSystem.intChipWidth)),
                        this);

                    // The overlap check stops a drag from stacking the same stamp on cells already
                    // covered in this stroke.
                    if (!ChkExistTilesInDrawArea(mapMap.lyrWork, drwra))
                    {
                        draDrawArea = drwra;

                        //作業レイヤにタイルを追加する
                        for (int x = 0; x <= (draDrawArea.sizSize.Width / Program.sysSystem.intChipWidth) - 1; x++)
                        {
                            for (int y = 0; y <= (draDrawArea.sizSize.Height / Program.sysSystem.intChipWidth) - 1; y++)
                            {
                                var cellX = draDrawArea.poiLUTile.X + x;
                                var cellY = draDrawArea.poiLUTile.Y + y;

                                if (0 <= cellX & cellX < mapMap.sizSize.Width & 0 <= cellY & cellY < mapMap.sizSize.Height)
                                    mapMap.lyrWork.celCells[cellX, cellY].tilTiles.Add(new Tile(picTmp.mciImg, Common.OffsetEX(picTmp.rcARedZone.poiLUTile, x, y)));
                            }
                        }
                    }
                }

                //再描画
                DrawMap();
            }
        }

        /// <summary>
        /// Move-time copy stamp; same mapping and clipping as the mouse-down version, with the
        /// redraw left to the caller.
        /// </summary>
        private void MouseMove_Draw_Copy(CopyPictureBox i_picActive)
        {
            //i_picActiveから赤点線矩形を取得（原点が左上とは限らない）
            RectAngle rcArea = i_picActive.rcARedZone;

            //次の着地点があるのか判定する
            DrawArea drwra = new DrawArea(
                this.PointToClient(PnlScrollOffset(Cursor.Position)),
                this.PointToClient(new Point(PnlScrollOffset(Cursor.Position).X + rcArea.sizSize.Width - Program.sysSystem.intChipWidth,
                PnlScrollOffset(Cursor.Position).Y + rcArea.sizSize.Height - Program.sysSystem.intChipWidth)),
               this);

            if (!ChkExistTilesInDrawArea(mapMap.lyrWork, drwra))
            {
                draDrawArea = drwra;

                //作業レイヤにタイルを追加する
                for (int x = 0; x <= (draDrawArea.sizSize.Width / Program.sysSystem.intChipWidth) - 1; x++)
                {
                    for (int y = 0; y <= (draDrawArea.sizSize.Height / Program.sysSystem.intChipWidth) - 1; y++)
                    {
                        var cellX = draDrawArea.poiLUTile.X + x;
                        var cellY = draDrawArea.poiLUTile.Y + y;

                        if (0 <= cellX & cellX < mapMap.sizSize.Width & 0 <= cellY & cellY < mapMap.sizSize.Height)
                            for (int i = 0; i <= i_picActive.lyrLayer.celCells[x, y].tilTiles.Count - 1; i++)
                                mapMap.lyrWork.celCells[cellX, cellY].tilTiles.Add(i_picActive.lyrLayer.celCells[x, y].tilTiles[i].Clone());
                    }
                }
            }
        }

        /// <summary>
        /// Scans every cell from the area's top-left to bottom-right tile inclusive, skipping cells
        /// outside the field; any cell with a tile makes the result true. A 2 x 2 area at (19, 0)
        /// on a 20-wide field checks only column 19.
        /// </summary>
        public bool ChkExistTilesInDrawArea(Layer i_lyrLayer, DrawArea i_draDrawArea)
        {
            ///<summary>
            //描画エリアにタイルが存在するかを判定する
            //重複描画防止を行うので、描画エリア内にタイルが存在していたら真を返す
            //描画範囲チェック付き</summary>

            var bolValue = false;

            for (var x = i_draDrawArea.poiLUTile.X; x <= i_draDrawArea.poiRBTile.X; x++)
            {
                for (var y = i_draDrawArea.poiLUTile.Y; y <= i_draDrawArea.poiRBTile.Y; y++)
                    //範囲内であること
                    if (0 <= x & x < Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width & 0 <= y & y < Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height)
                        //タイルが1つでもあれば真
                        if (i_lyrLayer.celCells[x, y].tilTiles.Count != 0)
                            bolValue = true;
            }

            return bolValue;
        }

        /// <summary>
        /// Drag version of single delete: each new cell in the field under the cursor gets its top
        /// tile flagged.
        /// </summary>
        private void picMapMain_MouseMove_Delete()
        {
            ///<summary>
            //Mousダウン時動作:前面タイルを削除する</summary>

            //左クリック時の動作
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left & !draDrawArea.rcADrawDisable.InPoint(this.PointToClient(PnlScrollOffset(Cursor.Position))))
            {
                DrawArea drwra = new DeleteArea(PnlScrollOffset(this.PointToClient(Cursor.Position)), this);

                //範囲内であること
                if (0 <= drwra.poiLUTile.X & drwra.poiLUTile.X < mapMap.sizSize.Width & 0 <= drwra.poiLUTile.Y & drwra.poiLUTile.Y < mapMap.sizSize.Height)
                {
                    // draDrawArea is updated only for in-field cells, so the disabled zone follows
                    // the last cell that counted.
                    draDrawArea = drwra;

                    //画像を1つでも持っているタイルについては、保持フラグを立てた画像を被せる
                    List<Tile> lstTile = lyrActive.celCells[draDrawArea.poiLUTile.X, draDrawArea.poiLUTile.Y].tilTiles;
                    // Empty cells are passed over but still count as the last delete area.
                    if (lstTile.Count != 0)
                        lstTile[lstTile.Count - 1].bolPreDeleteFlg = true;

                    //再描画
                    DrawMap();
                }
            }
        }

        /// <summary>
        /// Drag version of delete-all: every tile in each in-field cell passed over is flagged.
        /// </summary>
        private void picMapMain_MouseMove_DeleteAllTiles()
        {
            ///<summary>
            //Mousダウン時動作:全タイルを削除する</summary>

            //左クリック時の動作
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left & !draDrawArea.rcADrawDisable.InPoint(this.PointToClient(PnlScrollOffset(Cursor.Position))))
            {
                DrawArea drwra = new DeleteArea(PnlScrollOffset(this.PointToClient(Cursor.Position)), this);

                //範囲内であること
                if (0 <= drwra.poiLUTile.X & drwra.poiLUTile.X < mapMap.sizSize.Width & 0 <= drwra.poiLUTile.Y & drwra.poiLUTile.Y < mapMap.sizSize.Height)
                {
                    draDrawArea = drwra;

                    //画像を1つでも持っているタイルについては、保持フラグを立てた画像を被せる
                    List<Tile> lstTile = lyrActive.celCells[draDrawArea.poiLUTile.X, draDrawArea.poiLUTile.Y].tilTiles;

                    foreach (Tile item in lstTile)
                    {
                        item.bolPreDeleteFlg = true;
                    }

                    //再描画
                    DrawMap();
                }
            }
        }

        private void picMapMain_MouseUp_Select()
        {
        }

        /// <summary>
        /// Commits a draw stroke: each work cell's tiles are appended to the active layer's cell,
        /// so they end up on top of what was there.
        /// </summary>
        private void picMapMain_MouseUp_Draw()
        {
            //本来のレイヤに作業レイヤをかぶせる前提
            for (int x = 0; x <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width - 1; x++)
            {
                for (int y = 0; y <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height - 1; y++)
                {
                    for (int i = 0; i <= mapMap.lyrWork.celCells[x, y].tilTiles.Count() - 1; i++)
                    {
                        //レイヤに作業用レイヤのタイルを足す
                        lyrActive.celCells[x, y].tilTiles.Add(mapMap.lyrWork.celCells[x, y].tilTiles[i]);
                    }
                }
            }

            //作業レイヤを初期化
            mapMap.lyrWork = new Layer(mapMap.sizSize);

            //マップメインの画面で見ているマップを全体マップに書き込む
            TraceMainMapToWholeMap();

            DrawMap();
        }

        /// <summary>
        /// Assigns each cell of every layer of mapMap to the same layer and position in
        /// mapWholeMap; that map needs at least as many layers and at least the same size.
        /// </summary>
        void TraceMainMapToWholeMap()
        {
            for (int i = 0; i < mapMap.lyrLayers.Count; i++)
                for (int x = 0; x < mapMap.sizSize.Width; x++)
                    for (int y = 0; y < mapMap.sizSize.Height; y++)
                        mapWholeMap.lyrLayers[i].celCells[x, y] = mapMap.lyrLayers[i].celCells[x, y];
        }

        /// <summary>
        /// Removes the top tile of each cell if it is flagged; one tile at most per cell per
        /// stroke, as only the top tile was flagged.
        /// </summary>
        private void picMapMain_MouseUp_Delete()
        {
            for (int x = 0; x <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width - 1; x++)
            {
                for (int y = 0; y <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height - 1; y++)
                {
                    if (lyrActive.celCells[x, y].tilTiles.Count() != 0)
                    {
                        //最前のタイルを削除する
                        var lstTile = lyrActive.celCells[x, y].tilTiles;
                        if (lstTile[lstTile.Count - 1].bolPreDeleteFlg) lstTile.Remove(lstTile[lstTile.Count - 1]);
                    }
                }
            }

            DrawMap();
        }

        /// <summary>
        /// Walks each cell backwards so removing a flagged tile does not shift the ones still to
        /// check. The view already hid these tiles during the drag, since DrawLayer skips flagged
        /// tiles.
        /// </summary>
        private void picMapMain_MouseUp_DeleteAllTiles()
        {
            for (int x = 0; x <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width - 1; x++)
            {
                for (int y = 0; y <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height - 1; y++)
                {
                    for (int i = lyrActive.celCells[x, y].tilTiles.Count() - 1; i >= 0; i--)
                    {
                        //全タイルを削除する
                        if (lyrActive.celCells[x, y].tilTiles[i].bolPreDeleteFlg)
                        {
                            var lstTile = lyrActive.celCells[x, y].tilTiles;
                            lstTile.Remove(lstTile[i]);
                        }
                    }
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Saving is delegated to the static Save procedure.
            Save.SaveProc();
        }

        private void pnlMapMain_MouseWheel(object sender, MouseEventArgs e)
        {
            // The wheel scrolls the panel without a Scroll event here, so the scroll handler is
            // called by hand to store the position and redraw.
            pnlMapMain_Scroll(sender, null);
        }

        /// <summary>
        /// The panel has to hold focus to receive wheel events.
        /// </summary>
        private void pnlMapMain_MouseEnter(object sender, EventArgs e)
        {
            //viewed by mousewheel 
            pnlMapMain.Focus();
        }

        /// <summary>
        /// The resize strips reach 8 px past the field and so past the picture box, so the panel
        /// feeds the same size-change handlers.
        /// </summary>
        private void pnlMapMain_MouseMove(object sender, MouseEventArgs e)
        {
            fscFieldSizeController.picMapMain_MouseMove_WidthChange();
            fscFieldSizeController.picMapMain_MouseMove_HeightChange();
        }

        private void pnlMapMain_MouseDown(object sender, MouseEventArgs e)
        {
            picMapMain_MouseDown_WidthHeightChange();
        }

        private void pnlMapMain_MouseUp(object sender, MouseEventArgs e)
        {
            fscFieldSizeController.picMapMain_MouseUp_WidthChange();
            fscFieldSizeController.picMapMain_MouseUp_HeightChange();
        }

        /// <summary>
        /// Row and column edits go to the selection controller, which works on the selected area.
        /// </summary>
        private void 行を挿入ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            slcSelectController.InsertRow();
        }

        private void 列を挿入ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            slcSelectController.InsertCol();
        }

        private void 行を削除ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            slcSelectController.DeleteRow();
        }

        private void 列を削除ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            slcSelectController.DeleteCol();
        }

        /// <summary>
        /// Fill changes the map, so it is followed by copying the visible map into mapWholeMap.
        /// </summary>
        private void 塗りつぶしToolStripMenuItem_Click(object sender, EventArgs e)
        {
            slcSelectController.Fill();
            TraceMainMapToWholeMap();
        }

        private void コピーレイヤ内全タイルToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // First argument true means all tiles in each cell, false the top tile only; second
            // false means copy without cutting.
            slcSelectController.Copy(true, false);
        }

        private void コピー最前タイルToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            slcSelectController.Copy(false, false);
        }

        private void 貼付けToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Paste changes the map, so it is followed by the whole-map copy, as fill is.
            slcSelectController.Paste();
            TraceMainMapToWholeMap();
        }

        private void 切取りレイヤ内全タイルToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A cut passes true as its second argument and, unlike copy, is followed by the
            // whole-map copy.
            slcSelectController.Copy(true, true);
            TraceMainMapToWholeMap();
        }

        private void 切取り最前タイルToolStripMenuItem_Click(object sender, EventArgs e)
        {
            slcSelectController.Copy(false, true);
            TraceMainMapToWholeMap();
        }
    }
}

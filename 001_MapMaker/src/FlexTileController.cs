/*
 * Draws flex tiles from a layer into the main map form's back buffer, and places new flex tiles on
 * the form's work layer from mouse input. DrawFlexTiles splits a tile into four quarters whose
 * source positions come from the get...FlexTile methods. Those methods classify each quarter
 * through get...FlexTileNo by checking whether the same flex image lies in the side, vertical and
 * diagonal neighbours. The grid bounds and the drawing target are read from the form given to the
 * constructor, so its mapMap and graMapMainBuff must be set before drawing. The two mouse handlers
 * add a tile to the cell under the cursor and set its flex image.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;



namespace MapMaker {
    /// <summary>
    /// Each instance is bound to one frmMapMain. The map size and draw target are read from the
    /// form at call time, so a changed map takes effect on the next call without rebuilding this
    /// object.
    /// </summary>
    public class FlexTileController {

        /// <summary>
        /// Set only in the constructor. It supplies graMapMainBuff, mapMap, the work layer and the
        /// cursor-to-client conversion used by the mouse handlers.
        /// </summary>
        private frmMapMain frmForm { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FlexTileController(frmMapMain i_frmForm) {
            this.frmForm = i_frmForm;

        }
        /// <summary>
        /// フレックスタイルを表示する
        /// </summary>
        public void DrawFlexTiles(Layer i_lyrLayer, Image i_imgColorOrGrayChips, int i_intXCounter, int i_intYCounter, int i_intTileCounter) {
            //左上
            MapChipsImg mciUseFlexTile = i_lyrLayer.celCells[i_intXCounter, i_intYCounter].tilTiles[i_intTileCounter].mciFlexMapChipsImg;
            // Quarters are drawn top-left, top-right, bottom-left, bottom-right. Each destination
            // gives Common.OffsetEX the quarter's offset inside the cell (0 or half a chip width)
            // plus the cell's pixel position x * chip width and y * chip width, using the chip
            // width for both axes. For chip width 32 and cell (2, 1), the bottom-right quarter
            // passes (16, 16), 64 and 32.
            FlexElement fleImgDrawTmp = new FlexElement(Common.OffsetEX(new Point(0, 0), i_intXCounter * Program.sysSystem.intChipWidth, i_intYCounter * Program.sysSystem.intChipWidth));
            Rectangle recSourceTmp = getLUFlexTile(i_lyrLayer, mciUseFlexTile, i_intXCounter, i_intYCounter)
                                    .ToRectangle();
            // Drawing goes into the form's graMapMainBuff buffer rather than a caller-supplied
            // Graphics. The source rectangle is in pixels of the colour or gray chip image.
            frmForm.graMapMainBuff.DrawImage(i_imgColorOrGrayChips, fleImgDrawTmp.ToRectangle(), recSourceTmp, GraphicsUnit.Pixel);
            // 右上フレックスタイル
            fleImgDrawTmp = new FlexElement(Common.OffsetEX(new Point(Program.sysSystem.intChipWidth / 2, 0), i_intXCounter * Program.sysSystem.intChipWidth, i_intYCounter * Program.sysSystem.intChipWidth));
            recSourceTmp = getRUFlexTile(i_lyrLayer, mciUseFlexTile, i_intXCounter, i_intYCounter)
                                    .ToRectangle();
            frmForm.graMapMainBuff.DrawImage(i_imgColorOrGrayChips, fleImgDrawTmp.ToRectangle(), recSourceTmp, GraphicsUnit.Pixel);
            // 左下フレックスタイル
            fleImgDrawTmp = new FlexElement(Common.OffsetEX(new Point(0, Program.sysSystem.intChipWidth / 2), i_intXCounter * Program.sysSystem.intChipWidth, i_intYCounter * Program.sysSystem.intChipWidth));
            recSourceTmp = getLBFlexTile(i_lyrLayer, mciUseFlexTile, i_intXCounter, i_intYCounter)
                                    .ToRectangle();
            frmForm.graMapMainBuff.DrawImage(i_imgColorOrGrayChips, fleImgDrawTmp.ToRectangle(), recSourceTmp, GraphicsUnit.Pixel);
            // 右下フレックスタイル
            fleImgDrawTmp = new FlexElement(Common.OffsetEX(new Point(Program.sysSystem.intChipWidth / 2, Program.sysSystem.intChipWidth / 2), i_intXCounter * Program.sysSystem.intChipWidth, i_intYCounter * Program.sysSystem.intChipWidth));
            recSourceTmp = getRBFlexTile(i_lyrLayer, mciUseFlexTile, i_intXCounter, i_intYCounter)
                                    .ToRectangle();
            frmForm.graMapMainBuff.DrawImage(i_imgColorOrGrayChips, fleImgDrawTmp.ToRectangle(), recSourceTmp, GraphicsUnit.Pixel);

        }

        /// <summary>
        /// 左上フレックスタイル画像を取得
        /// </summary>
        public FlexElement getLUFlexTile(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // The variant number picks a band one chip width tall at y = n * chip width, and the
            // top-left quarter uses its left side. With chip width 32, variant 0 gives (0, 0) and
            // variant 4 gives (0, 128).
            return new FlexElement(new Point(0, getLUFlexTileNo(i_lyrLayer, i_mciImg, i_intX, i_intY) * Program.sysSystem.intChipWidth));


        }

        /// <summary>
        /// 同一のフレックスタイルがセル内に存在するか
        /// </summary>
        private bool ExistSameFlexTileInCell(List<Tile> i_tilTiles,MapChipsImg i_mciImg,int i_intX, int i_intY) {

            // Gives true if any tile in the list carries the same flex image and is not flagged
            // for pre-deletion, so a tile marked for deletion stops joining with its neighbours.
            // An empty cell list gives false. Scanning continues after a match, and the & operator
            // evaluates both operands.
            bool bolExistSameInCell = false;
            foreach (Tile tmpTile in i_tilTiles) {
                if ((tmpTile.mciFlexMapChipsImg == i_mciImg) & !(tmpTile.bolPreDeleteFlg)) bolExistSameInCell=true;
            }
            return bolExistSameInCell;


        }
        /// <summary>
        /// 左上フレックスタイルの種類を取得
        /// </summary>
        private int getLUFlexTileNo(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // At x == 0 or y == 0 the lookup falls back to index 0, which is the cell itself on
            // that axis. The tile being drawn is in that cell, so an edge counts as a match unless
            // the tile is flagged for deletion.
            List<Tile> tilTilesLeft = i_lyrLayer.celCells[((i_intX == 0) ? 0 : i_intX - 1), i_intY].tilTiles;
            List<Tile> tilTilesUp = i_lyrLayer.celCells[i_intX, ((i_intY == 0) ? 0 : i_intY - 1)].tilTiles;
            List<Tile> tilTilesLeftUp = i_lyrLayer.celCells[((i_intX == 0) ? 0 : i_intX - 1), ((i_intY == 0) ? 0 : i_intY - 1)].tilTiles;
            // The result is 0 when neither side matches, 1 for the vertical neighbour only, 2 for
            // the horizontal neighbour only, 3 for both sides without the diagonal, and 4 for all
            // three. For example, if the left cell alone matches, the result is 2.
            if (ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                // The diagonal is checked only after both sides have matched, and it decides
                // between 3 and 4.
                if (ExistSameFlexTileInCell(tilTilesLeftUp, i_mciImg, i_intX, i_intY)) { return 4; }else { return 3; }
            }
            else if (!ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                return 1;
            } else if (ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & !ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                return 2;
            } else if (!ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & !ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// 右上フレックスタイル画像を取得
        /// </summary>
        public FlexElement getRUFlexTile(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // Right quarters take the right half of the band. With chip width 32, variant 2 gives
            // (16, 64).
            return new FlexElement(new Point(Program.sysSystem.intChipWidth / 2, getRUFlexTileNo(i_lyrLayer, i_mciImg, i_intX, i_intY) * Program.sysSystem.intChipWidth));
        }
        /// <summary>
        /// 右上フレックスタイルの種類を取得
        /// </summary>
        private int getRUFlexTileNo(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // The right edge comes from frmForm.mapMap.sizSize.Width: at the last column the cell
            // itself is read. i_lyrLayer is indexed up to that width, so it must be at least as
            // large as the form's map.
            List<Tile> tilTilesRight = i_lyrLayer.celCells[((i_intX == frmForm.mapMap.sizSize.Width - 1) ? i_intX : i_intX + 1), i_intY].tilTiles;
            List<Tile> tilTilesUp = i_lyrLayer.celCells[i_intX, ((i_intY == 0) ? 0 : i_intY - 1)].tilTiles;
            List<Tile> tilTilesRightUp = i_lyrLayer.celCells[((i_intX == frmForm.mapMap.sizSize.Width - 1) ? i_intX : i_intX + 1), ((i_intY == 0) ? 0 : i_intY - 1)].tilTiles;
            // The same variant rules as the top-left quarter apply, with the right neighbour
            // standing in for the left.
            if (ExistSameFlexTileInCell(tilTilesRight, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                if (ExistSameFlexTileInCell(tilTilesRightUp, i_mciImg, i_intX, i_intY)) { return 4; } else { return 3; }
            }
            else if (!ExistSameFlexTileInCell(tilTilesRight, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                return 1;
            } else if (ExistSameFlexTileInCell(tilTilesRight, i_mciImg, i_intX, i_intY)
                & !ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                return 2;
            } else if (!ExistSameFlexTileInCell(tilTilesRight, i_mciImg, i_intX, i_intY)
                & !ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// 左下フレックスタイル画像を取得
        /// </summary>
        public FlexElement getLBFlexTile(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // The lower half of the band starts half a chip width down. With chip width 32,
            // variant 1 gives (0, 48).
            return new FlexElement(new Point(0, getLBFlexTileNo(i_lyrLayer, i_mciImg, i_intX, i_intY) * Program.sysSystem.intChipWidth + Program.sysSystem.intChipWidth / 2));
        }
        /// <summary>
        /// 左下フレックスタイルの種類を取得
        /// </summary>
        private int getLBFlexTileNo(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            List<Tile> tilTilesLeft = i_lyrLayer.celCells[((i_intX == 0) ? 0 : i_intX - 1), i_intY].tilTiles;
            // The down neighbour is clamped at the form map's last row, where the cell itself is
            // read again.
            List<Tile> tilTilesDown = i_lyrLayer.celCells[i_intX, ((i_intY == frmForm.mapMap.sizSize.Height - 1) ? i_intY : i_intY + 1)].tilTiles;
            List<Tile> tilTilesLeftDown = i_lyrLayer.celCells[((i_intX == 0) ? 0 : i_intX - 1), ((i_intY == frmForm.mapMap.sizSize.Height - 1) ? i_intY : i_intY + 1)].tilTiles;
            if (ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesDown, i_mciImg, i_intX, i_intY)) {
                if (ExistSameFlexTileInCell(tilTilesLeftDown, i_mciImg, i_intX, i_intY)) { return 4; } else { return 3; }
            }
            else if (!ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesDown, i_mciImg, i_intX, i_intY)) {
                return 1;
            } else if (ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & !ExistSameFlexTileInCell(tilTilesDown, i_mciImg, i_intX, i_intY)) {
                return 2;
            } else if (!ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & !ExistSameFlexTileInCell(tilTilesDown, i_mciImg, i_intX, i_intY)) {
                return 0;
            }
            return -1;
        }


        /// <summary>
        /// 右下フレックスタイル画像を取得
        /// </summary>
        public FlexElement getRBFlexTile(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // Both axes are offset by half a chip width. With chip width 32, variant 3 gives (16,
            // 112).
            return new FlexElement(new Point(Program.sysSystem.intChipWidth / 2, getRBFlexTileNo(i_lyrLayer, i_mciImg, i_intX, i_intY) * Program.sysSystem.intChipWidth + Program.sysSystem.intChipWidth / 2));
        }

        /// <summary>
        /// 右下フレックスタイルの種類を取得
        /// </summary>
        private int getRBFlexTileNo(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // At the map's bottom-right corner, all three neighbours resolve to the cell itself,
            // so an undeleted tile there gets variant 4.
            List<Tile> tilTilesRight = i_lyrLayer.celCells[((i_intX == frmForm.mapMap.sizSize.Width - 1) ? i_intX : i_intX + 1), i_intY].tilTiles;
            List<Tile> tilTilesDown = i_lyrLayer.celCells[i_intX, ((i_intY == frmForm.mapMap.sizSize.Height - 1) ? i_intY : i_intY + 1)].tilTiles;
            List<Tile> tilTilesRightDown = i_lyrLayer.celCells[((i_intX == frmForm.mapMap.sizSize.Width - 1) ? i_intX : i_intX + 1), ((i_intY == frmForm.mapMap.sizSize.Height - 1) ? i_intY : i_intY + 1)].tilTiles;
            if (ExistSameFlexTileInCell(tilTilesRight, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesDown, i_mciImg, i_intX, i_intY)) {
                if (ExistSameFlexTileInCell(tilTilesRightDown, i_mciImg, i_intX, i_intY)) { return 4; } else { return 3; }
            }
            else if (!ExistSameFlexTileInCell(tilTilesRight, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesDown, i_mciImg, i_intX, i_intY)) {
                return 1;
            } else if (ExistSameFlexTileInCell(tilTilesRight, i_mciImg, i_intX, i_intY)
                & !ExistSameFlexTileInCell(tilTilesDown, i_mciImg, i_intX, i_intY)) {
                return 2;
            } else if (!ExistSameFlexTileInCell(tilTilesRight, i_mciImg, i_intX, i_intY)
                & !ExistSameFlexTileInCell(tilTilesDown, i_mciImg, i_intX, i_intY)) {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// 画像をマップ画像に表示(フレックス画像に変換)
        /// </summary>
        public void picMapMain_MouseDown_Draw(MyPictureBox i_picActive) {

            //右下座標
            RectAngle recDispArea = new RectAngle(new Point(0, 0), new Point(0, 0));
            // The draw area runs from the cursor, adjusted by PnlScrollOffset and converted to
            // client coordinates, to a second point offset by recDispArea's size minus one chip
            // width on each axis. This method reads only its poiLUTile, as the target cell, and
            // the area stays stored on the form.
            frmForm.draDrawArea = new DrawArea(frmForm.PointToClient(frmForm.PnlScrollOffset(Cursor.Position))
                                            , frmForm.PointToClient(new Point(frmForm.PnlScrollOffset(Cursor.Position).X + recDispArea.sizSize.Width - Program.sysSystem.intChipWidth
                                            , frmForm.PnlScrollOffset(Cursor.Position).Y + recDispArea.sizSize.Height - Program.sysSystem.intChipWidth)), frmForm);

            //作業レイヤに表示
            List<Tile> tmpTiles = frmForm.mapMap.lyrWork.celCells[frmForm.draDrawArea.poiLUTile.X, frmForm.draDrawArea.poiLUTile.Y].tilTiles;
            // The tile goes into the work layer, not into a layer passed in, with the active
            // picture's image and the top-left tile of its red zone. Right after Add, index Count
            // - 1 is the tile just added. Its mciFlexMapChipsImg is the field
            // ExistSameFlexTileInCell compares, so this tile can join with neighbours that hold
            // the same image.
            tmpTiles.Add(new Tile(i_picActive.mciImg, i_picActive.rcARedZone.poiLUTile));
            //最後のタイルにフレックス画像フラグを設定する。
            tmpTiles[tmpTiles.Count - 1].mciFlexMapChipsImg = i_picActive.mciImg;

            // Redraws the map through the form once the new tile is in place.
            frmForm.DrawMap();


        }
        /// <summary>
        /// 画像をマップ画像にマウスドラッグでフレックス変換して表示
        /// </summary>
        public void picMapMain_MouseMove_Draw(MyPictureBox i_picActive) {

            //右下座標
            RectAngle recDispArea = new RectAngle(new Point(0, 0), new Point(0, 0));
            // Two areas are built from the same cursor position. draDrawAreaOld uses the same
            // corners as the mouse-down handler and picks the cell that receives the tile; the
            // form's draDrawArea spans only the cursor point and is used for the overlap check.
            DrawArea draDrawAreaOld = new DrawArea(frmForm.PointToClient(frmForm.PnlScrollOffset(Cursor.Position))
                                            , frmForm.PointToClient(new Point(frmForm.PnlScrollOffset(Cursor.Position).X + recDispArea.sizSize.Width - Program.sysSystem.intChipWidth
                                            , frmForm.PnlScrollOffset(Cursor.Position).Y + recDispArea.sizSize.Height - Program.sysSystem.intChipWidth)), frmForm);
            // frmForm.draDrawArea is replaced on every call, so after a move the form holds this
            // single-point area.
            frmForm.draDrawArea = new DrawArea(frmForm.PointToClient(frmForm.PnlScrollOffset(Cursor.Position))
                                            , frmForm.PointToClient(frmForm.PnlScrollOffset(Cursor.Position)), frmForm);

            //既存の重複タイルがなければ、表示する
            if (!frmForm.ChkExistTilesInDrawArea(frmForm.mapMap.lyrWork, frmForm.draDrawArea)) {


                //作業レイヤに表示
                List<Tile> tmpTiles = frmForm.mapMap.lyrWork.celCells[draDrawAreaOld.poiLUTile.X, draDrawAreaOld.poiLUTile.Y].tilTiles;
                // A tile is added only when ChkExistTilesInDrawArea reports false for the work
                // layer and the cursor area. The flex image is then set on the last tile, which is
                // the one just added. No redraw is requested here, unlike in the mouse-down
                // handler.
                tmpTiles.Add(new Tile(i_picActive.mciImg, i_picActive.rcARedZone.poiLUTile));
                //最後のタイルにフレックス画像フラグを設定する。
                tmpTiles[tmpTiles.Count - 1].mciFlexMapChipsImg = i_picActive.mciImg;

            }
        }


    }
}

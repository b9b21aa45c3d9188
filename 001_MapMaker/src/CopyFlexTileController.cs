/*
 * Draws one flex tile of a layer cell as four quarter pieces, picking each quarter's source from
 * whether the same flex image continues into the neighbouring cells. DrawFlexTiles works out each
 * quarter's destination from the cell position and asks one of four get...FlexTile methods for its
 * source position. Each of those turns a variant number from the matching get...FlexTileNo into a
 * point in the chip image. Every variant lookup tests a side neighbour, a vertical neighbour and
 * the diagonal between them with ExistSameFlexTileInCell, clamped to the grid size the caller
 * passes as the red zone.
 */
using System.Collections.Generic;
using System.Drawing;


namespace MapMaker {
    /// <summary>
    /// Holds no state: every method is static and takes the layer, chip image and grid size as
    /// arguments, so it can draw into any Graphics the caller supplies.
    /// </summary>
    public class CopyFlexTileController {

        /// <summary>
        /// Draws the quarters in the order top-left, top-right, bottom-left, bottom-right onto
        /// i_graGraphics, all from the flex image of tile i_intTileCounter in cell (i_intXCounter,
        /// i_intYCounter). i_sizRedZone must give the grid's width and height so that the right and
        /// bottom neighbour lookups are clamped at the last column and row.
        /// </summary>
        public static void DrawFlexTiles(Layer i_lyrLayer, Image i_imgColorOrGrayChips, int i_intXCounter, int i_intYCounter, int i_intTileCounter, ref Graphics i_graGraphics, Size i_sizRedZone) {
            //左上
            MapChipsImg mciUseFlexTile = i_lyrLayer.celCells[i_intXCounter, i_intYCounter].tilTiles[i_intTileCounter].mciFlexMapChipsImg;
            // Each destination passes the quarter's offset inside the cell (0 or half a chip
            // width) to Common.OffsetEX, along with the cell's pixel position x * chip width and y
            // * chip width; the chip width serves for both axes. With chip width 32 and cell (2,
            // 1), the bottom-right call passes (16, 16), 64 and 32.
            FlexElement fleImgDrawTmp = new FlexElement(Common.OffsetEX(new Point(0, 0), i_intXCounter * Program.sysSystem.intChipWidth, i_intYCounter * Program.sysSystem.intChipWidth));
            // The top-left lookup needs no grid size because it only looks left and up, where
            // clamping is to index 0.
            Rectangle recSourceTmp = getLUFlexTile(i_lyrLayer, mciUseFlexTile, i_intXCounter, i_intYCounter)
                                    .ToRectangle();
            // The source rectangle is in pixels of i_imgColorOrGrayChips, so the chip image must
            // hold the variant bands that the get...FlexTile methods point into.
            i_graGraphics.DrawImage(i_imgColorOrGrayChips, fleImgDrawTmp.ToRectangle(), recSourceTmp, GraphicsUnit.Pixel);
            // 右上フレックスタイル
            fleImgDrawTmp = new FlexElement(Common.OffsetEX(new Point(Program.sysSystem.intChipWidth / 2, 0), i_intXCounter * Program.sysSystem.intChipWidth, i_intYCounter * Program.sysSystem.intChipWidth));
            recSourceTmp = getRUFlexTile(i_lyrLayer, mciUseFlexTile, i_intXCounter, i_intYCounter, i_sizRedZone)
                                    .ToRectangle();
            i_graGraphics.DrawImage(i_imgColorOrGrayChips, fleImgDrawTmp.ToRectangle(), recSourceTmp, GraphicsUnit.Pixel);
            // 左下フレックスタイル
            fleImgDrawTmp = new FlexElement(Common.OffsetEX(new Point(0, Program.sysSystem.intChipWidth / 2), i_intXCounter * Program.sysSystem.intChipWidth, i_intYCounter * Program.sysSystem.intChipWidth));
            recSourceTmp = getLBFlexTile(i_lyrLayer, mciUseFlexTile, i_intXCounter, i_intYCounter, i_sizRedZone)
                                    .ToRectangle();
            i_graGraphics.DrawImage(i_imgColorOrGrayChips, fleImgDrawTmp.ToRectangle(), recSourceTmp, GraphicsUnit.Pixel);
            // 右下フレックスタイル
            fleImgDrawTmp = new FlexElement(Common.OffsetEX(new Point(Program.sysSystem.intChipWidth / 2, Program.sysSystem.intChipWidth / 2), i_intXCounter * Program.sysSystem.intChipWidth, i_intYCounter * Program.sysSystem.intChipWidth));
            recSourceTmp = getRBFlexTile(i_lyrLayer, mciUseFlexTile, i_intXCounter, i_intYCounter, i_sizRedZone)
                                    .ToRectangle();
            i_graGraphics.DrawImage(i_imgColorOrGrayChips, fleImgDrawTmp.ToRectangle(), recSourceTmp, GraphicsUnit.Pixel);

        }



        /// <summary>
        /// 左上フレックスタイル画像を取得
        /// </summary>
        public static FlexElement getLUFlexTile(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // Variant n selects a band one chip width tall starting at y = n * chip width, and
            // this quarter uses its left side. With chip width 32, variant 3 gives source point
            // (0, 96).
            return new FlexElement(new Point(0, getLUFlexTileNo(i_lyrLayer, i_mciImg, i_intX, i_intY) * Program.sysSystem.intChipWidth));


        }

        /// <summary>
        /// 同一のフレックスタイルがセル内に存在するか
        /// </summary>
        private static bool ExistSameFlexTileInCell(List<Tile> i_tilTiles,MapChipsImg i_mciImg,int i_intX, int i_intY) {

            // Returns true when any tile in the list has the same flex image and is not flagged
            // for pre-deletion, so tiles waiting to be deleted no longer join with their
            // neighbours. An empty list gives false. The loop keeps scanning after a match, and
            // the non-short-circuit & evaluates both conditions every time.
            bool bolExistSameInCell = false;
            foreach (Tile tmpTile in i_tilTiles) {
                if ((tmpTile.mciFlexMapChipsImg == i_mciImg) & !(tmpTile.bolPreDeleteFlg)) bolExistSameInCell = true;
            }

                return bolExistSameInCell;


        }
        /// <summary>
        /// 左上フレックスタイルの種類を取得
        /// </summary>
        static private int getLUFlexTileNo(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY) {
            // Neighbour indices are clamped at the left and top edges. At x == 0 the "left" cell
            // is the cell itself, which holds the tile being drawn, so unless that tile is flagged
            // for deletion the map edge counts as a match and the quarter joins outward.
            List<Tile> tilTilesLeft = i_lyrLayer.celCells[((i_intX == 0) ? 0 : i_intX - 1), i_intY].tilTiles;
            List<Tile> tilTilesUp = i_lyrLayer.celCells[i_intX, ((i_intY == 0) ? 0 : i_intY - 1)].tilTiles;
            List<Tile> tilTilesLeftUp = i_lyrLayer.celCells[((i_intX == 0) ? 0 : i_intX - 1), ((i_intY == 0) ? 0 : i_intY - 1)].tilTiles;
            // Variants are 0 when neither side matches, 1 when only the vertical neighbour
            // matches, 2 when only the horizontal one does, and 3 or 4 when both do. For example,
            // if left and up hold the same image but up-left does not, the result is 3.
            if (ExistSameFlexTileInCell(tilTilesLeft, i_mciImg, i_intX, i_intY)
                & ExistSameFlexTileInCell(tilTilesUp, i_mciImg, i_intX, i_intY)) {
                // The diagonal is consulted only when both sides match; it separates an inner
                // corner (3) from a fully surrounded quarter (4).
                if (ExistSameFlexTileInCell(tilTilesLeftUp, i_mciImg, i_intX, i_intY)) { return 4; } else { return 3; }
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
        public static FlexElement getRUFlexTile(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY, Size i_sizRedZone) {
            // Right quarters start half a chip width into the band. With chip width 32, variant 1
            // gives (16, 32).
            return new FlexElement(new Point(Program.sysSystem.intChipWidth / 2, getRUFlexTileNo(i_lyrLayer, i_mciImg, i_intX, i_intY, i_sizRedZone) * Program.sysSystem.intChipWidth));
        }
        /// <summary>
        /// 右上フレックスタイルの種類を取得
        /// </summary>
        static private int getRUFlexTileNo(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY, Size i_sizRedZone) {
            // The right neighbour is clamped at i_sizRedZone.Width - 1, where the cell itself is
            // read. With width 10 and x = 9, cell (9, y) is checked again, so the right edge
            // behaves like the left one.
            List<Tile> tilTilesRight = i_lyrLayer.celCells[((i_intX == i_sizRedZone.Width - 1) ? i_intX : i_intX + 1), i_intY].tilTiles;
            List<Tile> tilTilesUp = i_lyrLayer.celCells[i_intX, ((i_intY == 0) ? 0 : i_intY - 1)].tilTiles;
            List<Tile> tilTilesRightUp = i_lyrLayer.celCells[((i_intX == i_sizRedZone.Width - 1) ? i_intX : i_intX + 1), ((i_intY == 0) ? 0 : i_intY - 1)].tilTiles;
            // The same variant rules as the top-left quarter apply, with the right neighbour
            // taking the place of the left.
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
        public static FlexElement getLBFlexTile(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY, Size i_sizRedZone) {
            // Bottom quarters add half a chip width to the band's y. With chip width 32, variant 2
            // gives (0, 80).
            return new FlexElement(new Point(0, getLBFlexTileNo(i_lyrLayer, i_mciImg, i_intX, i_intY, i_sizRedZone) * Program.sysSystem.intChipWidth + Program.sysSystem.intChipWidth / 2));
        }
        /// <summary>
        /// 左下フレックスタイルの種類を取得
        /// </summary>
        static private int getLBFlexTileNo(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY, Size i_sizRedZone) {
            List<Tile> tilTilesLeft = i_lyrLayer.celCells[((i_intX == 0) ? 0 : i_intX - 1), i_intY].tilTiles;
            // The down neighbour is clamped at i_sizRedZone.Height - 1 in the same way the right
            // neighbour is clamped at the width.
            List<Tile> tilTilesDown = i_lyrLayer.celCells[i_intX, ((i_intY == i_sizRedZone.Height - 1) ? i_intY : i_intY + 1)].tilTiles;
            List<Tile> tilTilesLeftDown = i_lyrLayer.celCells[((i_intX == 0) ? 0 : i_intX - 1), ((i_intY == i_sizRedZone.Height - 1) ? i_intY : i_intY + 1)].tilTiles;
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
        public static FlexElement getRBFlexTile(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY, Size i_sizRedZone) {
            // Both offsets are half a chip width here. With chip width 32, variant 4 gives (16,
            // 144).
            return new FlexElement(new Point(Program.sysSystem.intChipWidth / 2, getRBFlexTileNo(i_lyrLayer, i_mciImg, i_intX, i_intY, i_sizRedZone) * Program.sysSystem.intChipWidth + Program.sysSystem.intChipWidth / 2));
        }

        /// <summary>
        /// 右下フレックスタイルの種類を取得
        /// </summary>
        static private int getRBFlexTileNo(Layer i_lyrLayer, MapChipsImg i_mciImg, int i_intX, int i_intY, Size i_sizRedZone) {
            // At the bottom-right corner of the grid, all three lookups resolve to the cell
            // itself, so a tile there that is not flagged for deletion gets variant 4.
            List<Tile> tilTilesRight = i_lyrLayer.celCells[((i_intX == i_sizRedZone.Width - 1) ? i_intX : i_intX + 1), i_intY].tilTiles;
            List<Tile> tilTilesDown = i_lyrLayer.celCells[i_intX, ((i_intY == i_sizRedZone.Height - 1) ? i_intY : i_intY + 1)].tilTiles;
            List<Tile> tilTilesRightDown = i_lyrLayer.celCells[((i_intX == i_sizRedZone.Width - 1) ? i_intX : i_intX + 1), ((i_intY == i_sizRedZone.Height - 1) ? i_intY : i_intY + 1)].tilTiles;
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

    }
}

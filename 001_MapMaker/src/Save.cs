/*
 * Renders the current map into one bitmap and writes it to a PNG file chosen by the user. SaveProc
 * calls MakeMap, which sizes a bitmap from the map's tile dimensions, paints it white and stores
 * its Graphics in the static graMap. It then draws every checked, non-null layer through DrawLayer
 * in ascending layer index. DrawLayer paints through graMap, so it relies on MakeMap having set it
 * first. All map data, the chip width and the flex-tile lookups come from
 * Program.sysSystem.frmMapMainInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{
    static class Save
    {
        /// <summary>
        /// Shared drawing surface between MakeMap and DrawLayer; SaveProc sets it to null when it
        /// finishes.
        /// </summary>
        public static Graphics graMap { get; set; }

        /// <summary>
        /// The bitmap is rendered before the dialog is shown, so it is built even when the user
        /// cancels.
        /// </summary>
        public static void SaveProc()
        {
            Bitmap bmpSave = MakeMap();
            //SaveFileDialogクラスのインスタンスを作成
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            //ダイアログのタイトルを設定
            saveFileDialog1.Title = "画像を保存";
            //ダイアログの最初のフォルダを指定
            saveFileDialog1.InitialDirectory = @"C:\";
            //ファイル名を設定
            saveFileDialog1.FileName = "*.png";
            //ファイルの種類を設定
            saveFileDialog1.Filter = @"PNGファイル(*.png)|*.png";
            //ダイアログの初期選択を設定
            saveFileDialog1.FilterIndex = 1;

            //saveFileDialog1に設定された内容をダイアログボックスに表示
            DialogResult result = saveFileDialog1.ShowDialog();

            //[保存]ボタンが押されたとき
            if (result == DialogResult.OK)
            {
                //PNGのエンコーダを取得
                System.Drawing.Imaging.ImageCodecInfo pngEncoder = null;
                // Picks the first installed encoder whose format is PNG.
                foreach (System.Drawing.Imaging.ImageCodecInfo encoder
                    in System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders())
                {
                    if (encoder.FormatID == System.Drawing.Imaging.ImageFormat.Png.Guid)
                    {
                        pngEncoder = encoder;
                        break;
                    }
                }
                // If no PNG encoder is found, nothing is written and no error is shown.
                if (pngEncoder != null)
                {
                    // A single quality parameter of 100 is passed with the PNG encoder.
                    System.Drawing.Imaging.EncoderParameter ep =
                        new System.Drawing.Imaging.EncoderParameter(
                            System.Drawing.Imaging.Encoder.Quality, (byte)100);
                    System.Drawing.Imaging.EncoderParameters eps =
                        new System.Drawing.Imaging.EncoderParameters(1);
                    eps.Param[0] = ep;
                    //PNGで画像を保存する
                    bmpSave.Save(saveFileDialog1.FileName, pngEncoder, eps);
                }
            }
            graMap = null;
        }

        public static Bitmap MakeMap()
        {
            // Each map tile becomes one chip-sized square, e.g. a 20x15 map with chip 32 gives a
            // 640x480 bitmap.
            Bitmap bmpSave = new Bitmap(Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width * Program.sysSystem.intChipWidth, Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height * Program.sysSystem.intChipWidth);
            graMap = Graphics.FromImage(bmpSave);
            // Gives a white background where no tile is drawn.
            graMap.FillRectangle(Brushes.White, 0, 0, Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width * Program.sysSystem.intChipWidth, Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height * Program.sysSystem.intChipWidth);
            // Going through the indices from 0 upward means higher-indexed layers are painted over
            // lower ones; each index is drawn only if a checked list entry maps to it.
            for (int intLayerIndex = 0; intLayerIndex <= Program.sysSystem.frmMapMainInstance.intLayerIndexMax; intLayerIndex++)
            {
                foreach (KeyValuePair kvpLayer in Program.sysSystem.frmMapMainInstance.clbLayers.CheckedItems)
                {
                    if (Program.sysSystem.frmMapMainInstance.getClbLayersIndexFromKey(kvpLayer.Key)==intLayerIndex)
                    {
                        // Layers with no data are skipped.
                        if (Program.sysSystem.frmMapMainInstance.mapMap.lyrLayers[intLayerIndex] != null) DrawLayer(Program.sysSystem.frmMapMainInstance.mapMap.lyrLayers[intLayerIndex]);
                    }
                }
            }
            return bmpSave;
        }

        /// <summary>
        /// Visits every cell and draws its tiles in list order, so later tiles in a cell cover
        /// earlier ones. The source image is always the tile's mciMapChipsImg colour image.
        /// </summary>
        private static void DrawLayer(Layer i_lyrLayer)
        {
            for (int X = 0; X <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Width - 1; X++)
            {
                for (int Y = 0; Y <= Program.sysSystem.frmMapMainInstance.mapMap.sizSize.Height - 1; Y++)
                {
                    for(int tilIndex = 0; tilIndex <= i_lyrLayer.celCells[X, Y].tilTiles.Count() - 1; tilIndex++)
                    {
                        Image img = i_lyrLayer.celCells[X, Y].tilTiles[tilIndex].mciMapChipsImg.imgColorful;
                        MapChipsImg flxMapChipsImg = i_lyrLayer.celCells[X, Y].tilTiles[tilIndex].mciFlexMapChipsImg;
                        // Plain tiles copy one whole chip; tiles with a flex image are built from
                        // four half-chip quadrants.
                        if (i_lyrLayer.celCells[X,Y].tilTiles[tilIndex].mciFlexMapChipsImg == null)
                        {
                            // The destination is set up from the cell's pixel origin (X*chip,
                            // Y*chip) passed for both points.
                            DrawArea daSourceArea = new DrawArea(Common.OffsetEX(new Point(0, 0), X * Program.sysSystem.intChipWidth, Y * Program.sysSystem.intChipWidth), Common.OffsetEX(new Point(0, 0), X * Program.sysSystem.intChipWidth, Y * Program.sysSystem.intChipWidth), Program.sysSystem.frmMapMainInstance);
                            Point poiTilePos = i_lyrLayer.celCells[X, Y].tilTiles[tilIndex].poiPosition;
                            Point poiTilePosCrd = new Point(poiTilePos.X * Program.sysSystem.intChipWidth, poiTilePos.Y * Program.sysSystem.intChipWidth);
                            // The source is a one-tile RectAngle built from the same point twice,
                            // so it spans exactly one chip; e.g. position (3,2) with chip 32 gives
                            // (96,64,32,32). No form is passed, so no coordinate conversion
                            // happens.
                            Rectangle rctMapChipsSource = new RectAngle(poiTilePosCrd, poiTilePosCrd).ToRectangle();

                            graMap.DrawImage(img, daSourceArea.ToRectangle(), rctMapChipsSource, GraphicsUnit.Pixel);
                        }
                        else
                        {
                            FlexElement feSourceArea = new FlexElement(Common.OffsetEX(new Point(0, 0), X * Program.sysSystem.intChipWidth, Y * Program.sysSystem.intChipWidth));

                            // The flex-tile controller chooses each quadrant's source rectangle
                            // from the layer, the flex image and the cell position.
                            Rectangle rctMapChipsSource = Program.sysSystem.frmMapMainInstance.ftcFlexTileController.getLUFlexTile(i_lyrLayer, flxMapChipsImg, X, Y).ToRectangle();
                            graMap.DrawImage(img, feSourceArea.ToRectangle(), rctMapChipsSource, GraphicsUnit.Pixel);

                            // The destination is moved by half a chip for each quadrant: right for
                            // RU, down for LB, and both for RB.
                            feSourceArea = new FlexElement(Common.OffsetEX(new Point(Program.sysSystem.intChipWidth / 2, 0), X * Program.sysSystem.intChipWidth, Y * Program.sysSystem.intChipWidth));//オフセット
                            rctMapChipsSource = Program.sysSystem.frmMapMainInstance.ftcFlexTileController.getRUFlexTile(i_lyrLayer, flxMapChipsImg, X, Y).ToRectangle();
                            graMap.DrawImage(img, feSourceArea.ToRectangle(), rctMapChipsSource, GraphicsUnit.Pixel);

                            feSourceArea = new FlexElement(Common.OffsetEX(new Point(0, Program.sysSystem.intChipWidth / 2), X * Program.sysSystem.intChipWidth, Y * Program.sysSystem.intChipWidth));//オフセット
                            rctMapChipsSource = Program.sysSystem.frmMapMainInstance.ftcFlexTileController.getLBFlexTile(i_lyrLayer, flxMapChipsImg, X, Y).ToRectangle();
                            graMap.DrawImage(img, feSourceArea.ToRectangle(), rctMapChipsSource, GraphicsUnit.Pixel);

                            feSourceArea = new FlexElement(Common.OffsetEX(new Point(Program.sysSystem.intChipWidth / 2, Program.sysSystem.intChipWidth / 2), X * Program.sysSystem.intChipWidth, Y * Program.sysSystem.intChipWidth));//オフセット
                            rctMapChipsSource = Program.sysSystem.frmMapMainInstance.ftcFlexTileController.getRBFlexTile(i_lyrLayer, flxMapChipsImg, X, Y).ToRectangle();
                            graMap.DrawImage(img, feSourceArea.ToRectangle(), rctMapChipsSource, GraphicsUnit.Pixel);
                        }
                    }
                }
            }
        }
    }
}

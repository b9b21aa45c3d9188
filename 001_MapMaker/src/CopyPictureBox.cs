/*
 * Copies the tiles inside the main form's current selection into a private Layer and shows them in
 * a picture box on the given panel. The constructor places the box, makes its Graphics and red
 * zone, then visits every tile of the selection. Each visit reads the active layer of the main
 * form at the selection's top-left tile plus the loop offset. Depending on i_bolAllTile it copies
 * a cell's whole tile list or only its last tile, and with i_bolCut it also removes what it
 * copied. The main map is redrawn at the end so a cut shows at once.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{
    public class CopyPictureBox : MyPictureBox
    {
        /// <summary>
        /// The copied cells, indexed [x, y] from the selection's top-left tile;
        /// frmMapChips.DrawLayer reads them to paint the copy tab.
        /// </summary>
        public Layer lyrLayer { get; set; }
        /// <summary>
        /// i_sizSize is the selection's size in tiles and sets both the control size and the
        /// layer's size.
        /// </summary>
        public CopyPictureBox(MyPanel i_pnlParent, frmMapMain i_frmMapMainInstance, Size i_sizSize, bool i_bolAllTile, bool i_bolCut = false)
        {
            this.pnlParent = i_pnlParent;

            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "picCopy";
            this.Size = i_sizSize;
            this.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.TabIndex = 0;
            this.TabStop = false;

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

            i_pnlParent.Controls.Add(this);

            //Graphicsを初期化する
            this.graMapChips = this.CreateGraphics();

            //コピーした範囲の座標読み込み
            this.rcARedZone = new RectAngle(new Point(0, 0), new Point((i_sizSize.Width - 1) * Program.sysSystem.intChipWidth, (i_sizSize.Height - 1) * Program.sysSystem.intChipWidth), pnlParent.tbpParent, true);
            // The red zone above ends at the top-left pixel of the last tile, so a 3x2 selection
            // with chip width 32 ends at (64, 32). The layer has one cell per selected tile, all
            // starting empty.
            this.lyrLayer = new Layer(new Size(i_sizSize.Width, i_sizSize.Height));

            //指定した範囲のマップチップの配列の値を格納
            for (int intTileWidthRead = 0; intTileWidthRead < i_sizSize.Width; intTileWidthRead++)
            {
                for (int intTileHeightRead = 0; intTileHeightRead < i_sizSize.Height; intTileHeightRead++)
                {
                    // This is the selection's top-left tile; the source cell is this point plus
                    // the loop offsets, so with the selection at (5, 3) the pass (1, 2) reads cell
                    // (6, 5).
                    Point poiReadZone = Program.sysSystem.frmMapMainInstance.slcSelectController.rcASelectedArea.poiLUTile;//ここで描きこむところを読み込む座標を引き出しておく

                    // Copies the whole stack bottom first, keeping its order; with i_bolCut the
                    // source cell is then replaced by a new Cell, emptying it.
                    if (i_bolAllTile)
                    {
                        for (int intLayerRead = 0; intLayerRead < Program.sysSystem.frmMapMainInstance.lyrActive.celCells[poiReadZone.X + intTileWidthRead, poiReadZone.Y + intTileHeightRead].tilTiles.Count; intLayerRead++)
                        {
                            // Each entry comes from Clone() rather than being the active layer's
                            // tile object itself.
                            this.lyrLayer.celCells[intTileWidthRead, intTileHeightRead].tilTiles.Add(Program.sysSystem.frmMapMainInstance.lyrActive.celCells[poiReadZone.X + intTileWidthRead, poiReadZone.Y + intTileHeightRead].tilTiles[intLayerRead].Clone());
                        }

                        //切り取り
                        if (i_bolCut) Program.sysSystem.frmMapMainInstance.lyrActive.celCells[poiReadZone.X + intTileWidthRead, poiReadZone.Y + intTileHeightRead] = new Cell();
                    }
                    else
                    {
                        // The top tile is the last one in the list. An empty cell gives -1 and
                        // stays empty in the copy.
                        var intLastLayer = Program.sysSystem.frmMapMainInstance.lyrActive.celCells[poiReadZone.X + intTileWidthRead, poiReadZone.Y + intTileHeightRead].tilTiles.Count - 1;
                        // The continue also skips the cut step, so an empty source cell is left
                        // alone.
                        if (intLastLayer < 0) continue;

                        // Only the top tile is copied; with i_bolCut the step below takes only the
                        // last entry out of the source list, so lower tiles stay on the map.
                        this.lyrLayer.celCells[intTileWidthRead, intTileHeightRead].tilTiles.Add(Program.sysSystem.frmMapMainInstance.lyrActive.celCells[poiReadZone.X + intTileWidthRead, poiReadZone.Y + intTileHeightRead].tilTiles[intLastLayer].Clone());

                        //切り取り
                        if (i_bolCut) Program.sysSystem.frmMapMainInstance.lyrActive.celCells[poiReadZone.X + intTileWidthRead, poiReadZone.Y + intTileHeightRead].tilTiles.Remove(Program.sysSystem.frmMapMainInstance.lyrActive.celCells[poiReadZone.X + intTileWidthRead, poiReadZone.Y + intTileHeightRead].tilTiles[Program.sysSystem.frmMapMainInstance.lyrActive.celCells[poiReadZone.X + intTileWidthRead, poiReadZone.Y + intTileHeightRead].tilTiles.Count - 1]);
                    }
                }
            }
            
            // Redraws the main map so tiles removed by a cut disappear from it.
            Program.sysSystem.frmMapMainInstance.DrawMap();
        }
    }
}

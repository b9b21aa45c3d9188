/*
 * Drives the map editor through the Editor helper as a user would: picking chips, pressing, moving
 * and releasing the mouse over the map picture, and choosing tools and menu items. It then checks
 * the active layer's cells and the pixels drawn. A cell's tiles are a list whose last entry is the
 * front tile, as the erase and copy tests show. Map cells are 32 pixels square, so a pixel is
 * found as cell × 32 plus an offset inside that cell. Tests that compare chip colours give the
 * Editor a sheet made by Editor.MakeSheet.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MapMaker.Tests
{
    /// <summary>The editor's jobs, each done from its windows as a user does it.</summary>
    public class EditorTests
    {
        /// <summary>
        /// Lists the chip positions stacked on one cell in stored order, back tile first, so a test
        /// can check both which chips are there and how they are stacked.
        /// </summary>
        static Point[] Positions(Layer l, int x, int y) => l.celCells[x, y].tilTiles.Select(t => t.poiPosition).ToArray();
        /// <summary>Drags the field's right edge to a point of the view.</summary>
        static void DragRightEdge(Editor ed, int x) =>
            ed.Drag(ed.Main.picMapMain, MouseButtons.Left, ed.View(ed.Main.mapMap.sizSize.Width * 32 - ed.Main.poiPnlScroll.X - 3, 50), ed.View(x, 50));

        /// <summary>
        /// Totals the tiles over every cell of the layer. GetLength(0) runs over x and GetLength(1)
        /// over y, matching how celCells is indexed as [x, y].
        /// </summary>
        static int Count(Layer l) => Enumerable.Range(0, l.celCells.GetLength(0)).Sum(x => Enumerable.Range(0, l.celCells.GetLength(1)).Sum(y => l.celCells[x, y].tilTiles.Count));

        [Fact]
        public void StartsWithItsChipWindowAndDrawsAStampOfThePickedChips()
        {
            using (var ed = new Editor(Editor.MakeSheet()))
            {
                // At start the chip window is already shown with a single tab, and the palette
                // draws chip (2, 1) on its own cell (2, 1).
                Assert.True(ed.Ui(() => ed.Chips.Visible && ed.Chips.tbcTabs.TabCount == 1));
                Assert.Equal(Editor.ChipColor(2, 1), ed.Screen(ed.Palette, Editor.Cell(2, 1)));
                // The pick is a block two chips wide and three high, six chips in all. One press
                // at cell (4, 5) stamps the whole block with its top-left corner there: chip (1,
                // 1) lands on (4, 5), and chip (2, 3), one column right and two rows down, lands
                // on (5, 7).
                ed.Pick(1, 1, 2, 3);
                ed.Drag(ed.Main.picMapMain, MouseButtons.Left, Editor.Cell(4, 5));
                var layer = ed.Main.mapMap.lyrLayers[0];
                Assert.Same(layer, ed.Main.lyrActive);
                Assert.Equal(new[] { new Point(1, 1) }, Positions(layer, 4, 5));
                Assert.Equal(new[] { new Point(2, 3) }, Positions(layer, 5, 7));
                Assert.Equal(6, Count(layer));
                // The placed tile refers to the palette's own image object, as Assert.Same checks.
                Assert.Same(ed.Palette.mciImg, layer.celCells[4, 5].tilTiles[0].mciMapChipsImg);
                // The pixel 3 in from the corner of cell (5, 7) shows that chip's colour, so the
                // stamp is drawn as well as stored.
                Assert.Equal(Editor.ChipColor(2, 3), ed.Map(5 * 32 + 3, 7 * 32 + 3));
            }
        }

        [Fact]
        public void ARightClickCancelsTheStrokeNotYetCommitted()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                ed.Pick(3, 0, 3, 0);
                ed.Mouse(pic, "Down", Editor.Cell(1, 1));
                ed.Mouse(pic, "Move", Editor.Cell(6, 1));
                // Pressing the right button while the left is still held, before the release,
                // discards the stroke from (1, 1) to (6, 1), and nothing is left on the layer.
                ed.Mouse(pic, "Down", Editor.Cell(6, 1), MouseButtons.Left | MouseButtons.Right);
                ed.Mouse(pic, "Up", Editor.Cell(6, 1));
                Assert.Equal(0, Count(ed.Main.lyrActive));
                // A later drag over two neighbouring cells still draws one tile per cell, so the
                // cancel leaves the tool working.
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(1, 1), Editor.Cell(2, 1));
                Assert.Equal(2, Count(ed.Main.lyrActive));
            }
        }

        [Fact]
        public void EraseTakesTheFrontTileAndARightClickPutsItBack()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                // The two-wide pick puts chip (1, 0) on (3, 3) and chip (2, 0) on (4, 3). Chip (5,
                // 5) then goes on top of (3, 3), which ends up holding two tiles.
                ed.Pick(1, 0, 2, 0);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3));
                ed.Pick(5, 5, 5, 5);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3));
                ed.Tool("tsbDelete");
                ed.Mouse(pic, "Down", Editor.Cell(3, 3));
                ed.Mouse(pic, "Move", Editor.Cell(4, 3));
                // The right click cancels this erase stroke, so (3, 3) still holds both tiles in
                // their order.
                ed.Mouse(pic, "Down", Editor.Cell(4, 3), MouseButtons.Left | MouseButtons.Right);
                ed.Mouse(pic, "Up", Editor.Cell(4, 3));
                Assert.Equal(new[] { new Point(1, 0), new Point(5, 5) }, Positions(ed.Main.lyrActive, 3, 3));
                // A committed erase over the same two cells removes the last tile of each list:
                // (5, 5) from (3, 3), leaving (1, 0), and the only tile on (4, 3).
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3), Editor.Cell(4, 3));
                Assert.Equal(new[] { new Point(1, 0) }, Positions(ed.Main.lyrActive, 3, 3));
                Assert.Empty(Positions(ed.Main.lyrActive, 4, 3));

                // Columns deleted while the view is scrolled right: the last column is erased.
                ed.Tool("tsbDraw");
                ed.ScrollRight();
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(24, 3));
                // The tile drawn on column 24 moves to column 20 once the four columns 8 to 11 are
                // deleted, and the erase there finds it.
                ed.Select(8, 0, 11, 0);
                ed.Menu("列を削除ToolStripMenuItem");
                ed.Tool("tsbDelete");
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(20, 3));
                Assert.Empty(Positions(ed.Main.lyrActive, 20, 3));
            }
        }

        [Fact]
        public void EraseAllEmptiesTheCellAndARightClickPutsItBack()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                ed.Pick(1, 0, 1, 0);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3));
                ed.Pick(5, 5, 5, 5);
                // After this, (3, 3) holds two tiles and (4, 3) holds one, three in all.
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3), Editor.Cell(4, 3));
                ed.Tool("tsbDeleteAllTiles");
                ed.Mouse(pic, "Down", Editor.Cell(3, 3));
                // The right click while the left button is down cancels the erase-all, so all
                // three tiles remain.
                ed.Mouse(pic, "Down", Editor.Cell(3, 3), MouseButtons.Left | MouseButtons.Right);
                ed.Mouse(pic, "Up", Editor.Cell(3, 3));
                Assert.Equal(3, Count(ed.Main.lyrActive));
                // A committed erase-all on (3, 3) removes both of its tiles at once, leaving only
                // the tile on (4, 3).
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3));
                Assert.Empty(Positions(ed.Main.lyrActive, 3, 3));
                Assert.Equal(1, Count(ed.Main.lyrActive));

                // Rows deleted while the view is scrolled down: the last row is erased.
                ed.Tool("tsbDraw");
                // Five wheel steps of -120 each scroll the view down before the tile is drawn on
                // row 24. Deleting the four rows 8 to 11 then moves that tile to row 20.
                for (int i = 0; i < 5; i++) ed.Wheel(-120);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 24));
                ed.Select(0, 8, 0, 11);
                ed.Menu("行を削除ToolStripMenuItem");
                ed.Tool("tsbDeleteAllTiles");
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 20));
                Assert.Empty(Positions(ed.Main.lyrActive, 3, 20));
            }
        }
    
        [Fact]
        public void FlexTilesTakeEachQuarterFromTheNeighbours()
        {
            using (var ed = new Editor(Editor.MakeSheet()))
            {
                var pic = ed.Main.picMapMain;
                // Ticking the flex box on the selected tab makes the following strokes place flex
                // tiles. The four cells drawn form an L: three in a row on row 3, and one below
                // the last of them.
                ed.Click(ed.Ui(() => ((MyTabPage)ed.Chips.tbcTabs.SelectedTab).cbxFlexTileFlg));
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3), Editor.Cell(4, 3), Editor.Cell(5, 3), Editor.Cell(5, 4));
                // Each of the four cells gets a single tile, and that tile's flex image is the
                // palette's own image.
                Assert.All(new[] { (3, 3), (4, 3), (5, 3), (5, 4) }, c => Assert.Same(ed.Palette.mciImg, ed.Main.lyrActive.celCells[c.Item1, c.Item2].tilTiles.Single().mciFlexMapChipsImg));
                // Quarter variants: 0 alone, 1 joined up or down, 2 joined sideways, 3 inner corner, 4 full.
                Color Quarter(int x, int y, int qx, int qy) => ed.Map(x * 32 + qx * 16 + 8, y * 32 + qy * 16 + 8);
                // Quarter samples the centre of a 16-pixel quarter; for cell (3, 3), quarter (0,
                // 0), that is pixel (104, 104). Variant n shows as chip (0, n). Here the top-left
                // of (3, 3) has no neighbour to its left or above, so it uses variant 0. Its
                // bottom-right has (4, 3) beside it but nothing below, so it uses variant 2.
                Assert.Equal(Editor.ChipColor(0, 0), Quarter(3, 3, 0, 0));
                Assert.Equal(Editor.ChipColor(0, 2), Quarter(3, 3, 1, 1));
                Assert.Equal(Editor.ChipColor(0, 2), Quarter(4, 3, 0, 1));
                // The bottom-left quarter of (5, 3) has neighbours to its left and below but not
                // (4, 4) on the diagonal, so it uses variant 3. Its bottom-right quarter has only
                // (5, 4) below, so it uses variant 1.
                Assert.Equal(Editor.ChipColor(0, 3), Quarter(5, 3, 0, 1));
                Assert.Equal(Editor.ChipColor(0, 1), Quarter(5, 3, 1, 1));
                Assert.Equal(Editor.ChipColor(0, 1), Quarter(5, 4, 0, 0));
                // The top-left quarter of (5, 4) joins (5, 3) above it. Its bottom-left quarter
                // touches no other flex cell, so it is drawn alone.
                Assert.Equal(Editor.ChipColor(0, 0), Quarter(5, 4, 0, 1));
            }
        }
    
        [Fact]
        public void SelectScrollsTheViewWhenThePointerPassesTheEdge()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                ed.Tool("tsbSelect");
                var pnl = ed.Main.pnlMapMain;
                // The pointer stays put on the display, right of the view; the picture moves under it.
                Point Outside() => ed.View(ed.Ui(() => pnl.ClientSize.Width) + 40, 3 * 32 + 16);
                ed.Mouse(pic, "Down", Editor.Cell(2, 2));
                ed.Mouse(pic, "Move", Outside());
                // The pause lets the view scroll while the pointer waits past the edge. The second
                // move, at the same view point, then reports a map position further right.
                System.Threading.Thread.Sleep(1700);
                ed.Mouse(pic, "Move", Outside());
                ed.Mouse(pic, "Up", Outside());
                int scroll = ed.Ui(() => -pnl.AutoScrollPosition.X);
                Assert.True(scroll >= 3 * 32, "scrolled " + scroll);
                // AutoScrollPosition reports the panel's offset as negative numbers, hence the
                // minus. poiPnlScroll must then equal the positive offset.
                Assert.Equal(scroll, ed.Main.poiPnlScroll.X);
                Assert.Equal(new Point(2, 2), ed.Main.slcSelectController.rcASelectedArea.poiLUTile);
                // The selection's far corner is the map cell under the pointer. With, say, a
                // 600-pixel panel scrolled 128 pixels, that is (600 + 40 + 128) / 32 = 24, on row
                // 3 because y is 3 × 32 + 16.
                Assert.Equal(new Point((ed.Ui(() => pnl.ClientSize.Width) + 40 + scroll) / 32, 3), ed.Main.slcSelectController.rcASelectedArea.poiRBTile);
            }
        }

        [Fact]
        public void FillStampsThePickedChipsOverTheSelection()
        {
            using (var ed = new Editor())
            {
                ed.Pick(1, 0, 2, 0);
                // The selection runs from (2, 2) to (6, 3), five columns by two rows, and the pick
                // is two chips wide.
                ed.Select(2, 2, 6, 3);
                Assert.True(ed.Main.塗りつぶしToolStripMenuItem.Enabled);
                ed.Menu("塗りつぶしToolStripMenuItem");
                var l = ed.Main.lyrActive;
                Assert.Equal(new[] { new Point(1, 0) }, Positions(l, 4, 3));
                Assert.Equal(new[] { new Point(2, 0) }, Positions(l, 5, 2));
                // The fill repeats the pick only where a whole copy fits. Columns 2 to 5 take two
                // repeats, so (4, 3) starts a repeat with (1, 0) and (5, 2) ends one with (2, 0).
                // Column 6, room for only half a repeat, stays empty. That gives 4 columns × 2
                // rows = 8 tiles.
                Assert.Empty(Positions(l, 6, 2));
                Assert.Equal(8, Count(l));
            }
        }

        [Fact]
        public void CopyCutPasteAndStampTheCopyTab()
        {
            using (var ed = new Editor(Editor.MakeSheet()))
            {
                var pic = ed.Main.picMapMain;
                // The 2 × 2 pick stamped at (2, 2) fills (2, 2) to (3, 3) with chips (1, 0), (2,
                // 0), (1, 1) and (2, 1). Chip (5, 5) then goes on top of (2, 2).
                ed.Pick(1, 0, 2, 1);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(2, 2));
                ed.Pick(5, 5, 5, 5);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(2, 2));
                ed.Select(2, 2, 4, 3);
                ed.Menu("コピー最前タイルToolStripMenuItem1");
                // Copying the front tiles turns the palette into a CopyPictureBox on a tab of its
                // own. Its layer is indexed from the selection's corner: map (2, 2) becomes copy
                // (0, 0) and keeps only its front chip (5, 5). Copy (2, 0) comes from the empty
                // map cell (4, 2) and has nothing.
                var copy = (CopyPictureBox)ed.Palette;
                Assert.Equal("コピー", ed.Ui(() => ed.Chips.tbcTabs.SelectedTab.Text));
                Assert.Equal(new[] { new Point(5, 5) }, Positions(copy.lyrLayer, 0, 0));
                Assert.Empty(Positions(copy.lyrLayer, 2, 0));
                Assert.Equal(Editor.ChipColor(2, 1), ed.Screen(copy, Editor.Cell(1, 1)));

                // The press on (10, 10) gives the paste its corner. The copy's cells keep their
                // offsets, so copy (1, 1), chip (2, 1), lands on (11, 11).
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(10, 10));
                ed.Menu("貼付けToolStripMenuItem");
                Assert.Equal(new[] { new Point(5, 5) }, Positions(ed.Main.lyrActive, 10, 10));
                Assert.Equal(new[] { new Point(2, 1) }, Positions(ed.Main.lyrActive, 11, 11));
                ed.Tool("tsbDraw");
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(15, 15));
                Assert.Equal(new[] { new Point(1, 1) }, Positions(ed.Main.lyrActive, 15, 16));
                // Stamping the copy with the draw tool places it like a pick, so copy (0, 1), chip
                // (1, 1), lands on (15, 16). The 13 tiles are the 5 drawn first, 4 pasted and 4
                // stamped; the copy's empty third column adds none.
                Assert.Equal(13, Count(ed.Main.lyrActive));

                ed.Select(2, 2, 4, 3);
                ed.Menu("切取りレイヤ内全タイルToolStripMenuItem");
                Assert.Equal(new[] { new Point(1, 0), new Point(5, 5) }, Positions(((CopyPictureBox)ed.Palette).lyrLayer, 0, 0));
                Assert.Empty(Positions(ed.Main.lyrActive, 2, 2));
                // Cutting all tiles copies each cell's whole list in order and empties the map
                // cells. It reuses the copy tab instead of adding a second one.
                Assert.Equal(1, ed.Ui(() => ed.Chips.tbcTabs.TabPages.Cast<TabPage>().Count(t => t.Name == "Copy")));
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(10, 10), Editor.Cell(11, 11));
                ed.Menu("切取り最前タイルToolStripMenuItem");
                Assert.Empty(Positions(ed.Main.lyrActive, 10, 10));
                // Cutting the front tiles from (10, 10) to (11, 11) empties (10, 10), which held
                // only the pasted (5, 5). The new copy's (1, 1) holds chip (2, 1), taken from (11,
                // 11).
                Assert.Equal(new[] { new Point(2, 1) }, Positions(((CopyPictureBox)ed.Palette).lyrLayer, 1, 1));

                // Pasted at the right edge, the copy's cells past it are dropped.
                ed.ScrollRight();
                ed.Select(24, 2, 24, 2);
                ed.Menu("貼付けToolStripMenuItem");
                // Only the copy's corner cell, chip (5, 5), lands on column 24.
                Assert.Equal(new[] { new Point(5, 5) }, Positions(ed.Main.lyrActive, 24, 2));
            }
        }

        [Fact]
        public void InsertAndDeleteRowsAndColumns()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                ed.Pick(4, 4, 4, 4);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3));
                ed.Select(1, 1, 2, 2);
                ed.Menu("行を挿入ToolStripMenuItem");
                // Two rows selected means two rows inserted: the height goes from 25 to 27, and
                // the tile on (3, 3) moves down to (3, 5).
                Assert.Equal(new Size(25, 27), ed.Main.mapMap.sizSize);
                Assert.Equal(new[] { new Point(4, 4) }, Positions(ed.Main.lyrActive, 3, 5));
                ed.Menu("列を挿入ToolStripMenuItem");
                Assert.Equal(new[] { new Point(4, 4) }, Positions(ed.Main.lyrActive, 5, 5));
                // The map picture is resized along with the map, to 27 cells × 32 pixels on each
                // side.
                Assert.Equal(new Size(27 * 32, 27 * 32), ed.Ui(() => ed.Main.picMapMain.Image.Size));
                ed.Menu("行を削除ToolStripMenuItem");
                ed.Menu("列を削除ToolStripMenuItem");
                Assert.Equal(new Size(25, 25), ed.Main.mapMap.sizSize);
                // Deleting with the same selection removes the two empty rows and two empty
                // columns just inserted. The tile returns to (3, 3), and nothing else is on the
                // layer.
                Assert.Equal(new[] { new Point(4, 4) }, Positions(ed.Main.lyrActive, 3, 3));
                Assert.Equal(1, Count(ed.Main.lyrActive));

                // Deleting the last columns leaves no selection past the field to copy from.
                ed.ScrollRight();
                ed.Select(21, 0, 24, 0);
                // Deleting columns 21 to 24 leaves the field 21 columns wide.
                ed.Menu("列を削除ToolStripMenuItem");
                ed.Menu("コピー最前タイルToolStripMenuItem1");
                Assert.Equal(new Point(0, 0), ed.Main.slcSelectController.rcASelectedArea.poiLUTile);
            }
        }
    
        [Fact]
        public void LayersShowHideTheActiveOneAndGreyTheOthers()
        {
            using (var ed = new Editor(Editor.MakeSheet()))
            {
                var pic = ed.Main.picMapMain;
                ed.Pick(6, 2, 6, 2);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(3, 3));
                // ToggleLayer(1) makes layer 1 the active layer, so the next stroke goes there.
                // Layer 0's chip still shows at (3, 3).
                ed.ToggleLayer(1);
                Assert.Same(ed.Main.mapMap.lyrLayers[1], ed.Main.lyrActive);
                ed.Pick(7, 7, 7, 7);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(4, 3));
                Assert.Equal(new[] { new Point(7, 7) }, Positions(ed.Main.mapMap.lyrLayers[1], 4, 3));
                Assert.Equal(Editor.ChipColor(6, 2), ed.Map(3 * 32 + 5, 3 * 32 + 5));

                ed.Click((Control)ed.Field("cbxGrayFlg"));
                var c = Editor.ChipColor(6, 2);
                // With the grey box ticked, pixels of layers other than the active one show as a
                // grey of (R + G + B) / 2, capped at 255. A colour of (100, 60, 40) would give
                // 100, and any sum of 510 or more gives 255. The active layer keeps its own
                // colours.
                int grey = System.Math.Min(255, (c.R + c.G + c.B) / 2);
                Assert.Equal(Color.FromArgb(grey, grey, grey), ed.Map(3 * 32 + 5, 3 * 32 + 5));
                Assert.Equal(Editor.ChipColor(7, 7), ed.Map(4 * 32 + 5, 3 * 32 + 5));

                ed.ToggleLayer(0);
                // Toggling layer 0 hides it, leaving the white background at (3, 3). Layer 1 stays
                // the active layer.
                Assert.Equal(Color.FromArgb(255, 255, 255), ed.Map(3 * 32 + 5, 3 * 32 + 5));
                Assert.Same(ed.Main.mapMap.lyrLayers[1], ed.Main.lyrActive);
            }
        }
    
        [Fact]
        public void SaveExportsTheCheckedLayersAsPng()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mapmaker-export.png");
            // Any export left from an earlier run is deleted first, so that file cannot satisfy
            // the wait below.
            System.IO.File.Delete(file);
            using (var ed = new Editor(Editor.MakeSheet()))
            {
                var pic = ed.Main.picMapMain;
                ed.Pick(6, 2, 6, 2);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(1, 1));
                ed.ToggleLayer(1);
                ed.Pick(7, 7, 8, 7);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(2, 1));
                // Layer 0 gets chip (6, 2) on (1, 1). Layer 1 gets chips (7, 7) and (8, 7) on (2,
                // 1) and (3, 1). Layer 0 is then toggled off before saving.
                ed.ToggleLayer(0);

                // BeginInvoke posts the click and returns at once, so the test thread is not held
                // while the save dialog is open. The loop then looks for that dialog by its title,
                // up to 100 times, 100 ms apart.
                ed.Main.BeginInvoke(new System.Action(() => ((Button)ed.Field("btnSave")).PerformClick()));
                Form dialog = null;
                for (int i = 0; i < 100 && dialog == null; i++, System.Threading.Thread.Sleep(100))
                    dialog = ed.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "画像を保存"));
                ed.Ui(() =>
                {
                    // The dialog's file-name box is found by its starting text and given the full
                    // path before Save is pressed.
                    dialog.Controls.OfType<ComboBox>().Single(c => c.Text == "*.png").Text = file;
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
                });
                // The file may be written after the click returns, so the test waits up to about
                // five seconds for it to appear.
                for (int i = 0; i < 50 && !System.IO.File.Exists(file); i++) System.Threading.Thread.Sleep(100);
            }
            using (var png = new Bitmap(file))
            {
                // The export covers the whole 25 × 25 field at 32 pixels a cell. Hidden layer 0
                // leaves (1, 1) white, while layer 1's chip (8, 7) shows at (3, 1).
                Assert.Equal(new Size(25 * 32, 25 * 32), png.Size);
                Assert.Equal(Editor.ChipColor(8, 7).ToArgb(), png.GetPixel(3 * 32 + 5, 1 * 32 + 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), png.GetPixel(1 * 32 + 5, 1 * 32 + 5).ToArgb());
            }
        }
    
        [Fact]
        public void TheMapScrollsWithTheScrollBarsAndTheWheel()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                var pnl = ed.Main.pnlMapMain;
                ed.ScrollRight();
                ed.Wheel(-120);
                // After one scroll right and one wheel step down, both scroll offsets are
                // positive, and poiPnlScroll must follow both axes.
                var scroll = ed.Ui(() => new Point(-pnl.AutoScrollPosition.X, -pnl.AutoScrollPosition.Y));
                Assert.True(scroll.X > 0 && scroll.Y > 0, "scrolled " + scroll);
                Assert.Equal(scroll, ed.Main.poiPnlScroll);

                ed.Pick(2, 2, 2, 2);
                ed.Drag(pic, MouseButtons.Left, ed.View(40, 40));
                // A press at view point (40, 40) lands on the map cell under it after scrolling.
                // With a scroll of (200, 100), say, that is (240 / 32, 140 / 32) = (7, 4).
                Assert.Equal(new[] { new Point(2, 2) }, Positions(ed.Main.lyrActive, (scroll.X + 40) / 32, (scroll.Y + 40) / 32));
            }
        }
    
        [Fact]
        public void DraggingTheRightEdgeShrinksAndGrowsTheField()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                int width = ed.Ui(() => ed.Main.pnlMapMain.ClientSize.Width);
                ed.Pick(4, 4, 4, 4);
                // The tile on column 17 checks that shrinking the field past it does not lose it.
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(17, 2));
                ed.ScrollRight();
                int scroll = ed.Main.poiPnlScroll.X;
                Assert.True(scroll > 0);
                DragRightEdge(ed, 300);
                // The new width is the nearest cell boundary to the drop point, counted in map
                // pixels. With a scroll of 160, (300 + 160 + 16) / 32 = 14. The horizontal scroll
                // then returns to 0.
                Assert.Equal(new Size((300 + scroll + 16) / 32, 25), ed.Main.mapMap.sizSize);
                Assert.Equal(0, ed.Main.poiPnlScroll.X);

                int edge = ed.Main.mapMap.sizSize.Width * 32;
                DragRightEdge(ed, edge + 60);
                // With no scroll left, dropping the edge 60 pixels past itself adds two columns:
                // (W × 32 + 60 + 16) / 32 = W + 2. The tile on column 17 is back once the field
                // covers that column again.
                Assert.Equal(new Size((edge + 60 + 16) / 32, 25), ed.Main.mapMap.sizSize);
                Assert.Equal(new[] { new Point(4, 4) }, Positions(ed.Main.lyrActive, 17, 2));

                edge = ed.Main.mapMap.sizSize.Width * 32;
                // The pointer first moves to the edge with no button down, is pressed there, and
                // is then held 30 pixels past the panel's right side for 4.3 seconds. The field
                // grows during the wait; the test only asks for 23 columns or more.
                ed.Mouse(pic, "Move", ed.View(edge - 3, 50), MouseButtons.None);
                ed.Mouse(pic, "Down", ed.View(edge - 3, 50));
                ed.Mouse(pic, "Move", ed.View(width + 30, 50));
                System.Threading.Thread.Sleep(4300);
                ed.Mouse(pic, "Up", ed.View(width + 30, 50));
                Assert.True(ed.Main.mapMap.sizSize.Width >= 23, "width " + ed.Main.mapMap.sizSize.Width);
                Assert.Equal(new[] { new Point(4, 4) }, Positions(ed.Main.lyrActive, 17, 2));
            }
        }
    
        [Fact]
        public void FilledAndCutCellsStaySoWhenTheFieldShrinksAndGrowsBack()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                ed.Pick(5, 5, 5, 5);
                // The fill puts chip (5, 5) on (12, 2) and (13, 2).
                ed.Select(12, 2, 13, 2);
                ed.Menu("塗りつぶしToolStripMenuItem");
                DragRightEdge(ed, 300);
                // With no scroll, dropping the edge at 300 gives (300 + 16) / 32 = 9 columns,
                // which leaves both filled cells past the edge.
                Assert.Equal(9, ed.Main.mapMap.sizSize.Width);
                // The selection left past the new edge goes back to the first cell, and copies from there.
                ed.Menu("コピー最前タイルToolStripMenuItem1");
                Assert.Equal(new Point(0, 0), ed.Main.slcSelectController.rcASelectedArea.poiLUTile);
                // Growing back to (500 + 16) / 32 = 16 columns shows that the filled cells were
                // kept while they lay outside the field.
                DragRightEdge(ed, 500);
                Assert.Equal(new[] { new Point(5, 5) }, Positions(ed.Main.lyrActive, 12, 2));

                ed.Drag(pic, MouseButtons.Left, Editor.Cell(12, 2));
                ed.Menu("切取りレイヤ内全タイルToolStripMenuItem");
                DragRightEdge(ed, 300);
                DragRightEdge(ed, 500);
                // The press on (12, 2) makes the cut take that cell alone. After another shrink
                // and regrowth, (12, 2) is still empty and (13, 2) keeps its tile.
                Assert.Empty(Positions(ed.Main.lyrActive, 12, 2));
                Assert.Equal(new[] { new Point(5, 5) }, Positions(ed.Main.lyrActive, 13, 2));
            }
        }
    
        [Fact]
        public void ADroppedImageFileBecomesANewSheetTab()
        {
            string sheet = Editor.MakeSheet();
            using (var ed = new Editor())
            {
                // Dragged text is refused; a dropped file is taken.
                var text = new DragEventArgs(new DataObject(DataFormats.Text, "a map"), 0, 700, 20, DragDropEffects.All, DragDropEffects.None);
                // OnDragEnter and OnDragDrop are protected Control members, so reflection calls
                // them on the chip window in the order a real drag sends them: the text only
                // enters, then the file enters and is dropped.
                ed.Ui(() =>
                {
                    var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { sheet }), 0, 700, 20, DragDropEffects.All, DragDropEffects.None);
                    foreach (var (e, args) in new[] { ("OnDragEnter", text), ("OnDragEnter", drop), ("OnDragDrop", drop) })
                        typeof(Control).GetMethod(e, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(ed.Chips, new object[] { args });
                });
                Assert.Equal(DragDropEffects.None, text.Effect);
                // The dropped sheet becomes a second tab, named by its position like the first,
                // and that tab is selected. The palette's image path is the dropped file's path.
                Assert.Equal(2, ed.Ui(() => ed.Chips.tbcTabs.TabCount));
                Assert.Equal(new[] { "Page0", "Page1" }, ed.Ui(() => ed.Chips.tbcTabs.TabPages.Cast<TabPage>().Select(t => t.Text).ToArray()));
                Assert.Equal(1, ed.Ui(() => ed.Chips.tbcTabs.SelectedIndex));
                Assert.Equal(sheet, ed.Palette.mciImg.strPath);
                Assert.Equal(Editor.ChipColor(3, 2), ed.Screen(ed.Palette, Editor.Cell(3, 2)));
                ed.Pick(3, 2, 3, 2);
                ed.Drag(ed.Main.picMapMain, MouseButtons.Left, Editor.Cell(1, 1));
                // Pixel (40, 40) lies inside cell (1, 1), which covers pixels 32 to 63 on each
                // axis.
                Assert.Equal(Editor.ChipColor(3, 2), ed.Map(40, 40));
            }
        }
    
        [Fact]
        public void DraggingTheBottomEdgeShrinksAndGrowsTheField()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                int height = ed.Ui(() => ed.Main.pnlMapMain.ClientSize.Height);
                for (int i = 0; i < 5; i++) ed.Wheel(-120);
                // Gives the bottom edge in view pixels: the field's height in pixels minus the
                // vertical scroll. It is re-read on each call, so later presses use the new
                // height.
                int Edge() => ed.Main.mapMap.sizSize.Height * 32 - ed.Main.poiPnlScroll.Y;
                int scroll = ed.Main.poiPnlScroll.Y;
                Assert.True(scroll > 0);
                ed.Drag(pic, MouseButtons.Left, ed.View(50, Edge() - 3), ed.View(50, 300));
                // As with the right edge, the new height rounds the drop point, in map pixels, to
                // the nearest row: (300 + scroll + 16) / 32.
                Assert.Equal(new Size(25, (300 + scroll + 16) / 32), ed.Main.mapMap.sizSize);
                int rows = ed.Main.mapMap.sizSize.Height;
                ed.Mouse(pic, "Move", ed.View(50, Edge() - 3), MouseButtons.None);
                ed.Mouse(pic, "Down", ed.View(50, Edge() - 3));
                ed.Mouse(pic, "Move", ed.View(50, height + 30));
                // The pointer is held 30 pixels below the panel for 4.3 seconds, and during that
                // time the field must grow by at least three rows.
                System.Threading.Thread.Sleep(4300);
                ed.Mouse(pic, "Up", ed.View(50, height + 30));
                Assert.True(ed.Main.mapMap.sizSize.Height >= rows + 3, "height " + ed.Main.mapMap.sizSize.Height);
            }
        }
    
        [Fact]
        public void AfterColumnsAndRowsAreDeletedTheEdgesStillGrow()
        {
            using (var ed = new Editor())
            {
                var pic = ed.Main.picMapMain;
                ed.Pick(4, 4, 4, 4);
                ed.Drag(pic, MouseButtons.Left, Editor.Cell(12, 12));
                ed.Select(0, 0, 9, 9);
                ed.Menu("列を削除ToolStripMenuItem");
                ed.Menu("行を削除ToolStripMenuItem");
                // Deleting columns 0 to 9 and rows 0 to 9 removes ten of each. That leaves 15 × 15
                // and moves the tile from (12, 12) to (2, 2).
                Assert.Equal(new Size(15, 15), ed.Main.mapMap.sizSize);
                DragRightEdge(ed, 580);
                ed.Drag(pic, MouseButtons.Left, ed.View(50, 15 * 32 - 3), ed.View(50, 580));
                // Both edges are dropped at 580, and (580 + 16) / 32 = 18, three more than the 15
                // left. The bottom drag starts 3 pixels above the field's edge, at 15 × 32 − 3 =
                // 477.
                Assert.Equal(new Size(18, 18), ed.Main.mapMap.sizSize);
                Assert.Equal(new[] { new Point(4, 4) }, Positions(ed.Main.lyrActive, 2, 2));

                // After columns, or rows, are inserted past the map's first 25.
                ed.Select(0, 0, 9, 0);
                ed.Menu("列を挿入ToolStripMenuItem");
                ed.Drag(pic, MouseButtons.Left, ed.View(50, 18 * 32 - 3), ed.View(50, 600));
                // Ten columns inserted make the width 28. The bottom edge dropped at 600 gives
                // (600 + 16) / 32 = 19 rows.
                Assert.Equal(new Size(28, 19), ed.Main.mapMap.sizSize);
                ed.Select(0, 0, 9, 0);
                ed.Menu("列を削除ToolStripMenuItem");
                ed.Select(0, 0, 0, 9);
                ed.Menu("行を挿入ToolStripMenuItem");
                DragRightEdge(ed, 600);
                // Deleting those ten columns gives a width of 18 again, and ten inserted rows give
                // a height of 29. Dropping the right edge at 600 then gives 19 columns.
                Assert.Equal(new Size(19, 29), ed.Main.mapMap.sizSize);
            }
        }
    }
}

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace MapMaker
{
    public partial class frmMapChips : Form
    {
        /// <summary>
        /// Starts at -1 and is raised only after a tab has been added, so each new tab receives the
        /// value held before the increment.
        /// </summary>
        public int intMaxTabPageIndex { get; set; } = -1;
        /// <summary>
        /// Builds the first image tab and selects it, so a tab exists before any drag and drop.
        /// </summary>
        public frmMapChips(frmMapMain i_frmMapMainInstance)
        {
            InitializeComponent();
            // The sheet tab makes its window before it joins the tab control; with the control's
            // window made first, Mono shows the tab (it left it blank, taking no clicks).
            _ = tbcTabs.Handle;

            var tbpPage = new MyTabPage(this.tbcTabs, this.intMaxTabPageIndex, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Settings.Default.strMapChipsPath), i_frmMapMainInstance);
            
            tbcTabs.TabPages.Add(tbpPage);
            tbcTabs.SelectedTab = tbpPage;
            intMaxTabPageIndex++;
            this.AutoScroll = true;
        }

        /// <summary>
        /// Mouse handlers and the flex checkbox also call this directly with null arguments, and
        /// neither argument is read.
        /// </summary>
        public void frmMapChip_Paint(object sender, PaintEventArgs e)
        {
            // The cast expects every tab in tbcTabs to be a MyTabPage; CopyTabPage derives from
            // it.
            var currentPicBox = ((MyTabPage)tbcTabs.SelectedTab).pnlChild.picChild;
            
            // Until the main form is set, no picture is rebuilt and the frame is drawn on whatever
            // graMapChips already holds.
            if(Program.sysSystem.frmMapMainInstance != null)
            {
                // This is an exact type check, so only copy tabs take this branch.
                if(tbcTabs.SelectedTab.GetType() == typeof(CopyTabPage))
                {
                    var rcARedZone = ((MyTabPage)tbcTabs.SelectedTab).pnlChild.picChild.rcARedZone;
                    // A copy tab gets a new blank bitmap on every paint, sized from the red zone,
                    // which wipes the old frame before the tiles are redrawn. The old bitmap and
                    // its Graphics are released.
                    Image imgOld = currentPicBox.imgMapChips;
                    currentPicBox.imgMapChips = new Bitmap(rcARedZone.sizSize.Width, rcARedZone.sizSize.Height);
                    currentPicBox.Image = currentPicBox.imgMapChips;
                    imgOld?.Dispose();
                    currentPicBox.graMapChips.Dispose();
                    currentPicBox.graMapChips = Graphics.FromImage(currentPicBox.Image);
                    Graphics graTemp = currentPicBox.graMapChips;
                    DrawLayer((CopyPictureBox)((MyTabPage)tbcTabs.SelectedTab).pnlChild.picChild, ref graTemp, currentPicBox.rcARedZone.sizSizeTile);
                }
                else
                {
                    // A sheet tab reloads its image from file on every paint, which drops the
                    // previous red frame before the new one is drawn. The old image and its
                    // Graphics are released.
                    Image imgOld = currentPicBox.imgMapChips;
                    currentPicBox.imgMapChips = Image.FromFile(((MyTabPage)tbcTabs.SelectedTab).pnlChild.picChild.mciImg.strPath);
                    currentPicBox.Image = currentPicBox.imgMapChips;
                    imgOld.Dispose();
                    currentPicBox.graMapChips.Dispose();
                    currentPicBox.graMapChips = Graphics.FromImage(currentPicBox.Image);
                }
            }

            // The frame is drawn last so it lies above the tiles.
            var rdPen =new Pen(Color.Red, 2);
            RectAngle.drawRectAngle(currentPicBox.graMapChips, rdPen, currentPicBox.rcARedZone);
            rdPen.Dispose();
        }

        /// <summary>
        /// Redraws every stored tile of the copy layer, cell by cell and in list order, so later
        /// tiles in a cell paint over earlier ones. Tiles without a flex image are copied as single
        /// chips, and the rest go to CopyFlexTileController.
        /// </summary>
        private void DrawLayer(CopyPictureBox i_picCopy, ref Graphics i_graMapChips, Size i_sizRedZone)
        {
            for (int intTileWidthRead = 0; intTileWidthRead <= i_picCopy.rcARedZone.sizSizeTile.Width - 1; intTileWidthRead++)
            {
                for (int intTileHeightRead = 0; intTileHeightRead <= i_picCopy.rcARedZone.sizSizeTile.Height - 1; intTileHeightRead++)
                {
                    for (int intListRead = 0; intListRead <= i_picCopy.lyrLayer.celCells[intTileWidthRead, intTileHeightRead].tilTiles.Count - 1; intListRead++)
                    {
                        Image imgTemp = i_picCopy.lyrLayer.celCells[intTileWidthRead, intTileHeightRead].tilTiles[intListRead].mciMapChipsImg.imgColorful;

                        if (i_picCopy.lyrLayer.celCells[intTileWidthRead, intTileHeightRead].tilTiles[intListRead].mciFlexMapChipsImg == null)
                        {
                            // The destination is the cell's column and row times intChipWidth on
                            // both axes, so tiles are square. For example, with 32, cell (2,1)
                            // starts at (64,32).
                            var rcaDestZone = new RectAngle(new Point(intTileWidthRead * Program.sysSystem.intChipWidth, intTileHeightRead * Program.sysSystem.intChipWidth),
                            new Point(intTileWidthRead * Program.sysSystem.intChipWidth, intTileHeightRead * Program.sysSystem.intChipWidth), null).ToRectangle();
                            var poiReadPoint = i_picCopy.lyrLayer.celCells[intTileWidthRead, intTileHeightRead].tilTiles[intListRead].poiPosition;
                            // The source corner in sheet pixels comes from the tile's poiPosition
                            // in chip units.
                            Point poiLU = new Point(poiReadPoint.X * Program.sysSystem.intChipWidth, poiReadPoint.Y * Program.sysSystem.intChipWidth);
                            var rcaReadZone = new RectAngle(poiLU, poiLU, null).ToRectangle();

                            ((MyTabPage)tbcTabs.SelectedTab).pnlChild.picChild.graMapChips.DrawImage(imgTemp, rcaDestZone, rcaReadZone, GraphicsUnit.Pixel);
                        }
                        else
                        {
                            CopyFlexTileController.DrawFlexTiles(i_picCopy.lyrLayer, imgTemp, intTileWidthRead, intTileHeightRead, intListRead, ref i_graMapChips, i_sizRedZone);
                        }
                    }
                }
            }
        }

        private void frmMapChips_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Only the first dropped file is used, and each drop adds and selects a new tab.
        /// </summary>
        private void frmMapChips_DragDrop(object sender, DragEventArgs e)
        {
            var tbpPage = new MyTabPage(this.tbcTabs, this.intMaxTabPageIndex, ((string[])e.Data.GetData(DataFormats.FileDrop, false))[0], Program.sysSystem.frmMapMainInstance);

            tbcTabs.TabPages.Add(tbpPage);
            tbcTabs.SelectedTab = tbpPage;
            intMaxTabPageIndex++;
        }

        private void frmMapChips_DragEnter(object sender, DragEventArgs e)
        {
            // Only dropped files are accepted, as a copy; other data is refused, so no drop follows.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void tbcTabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected tab's picture is built only here, so a new or chosen tab shows at once.
            frmMapChip_Paint(null, null);
        }
    }
}

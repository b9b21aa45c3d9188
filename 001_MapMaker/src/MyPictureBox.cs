/*
 * A picture box that shows a chip sheet and tracks a red selection rectangle dragged with the left
 * mouse button. Press fixes an anchor, move and release rebuild rcARedZone from the anchor to the
 * scroll-adjusted cursor, and each step asks the chip form to repaint, where the frame is drawn.
 * On release the main form gets a fresh Graphics and a fresh copy of this sheet image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{public class MyPictureBox : PictureBox
    {
        /// <summary>
        /// Supplies the scroll offset for cursor points and the tab page passed when the red zone
        /// is built.
        /// </summary>
        public MyPanel pnlParent;
        /// <summary>
        /// Current selection on this sheet; frmMapChip_Paint draws it as the red frame.
        /// </summary>
        public RectAngle rcARedZone { get; set; }
        /// <summary>
        /// Scroll-adjusted cursor position at the last press, the fixed corner for move and
        /// release.
        /// </summary>
        public Point poiMouseDown;
        /// <summary>
        /// frmMapChip_Paint replaces this with a Graphics over the current image on each paint.
        /// </summary>
        public Graphics graMapChips;
        public MapChipsImg mciImg { get; set; }
        public Image imgMapChips { get; set; }

        /// <summary>
        /// MyPictureBoxのデフォルトコンストラクタです
        /// </summary>
        public MyPictureBox() { }

        /// <summary>
        /// Page作成ボタンを押したときにMyPanelも合わせて作るためのコンストラクタ
        /// </summary>
        /// <param name="i_pnlParent"></param>
        /// <param name="i_strImgPath"></param>
        /// <param name="i_frmMapMainInstance"></param>
        public MyPictureBox(MyPanel i_pnlParent, string i_strImgPath, frmMapMain i_frmMapMainInstance)
        {
            // Places the box in its panel, loads the sheet, sets the red zone to the origin and
            // gives the main form its own copy of the image.
            this.pnlParent = i_pnlParent;

            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "picMapChips";
            this.Size = new System.Drawing.Size(421, 417);
            this.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.TabIndex = 0;
            this.TabStop = false;
            this.Click += new System.EventHandler(this.picMapChips_Click);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picMapChips_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picMapChips_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picMapChips_MouseUp);

            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

            i_pnlParent.Controls.Add(this);

            

            //GraphicsとImageをインスタンス化
            this.graMapChips = this.CreateGraphics();
            this.mciImg = new MapChipsImg(i_strImgPath);//MapChipImgインスタンス化
            // The sheet is opened again as a separate Image, so disposing this one during paints
            // leaves mciImg's images and the main form's copy untouched.
            this.imgMapChips = Image.FromFile(this.mciImg.strPath);

            //マウスが動いたときの赤枠を作る(マップチップの左上を初期値にしておきたいので、チップの左上を最初の値にしてみる)
            this.rcARedZone = new RectAngle(new Point(0, 0), new Point(0, 0), this.pnlParent.tbpParent, false);

            //このマップチップを使う気だと分かったので、MapMainで使うImageにもこの画像をセットしておく(トリガーはページの作成)
            i_frmMapMainInstance.imgMapChips = Image.FromFile(this.mciImg.strPath);
        }

        private void picMapChips_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Control.MouseButtons gives the live button state, so the zone only follows the cursor
        /// while the left button stays down.
        /// </summary>
        private void picMapChips_MouseMove(object sender, MouseEventArgs e)
        {
            //クリック続行中
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                //カーソルのある座標をセットして四角を含めた画像をセットする
                this.rcARedZone = new RectAngle(
                    this.poiMouseDown,
                    this.pnlParent.PnlScrollOffset(Cursor.Position), Program.sysSystem.frmMapMainInstance.frmMapChipsInstance.tbcTabs.SelectedTab, false);
                // Repaints directly with null arguments so the new frame shows during the drag.
                Program.sysSystem.frmMapMainInstance.frmMapChipsInstance.frmMapChip_Paint(null, null);
            }
        }

        private void picMapChips_MouseDown(object sender, MouseEventArgs e)
        {
            // Stores the anchor; the red zone then starts as a single point at the same place.
            poiMouseDown = this.pnlParent.PnlScrollOffset(Cursor.Position);//クリック時にスクロール位置を取得
            this.rcARedZone = new RectAngle(this.pnlParent.PnlScrollOffset(Cursor.Position), this.pnlParent.PnlScrollOffset(Cursor.Position), Program.sysSystem.frmMapMainInstance.frmMapChipsInstance.tbcTabs.SelectedTab, false);
            Program.sysSystem.frmMapMainInstance.frmMapChipsInstance.frmMapChip_Paint(null, null);
        }

        private void picMapChips_MouseUp(object sender, MouseEventArgs e)
        {
            // The final zone runs from the anchor to the release point.
            this.rcARedZone = new RectAngle(poiMouseDown, this.pnlParent.PnlScrollOffset(Cursor.Position), Program.sysSystem.frmMapMainInstance.frmMapChipsInstance.tbcTabs.SelectedTab, false);
            // The main form's old Graphics and sheet image are released as they are replaced.
            Program.sysSystem.frmMapMainInstance.graMapMain.Dispose();
            // The main form's old Graphics is disposed just before this one replaces it.
            Program.sysSystem.frmMapMainInstance.graMapMain = Program.sysSystem.frmMapMainInstance.picMapMain.CreateGraphics();

            //MapMainで使うPictureImageにもマップチップの変更を適用させる
            Program.sysSystem.frmMapMainInstance.imgMapChips.Dispose();
            // The main form's sheet image follows the sheet last released on, loaded afresh from
            // this box's path.
            Program.sysSystem.frmMapMainInstance.imgMapChips = Image.FromFile(this.mciImg.strPath);

            // Repaints so the final frame shows.
            Program.sysSystem.frmMapMainInstance.frmMapChipsInstance.frmMapChip_Paint(null, null);
        }
    }
}

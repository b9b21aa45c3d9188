/*
 * A tab page for one chip sheet: it builds a MyPanel with a picture box for the given image path,
 * titles itself "PageN" and adds a check box labelled for flex tiles. Changing the check box
 * resets the sheet's red zone and repaints the chip form. The name-only constructor sets up none
 * of this, leaving the panel and check box to a subclass.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{
    internal class MyTabPage : TabPage
    {
        protected TabControl tbcParent;
        public MyPanel pnlChild;
        /// <summary>
        /// Made only by the sheet constructor; on pages built through the name-only constructor it
        /// stays null.
        /// </summary>
        public CheckBox cbxFlexTileFlg { get; set; }
        /// <summary>
        /// Sets only the tab text; pnlChild and the check box stay unset.
        /// </summary>
        public MyTabPage(string i_strTabName) : base(i_strTabName) { }

        /// <summary>
        /// TabControlのPageを作るコンストラクタ
        /// </summary>
        /// <param name="i_tbcParent"></param>
        /// <param name="i_intMaxTabPageIndex"></param>
        /// <param name="i_strImgPath"></param>
        /// <param name="i_frmMapMainInstance"></param>
        public MyTabPage(TabControl i_tbcParent, int i_intMaxTabPageIndex, string i_strImgPath, frmMapMain i_frmMapMainInstance) : base("Page" + i_intMaxTabPageIndex)
        {
            //-----------TabControlを親にセット
            this.tbcParent = i_tbcParent;

            //-----------Pageの細かい調整を入れる
            SuspendLayout();
            // MyPanel adds itself to this page in its own constructor and builds its picture box
            // there.
            this.pnlChild = new MyPanel(this, i_strImgPath, i_frmMapMainInstance);//MyPanelを生成
            this.Controls.Add(this.pnlChild);
            Location = new Point(4, 25);
            Name = "tbpPage0";
            Padding = new Padding(3);
            Size = new Size(612, 422);
            TabIndex = 0;
            // The new page's index is one past the highest so far (which starts at -1), so the
            // sheet tabs are titled Page0, Page1, ...
            Text = "Page" + (i_intMaxTabPageIndex + 1);
            // This replaces the text given to the base constructor.
            UseVisualStyleBackColor = true;
            ResumeLayout(false);

            this.cbxFlexTileFlg = new CheckBox();
            this.cbxFlexTileFlg.AutoSize = true;
            // At x = 320 the check box sits right of the 300-pixel-wide panel at the page origin.
            this.cbxFlexTileFlg.Location = new System.Drawing.Point(320, 191);
            this.cbxFlexTileFlg.Name = "cbxFlexTileFlag";
            this.cbxFlexTileFlg.Size = new System.Drawing.Size(101, 19);
            this.cbxFlexTileFlg.TabIndex = 2;
            this.cbxFlexTileFlg.Text = "フレックスタイルとして使う";
            this.cbxFlexTileFlg.UseVisualStyleBackColor = true;
            this.Controls.Add(this.cbxFlexTileFlg);
            cbxFlexTileFlg.CheckedChanged += cbxFlexTileFlg_CheckedChanged;
        }

        /// <summary>
        /// フレックスタイルのチェックボックスがチェック変更されたときに呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxFlexTileFlg_CheckedChanged(object sender, EventArgs e)
        {
            // The same zone is set whether the box was checked or cleared: it starts at (0, 0) and
            // ends four chips down, (0, 128) for width 32, with no page given.
            pnlChild.picChild.rcARedZone = new RectAngle(new Point(0, 0), new Point(0, 4 * Program.sysSystem.intChipWidth), null);

            

            //上記の処理の後に、変更を適用してやらないと見た目に反映されない。回線と描画命令が分離しているC#の性質に注意して書く
            Program.sysSystem.frmMapMainInstance.frmMapChipsInstance.frmMapChip_Paint(null, null);
        }
    }
}

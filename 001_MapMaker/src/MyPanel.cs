/*
 * A scrolling panel that hosts one picture box on a tab page: either a chip sheet or, in copy
 * mode, a CopyPictureBox built from the main form's selection. It remembers its scroll position on
 * scrolls and wheel turns so mouse handlers can shift cursor points into image coordinates with
 * PnlScrollOffset. Entering it with the mouse gives it focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MapMaker
{
    public class MyPanel : Panel
    {
        public TabPage tbpParent;
        public MyPictureBox picChild;
        /// <summary>
        /// Last scroll position seen; stays (0, 0) until the first Scroll or MouseWheel event.
        /// </summary>
        public Point poiPnlScroll { get; set; } = new Point(0, 0);
        public MyPanel()
        {

        }
        /// <summary>
        /// i_bolCopyFlg picks a CopyPictureBox sized from the main form's selected area in tiles;
        /// i_strImgPath is read only when it is false.
        /// </summary>
        public MyPanel(TabPage i_tbpParent, string i_strImgPath, frmMapMain i_frmMapMainInstance, bool i_bolCopyFlg = false, bool i_bolAllTile = true, bool i_bolCut = false)
        {
            //-----------MyTabPageを親にセット
            this.tbpParent = i_tbpParent;

            //-----------MyPanelの各項目の設定
            this.SuspendLayout();

            //PictureBoxをスクロールしたときにうしろのマップも一緒についてくるようにする
            this.AutoScroll = true;

            this.Controls.Add(this.picChild);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "pnlMapchips";
            this.Size = new System.Drawing.Size(300, 300);
            this.TabIndex = 2;
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(MyPanel_Scroll);

            this.ResumeLayout(false);
            this.PerformLayout();

            //-----------ダブルバッファリングの設定
            i_tbpParent.Controls.Add(this);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            //-----------呼び出し元を判別して画像画面を区別する
            if (i_bolCopyFlg) this.picChild = new CopyPictureBox(this, i_frmMapMainInstance, i_frmMapMainInstance.slcSelectController.rcASelectedArea.sizSizeTile, i_bolAllTile, i_bolCut);
            else this.picChild = new MyPictureBox(this, i_strImgPath, i_frmMapMainInstance);
            // Each picture box adds itself to this panel in its own constructor; these handlers
            // are attached afterwards.
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.MyPanel_MouseWheel);
            this.MouseEnter += new System.EventHandler(this.MyPanel_MouseEnter);
        }

        /// <summary>
        /// ホイールを回したときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyPanel_MouseWheel(object sender, MouseEventArgs e)
        {
            // The scroll handler ignores its event data, so null is enough here.
            MyPanel_Scroll(sender, null);
        }

        /// <summary>
        /// スクロールしたときには、現在のスクロール位置を取得する
        /// 取得した値はmouseDown時のスクロール位置にも使用する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyPanel_Scroll(object sender, ScrollEventArgs e)
        {
            // Reads both scrollbars directly rather than the event's value, so one handler serves
            // both axes and the wheel.
            poiPnlScroll = new Point(this.HorizontalScroll.Value, this.VerticalScroll.Value);
        }

        /// <summary>
        /// スクロール位置分だけ場所をずらす関数(Mouse操作に使用)
        /// </summary>
        /// <param name="i_poiPoint">ずらしたい位置座標</param>
        /// <returns>スクロール分場所をずらして返す</returns>
        public Point PnlScrollOffset(Point i_poiPoint)
        {
            // Adds the stored scroll offset: (100, 40) with scroll (0, 120) gives (100, 160).
            return new Point(i_poiPoint.X + poiPnlScroll.X, i_poiPoint.Y + poiPnlScroll.Y);
        }

        /// <summary>
        /// フォーカスを当てるための処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyPanel_MouseEnter(object sender, EventArgs e)
        {
            // The panel takes focus on entry so wheel turns reach it and update the stored offset.
            this.Focus();
        }
    }
}

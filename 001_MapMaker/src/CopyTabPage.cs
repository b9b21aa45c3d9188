/*
 * Builds a tab page titled "コピー" for a copied selection: the MyPanel made at the end is put in
 * copy mode, so it creates a CopyPictureBox from the main form's current selection, passing
 * through the all-tile and cut flags.
 */
using System.Windows.Forms;
using System.Drawing;

namespace MapMaker
{
    internal class CopyTabPage : MyTabPage
    {
        public CopyTabPage(TabControl i_tbcParent, int i_intMaxTabPageIndex, frmMapMain i_frmMapMainInstance, bool i_bolAllTile, bool i_bolCut = false) : base("Page" + i_intMaxTabPageIndex)
        {
            this.tbcParent = i_tbcParent;

            this.SuspendLayout();
            this.Controls.Add(this.pnlChild);
            this.Location = new System.Drawing.Point(4, 25);
            this.Name = "Copy";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(612, 422);
            this.TabIndex = 0;
            this.Text = "コピー";
            this.UseVisualStyleBackColor = true;

            this.ResumeLayout(false);

            // MyPanel's constructor adds itself to this page; null stands for the image path,
            // which copy mode does not read.
            this.pnlChild = new MyPanel(this, null, i_frmMapMainInstance, true, i_bolAllTile, i_bolCut);
        }
    }
}

namespace MapMaker
{
    partial class frmMapChips
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtChipSize = new System.Windows.Forms.TextBox();
            this.tbcTabs = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // txtChipSize
            // 
            this.txtChipSize.Location = new System.Drawing.Point(633, 12);
            this.txtChipSize.Name = "txtChipSize";
            this.txtChipSize.Size = new System.Drawing.Size(100, 22);
            this.txtChipSize.TabIndex = 1;
            // 
            // tbcTabs
            // 
            this.tbcTabs.Location = new System.Drawing.Point(0, 0);
            this.tbcTabs.Name = "tbcTabs";
            this.tbcTabs.SelectedIndex = 0;
            this.tbcTabs.Size = new System.Drawing.Size(627, 451);
            this.tbcTabs.TabIndex = 0;
            this.tbcTabs.SelectedIndexChanged += new System.EventHandler(this.tbcTabs_SelectedIndexChanged);
            // 
            // frmMapChips
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(757, 450);
            this.Controls.Add(this.tbcTabs);
            this.Controls.Add(this.txtChipSize);
            this.Name = "frmMapChips";
            this.Text = "frmMapChip";
            this.Load += new System.EventHandler(this.frmMapChips_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.frmMapChips_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.frmMapChips_DragEnter);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMapChip_Paint);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtChipSize;
        public System.Windows.Forms.TabControl tbcTabs;
    }
}

using System.Windows.Forms;

namespace MapMaker
{
    partial class frmMapMain : Form
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージリソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMapMain));
            this.picMapMain = new System.Windows.Forms.PictureBox();
            this.pnlMapMain = new System.Windows.Forms.Panel();
            this.ctmMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.塗りつぶしToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.貼付けToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.コピー最前タイルToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.コピーレイヤ内全タイルToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.切取りレイヤ内全タイルToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.行を挿入ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.行を削除ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.列を挿入ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.列を削除ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clbLayers = new System.Windows.Forms.CheckedListBox();
            this.cbxGrayFlg = new System.Windows.Forms.CheckBox();
            this.tlsToolBar = new System.Windows.Forms.ToolStrip();
            this.tsbDraw = new System.Windows.Forms.ToolStripButton();
            this.tsbSelect = new System.Windows.Forms.ToolStripButton();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.tsbDeleteAllTiles = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.Button();
            this.切取り最前タイルToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.picMapMain)).BeginInit();
            this.ctmMain.SuspendLayout();
            this.tlsToolBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // picMapMain
            // 
            this.picMapMain.Location = new System.Drawing.Point(0, 0);
            this.picMapMain.Name = "picMapMain";
            this.picMapMain.Size = new System.Drawing.Size(700, 700);
            this.picMapMain.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picMapMain.TabIndex = 0;
            this.picMapMain.TabStop = false;
            this.picMapMain.Click += new System.EventHandler(this.picMapMain_Click);
            this.picMapMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picMapMain_MouseDown);
            this.picMapMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picMapMain_MouseMove);
            this.picMapMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picMapMain_MouseUp);
            // 
            // pnlMapMain
            // 
            this.pnlMapMain.AutoScroll = true;
            this.pnlMapMain.ContextMenuStrip = this.ctmMain;
            this.pnlMapMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMapMain.Name = "pnlMapMain";
            this.pnlMapMain.Size = new System.Drawing.Size(703, 703);
            this.pnlMapMain.TabIndex = 1;
            this.pnlMapMain.Scroll += new System.Windows.Forms.ScrollEventHandler(this.pnlMapMain_Scroll);
            this.pnlMapMain.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlMapMain_Paint);
            this.pnlMapMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlMapMain_MouseDown);
            this.pnlMapMain.MouseEnter += new System.EventHandler(this.pnlMapMain_MouseEnter);
            this.pnlMapMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlMapMain_MouseMove);
            this.pnlMapMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlMapMain_MouseUp);
            this.pnlMapMain.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.pnlMapMain_MouseWheel);
            // 
            // ctmMain
            // 
            this.ctmMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.ctmMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.塗りつぶしToolStripMenuItem,
            this.toolStripSeparator1,
            this.コピー最前タイルToolStripMenuItem1,
            this.コピーレイヤ内全タイルToolStripMenuItem,
            this.切取り最前タイルToolStripMenuItem,
            this.切取りレイヤ内全タイルToolStripMenuItem,
            this.貼付けToolStripMenuItem,
            this.toolStripSeparator2,
            this.行を挿入ToolStripMenuItem,
            this.行を削除ToolStripMenuItem,
            this.列を挿入ToolStripMenuItem,
            this.列を削除ToolStripMenuItem});
            this.ctmMain.Name = "contextMenuStrip1";
            this.ctmMain.Size = new System.Drawing.Size(227, 284);
            // 
            // 塗りつぶしToolStripMenuItem
            // 
            this.塗りつぶしToolStripMenuItem.Name = "塗りつぶしToolStripMenuItem";
            this.塗りつぶしToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.塗りつぶしToolStripMenuItem.Text = "塗りつぶし";
            this.塗りつぶしToolStripMenuItem.Click += new System.EventHandler(this.塗りつぶしToolStripMenuItem_Click);
            // 
            // 貼付けToolStripMenuItem
            // 
            this.貼付けToolStripMenuItem.Name = "貼付けToolStripMenuItem";
            this.貼付けToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.貼付けToolStripMenuItem.Text = "貼付け";
            this.貼付けToolStripMenuItem.Click += new System.EventHandler(this.貼付けToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(223, 6);
            // 
            // コピー最前タイルToolStripMenuItem1
            // 
            this.コピー最前タイルToolStripMenuItem1.Name = "コピー最前タイルToolStripMenuItem1";
            this.コピー最前タイルToolStripMenuItem1.Size = new System.Drawing.Size(226, 24);
            this.コピー最前タイルToolStripMenuItem1.Text = "コピー(最前タイル)";
            this.コピー最前タイルToolStripMenuItem1.Click += new System.EventHandler(this.コピー最前タイルToolStripMenuItem1_Click);
            // 
            // コピーレイヤ内全タイルToolStripMenuItem
            // 
            this.コピーレイヤ内全タイルToolStripMenuItem.Name = "コピーレイヤ内全タイルToolStripMenuItem";
            this.コピーレイヤ内全タイルToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.コピーレイヤ内全タイルToolStripMenuItem.Text = "コピー(レイヤ内全タイル)";
            this.コピーレイヤ内全タイルToolStripMenuItem.Click += new System.EventHandler(this.コピーレイヤ内全タイルToolStripMenuItem_Click);
            // 
            // 切取りレイヤ内全タイルToolStripMenuItem
            // 
            this.切取りレイヤ内全タイルToolStripMenuItem.Name = "切取りレイヤ内全タイルToolStripMenuItem";
            this.切取りレイヤ内全タイルToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.切取りレイヤ内全タイルToolStripMenuItem.Text = "切取り(レイヤ内全タイル)";
            this.切取りレイヤ内全タイルToolStripMenuItem.Click += new System.EventHandler(this.切取りレイヤ内全タイルToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(223, 6);
            // 
            // 行を挿入ToolStripMenuItem
            // 
            this.行を挿入ToolStripMenuItem.Name = "行を挿入ToolStripMenuItem";
            this.行を挿入ToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.行を挿入ToolStripMenuItem.Text = "行を挿入";
            this.行を挿入ToolStripMenuItem.Click += new System.EventHandler(this.行を挿入ToolStripMenuItem_Click);
            // 
            // 行を削除ToolStripMenuItem
            // 
            this.行を削除ToolStripMenuItem.Name = "行を削除ToolStripMenuItem";
            this.行を削除ToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.行を削除ToolStripMenuItem.Text = "行を削除";
            this.行を削除ToolStripMenuItem.Click += new System.EventHandler(this.行を削除ToolStripMenuItem_Click);
            // 
            // 列を挿入ToolStripMenuItem
            // 
            this.列を挿入ToolStripMenuItem.Name = "列を挿入ToolStripMenuItem";
            this.列を挿入ToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.列を挿入ToolStripMenuItem.Text = "列を挿入";
            this.列を挿入ToolStripMenuItem.Click += new System.EventHandler(this.列を挿入ToolStripMenuItem_Click);
            // 
            // 列を削除ToolStripMenuItem
            // 
            this.列を削除ToolStripMenuItem.Name = "列を削除ToolStripMenuItem";
            this.列を削除ToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.列を削除ToolStripMenuItem.Text = "列を削除";
            this.列を削除ToolStripMenuItem.Click += new System.EventHandler(this.列を削除ToolStripMenuItem_Click);
            // 
            // clbLayers
            // 
            this.clbLayers.CheckOnClick = true;
            this.clbLayers.FormattingEnabled = true;
            this.clbLayers.Location = new System.Drawing.Point(751, 337);
            this.clbLayers.Name = "clbLayers";
            this.clbLayers.Size = new System.Drawing.Size(225, 174);
            this.clbLayers.TabIndex = 4;
            this.clbLayers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbLayers_ItemCheck);
            this.clbLayers.SelectedIndexChanged += new System.EventHandler(this.clbLayers_SelectedIndexChanged);
            this.clbLayers.SelectedValueChanged += new System.EventHandler(this.clbLayers_SelectedValueChanged);
            // 
            // cbxGrayFlg
            // 
            this.cbxGrayFlg.AutoSize = true;
            this.cbxGrayFlg.Location = new System.Drawing.Point(770, 236);
            this.cbxGrayFlg.Name = "cbxGrayFlg";
            this.cbxGrayFlg.Size = new System.Drawing.Size(205, 19);
            this.cbxGrayFlg.TabIndex = 5;
            this.cbxGrayFlg.Text = "非アクティブレイヤをグレー描画";
            this.cbxGrayFlg.UseVisualStyleBackColor = true;
            this.cbxGrayFlg.CheckedChanged += new System.EventHandler(this.cbxGrayFlg_CheckedChanged);
            // 
            // tlsToolBar
            // 
            this.tlsToolBar.Dock = System.Windows.Forms.DockStyle.Right;
            this.tlsToolBar.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.tlsToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbDraw,
            this.tsbSelect,
            this.tsbDelete,
            this.tsbDeleteAllTiles});
            this.tlsToolBar.Location = new System.Drawing.Point(1001, 0);
            this.tlsToolBar.Name = "tlsToolBar";
            this.tlsToolBar.Size = new System.Drawing.Size(30, 766);
            this.tlsToolBar.TabIndex = 6;
            this.tlsToolBar.Text = "toolStrip1";
            this.tlsToolBar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tlsToolBar_ItemClicked);
            // 
            // tsbDraw
            // 
            this.tsbDraw.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDraw.Image = ((System.Drawing.Image)(resources.GetObject("tsbDraw.Image")));
            this.tsbDraw.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDraw.Name = "tsbDraw";
            this.tsbDraw.Size = new System.Drawing.Size(27, 24);
            this.tsbDraw.Text = "toolStripButton4";
            // 
            // tsbSelect
            // 
            this.tsbSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSelect.Image = ((System.Drawing.Image)(resources.GetObject("tsbSelect.Image")));
            this.tsbSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSelect.Name = "tsbSelect";
            this.tsbSelect.Size = new System.Drawing.Size(27, 24);
            this.tsbSelect.Text = "toolStripButton3";
            // 
            // tsbDelete
            // 
            this.tsbDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDelete.Image = ((System.Drawing.Image)(resources.GetObject("tsbDelete.Image")));
            this.tsbDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDelete.Name = "tsbDelete";
            this.tsbDelete.Size = new System.Drawing.Size(27, 24);
            this.tsbDelete.Text = "toolStripButton1";
            // 
            // tsbDeleteAllTiles
            // 
            this.tsbDeleteAllTiles.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbDeleteAllTiles.Image = ((System.Drawing.Image)(resources.GetObject("tsbDeleteAllTiles.Image")));
            this.tsbDeleteAllTiles.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDeleteAllTiles.Name = "tsbDeleteAllTiles";
            this.tsbDeleteAllTiles.Size = new System.Drawing.Size(27, 24);
            this.tsbDeleteAllTiles.Text = "toolStripButton2";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(756, 116);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(198, 54);
            this.btnSave.TabIndex = 7;
            this.btnSave.Text = "保存";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // 切取り最前タイルToolStripMenuItem
            // 
            this.切取り最前タイルToolStripMenuItem.Name = "切取り最前タイルToolStripMenuItem";
            this.切取り最前タイルToolStripMenuItem.Size = new System.Drawing.Size(226, 24);
            this.切取り最前タイルToolStripMenuItem.Text = "切取り(最前タイル)";
            this.切取り最前タイルToolStripMenuItem.Click += new System.EventHandler(this.切取り最前タイルToolStripMenuItem_Click);
            // 
            // frmMapMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1031, 766);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.tlsToolBar);
            this.Controls.Add(this.cbxGrayFlg);
            this.Controls.Add(this.clbLayers);
            this.Controls.Add(this.pnlMapMain);
            this.Controls.Add(this.picMapMain);
            this.DoubleBuffered = true;
            this.Name = "frmMapMain";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.frmMapMain_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMapMain_Paint);
            ((System.ComponentModel.ISupportInitialize)(this.picMapMain)).EndInit();
            this.ctmMain.ResumeLayout(false);
            this.tlsToolBar.ResumeLayout(false);
            this.tlsToolBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public PictureBox picMapMain;
        public Panel pnlMapMain;
        public CheckedListBox clbLayers;
        private CheckBox cbxGrayFlg;
        private ToolStrip tlsToolBar;
        private ToolStripButton tsbDelete;
        private ToolStripButton tsbDeleteAllTiles;
        private ToolStripButton tsbSelect;
        private ToolStripButton tsbDraw;
        private Button btnSave;
        public ContextMenuStrip ctmMain;
        private ToolStripMenuItem 行を挿入ToolStripMenuItem;
        private ToolStripMenuItem 列を挿入ToolStripMenuItem;
        private ToolStripMenuItem 行を削除ToolStripMenuItem;
        private ToolStripMenuItem 列を削除ToolStripMenuItem;
        public ToolStripMenuItem 塗りつぶしToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem コピーレイヤ内全タイルToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem コピー最前タイルToolStripMenuItem1;
        private ToolStripMenuItem 貼付けToolStripMenuItem;
        private ToolStripMenuItem 切取りレイヤ内全タイルToolStripMenuItem;
        private ToolStripMenuItem 切取り最前タイルToolStripMenuItem;
    }
}

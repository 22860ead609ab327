namespace TanksEditor {
    partial class frmMain {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.grpTiles = new System.Windows.Forms.GroupBox();
            this.lstTiles = new System.Windows.Forms.ListBox();
            this.grpView = new System.Windows.Forms.GroupBox();
            this.grpTileView = new System.Windows.Forms.GroupBox();
            this.tilepreview = new System.Windows.Forms.Panel();
            this.tmrPreview = new System.Windows.Forms.Timer(this.components);
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
            this.dlgSave = new System.Windows.Forms.SaveFileDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txt = new System.Windows.Forms.TextBox();
            this.mappreview = new System.Windows.Forms.Panel();
            this.tmrMap = new System.Windows.Forms.Timer(this.components);
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.grpTiles.SuspendLayout();
            this.grpView.SuspendLayout();
            this.grpTileView.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpTiles
            // 
            this.grpTiles.Controls.Add(this.lstTiles);
            this.grpTiles.Location = new System.Drawing.Point(12, 49);
            this.grpTiles.Name = "grpTiles";
            this.grpTiles.Size = new System.Drawing.Size(217, 406);
            this.grpTiles.TabIndex = 0;
            this.grpTiles.TabStop = false;
            this.grpTiles.Text = "Tiles";
            // 
            // lstTiles
            // 
            this.lstTiles.FormattingEnabled = true;
            this.lstTiles.Location = new System.Drawing.Point(6, 19);
            this.lstTiles.Name = "lstTiles";
            this.lstTiles.Size = new System.Drawing.Size(205, 368);
            this.lstTiles.TabIndex = 1;
            this.lstTiles.SelectedIndexChanged += new System.EventHandler(this.lstTiles_SelectedIndexChanged);
            // 
            // grpView
            // 
            this.grpView.Controls.Add(this.mappreview);
            this.grpView.Location = new System.Drawing.Point(235, 49);
            this.grpView.Name = "grpView";
            this.grpView.Size = new System.Drawing.Size(651, 310);
            this.grpView.TabIndex = 1;
            this.grpView.TabStop = false;
            this.grpView.Text = "Preview";
            // 
            // grpTileView
            // 
            this.grpTileView.Controls.Add(this.tilepreview);
            this.grpTileView.Location = new System.Drawing.Point(12, 461);
            this.grpTileView.Name = "grpTileView";
            this.grpTileView.Size = new System.Drawing.Size(217, 193);
            this.grpTileView.TabIndex = 4;
            this.grpTileView.TabStop = false;
            this.grpTileView.Text = "3D Preview";
            // 
            // tilepreview
            // 
            this.tilepreview.Location = new System.Drawing.Point(6, 19);
            this.tilepreview.Name = "tilepreview";
            this.tilepreview.Size = new System.Drawing.Size(205, 168);
            this.tilepreview.TabIndex = 6;
            this.tilepreview.MouseLeave += new System.EventHandler(this.tilepreview_MouseLeave);
            this.tilepreview.MouseEnter += new System.EventHandler(this.tilepreview_MouseEnter);
            // 
            // tmrPreview
            // 
            this.tmrPreview.Enabled = true;
            this.tmrPreview.Interval = 10;
            this.tmrPreview.Tick += new System.EventHandler(this.tmrPreview_Tick);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "Open map";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(93, 12);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 6;
            this.button2.Text = "Save map";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // dlgOpen
            // 
            this.dlgOpen.FileName = "*.txt";
            this.dlgOpen.RestoreDirectory = true;
            // 
            // dlgSave
            // 
            this.dlgSave.FileName = "*.map";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txt);
            this.groupBox1.Location = new System.Drawing.Point(235, 365);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(763, 289);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Editing";
            // 
            // txt
            // 
            this.txt.Font = new System.Drawing.Font("Courier New", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txt.Location = new System.Drawing.Point(6, 19);
            this.txt.Multiline = true;
            this.txt.Name = "txt";
            this.txt.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txt.Size = new System.Drawing.Size(740, 264);
            this.txt.TabIndex = 8;
            this.txt.TextChanged += new System.EventHandler(this.txt_TextChanged);
            // 
            // mappreview
            // 
            this.mappreview.Location = new System.Drawing.Point(6, 19);
            this.mappreview.Name = "mappreview";
            this.mappreview.Size = new System.Drawing.Size(639, 285);
            this.mappreview.TabIndex = 1;
            // 
            // tmrMap
            // 
            this.tmrMap.Enabled = true;
            this.tmrMap.Interval = 300;
            this.tmrMap.Tick += new System.EventHandler(this.tmrMap_Tick);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(892, 59);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(100, 20);
            this.textBox1.TabIndex = 7;
            this.textBox1.Text = "Camera control";
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
            this.textBox1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyUp);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1010, 666);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.grpTileView);
            this.Controls.Add(this.grpView);
            this.Controls.Add(this.grpTiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.Text = "Blast Point 2 Map Editor";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyUp);
            this.grpTiles.ResumeLayout(false);
            this.grpView.ResumeLayout(false);
            this.grpTileView.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}

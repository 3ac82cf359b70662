namespace UPDATE
{
    partial class UPDATE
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UPDATE));
            this.Label1 = new System.Windows.Forms.Label();
            this.ListBox_update = new System.Windows.Forms.ListBox();
            this.PictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(399, 286);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(137, 48);
            this.Label1.TabIndex = 10;
            this.Label1.Text = "[BRIRATIA]\r\nSoftware Version：V3.3\r\nHttp://www.alnera.example\r\nHttp://www.briratia.example";
            // 
            // ListBox_update
            // 
            this.ListBox_update.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ListBox_update.Font = new System.Drawing.Font("宋体", 7.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ListBox_update.FormattingEnabled = true;
            this.ListBox_update.ItemHeight = 10;
            this.ListBox_update.Location = new System.Drawing.Point(12, 17);
            this.ListBox_update.Name = "ListBox_update";
            this.ListBox_update.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.ListBox_update.Size = new System.Drawing.Size(375, 320);
            this.ListBox_update.TabIndex = 11;
            // 
            // PictureBox
            // 
            this.PictureBox.BackgroundImage = global::UPDATE.Properties.Resources.ZOI图标_none;
            this.PictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.PictureBox.Enabled = false;
            this.PictureBox.Location = new System.Drawing.Point(393, 17);
            this.PictureBox.Name = "PictureBox";
            this.PictureBox.Size = new System.Drawing.Size(148, 322);
            this.PictureBox.TabIndex = 9;
            this.PictureBox.TabStop = false;
            // 
            // UPDATE
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(549, 351);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.PictureBox);
            this.Controls.Add(this.ListBox_update);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "UPDATE";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UPDATE";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UPDATE_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UPDATE_FormClosed);
            this.Load += new System.EventHandler(this.UPDATE_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        internal System.Windows.Forms.Label Label1;
        public System.Windows.Forms.PictureBox PictureBox;
        public System.Windows.Forms.ListBox ListBox_update;
    }
}

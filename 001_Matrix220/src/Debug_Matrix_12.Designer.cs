namespace Matrix220
{
    partial class Debug_Matrix_12
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Btn_Close = new System.Windows.Forms.Button();
            this.Btn_Mini = new System.Windows.Forms.Button();
            this.listBox_Matrix = new System.Windows.Forms.ListBox();
            this.pictureBox_Matrix = new System.Windows.Forms.PictureBox();
            this.groupBox_Matrix = new System.Windows.Forms.GroupBox();
            this.groupBox_debug_Matrix1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.Btn_Select1 = new System.Windows.Forms.Button();
            this.Btn_IMGPath1 = new System.Windows.Forms.Button();
            this.TB_IMGPath = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Matrix)).BeginInit();
            this.groupBox_Matrix.SuspendLayout();
            this.groupBox_debug_Matrix1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Btn_Close
            // 
            this.Btn_Close.BackColor = System.Drawing.Color.LightGray;
            this.Btn_Close.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Close.FlatAppearance.BorderSize = 0;
            this.Btn_Close.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Btn_Close.Location = new System.Drawing.Point(976, 3);
            this.Btn_Close.Name = "Btn_Close";
            this.Btn_Close.Size = new System.Drawing.Size(45, 25);
            this.Btn_Close.TabIndex = 8;
            this.Btn_Close.TabStop = false;
            this.Btn_Close.Text = "X";
            this.Btn_Close.UseVisualStyleBackColor = false;
            this.Btn_Close.Click += new System.EventHandler(this.Btn_Close_Click);
            // 
            // Btn_Mini
            // 
            this.Btn_Mini.BackColor = System.Drawing.Color.LightGray;
            this.Btn_Mini.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Mini.FlatAppearance.BorderSize = 0;
            this.Btn_Mini.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Btn_Mini.Location = new System.Drawing.Point(929, 3);
            this.Btn_Mini.Name = "Btn_Mini";
            this.Btn_Mini.Size = new System.Drawing.Size(45, 25);
            this.Btn_Mini.TabIndex = 9;
            this.Btn_Mini.TabStop = false;
            this.Btn_Mini.Text = "一";
            this.Btn_Mini.UseVisualStyleBackColor = false;
            this.Btn_Mini.Click += new System.EventHandler(this.Btn_Mini_Click);
            // 
            // listBox_Matrix
            // 
            this.listBox_Matrix.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listBox_Matrix.FormattingEnabled = true;
            this.listBox_Matrix.ItemHeight = 12;
            this.listBox_Matrix.Location = new System.Drawing.Point(746, 24);
            this.listBox_Matrix.Name = "listBox_Matrix";
            this.listBox_Matrix.Size = new System.Drawing.Size(248, 638);
            this.listBox_Matrix.TabIndex = 11;
            this.listBox_Matrix.SelectedIndexChanged += new System.EventHandler(this.listBox_Matrix_SelectedIndexChanged);
            // 
            // pictureBox_Matrix
            // 
            this.pictureBox_Matrix.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox_Matrix.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox_Matrix.Location = new System.Drawing.Point(6, 24);
            this.pictureBox_Matrix.Name = "pictureBox_Matrix";
            this.pictureBox_Matrix.Size = new System.Drawing.Size(734, 638);
            this.pictureBox_Matrix.TabIndex = 10;
            this.pictureBox_Matrix.TabStop = false;
            this.pictureBox_Matrix.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_Matrix1_MouseDown);
            // 
            // groupBox_Matrix
            // 
            this.groupBox_Matrix.Controls.Add(this.pictureBox_Matrix);
            this.groupBox_Matrix.Controls.Add(this.listBox_Matrix);
            this.groupBox_Matrix.Location = new System.Drawing.Point(12, 34);
            this.groupBox_Matrix.Name = "groupBox_Matrix";
            this.groupBox_Matrix.Size = new System.Drawing.Size(1000, 674);
            this.groupBox_Matrix.TabIndex = 12;
            this.groupBox_Matrix.TabStop = false;
            // 
            // groupBox_debug_Matrix1
            // 
            this.groupBox_debug_Matrix1.Controls.Add(this.label2);
            this.groupBox_debug_Matrix1.Controls.Add(this.Btn_Select1);
            this.groupBox_debug_Matrix1.Controls.Add(this.Btn_IMGPath1);
            this.groupBox_debug_Matrix1.Controls.Add(this.TB_IMGPath);
            this.groupBox_debug_Matrix1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.groupBox_debug_Matrix1.Location = new System.Drawing.Point(18, 714);
            this.groupBox_debug_Matrix1.Name = "groupBox_debug_Matrix1";
            this.groupBox_debug_Matrix1.Size = new System.Drawing.Size(994, 146);
            this.groupBox_debug_Matrix1.TabIndex = 13;
            this.groupBox_debug_Matrix1.TabStop = false;
            this.groupBox_debug_Matrix1.Text = "图片保存路径";
            // 
            // label2
            // 
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.ForeColor = System.Drawing.Color.Red;
            this.label2.Location = new System.Drawing.Point(13, 93);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(456, 40);
            this.label2.TabIndex = 35;
            this.label2.Text = "注意：选择路径后请保存设置，即时生效！";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Btn_Select1
            // 
            this.Btn_Select1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Select1.FlatAppearance.BorderColor = System.Drawing.Color.Red;
            this.Btn_Select1.FlatAppearance.BorderSize = 2;
            this.Btn_Select1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Yellow;
            this.Btn_Select1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Lime;
            this.Btn_Select1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Btn_Select1.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Btn_Select1.Location = new System.Drawing.Point(892, 47);
            this.Btn_Select1.Name = "Btn_Select1";
            this.Btn_Select1.Size = new System.Drawing.Size(89, 40);
            this.Btn_Select1.TabIndex = 34;
            this.Btn_Select1.Text = "选择路径";
            this.Btn_Select1.UseVisualStyleBackColor = true;
            this.Btn_Select1.Click += new System.EventHandler(this.Btn_Select1_Click);
            // 
            // Btn_IMGPath1
            // 
            this.Btn_IMGPath1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_IMGPath1.FlatAppearance.BorderColor = System.Drawing.Color.Red;
            this.Btn_IMGPath1.FlatAppearance.BorderSize = 2;
            this.Btn_IMGPath1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Yellow;
            this.Btn_IMGPath1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Lime;
            this.Btn_IMGPath1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Btn_IMGPath1.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Btn_IMGPath1.Location = new System.Drawing.Point(892, 93);
            this.Btn_IMGPath1.Name = "Btn_IMGPath1";
            this.Btn_IMGPath1.Size = new System.Drawing.Size(89, 40);
            this.Btn_IMGPath1.TabIndex = 33;
            this.Btn_IMGPath1.Text = "保存设置";
            this.Btn_IMGPath1.UseVisualStyleBackColor = true;
            this.Btn_IMGPath1.Click += new System.EventHandler(this.Btn_IMGPath1_Click);
            // 
            // TB_IMGPath
            // 
            this.TB_IMGPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_IMGPath.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.TB_IMGPath.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.TB_IMGPath.Location = new System.Drawing.Point(13, 47);
            this.TB_IMGPath.Multiline = true;
            this.TB_IMGPath.Name = "TB_IMGPath";
            this.TB_IMGPath.Size = new System.Drawing.Size(873, 40);
            this.TB_IMGPath.TabIndex = 0;
            this.TB_IMGPath.Text = "C:\\";
            this.TB_IMGPath.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(8, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(114, 26);
            this.label1.TabIndex = 37;
            this.label1.Text = "Matrix[12]";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Debug_Matrix_12
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1027, 870);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox_debug_Matrix1);
            this.Controls.Add(this.Btn_Close);
            this.Controls.Add(this.Btn_Mini);
            this.Controls.Add(this.groupBox_Matrix);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Debug_Matrix_12";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "读码器[1]";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Debug_Matrix_1_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Debug_Matrix_1_FormClosed);
            this.Load += new System.EventHandler(this.Debug_Matrix_1_Load);
            this.VisibleChanged += new System.EventHandler(this.Debug_Matrix_1_VisibleChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Debug_Matrix_1_MouseDown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Matrix)).EndInit();
            this.groupBox_Matrix.ResumeLayout(false);
            this.groupBox_debug_Matrix1.ResumeLayout(false);
            this.groupBox_debug_Matrix1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button Btn_Close;
        private System.Windows.Forms.Button Btn_Mini;
        private System.Windows.Forms.ListBox listBox_Matrix;
        private System.Windows.Forms.PictureBox pictureBox_Matrix;
        private System.Windows.Forms.GroupBox groupBox_Matrix;
        private System.Windows.Forms.GroupBox groupBox_debug_Matrix1;
        public System.Windows.Forms.Button Btn_Select1;
        public System.Windows.Forms.Button Btn_IMGPath1;
        private System.Windows.Forms.TextBox TB_IMGPath;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
    }
}

namespace Matrix220
{
    partial class Matrix220
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.Btn_Matrix1 = new System.Windows.Forms.Button();
            this.Btn_Matrix2 = new System.Windows.Forms.Button();
            this.Btn_Matrix5 = new System.Windows.Forms.Button();
            this.Btn_Matrix6 = new System.Windows.Forms.Button();
            this.Btn_Matrix7 = new System.Windows.Forms.Button();
            this.Btn_Matrix8 = new System.Windows.Forms.Button();
            this.Btn_Matrix9 = new System.Windows.Forms.Button();
            this.Btn_Matrix10 = new System.Windows.Forms.Button();
            this.Btn_Matrix11 = new System.Windows.Forms.Button();
            this.Btn_Matrix12 = new System.Windows.Forms.Button();
            this.Btn_Matrix13 = new System.Windows.Forms.Button();
            this.Btn_Matrix14 = new System.Windows.Forms.Button();
            this.Btn_Matrix15 = new System.Windows.Forms.Button();
            this.Btn_Matrix16 = new System.Windows.Forms.Button();
            this.ListView_Log = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // Btn_Matrix1
            // 
            this.Btn_Matrix1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix1.Location = new System.Drawing.Point(12, 12);
            this.Btn_Matrix1.Name = "Btn_Matrix1";
            this.Btn_Matrix1.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix1.TabIndex = 0;
            this.Btn_Matrix1.Text = "Matrix[1]";
            this.Btn_Matrix1.UseVisualStyleBackColor = true;
            this.Btn_Matrix1.Click += new System.EventHandler(this.Btn_Matrix1_Click);
            // 
            // Btn_Matrix2
            // 
            this.Btn_Matrix2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix2.Location = new System.Drawing.Point(130, 12);
            this.Btn_Matrix2.Name = "Btn_Matrix2";
            this.Btn_Matrix2.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix2.TabIndex = 1;
            this.Btn_Matrix2.Text = "Matrix[2]";
            this.Btn_Matrix2.UseVisualStyleBackColor = true;
            this.Btn_Matrix2.Click += new System.EventHandler(this.Btn_Matrix2_Click);
            // 
            // Btn_Matrix5
            // 
            this.Btn_Matrix5.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix5.Location = new System.Drawing.Point(248, 12);
            this.Btn_Matrix5.Name = "Btn_Matrix5";
            this.Btn_Matrix5.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix5.TabIndex = 2;
            this.Btn_Matrix5.Text = "Matrix[5]";
            this.Btn_Matrix5.UseVisualStyleBackColor = true;
            this.Btn_Matrix5.Click += new System.EventHandler(this.Btn_Matrix5_Click);
            // 
            // Btn_Matrix6
            // 
            this.Btn_Matrix6.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix6.Location = new System.Drawing.Point(366, 12);
            this.Btn_Matrix6.Name = "Btn_Matrix6";
            this.Btn_Matrix6.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix6.TabIndex = 3;
            this.Btn_Matrix6.Text = "Matrix[6]";
            this.Btn_Matrix6.UseVisualStyleBackColor = true;
            this.Btn_Matrix6.Click += new System.EventHandler(this.Btn_Matrix6_Click);
            // 
            // Btn_Matrix7
            // 
            this.Btn_Matrix7.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix7.Location = new System.Drawing.Point(484, 12);
            this.Btn_Matrix7.Name = "Btn_Matrix7";
            this.Btn_Matrix7.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix7.TabIndex = 4;
            this.Btn_Matrix7.Text = "Matrix[7]";
            this.Btn_Matrix7.UseVisualStyleBackColor = true;
            this.Btn_Matrix7.Click += new System.EventHandler(this.Btn_Matrix7_Click);
            // 
            // Btn_Matrix8
            // 
            this.Btn_Matrix8.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix8.Location = new System.Drawing.Point(602, 12);
            this.Btn_Matrix8.Name = "Btn_Matrix8";
            this.Btn_Matrix8.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix8.TabIndex = 5;
            this.Btn_Matrix8.Text = "Matrix[8]";
            this.Btn_Matrix8.UseVisualStyleBackColor = true;
            this.Btn_Matrix8.Click += new System.EventHandler(this.Btn_Matrix8_Click);
            // 
            // Btn_Matrix9
            // 
            this.Btn_Matrix9.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix9.Location = new System.Drawing.Point(720, 12);
            this.Btn_Matrix9.Name = "Btn_Matrix9";
            this.Btn_Matrix9.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix9.TabIndex = 6;
            this.Btn_Matrix9.Text = "Matrix[9]";
            this.Btn_Matrix9.UseVisualStyleBackColor = true;
            this.Btn_Matrix9.Click += new System.EventHandler(this.Btn_Matrix9_Click);
            // 
            // Btn_Matrix10
            // 
            this.Btn_Matrix10.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix10.Location = new System.Drawing.Point(12, 58);
            this.Btn_Matrix10.Name = "Btn_Matrix10";
            this.Btn_Matrix10.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix10.TabIndex = 7;
            this.Btn_Matrix10.Text = "Matrix[10]";
            this.Btn_Matrix10.UseVisualStyleBackColor = true;
            this.Btn_Matrix10.Click += new System.EventHandler(this.Btn_Matrix10_Click);
            // 
            // Btn_Matrix11
            // 
            this.Btn_Matrix11.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix11.Location = new System.Drawing.Point(130, 58);
            this.Btn_Matrix11.Name = "Btn_Matrix11";
            this.Btn_Matrix11.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix11.TabIndex = 8;
            this.Btn_Matrix11.Text = "Matrix[11]";
            this.Btn_Matrix11.UseVisualStyleBackColor = true;
            this.Btn_Matrix11.Click += new System.EventHandler(this.Btn_Matrix11_Click);
            // 
            // Btn_Matrix12
            // 
            this.Btn_Matrix12.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix12.Location = new System.Drawing.Point(248, 58);
            this.Btn_Matrix12.Name = "Btn_Matrix12";
            this.Btn_Matrix12.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix12.TabIndex = 9;
            this.Btn_Matrix12.Text = "Matrix[12]";
            this.Btn_Matrix12.UseVisualStyleBackColor = true;
            this.Btn_Matrix12.Click += new System.EventHandler(this.Btn_Matrix12_Click);
            // 
            // Btn_Matrix13
            // 
            this.Btn_Matrix13.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix13.Location = new System.Drawing.Point(366, 58);
            this.Btn_Matrix13.Name = "Btn_Matrix13";
            this.Btn_Matrix13.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix13.TabIndex = 10;
            this.Btn_Matrix13.Text = "Matrix[13]";
            this.Btn_Matrix13.UseVisualStyleBackColor = true;
            this.Btn_Matrix13.Click += new System.EventHandler(this.Btn_Matrix13_Click);
            // 
            // Btn_Matrix14
            // 
            this.Btn_Matrix14.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix14.Location = new System.Drawing.Point(484, 58);
            this.Btn_Matrix14.Name = "Btn_Matrix14";
            this.Btn_Matrix14.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix14.TabIndex = 11;
            this.Btn_Matrix14.Text = "Matrix[14]";
            this.Btn_Matrix14.UseVisualStyleBackColor = true;
            this.Btn_Matrix14.Click += new System.EventHandler(this.Btn_Matrix14_Click);
            // 
            // Btn_Matrix15
            // 
            this.Btn_Matrix15.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix15.Location = new System.Drawing.Point(602, 58);
            this.Btn_Matrix15.Name = "Btn_Matrix15";
            this.Btn_Matrix15.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix15.TabIndex = 12;
            this.Btn_Matrix15.Text = "Matrix[15]";
            this.Btn_Matrix15.UseVisualStyleBackColor = true;
            this.Btn_Matrix15.Click += new System.EventHandler(this.Btn_Matrix15_Click);
            // 
            // Btn_Matrix16
            // 
            this.Btn_Matrix16.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Btn_Matrix16.Location = new System.Drawing.Point(720, 58);
            this.Btn_Matrix16.Name = "Btn_Matrix16";
            this.Btn_Matrix16.Size = new System.Drawing.Size(112, 40);
            this.Btn_Matrix16.TabIndex = 13;
            this.Btn_Matrix16.Text = "Matrix[16]";
            this.Btn_Matrix16.UseVisualStyleBackColor = true;
            this.Btn_Matrix16.Click += new System.EventHandler(this.Btn_Matrix16_Click);
            // 
            // ListView_Log
            // 
            this.ListView_Log.Columns.Add("", 800);
            this.ListView_Log.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.ListView_Log.Location = new System.Drawing.Point(12, 104);
            this.ListView_Log.Name = "ListView_Log";
            this.ListView_Log.Size = new System.Drawing.Size(820, 400);
            this.ListView_Log.TabIndex = 14;
            this.ListView_Log.View = System.Windows.Forms.View.Details;
            // 
            // Matrix220
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(844, 516);
            this.Controls.Add(this.ListView_Log);
            this.Controls.Add(this.Btn_Matrix1);
            this.Controls.Add(this.Btn_Matrix2);
            this.Controls.Add(this.Btn_Matrix5);
            this.Controls.Add(this.Btn_Matrix6);
            this.Controls.Add(this.Btn_Matrix7);
            this.Controls.Add(this.Btn_Matrix8);
            this.Controls.Add(this.Btn_Matrix9);
            this.Controls.Add(this.Btn_Matrix10);
            this.Controls.Add(this.Btn_Matrix11);
            this.Controls.Add(this.Btn_Matrix12);
            this.Controls.Add(this.Btn_Matrix13);
            this.Controls.Add(this.Btn_Matrix14);
            this.Controls.Add(this.Btn_Matrix15);
            this.Controls.Add(this.Btn_Matrix16);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Matrix220";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Matrix220";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Matrix220_FormClosed);
            this.Load += new System.EventHandler(this.Matrix220_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button Btn_Matrix1;
        private System.Windows.Forms.Button Btn_Matrix2;
        private System.Windows.Forms.Button Btn_Matrix5;
        private System.Windows.Forms.Button Btn_Matrix6;
        private System.Windows.Forms.Button Btn_Matrix7;
        private System.Windows.Forms.Button Btn_Matrix8;
        private System.Windows.Forms.Button Btn_Matrix9;
        private System.Windows.Forms.Button Btn_Matrix10;
        private System.Windows.Forms.Button Btn_Matrix11;
        private System.Windows.Forms.Button Btn_Matrix12;
        private System.Windows.Forms.Button Btn_Matrix13;
        private System.Windows.Forms.Button Btn_Matrix14;
        private System.Windows.Forms.Button Btn_Matrix15;
        private System.Windows.Forms.Button Btn_Matrix16;
        private System.Windows.Forms.ListView ListView_Log;
    }
}

/*
 * Shows the images that another part of the program saves in the folder named by the main
 * Matrix220 form's IMAGE5_Path, and lets the user pick that folder and store it in config.ini.
 * Loading the form starts a short setup thread, which fills the path box and then starts a
 * background watcher. The watcher lists the folder every few hundred milliseconds. When the
 * listing changes and the window is visible, it refills the list box and selects the top entry.
 * That selection loads the picture and colours its frame from the file name. The ShowSelect flag
 * is set by the UI handlers and read by the watcher, which ties visibility to refreshing.
 */
namespace Matrix220
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    public class Debug_Matrix_5 : Form
    {
        private IContainer components;
        /// <summary>
        /// Read by the watcher thread and written on the UI thread. While it is false, listing
        /// changes are still noticed, but the list box is left alone.
        /// </summary>
        private bool ShowSelect;
        public Button Btn_IMGPath1;
        private Button Btn_Mini;
        private Button Btn_Close;
        public Button Btn_Select1;
        private const uint WM_SYSCOMMAND = 274;
        private const uint SC_DRAGMOVE = 61458;
        private GroupBox groupBox_debug_Matrix1;
        private GroupBox groupBox_Matrix;
        private Label label1;
        private Label label2;
        private ListBox listBox_Matrix;
        private PictureBox pictureBox_Matrix;
        private TextBox TB_IMGPath;
        /// <summary>
        /// Found by name among the open forms when this form is constructed, so the main form must
        /// already be open. Every path read and every error message goes through it.
        /// </summary>
        private Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;

        public Debug_Matrix_5()
        {
            InitializeComponent();
        }

        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            // The setup thread is not a background thread. It only fills the path box and starts
            // the watcher, then ends.
            new Thread(this.Main_Thread).Start();
        }

        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            // A borderless form has no title bar. Releasing the mouse capture and sending
            // WM_SYSCOMMAND with SC_DRAGMOVE lets Windows drag the window as if the title bar were
            // held. The picture box's MouseDown uses the same pair.
            SendMessage(base.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(nint hwnd, uint wMsg, uint wParam, string lParam);

        private void Btn_Close_Click(object sender, EventArgs e)
        {
            // Clearing ShowSelect makes the watcher thread skip list refreshes while the window is
            // hidden. The thread keeps running, and showing the window sets it again.
            this.ShowSelect = false;
            base.Hide();
        }

        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            this.ShowSelect = base.Visible;
        }

        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            // Keeps at most 64 lines of config.ini. Every line whose key before '=' is
            // IMAGE5_path is replaced with the current path. Other lines are written back
            // unchanged.
            string[] configs = new string[64];
            string image5Path = this.matrix220.IMAGE5_Path;
            string path = Application.StartupPath + @"\config.ini";
            StreamReader reader = new StreamReader(path);
            try
            {
                for (int i = 0; i < configs.Length; i++)
                {
                    configs[i] = reader.ReadLine();
                    if (configs[i] == null)
                    {
                        break;
                    }
                    // The key must match exactly, case included, with nothing around it. A line
                    // with no '=' is compared whole, so it is copied back unchanged.
                    if (configs[i].Split('=')[0] == "IMAGE5_path")
                    {
                        configs[i] = "IMAGE5_path=" + image5Path;
                    }
                }
            }
            catch (Exception ex)
            {
                this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            reader.Close();
            try
            {
                // The file is deleted and then reopened with OpenOrCreate, which does not truncate
                // an existing file. Deleting first means a shorter new text leaves no old bytes
                // after it.
                File.Delete(path);
            }
            catch (Exception ex)
            {
                this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            FileStream stream = new FileStream(path, FileMode.OpenOrCreate);
            StreamWriter writer = new StreamWriter(stream);
            try
            {
                for (int i = 0; i < configs.Length; i++)
                {
                    if (configs[i] == null)
                    {
                        break;
                    }
                    if (i + 1 == configs.Length || configs[i + 1] == null)
                    {
                        writer.Write(configs[i]);
                    }
                    else
                    {
                        writer.WriteLine(configs[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            writer.Close();
            stream.Close();
        }

        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            base.Invoke(new Action(delegate {
                base.WindowState = FormWindowState.Minimized;
            }));
        }

        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string selectedPath = this.matrix220.IMAGE5_Path;
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                selectedPath = dialog.SelectedPath;
            }
            // If the dialog is cancelled, selectedPath keeps the current IMAGE5_Path, so the
            // TextBox and IMAGE5_Path stay as they were.
            this.TB_IMGPath.Text = selectedPath;
            // The watcher picks up the new folder on its next pass because it rereads IMAGE5_Path
            // each time. config.ini changes only when the save button is used.
            this.matrix220.IMAGE5_Path = this.TB_IMGPath.Text;
        }

        private void InitializeComponent()
        {
            this.Btn_Close = new Button();
            this.Btn_Mini = new Button();
            this.listBox_Matrix = new ListBox();
            this.pictureBox_Matrix = new PictureBox();
            this.groupBox_Matrix = new GroupBox();
            this.groupBox_debug_Matrix1 = new GroupBox();
            this.label2 = new Label();
            this.Btn_Select1 = new Button();
            this.Btn_IMGPath1 = new Button();
            this.TB_IMGPath = new TextBox();
            this.label1 = new Label();
            ((ISupportInitialize) this.pictureBox_Matrix).BeginInit();
            this.groupBox_Matrix.SuspendLayout();
            this.groupBox_debug_Matrix1.SuspendLayout();
            base.SuspendLayout();
            this.Btn_Close.BackColor = Color.LightGray;
            this.Btn_Close.Cursor = Cursors.Hand;
            this.Btn_Close.FlatAppearance.BorderSize = 0;
            this.Btn_Close.FlatStyle = FlatStyle.Flat;
            this.Btn_Close.Location = new Point(0x3d0, 3);
            this.Btn_Close.Name = "Btn_Close";
            this.Btn_Close.Size = new Size(0x2d, 0x19);
            this.Btn_Close.TabIndex = 8;
            this.Btn_Close.TabStop = false;
            this.Btn_Close.Text = "X";
            this.Btn_Close.UseVisualStyleBackColor = false;
            this.Btn_Close.Click += new EventHandler(this.Btn_Close_Click);
            this.Btn_Mini.BackColor = Color.LightGray;
            this.Btn_Mini.Cursor = Cursors.Hand;
            this.Btn_Mini.FlatAppearance.BorderSize = 0;
            this.Btn_Mini.FlatStyle = FlatStyle.Flat;
            this.Btn_Mini.Location = new Point(0x3a1, 3);
            this.Btn_Mini.Name = "Btn_Mini";
            this.Btn_Mini.Size = new Size(0x2d, 0x19);
            this.Btn_Mini.TabIndex = 9;
            this.Btn_Mini.TabStop = false;
            this.Btn_Mini.Text = "一";
            this.Btn_Mini.UseVisualStyleBackColor = false;
            this.Btn_Mini.Click += new EventHandler(this.Btn_Mini_Click);
            this.listBox_Matrix.BorderStyle = BorderStyle.FixedSingle;
            this.listBox_Matrix.FormattingEnabled = true;
            this.listBox_Matrix.ItemHeight = 12;
            this.listBox_Matrix.Location = new Point(0x2ea, 0x18);
            this.listBox_Matrix.Name = "listBox_Matrix";
            this.listBox_Matrix.Size = new Size(0xf8, 0x27e);
            this.listBox_Matrix.TabIndex = 11;
            this.listBox_Matrix.SelectedIndexChanged += new EventHandler(this.listBox_Matrix_SelectedIndexChanged);
            this.pictureBox_Matrix.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox_Matrix.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox_Matrix.Location = new Point(6, 0x18);
            this.pictureBox_Matrix.Name = "pictureBox_Matrix";
            this.pictureBox_Matrix.Size = new Size(0x2de, 0x27e);
            this.pictureBox_Matrix.TabIndex = 10;
            this.pictureBox_Matrix.TabStop = false;
            this.pictureBox_Matrix.MouseDown += new MouseEventHandler(this.pictureBox_Matrix1_MouseDown);
            this.groupBox_Matrix.Controls.Add(this.pictureBox_Matrix);
            this.groupBox_Matrix.Controls.Add(this.listBox_Matrix);
            this.groupBox_Matrix.Location = new Point(12, 0x22);
            this.groupBox_Matrix.Name = "groupBox_Matrix";
            this.groupBox_Matrix.Size = new Size(0x3e8, 0x2a2);
            this.groupBox_Matrix.TabIndex = 12;
            this.groupBox_Matrix.TabStop = false;
            this.groupBox_debug_Matrix1.Controls.Add(this.label2);
            this.groupBox_debug_Matrix1.Controls.Add(this.Btn_Select1);
            this.groupBox_debug_Matrix1.Controls.Add(this.Btn_IMGPath1);
            this.groupBox_debug_Matrix1.Controls.Add(this.TB_IMGPath);
            this.groupBox_debug_Matrix1.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.groupBox_debug_Matrix1.Location = new Point(0x12, 0x2ca);
            this.groupBox_debug_Matrix1.Name = "groupBox_debug_Matrix1";
            this.groupBox_debug_Matrix1.Size = new Size(0x3e2, 0x92);
            this.groupBox_debug_Matrix1.TabIndex = 13;
            this.groupBox_debug_Matrix1.TabStop = false;
            this.groupBox_debug_Matrix1.Text = "图片保存路径";
            this.label2.BorderStyle = BorderStyle.FixedSingle;
            this.label2.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.label2.ForeColor = Color.Red;
            this.label2.Location = new Point(13, 0x5d);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x1c8, 40);
            this.label2.TabIndex = 0x23;
            this.label2.Text = "注意：选择路径后请保存设置，即时生效！";
            this.label2.TextAlign = ContentAlignment.MiddleCenter;
            this.Btn_Select1.Cursor = Cursors.Hand;
            this.Btn_Select1.FlatAppearance.BorderColor = Color.Red;
            this.Btn_Select1.FlatAppearance.BorderSize = 2;
            this.Btn_Select1.FlatAppearance.MouseDownBackColor = Color.Yellow;
            this.Btn_Select1.FlatAppearance.MouseOverBackColor = Color.Lime;
            this.Btn_Select1.FlatStyle = FlatStyle.Flat;
            this.Btn_Select1.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.Btn_Select1.Location = new Point(0x37c, 0x2f);
            this.Btn_Select1.Name = "Btn_Select1";
            this.Btn_Select1.Size = new Size(0x59, 40);
            this.Btn_Select1.TabIndex = 0x22;
            this.Btn_Select1.Text = "选择路径";
            this.Btn_Select1.UseVisualStyleBackColor = true;
            this.Btn_Select1.Click += new EventHandler(this.Btn_Select1_Click);
            this.Btn_IMGPath1.Cursor = Cursors.Hand;
            this.Btn_IMGPath1.FlatAppearance.BorderColor = Color.Red;
            this.Btn_IMGPath1.FlatAppearance.BorderSize = 2;
            this.Btn_IMGPath1.FlatAppearance.MouseDownBackColor = Color.Yellow;
            this.Btn_IMGPath1.FlatAppearance.MouseOverBackColor = Color.Lime;
            this.Btn_IMGPath1.FlatStyle = FlatStyle.Flat;
            this.Btn_IMGPath1.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.Btn_IMGPath1.Location = new Point(0x37c, 0x5d);
            this.Btn_IMGPath1.Name = "Btn_IMGPath1";
            this.Btn_IMGPath1.Size = new Size(0x59, 40);
            this.Btn_IMGPath1.TabIndex = 0x21;
            this.Btn_IMGPath1.Text = "保存设置";
            this.Btn_IMGPath1.UseVisualStyleBackColor = true;
            this.Btn_IMGPath1.Click += new EventHandler(this.Btn_IMGPath1_Click);
            this.TB_IMGPath.BorderStyle = BorderStyle.FixedSingle;
            this.TB_IMGPath.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.TB_IMGPath.ImeMode = ImeMode.Disable;
            this.TB_IMGPath.Location = new Point(13, 0x2f);
            this.TB_IMGPath.Multiline = true;
            this.TB_IMGPath.Name = "TB_IMGPath";
            this.TB_IMGPath.Size = new Size(0x369, 40);
            this.TB_IMGPath.TabIndex = 0;
            this.TB_IMGPath.Text = @"C:\";
            this.TB_IMGPath.TextAlign = HorizontalAlignment.Center;
            this.label1.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.label1.ForeColor = Color.Red;
            this.label1.Location = new Point(8, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x72, 0x1a);
            this.label1.TabIndex = 0x25;
            this.label1.Text = "Matrix[5]";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x403, 870);
            base.ControlBox = false;
            base.Controls.Add(this.label1);
            base.Controls.Add(this.groupBox_debug_Matrix1);
            base.Controls.Add(this.Btn_Close);
            base.Controls.Add(this.Btn_Mini);
            base.Controls.Add(this.groupBox_Matrix);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "Debug_Matrix_5";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "读码器[1]";
            base.FormClosing += new FormClosingEventHandler(this.Debug_Matrix_1_FormClosing);
            base.FormClosed += new FormClosedEventHandler(this.Debug_Matrix_1_FormClosed);
            base.Load += new EventHandler(this.Debug_Matrix_1_Load);
            base.VisibleChanged += new EventHandler(this.Debug_Matrix_1_VisibleChanged);
            base.MouseDown += new MouseEventHandler(this.Debug_Matrix_1_MouseDown);
            ((ISupportInitialize) this.pictureBox_Matrix).EndInit();
            this.groupBox_Matrix.ResumeLayout(false);
            this.groupBox_debug_Matrix1.ResumeLayout(false);
            this.groupBox_debug_Matrix1.PerformLayout();
            base.ResumeLayout(false);
        }

        private void listBox_Matrix1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReleaseCapture();
            SendMessage(base.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.listBox_Matrix.SelectedItem == null)
            {
                return;
            }
            string fileName = this.listBox_Matrix.SelectedItem.ToString();
            // The file is looked up in the folder that is current now. That folder may differ from
            // the one the list was filled from if a new folder was picked since.
            string filePath = this.matrix220.IMAGE5_Path + @"\" + fileName;
            Bitmap bitmap = null;
            // File names are split on '_'. The fifth field decides the frame colour:
            // "x_x_x_x_000.bmp" (any case) gives red, and anything else gives lime. A name with
            // fewer than five fields leaves result null.
            string[] fields = fileName.Split('_');
            string result = null;
            try
            {
                result = fields[4];
            }
            catch (Exception ex)
            {
                this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            try
            {
                // The whole file is read into memory and the stream is closed at once, so the file
                // is not kept open while its image is displayed.
                FileStream stream = File.OpenRead(filePath);
                int length = 0;
                length = (int) stream.Length;
                byte[] buffer = new byte[length];
                stream.Read(buffer, 0, length);
                stream.Close();
                Image image = Image.FromStream(new MemoryStream(buffer));
                // GDI+ needs the source stream for the whole life of an image made by FromStream.
                // Copying into a new Bitmap and disposing the first image leaves a picture that
                // depends on no stream.
                bitmap = new Bitmap(image);
                image.Dispose();
                // The previous picture is disposed before it is replaced, so bitmaps do not pile
                // up as the selection changes.
                this.pictureBox_Matrix.BackgroundImage?.Dispose();
                this.pictureBox_Matrix.BackgroundImage = bitmap;
                // Only the fifth field is compared, so "a_b_c_d_000_x.bmp" gives fields[4] = "000"
                // and a lime frame. If result is null, this call throws after the new image is
                // already shown. The picture then changes, the frame colour stays as it was, and
                // the catch reports the error.
                if (result.ToLower() == "000.bmp")
                {
                    this.groupBox_Matrix.BackColor = Color.Red;
                }
                else
                {
                    this.groupBox_Matrix.BackColor = Color.Lime;
                }
            }
            catch (Exception ex)
            {
                this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
        }

        private void Main_Thread()
        {
            // Set here so the watcher's first pass is allowed to fill the list.
            this.ShowSelect = true;
            // Controls belong to the UI thread, so the path box is filled through Invoke, which
            // waits until the UI thread has run the delegate.
            base.Invoke(new Action(delegate {
                this.TB_IMGPath.Text = this.matrix220.IMAGE5_Path;
            }));
            // As a background thread, the watcher does not keep the process alive once the
            // foreground threads end.
            new Thread(this.Matrix_Image) { IsBackground = true }.Start();
        }

        private void Matrix_Image()
        {
            // A normal pass sleeps once after listing and once at its end, so it takes about 400
            // ms plus the time the listing needs.
            int millisecondsTimeout = 200;
            bool listedBefore = false;
            bool unchanged = false;
            // The folder is read again on each pass, so a folder picked later is watched at once.
            // The loop ends when the window is closed.
            string sourceDir = this.matrix220.IMAGE5_Path;
            DirectoryInfo info = null;
            FileInfo[] files = null;
            FileInfo[] previousFiles = null;
            while (!base.IsDisposed)
            {
                try
                {
                    sourceDir = this.matrix220.IMAGE5_Path;
                    info = new DirectoryInfo(sourceDir);
                    files = info.GetFiles();
                    millisecondsTimeout = 200;
                }
                catch (Exception ex)
                {
                    this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
                    // After a failed listing, such as a missing folder, the loop waits 30 s before
                    // trying again, instead of the normal 200 ms.
                    millisecondsTimeout = 30000;
                    Thread.Sleep(millisecondsTimeout);
                    continue;
                }
                Thread.Sleep(millisecondsTimeout);
                // An empty folder counts as unchanged unless the previous pass listed files, so
                // the list is cleared once when the last file goes.
                if (files.Length == 0)
                {
                    unchanged = previousFiles == null || previousFiles.Length == 0;
                }
                // This compares the listing with the previous pass, name by name and in order.
                // unchanged ends true only if both listings have the same length and the same
                // names. On the first pass listedBefore is false, so unchanged stays false and the
                // list is always filled once.
                for (int i = 0; i < files.Length; i++)
                {
                    if (listedBefore)
                    {
                        if (files.Length != previousFiles.Length)
                        {
                            unchanged = false;
                            break;
                        }
                        if (files[i].Name == previousFiles[i].Name)
                        {
                            unchanged = true;
                            continue;
                        }
                        unchanged = false;
                        break;
                    }
                }
                if (!unchanged)
                {
                    // While the window is hidden, previousFiles is not updated. When it is shown
                    // again, the list is refreshed only if the folder now differs from what was
                    // last displayed.
                    if (!this.ShowSelect)
                    {
                        Thread.Sleep(millisecondsTimeout);
                        continue;
                    }
                    base.Invoke(new Action(delegate {
                        this.listBox_Matrix.Items.Clear();
                    }));
                    // Inserting each name at index 0 reverses the order GetFiles returned, so the
                    // last returned file ends up on top. Example: a listing a, b, c is shown as c,
                    // b, a.
                    base.Invoke(new Action(delegate {
                        foreach (FileInfo file in files)
                        {
                            this.listBox_Matrix.Items.Insert(0, file.Name);
                        }
                    }));
                    // Setting SelectedIndex raises SelectedIndexChanged on the UI thread, so
                    // selecting index 0 loads the top file's picture. With -1 the handler finds no
                    // selected item and returns.
                    if (this.listBox_Matrix.Items.Count == 0)
                    {
                        base.Invoke(new Action(delegate {
                            this.listBox_Matrix.SelectedIndex = -1;
                        }));
                    }
                    else
                    {
                        base.Invoke(new Action(delegate {
                            this.listBox_Matrix.SelectedIndex = 0;
                        }));
                    }
                }
                listedBefore = true;
                previousFiles = files;
                Thread.Sleep(millisecondsTimeout);
            }
        }

        /// <summary>
        /// Disposing the form also ends the watcher, whose loop checks IsDisposed before each pass.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void pictureBox_Matrix1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            SendMessage(base.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }
    }
}

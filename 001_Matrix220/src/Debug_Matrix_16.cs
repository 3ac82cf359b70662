using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

namespace Matrix220
{
    public partial class Debug_Matrix_16 : Form
    {
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);

        Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;
        public Debug_Matrix_16()
        {
            InitializeComponent();
        }

        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            Thread th_Main = new Thread(Main_Thread); //定义主程序线程
            th_Main.Start();
        }

        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Releasing capture and sending SC_DRAGMOVE lets the borderless window be dragged from any
        /// point.
        /// </summary>
        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            const uint WM_SYSCOMMAND = 0x0112;
            const uint SC_DRAGMOVE = 0xF012;
            ReleaseCapture();
            SendMessage(Handle, WM_SYSCOMMAND, SC_DRAGMOVE,null);
        }

        private void pictureBox_Matrix1_MouseDown(object sender, MouseEventArgs e)
        {
            const uint WM_SYSCOMMAND = 0x0112;
            const uint SC_DRAGMOVE = 0xF012;
            ReleaseCapture();
            SendMessage(Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        /// <summary>
        /// Dragging is also started on a selection change in this list, which is not the list the
        /// designer wires up.
        /// </summary>
        private void listBox_Matrix1_SelectedIndexChanged(object sender, EventArgs e)
        {
            const uint WM_SYSCOMMAND = 0x0112;
            const uint SC_DRAGMOVE = 0xF012;
            ReleaseCapture();
            SendMessage(Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }
        bool ShowSelect;
        /// <summary>
        /// The path is put in the text box through Invoke because this runs off the UI thread, and
        /// it starts the polling thread.
        /// </summary>
        private void Main_Thread()
        {
            ShowSelect = true; //显示选择
            this.Invoke(new Action(() => { TB_IMGPath.Text = matrix220.IMAGE16_Path; })); //显示图片路径
            Thread th_matrix1_show = new Thread(Matrix_Image) { IsBackground = true }; //定义实时显示线程
            th_matrix1_show.Start();
        }
        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            this.Invoke(new Action(() => { WindowState = FormWindowState.Minimized; })); //窗体最小化
        }

        private void Btn_Close_Click(object sender, EventArgs e)
        {
            ShowSelect = false; //隐藏选择
            this.Hide(); //隐藏窗体
        }

        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            ShowSelect = Visible; //显示时恢复选择
        }

        /// <summary>
        /// If the dialog is cancelled, the path stays the one stored in matrix220.
        /// </summary>
        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string endPath = matrix220.IMAGE16_Path;
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK) //弹出选择目录框，确认
            {
                endPath = dialog.SelectedPath; //获取选中目录
            }
            TB_IMGPath.Text = endPath; //显示目录
            matrix220.IMAGE16_Path = TB_IMGPath.Text;
        }

        /// <summary>
        /// Rewrites config.ini keeping every line but replacing the value of the IMAGE16_path key.
        /// Only the first 64 lines survive; any lines past that are lost. A missing config.ini
        /// throws here before the try.
        /// </summary>
        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            string[] str = new string[64];
            string path = matrix220.IMAGE16_Path;
            string configPath = System.Windows.Forms.Application.StartupPath + "\\config.ini";
            StreamReader configReader = new StreamReader(configPath);
            try
            {
                for (int i = 0; i < 64; ++i)
                {
                    str[i] = configReader.ReadLine();
                    if (str[i] == null)
                        break; //如果没有下一行，跳出
                    if (str[i].Split('=')[0] == "IMAGE16_path")
                    {
                        str[i] = "IMAGE16_path=" + path;
                    }
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            configReader.Close();    //关闭读取  

            //写入之前先删除原文件
            try
            {
                // The old file is deleted first because FileMode.OpenOrCreate does not truncate.
                // Writing shorter content over the old file would otherwise leave its tail in
                // place.
                System.IO.File.Delete(configPath);  //先删除原文件
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }

            //写入
            FileStream configStream = new FileStream(configPath, FileMode.OpenOrCreate);
            StreamWriter configWriter = new StreamWriter(configStream);
            try
            {
                for (int i = 0; i < 64; ++i)
                {
                    if (str[i] == null)
                        break;  //如果数据为空，跳出
                    // The last line is written without a newline so the file does not grow an
                    // empty line on each save. When all 64 slots are filled, the 64th is the
                    // last line.
                    if (i + 1 == str.Length || str[i + 1] == null)
                        configWriter.Write(str[i]);//最后一行不添加\n
                    else
                        configWriter.WriteLine(str[i]);
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            configWriter.Close();    //关闭写入
            configStream.Close();
        }

        /// <summary>
        /// Polls the folder on a background thread until the window is closed and rebuilds the list
        /// only when the file names differ from the previous poll. The path is read on each poll,
        /// so a folder picked later is watched at once. If listing fails (missing folder, no
        /// access), it waits 30 s before retrying instead of 200 ms.
        /// </summary>
        private void Matrix_Image()
        {
            const int CONST_TIM = 200; //刷新间隔200ms
            int readTime = 200;
            bool listedBefore = false;
            bool unchanged = false;
            string path = matrix220.IMAGE16_Path;
            DirectoryInfo folder = null;
            FileInfo[] files = null;//获取文件
            FileInfo[] lastFiles = null;
            while (!IsDisposed)
            {
                try
                {
                    path = matrix220.IMAGE16_Path;
                    folder = new DirectoryInfo(path); //指向源路径
                    files = folder.GetFiles(); //获取源路径下的所有文件
                    readTime = CONST_TIM;
                }
                catch (Exception ex)
                {
                    matrix220.ShowData("Error：" + ex.Message, Color.Red);
                    readTime = 30 * 1000;
                    Thread.Sleep(readTime);
                    continue;
                }
                Thread.Sleep(readTime);//通过循环每200ms读取和显示文件夹下的内容
                if (files.Length == 0) //如果文件夹为空
                {
                    unchanged = lastFiles == null || lastFiles.Length == 0;
                }
                // Names are compared position by position with the previous listing, so a rename
                // or a different count counts as a change. On the first pass listedBefore is false,
                // so unchanged stays false and the list is filled once.
                for (int i = 0; i < files.Length; ++i)
                {
                    if (listedBefore)
                    {
                        if (files.Length != lastFiles.Length)
                        {
                            unchanged = false;
                            break;
                        }
                        if (files[i].Name == lastFiles[i].Name)
                        {
                            unchanged = true;
                        }
                        else
                        {
                            unchanged = false;
                            break;
                        }
                    }
                }

                if (unchanged == false)
                {
                    // While the window is hidden, changes are skipped. The snapshot does not
                    // advance either, so a change made while hidden is shown after Show.
                    if (!ShowSelect)
                    {
                        Thread.Sleep(readTime);
                        continue;
                    }
                    this.Invoke(new Action(() => { listBox_Matrix.Items.Clear(); }));
                    this.Invoke(new Action(() =>
                    {
                        // Inserting each name at index 0 reverses the order GetFiles returns, so
                        // the last file listed ends up at the top and is selected.
                        foreach (FileInfo ShowFile in files)//遍历
                        {
                            listBox_Matrix.Items.Insert(0, ShowFile.Name); //添加进表格
                        }
                    }));
                    // This reads Items.Count from the worker thread, outside Invoke.
                    if (listBox_Matrix.Items.Count == 0)
                        this.Invoke(new Action(() => { listBox_Matrix.SelectedIndex = -1; }));
                    else
                        this.Invoke(new Action(() => { listBox_Matrix.SelectedIndex = 0; }));
                }
                listedBefore = true;
                lastFiles = files;
                Thread.Sleep(readTime);
            }
        }

        /// <summary>
        /// The file name is split on '_' and the fifth part decides the colour. For example,
        /// "a_b_c_d_000.bmp" gives "000.bmp", which turns the frame red; any other fifth part turns
        /// it lime. With fewer than five parts, code stays null, and the colour step throws into
        /// the catch after the image is already shown.
        /// </summary>
        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
                return;
            string name = listBox_Matrix.SelectedItem.ToString(); //取出内容
            string imagePath = matrix220.IMAGE16_Path + "\\" + name; //路径
            Bitmap image = null;
            string[] fields = name.Split('_');
            string code = null;
            try
            {
                code = fields[4];
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            try
            {
                // The whole file is copied into memory and the stream is closed, so the image does
                // not keep the file locked while the station writes new files.
                FileStream fs = File.OpenRead(imagePath);
                int filelength = 0;
                filelength = (int)fs.Length; //获得文件长度 
                Byte[] image1 = new Byte[filelength]; //建立一个字节数组 
                fs.Read(image1, 0, filelength); //按字节流读取 
                fs.Close();
                System.Drawing.Image result = System.Drawing.Image.FromStream(new MemoryStream(image1));
                image = new Bitmap(result);
                result.Dispose();
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = image;
                if (code.ToLower() == "000.bmp")
                    groupBox_Matrix.BackColor = Color.Red;
                else
                    groupBox_Matrix.BackColor = Color.Lime;
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
        }
    }
}

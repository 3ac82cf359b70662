/*
 * Runs a borderless debug window that watches the image folder held in the main form's
 * IMAGE11_Path, lists the file names in it and shows the selected picture. Loading the form starts
 * a short thread that copies the path into the text box and then starts a background watcher. When
 * the file names change and the window is visible, the watcher refills the list on the UI thread
 * and selects the top entry, which loads that image. ShowSelect is set by the close button and by
 * visibility changes, and the watcher reads it to decide whether to refresh. The folder dialog
 * changes the path only in memory, and the save button writes it into config.ini.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Matrix220
{
    public partial class Debug_Matrix_11 : Form
    {
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);
        private const uint WM_SYSCOMMAND = 0x112;
        private const uint SC_DRAGMOVE = 0xF012;

        /// <summary>
        /// Lets the operator drag the borderless window by pressing anywhere on the form.
        /// ReleaseCapture must come first so that the system command sent to the form's own handle
        /// can take over the mouse.
        /// </summary>
        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        /// <summary>
        /// Gives presses on the picture the same drag behaviour as presses on the form.
        /// </summary>
        private void pictureBox_Matrix1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        private void listBox_Matrix1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        /// <summary>
        /// Looked up once when the form is built, by the name Matrix220 among the open forms; the
        /// lookup gives null if that form is not open. Every path read and error report in this
        /// class goes through this reference.
        /// </summary>
        Matrix220 matrix220 = System.Windows.Forms.Application.OpenForms["Matrix220"] as Matrix220;

        #region  Function

        public Debug_Matrix_11()
        {
            InitializeComponent();
        }

        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            Thread Thread_Main = new Thread(Main_Thread);
            Thread_Main.Start();
        }

        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)                                    //窗口关闭事件
        {

        }

        /// <summary>
        /// Runs off the UI thread, so the text box is set through Invoke, which blocks until the UI
        /// thread has done it. The watcher it starts is a background thread, so it does not keep
        /// the process alive on exit.
        /// </summary>
        private void Main_Thread()
        {
            ShowSelect = true;

            this.Invoke(new Action(delegate ()
            {
                TB_IMGPath.Text = matrix220.IMAGE11_Path;
            }));

            Thread Thread_Matrix_Image = new Thread(Matrix_Image) { IsBackground = true };
            Thread_Matrix_Image.Start();
        }

        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            this.Invoke(new Action(delegate ()
            {
                this.WindowState = FormWindowState.Minimized;
            }));
        }

        /// <summary>
        /// Only hides the form and does not dispose it. The watcher loop keeps polling but stops
        /// refreshing the list while ShowSelect is false.
        /// </summary>
        private void Btn_Close_Click(object sender, EventArgs e)
        {
            ShowSelect = false;
            this.Hide();
        }

        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            // Keeps ShowSelect in step with visibility however the form is shown or hidden,
            // including a later Show after the close button hid it.
            ShowSelect = Visible;
        }

        private bool ShowSelect;
        /// <summary>
        /// This only changes the path in memory; config.ini changes only when the operator saves.
        /// The running watcher reads the new path on its next pass.
        /// </summary>
        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string path = null;
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                path = folderBrowserDialog.SelectedPath;

                this.TB_IMGPath.Text = path;
                matrix220.IMAGE11_Path = TB_IMGPath.Text;
            }
        }

        /// <summary>
        /// Rewrites config.ini in place. At most 64 lines are buffered, and the line whose text
        /// before the first '=' is exactly IMAGE11_path is replaced. The file is then deleted and
        /// recreated from the buffer. If no such line exists, the file is written back unchanged
        /// and the key is not added.
        /// </summary>
        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            string[] line_buffer_n = new string[64];

            // The value saved is the in-memory path, not the text box, so text typed straight into
            // the box is not saved.
            string str = matrix220.IMAGE11_Path;
            string path = Application.StartupPath + "\\config.ini";

            #region Read
            StreamReader StreamReader_Read = new StreamReader(path);
            try
            {
                for (int i = 0; i < 64; ++i)
                {
                    line_buffer_n[i] = StreamReader_Read.ReadLine();

                    if (line_buffer_n[i] == null)                                                                       //如果行字符串为空则直接退出 无需全部读取
                    {
                        break;
                    }

                    if (line_buffer_n[i].Split('=')[0] == "IMAGE11_path")
                    {
                        line_buffer_n[i] = "IMAGE11_path" + "=" + str;
                    }

                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, System.Drawing.Color.Red);
            }
            StreamReader_Read.Close();
            #endregion

            #region Write
            try
            {
                // A failed delete is only reported, and the write below still runs.
                File.Delete(path);
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, System.Drawing.Color.Red);
            }

            FileStream fileStream_1 = new FileStream(path, FileMode.OpenOrCreate);
            StreamWriter StreamWriter_1 = new StreamWriter(fileStream_1);

            try
            {
                for (int i = 0; i < 64; ++i)
                {
                    if (line_buffer_n[i] == null)                                                                       //如果行字符串为空则直接退出 无需全部读取
                    {
                        break;
                    }

                    // The last buffered line is written without a line break. Example: lines A=1
                    // and IMAGE11_path=C:\old with path D:\img become A=1 with a newline, then
                    // IMAGE11_path=D:\img with none after it.
                    if (i + 1 == line_buffer_n.Length || line_buffer_n[i + 1] == null)
                    {
                        StreamWriter_1.Write(line_buffer_n[i]);
                    }
                    else
                    {
                        StreamWriter_1.WriteLine(line_buffer_n[i]);
                    }

                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, System.Drawing.Color.Red);
            }
            StreamWriter_1.Close();
            fileStream_1.Close();
            #endregion
        }

        /// <summary>
        /// 图片预览图片读取
        /// </summary>
        private void Matrix_Image()
        {
            // 200 ms is the normal delay and is slept twice per pass, so a pass takes about 400
            // ms. A failed folder read sleeps 30000 ms once before the next pass resets the delay
            // to 200 ms.
            int ReadPicture_thread_sleep = 200;
            bool First_Compar_Flag = false;
            bool unchanged = false;

            // The path is read again on each pass, so a later change of IMAGE11_Path is seen at
            // once. The loop ends when the window is closed.
            string path = matrix220.IMAGE11_Path;
            DirectoryInfo theFolder = null;
            FileInfo[] fileInfo = null;

            FileInfo[] Last_fileInfo = null;                                                                            //记录上一次的图片文件名

            while (!IsDisposed)
            {
                try
                {
                    path = matrix220.IMAGE11_Path;
                    theFolder = new DirectoryInfo(path);
                    fileInfo = theFolder.GetFiles();                                                                          //获取文件名列表
                    ReadPicture_thread_sleep = 200;
                }
                catch (Exception ex)
                {
                    // A missing or unreadable folder is therefore reported once per 30-second
                    // retry rather than every pass.
                    this.matrix220.ShowData("Error：" + ex.Message, System.Drawing.Color.Red);
                    ReadPicture_thread_sleep = 30000;
                    Thread.Sleep(ReadPicture_thread_sleep);
                    continue;
                }

                Thread.Sleep(ReadPicture_thread_sleep);

                // An empty folder leaves unchanged true, so the list is not redrawn on that
                // pass, unless the last pass listed files.
                if (fileInfo.Length == 0)
                {
                    unchanged = Last_fileInfo == null || Last_fileInfo.Length == 0;
                }

                // Names are compared index by index with the previous pass, and any difference in
                // count or name triggers a refresh. On the first pass nothing is compared and
                // unchanged is still false, so the list is filled.
                for (int FileName_count = 0; FileName_count < fileInfo.Length; ++FileName_count)                        //图片读取
                {
                    if (First_Compar_Flag == true)                                                                      //开始的第一次不能对比所以跳过
                    {
                        if (fileInfo.Length != Last_fileInfo.Length)                                               //路径的图片数量与上一次不一致 数量不同肯定也要刷新 可以直接跳出
                        {
                            unchanged = false;
                            break;
                        }

                        if (fileInfo[FileName_count].Name == Last_fileInfo[FileName_count].Name)                //路径的原有图片没有增加  需要两两对比
                        {
                            unchanged = true;
                            continue;
                        }
                        else
                        {
                            unchanged = false;
                            break;
                        }
                    }
                }

                // When the window is hidden, the pass ends before Last_fileInfo and
                // First_Compar_Flag are updated. The same change is therefore still detected, and
                // the list is refreshed once the window is shown again.
                if (unchanged == false)
                {
                    if (ShowSelect == false)
                    {
                        Thread.Sleep(ReadPicture_thread_sleep);                                                         //隐藏和关闭调试页面时不刷新图片列表
                        continue;
                    }

                    this.Invoke(new Action(delegate ()
                    {
                        this.listBox_Matrix.Items.Clear();
                    }));

                    this.Invoke(new Action(delegate ()
                    {
                        foreach (System.IO.FileInfo foreach_fileInfo in fileInfo)                                           //文件取出所有文件名
                        {
                            // Inserting each name at index 0 reverses the order returned by
                            // GetFiles, so the last file it returns ends up at the top.
                            listBox_Matrix.Items.Insert(0, foreach_fileInfo.Name);                                          //显示文件名
                        }
                    }));

                    if (this.listBox_Matrix.Items.Count == 0)
                    {
                        this.Invoke(new Action(delegate ()
                        {
                            listBox_Matrix.SelectedIndex = -1;
                        }));
                    }
                    else
                    {
                        this.Invoke(new Action(delegate ()
                        {
                            // Selecting index 0 raises SelectedIndexChanged, which loads and shows
                            // that top file.
                            listBox_Matrix.SelectedIndex = 0;                                                          //显示新图像
                        }));
                    }
                }

                First_Compar_Flag = true;
                Last_fileInfo = fileInfo;                                                                               //记录上次的文件名数据

                Thread.Sleep(ReadPicture_thread_sleep);
            }
        }

        /// <summary>
        /// Loads the selected file from the current IMAGE11_Path folder and colours the group box
        /// by the name's fifth '_'-separated field. The box is red when that field equals 000.bmp
        /// ignoring case, and lime otherwise. Example: a_b_c_d_000.BMP turns it red, and
        /// a_b_c_d_001.bmp turns it lime.
        /// </summary>
        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
            {
                return;
            }

            string str = listBox_Matrix.SelectedItem.ToString();
            string filePath_path = (matrix220.IMAGE11_Path + "\\" + str);
            Bitmap bitmap_r = null;

            string[] read_str = str.Split('_');                                                                         //根据"_"分割文件名
            string str_read_4 = null;
            try
            {
                // With fewer than five fields this throws, the error is reported and str_read_4
                // stays null. The picture is still shown below; then the ToLower call fails, that
                // error is reported too, and the colour is left as it was.
                str_read_4 = read_str[4];
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, System.Drawing.Color.Red);
            }


            try
            {
                // The whole file is read into memory and the stream is closed before decoding, so
                // the file is not held open while the picture is displayed.
                FileStream fs = File.OpenRead(filePath_path);                                                           //OpenRead()大体与Open()相同，只不过OpenRead()以只读模式创建流,文件
                int filelength = 0;                                                                                     //Open()可以设置文件流的类型是可以读写的
                filelength = (int)fs.Length;

                Byte[] image = new Byte[filelength];
                fs.Read(image, 0, filelength);
                fs.Close();

                System.Drawing.Image result = System.Drawing.Image.FromStream(new MemoryStream(image));
                // The image is copied into a new Bitmap so that the display does not depend on the
                // decoded image after it is released.
                bitmap_r = new Bitmap(result);
                result.Dispose();
                // The previous background image is disposed before it is replaced, so each
                // selection frees the bitmap that was shown before it.
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = bitmap_r;

                if (str_read_4.ToLower() == "000.bmp")
                {
                    groupBox_Matrix.BackColor = Color.Red;
                }
                else
                {
                    groupBox_Matrix.BackColor = Color.Lime;
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, System.Drawing.Color.Red);
            }
        }
    }
    #endregion
}

/*
 * Lets the user browse the image files in the folder held in matrix220.IMAGE15_Path, show a chosen
 * image and save that folder path to config.ini. Loading the form starts a short thread that puts
 * the path into the text box and then starts a background thread. That background thread polls the
 * folder and rebuilds the list when the file names change. Selecting a list entry loads that file
 * into the picture box and colours the frame red or lime from its name. ShowSelect is shared
 * between the UI handlers and the polling thread, and decides whether the list may be rebuilt
 * while the form is hidden.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Matrix220
{
    public partial class Debug_Matrix_15 : Form
    {
        /// <summary>
        /// 移动APP所需代码
        /// </summary>
        #region
        const uint WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Posted with WM_SYSCOMMAND after ReleaseCapture, this makes Windows start a window move,
        /// so the borderless form can be dragged by the mouse.
        /// </summary>
        const uint SC_DRAGMOVE = 0xF012;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);
        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            // The mouse capture has to be released first, or the system move command would not
            // take over the drag.
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        /// <summary>
        /// Pressing on the picture also drags the window, since the picture covers most of the
        /// form.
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
        #endregion

        /// <summary>
        /// This is looked up once, when the form is built, so the main form must already be open;
        /// every path and log call goes through it.
        /// </summary>
        Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;
        /// <summary>
        /// This is written on the UI thread and read by the polling thread; while it is false the
        /// list is not rebuilt.
        /// </summary>
        private bool ShowSelect;
        public Debug_Matrix_15()
        {
            InitializeComponent();
        }

        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            // This thread is not a background thread, but it ends as soon as Main_Thread has
            // started the polling thread.
            Thread thread_main = new Thread(new ThreadStart(Main_Thread));
            thread_main.Start();
        }

        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        #region 主线程(箱码模型)==========================================================
        void Main_Thread()
        {
            ShowSelect = true;
            // Invoke blocks this worker thread until the UI thread has set the text.
            this.Invoke(new Action(() => { TB_IMGPath.Text = matrix220.IMAGE15_Path; }));

            //创建线程，查找文件夹中图片
            Thread thread_search = new Thread(new ThreadStart(Matrix_Image)) { IsBackground = true };
            thread_search.Start();

        }

        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            // Called from the UI thread, Invoke runs the lambda at once.
            this.Invoke(new Action(() => { this.WindowState = FormWindowState.Minimized; }));
        }

        private void Btn_Close_Click(object sender, EventArgs e)
        {
            // The form is only hidden; the scanning thread keeps running, and ShowSelect stops
            // list updates until the form is shown again.
            ShowSelect = false;
            this.Hide();
        }

        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            // It follows Visible, so showing the form again turns list updates back on.
            ShowSelect = Visible;
        }

        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            // The current path is the default, so a cancelled dialog writes the same value back.
            string sPath = matrix220.IMAGE15_Path;
            FolderBrowserDialog folder = new FolderBrowserDialog();
            if (folder.ShowDialog() == DialogResult.OK)
            {
                // If the dialog is cancelled, sPath keeps the current path.
                sPath = folder.SelectedPath;
            }
            TB_IMGPath.Text = sPath;
            // The path is stored right away, and the polling thread picks it up on its next scan;
            // writing it to config.ini is left to the save button.
            matrix220.IMAGE15_Path = TB_IMGPath.Text;
        }

        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            // At most 64 lines are read, and only these are written back.
            string[] lines = new string[64];
            string str = matrix220.IMAGE15_Path;
            string path = Application.StartupPath + "\\config.ini";
            StreamReader sr = new StreamReader(path);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    lines[i] = sr.ReadLine();
                    if (lines[i] == null)
                    {
                        break;
                    }
                    // Only the text before the first '=' is compared, and the match is
                    // case-sensitive. For example "IMAGE15_path=D:\old" becomes "IMAGE15_path="
                    // plus the current path.
                    if (lines[i].Split('=')[0] == "IMAGE15_path")
                    {
                        lines[i] = "IMAGE15_path=" + str;
                    }
                }
            }
            catch (Exception error)
            {
                matrix220.ShowData("Error：" + error.Message, Color.Red);
            }
            sr.Close();

            try
            {
                // The old file is deleted so that the rewrite starts from an empty file.
                File.Delete(path);
            }
            catch (Exception error)
            {
                matrix220.ShowData("Error：" + error.Message, Color.Red);
            }

            //清空之前的文件
            FileStream aFile = new FileStream(path, FileMode.OpenOrCreate);
            StreamWriter sw = new StreamWriter(aFile);
            //把数组写入文件
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    if (lines[i] == null)
                        break;

                    // The last line is written without a line break. That is the line before the
                    // first null, or index 63.
                    if (i + 1 == lines.Length || lines[i + 1] == null)
                        sw.Write(lines[i]);
                    else
                        sw.WriteLine(lines[i]);
                }
            }
            catch (Exception error)
            {
                matrix220.ShowData("Error：" + error.Message, Color.Red);
            }
            sw.Close();
            aFile.Close();
        }

        #region Matrix_Image==========================================================
        private void Matrix_Image()
        {
            // A normal cycle sleeps twice, before the compare and again at the end, so a rescan
            // happens about every 400 ms.
            int time_ms = 200;
            bool flag_image_setup = false;
            bool unchanged = false;
            // The path is read on each scan, so changing IMAGE15_Path later redirects this loop at
            // once. The loop ends when the window is closed.
            string image_path = matrix220.IMAGE15_Path;

            DirectoryInfo dir = null;
            FileInfo[] files = null;
            FileInfo[] last_file = null;
            while (!IsDisposed)
            {
                //每 同步/扫描 一次
                try
                {
                    image_path = matrix220.IMAGE15_Path;
                    //程序运行时创建一个文件夹对象
                    dir = new DirectoryInfo(image_path);
                    //把文件夹的所有文件装到一个数组中
                    files = dir.GetFiles();
                    time_ms = 200;
                }
                catch (Exception error)
                {
                    matrix220.ShowData("Error：" + error.Message, Color.Red);
                    // A missing or unreadable folder is logged and retried every 30 seconds. The
                    // comparison is skipped, so last_file keeps the previous scan.
                    time_ms = 30000;
                    Thread.Sleep(time_ms);
                    continue;
                }

                #region 检查文件夹中文件状态是否发生变化
                Thread.Sleep(time_ms);

                // An empty folder counts as unchanged, unless the last scan found files.
                if (files.Length == 0)
                {
                    unchanged = last_file == null || last_file.Length == 0;
                }
                // Files are compared by position and name only. A file replaced under the same
                // name at the same index is not seen as a change. On the first pass
                // flag_image_setup is false, so unchanged stays false and the list is always
                // filled once.
                for (int count = 0; count < files.Length; count++)
                {
                    if (flag_image_setup)
                    {
                        //如果文件数量与上次循环不同
                        if (files.Length != last_file.Length)
                        {
                            // A change in the file count ends the check at once.
                            unchanged = false;
                            break;
                        }
                        else
                        {
                            //判断文件的名字
                            if (files[count].Name == last_file[count].Name)
                            {
                                // The flag is only true if every name matched in order, because
                                // any mismatch breaks out with false.
                                unchanged = true;
                            }
                            else
                            {
                                unchanged = false;
                                break;
                            }
                        }
                    }
                }
                if (unchanged == false)
                {
                    if (ShowSelect == false)
                    {
                        Thread.Sleep(time_ms);
                        // When the form is hidden, this skips updating last_file and
                        // flag_image_setup. A change seen while hidden is therefore found again
                        // and shown once the form is visible.
                        continue;
                    }
                    this.Invoke(new Action(() => { listBox_Matrix.Items.Clear(); }));
                    //把文件夹中的文件插入到列表中
                    this.Invoke(new Action(() =>
                    {
                        foreach (FileInfo fNext in files)
                        {
                            // Inserting at the top reverses the order. Files A, B, C are listed as
                            // C, B, A, and index 0 is C.
                            listBox_Matrix.Items.Insert(0, fNext.Name);
                        }
                    }));
                    if(listBox_Matrix.Items.Count == 0) 
                    {
                        this.Invoke(new Action(() => { listBox_Matrix.SelectedIndex = -1; }));
                    }
                    else
                    {
                        // After Clear nothing is selected, so setting index 0 raises
                        // SelectedIndexChanged and loads the top image.
                        this.Invoke(new Action(() => { listBox_Matrix.SelectedIndex = 0; }));
                    }
                }
                // This runs only after a shown update or an unchanged scan, so later passes
                // compare against the list the user sees.
                flag_image_setup = true;
                last_file = files;
                #endregion
                Thread.Sleep(time_ms);
            }
        }
        #endregion
        #endregion

        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
                return;
            string selectText = listBox_Matrix.SelectedItem.ToString();
            // The name is resolved against the path as it is now, which may differ from the folder
            // that was scanned.
            string file_path = matrix220.IMAGE15_Path + "\\" + selectText;
            Bitmap img = null;

            string[] texts = selectText.Split('_');
            string state = null;
            try
            {
                // The fifth part split on '_' is the state. For "a_b_c_d_000.bmp" it is "000.bmp",
                // and a name with fewer parts is logged.
                state = texts[4];
            }
            catch (Exception error)
            {
                matrix220.ShowData("Error：" + error.Message, Color.Red);
            }

            try
            {
                //打开读取文件
                FileStream fileStream = File.OpenRead(file_path);
                int streamLength = 0;
                // 获取文件长度
                streamLength = (int)fileStream.Length;
                //创建文件长度大小的字节数组
                byte[] fileBytes = new byte[streamLength];
                //读取文件流存入字节数组
                fileStream.Read(fileBytes, 0, streamLength);
                fileStream.Close();
                Image temp = Image.FromStream(new MemoryStream(fileBytes));
                // The image is copied into a new Bitmap, so the decoded image and its memory
                // stream are not needed after this.
                img = new Bitmap(temp);
                temp.Dispose();

                // The previous image is disposed before it is replaced, so each selection releases
                // the last bitmap.
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = img;
                //如果文件名最后是000.bmp那么matrix信息是失败
                if (state.ToLower() == "000.bmp")
                {
                    // Only the lower-cased state "000.bmp" gives red, and any other state gives
                    // lime.
                    groupBox_Matrix.BackColor = System.Drawing.Color.Red;
                }
                else
                {
                    groupBox_Matrix.BackColor = System.Drawing.Color.Lime;
                }
            }
            catch (Exception error)
            {
                matrix220.ShowData("Error：" + error.Message, Color.Red);
            }
        }
    }
}

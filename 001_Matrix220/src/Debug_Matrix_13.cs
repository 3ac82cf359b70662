/*
 * Watches a folder and previews its images; the folder path lives on the main form in
 * matrix220.IMAGE13_Path. Load starts a thread that copies the path into the text box and then
 * starts a background loop. That loop scans the folder and rebuilds the list only when the file
 * names change. Selecting a list item loads that image and sets the group box colour from one
 * field of the file name. The folder button changes the path on the main form at once, and the
 * save button rewrites its IMAGE13_path line in config.ini.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Matrix220
{
    public partial class Debug_Matrix_13 : Form
    {
        /// <summary>
        /// The form has no border, so these user32 calls let the user drag it: capture is released
        /// and a system move command is sent to the form's handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);
        private const uint WM_SYSCOMMAND = 0x0112;
        private const uint SC_DRAGMOVE = 0xF012;

        /// <summary>
        /// Shared between the UI thread and the polling thread: Main_Thread sets it true, the close
        /// button sets it false, and VisibleChanged keeps it equal to Visible. The list is
        /// refreshed only while it is true.
        /// </summary>
        private bool ShowSelect;


        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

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
        /// Set when the form is built, so a form named "Matrix220" must already be open; otherwise
        /// the field is null and every later use of matrix220 throws.
        /// </summary>
        Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;

        public Debug_Matrix_13()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            // IsBackground is not set, so this thread is a foreground thread; it ends soon after
            // starting the polling thread.
            Thread tt = new Thread(Main_Thread);
            tt.Start();
        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }


        /// <summary>
        /// 主线程
        /// </summary>
        private void Main_Thread()
        {
            // This runs off the UI thread, so the text box is filled through Invoke. The polling
            // thread is a background thread, so it does not keep the process alive.
            ShowSelect = true;

            this.Invoke((Action)(() =>
            {
                TB_IMGPath.Text = matrix220.IMAGE13_Path;
            }));

            Thread tt = new Thread(Matrix_Image) { IsBackground = true };
            tt.Start();
        }


        /// <summary>
        /// 最小化按钮按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            // Called from the UI thread, so Invoke simply runs the delegate there at once.
            this.Invoke((Action)(() =>
            {
                WindowState = FormWindowState.Minimized;
            }));
        }

        /// <summary>
        /// 关闭按钮按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Close_Click(object sender, EventArgs e)
        {
            //停止刷新列表
            ShowSelect = false;

            //隐藏窗口
            this.Hide();
        }

        /// <summary>
        /// 显示或隐藏窗口：显示时恢复刷新列表
        /// </summary>
        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            // Hide from the close button makes this false; showing the form again makes it true,
            // and the list refreshes on the next change.
            ShowSelect = Visible;
        }



        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            // Stays null when the dialog is cancelled, so the return leaves both the text box and
            // the main form's path unchanged.
            string folder = null;
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                folder = dialog.SelectedPath;
            }

            if (folder == null)
            {
                return;
            }

            TB_IMGPath.Text = folder;

            // Polling and preview read this property each time, so the new folder is used at once;
            // only saving it to config.ini needs the save button.
            matrix220.IMAGE13_Path = TB_IMGPath.Text;
        }

        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            // Reads at most 64 lines and replaces each line whose text before the first '=' is
            // IMAGE13_path. If no such line exists, none is added, and the rewritten file holds
            // only the lines that were read.
            string[] str = new string[64];

            string path = matrix220.IMAGE13_Path;

            string path_Config = Application.StartupPath + "\\config.ini";
            StreamReader config_R = new StreamReader(path_Config);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    str[i] = config_R.ReadLine();
                    if (str[i] == null)
                    {
                        break;
                    }
                    if (str[i].Split('=')[0] == "IMAGE13_path")
                    {
                        str[i] = "IMAGE13_path=" + path;
                    }
                }
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }
            // The reader is closed before the delete so that the file is not held open when it is
            // removed and recreated.
            config_R.Close();

            try
            {
                File.Delete(path_Config);
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }

            FileStream config_W = new FileStream(path_Config, FileMode.OpenOrCreate);
            StreamWriter sw = new StreamWriter(config_W);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    if (str[i] == null)
                    {
                        break;
                    }
                    // The last line is written without a newline. For example, with three lines,
                    // str[0] and str[1] use WriteLine and str[2] uses Write because str[3] is
                    // null. The i + 1 == str.Length test avoids reading str[64].
                    if (i + 1 == str.Length || str[i + 1] == null)
                    {
                        sw.Write(str[i]);
                    }
                    else
                    {
                        sw.WriteLine(str[i]);
                    }

                }
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }
            sw.Close();
            config_W.Close();
        }

        /// <summary>
        /// 显示控件文件的线程
        /// </summary>
        private void Matrix_Image()
        {
            // Polls every 200 ms normally and every 30 s after the folder cannot be read, reading
            // the path on each pass, until the window is closed.
            int sleep_time = 200;
            // First stays false until one pass has finished, so the comparison never touches the
            // null lastFiles. Since unchanged starts false, the first non-empty scan fills the
            // list.
            bool First = false;
            bool unchanged = false;
            string path = matrix220.IMAGE13_Path;
            DirectoryInfo directory = null;
            FileInfo[] files = null;
            FileInfo[] lastFiles = null;

            while (!IsDisposed)
            {
                try
                {
                    // Read on each pass, so a newly chosen folder is picked up without restarting
                    // the thread.
                    path = matrix220.IMAGE13_Path;
                    directory = new DirectoryInfo(path);
                    files = directory.GetFiles();

                    sleep_time = 200;

                }
                catch (Exception ee)
                {
                    matrix220.ShowData("Error：" + ee.Message, Color.Red);

                    // An unreadable folder is retried every 30 seconds, and the change check is
                    // skipped.
                    sleep_time = 30000;
                    Thread.Sleep(sleep_time);
                    continue;
                }

                Thread.Sleep(sleep_time);

                if (files.Length == 0)
                {
                    // On an empty folder the list is rebuilt only if the last listing had files.
                    unchanged = lastFiles == null || lastFiles.Length == 0; //如果文件夹为空
                }

                // Names are compared by index with the last scan. For example, last [a,b] against
                // now [a,c] matches at i=0 and fails at i=1, so the list is rebuilt. A change in
                // count is also treated as changed.
                for (int i = 0; i < files.Length; i++)
                {
                    if (First == true)
                    {
                        if (files.Length != lastFiles.Length) //如果文件夹内图片数量改变
                        {
                            unchanged = false;
                            break;
                        }
                        else if (files[i].Name == lastFiles[i].Name) //如果两次新增文件名相同
                        {
                            unchanged = true;
                        }
                        else                                        //否则
                        {
                            unchanged = false;
                            break;
                        }
                    }
                }
                if (unchanged == false)
                {
                    // The continue also skips updating lastFiles, so a change seen while the form
                    // is hidden is still found, and shown, once ShowSelect is true again.
                    if (ShowSelect == false) { Thread.Sleep(sleep_time); continue; }
                    this.Invoke((Action)(() =>
                    {
                        listBox_Matrix.Items.Clear();   //删除所有
                    }));
                    this.Invoke((Action)(() =>
                    {
                        // Inserting each name at index 0 reverses the GetFiles order, so the last
                        // file returned appears at the top.
                        foreach (FileInfo file in files)            //添加至列表顶部
                        {
                            listBox_Matrix.Items.Insert(0, file.Name);
                        }
                    }));

                    if (listBox_Matrix.Items.Count == 0)
                    {
                        this.Invoke((Action)(() =>
                        {
                            listBox_Matrix.SelectedIndex = -1;
                        }));
                    }
                    else
                    {
                        this.Invoke((Action)(() =>
                        {
                            // Selecting index 0 raises SelectedIndexChanged, which loads that
                            // image.
                            listBox_Matrix.SelectedIndex = 0;    //选择第一个
                        }));
                    }

                }
                First = true;
                lastFiles = files;

                // Together with the sleep above, each normal pass waits about 400 ms.
                Thread.Sleep(sleep_time);
            }
        }

        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the list or setting SelectedIndex to -1 leaves no selected item, so nothing
            // is loaded.
            if (listBox_Matrix.SelectedItem == null)
            {
                return;
            }
            string filename = listBox_Matrix.SelectedItem.ToString();
            string file = matrix220.IMAGE13_Path + "\\" + filename;
            Bitmap pic = null;

            // Field 4 decides the colour. For example, "a_b_c_d_000.bmp" gives "000.bmp" (case
            // ignored), which means red; any other value means lime. With fewer than five fields
            // an error is shown, result stays null, and the colour step ends in the later catch.
            string[] name_split = filename.Split('_');          //根据分隔符生成数组，根据数组的length属性，可以取出分割后的元素数量
            string result = null;

            try
            {
                result = name_split[4];
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }

            try
            {
                // The whole file is read and closed before decoding, so the image file is not held
                // open while it is shown.
                FileStream pic_file = File.OpenRead(file);
                int fileSize = 0;
                fileSize = (int)pic_file.Length;
                Byte[] byte_arry = new Byte[fileSize];
                pic_file.Read(byte_arry, 0, fileSize);
                pic_file.Close();
                Image imgOriginal = Image.FromStream(new MemoryStream(byte_arry));
                // Copying into a new Bitmap keeps the preview independent of the decoded image
                // released just after.
                pic = new Bitmap(imgOriginal);
                imgOriginal.Dispose();

                // The earlier preview bitmap is disposed before it is replaced, so each change
                // does not leave a bitmap undisposed.
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = pic;
                if (result.ToLower() == "000.bmp")
                {
                    groupBox_Matrix.BackColor = Color.Red;
                }
                else
                {
                    groupBox_Matrix.BackColor = Color.Lime;
                }
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }
        }

    }
}

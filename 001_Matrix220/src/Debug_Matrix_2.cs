/*
 * Browses the image folder named by the main Matrix220 form's IMAGE2_Path and shows the selected
 * image. On Load, a short worker copies the path into the text box and starts a background poll
 * thread that re-reads the folder and rebuilds the list when the file names change. Selecting a
 * list item decodes that file into the picture box and colours the frame by a field of the file
 * name. The folder buttons change IMAGE2_Path, and the save button writes it into config.ini. The
 * UI thread writes ShowSelect and the poll thread reads it to pause list rebuilds while the window
 * is hidden.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Matrix220
{
    public partial class Debug_Matrix_2 : Form
    {
        #region 鼠标左键按下拖动窗体

        //导入API函数
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);
        /// <summary>
        /// The form has no border or title bar, so this system-command pair asks Windows to start
        /// the same move loop a title-bar drag would.
        /// </summary>
        private const uint WM_SYSCOMMAND = 0x112;
        private const uint SC_DRAGMOVE = 0xF012;
        //在窗体上新建 MouseDownEventHandle的函数，调用上述API函数
        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            // The pressed control still holds mouse capture, so capture is released first to let
            // the system move loop take the mouse.
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        /// <summary>
        /// The picture box covers most of the window, so a press on it drags the window as well.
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
        /// False pauses list rebuilds in the poll loop; it is set by Main_Thread, Btn_Close_Click
        /// and VisibleChanged.
        /// </summary>
        bool   ShowSelect;

        /// <summary>
        /// Found by form name at construction, so the Matrix220 form must already be open;
        /// otherwise the field is null. Every path read and error report goes through it.
        /// </summary>
        Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;

        public Debug_Matrix_2()
        {
            InitializeComponent();
        }

        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            // This foreground thread only fills the text box and starts the background poll
            // thread, then ends.
            Thread MatrixThread = new Thread(Main_Thread);
            MatrixThread.Start();
        }

        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        void Main_Thread()
        {
            ShowSelect = true;
            // TB_IMGPath belongs to the UI thread, so the write is marshalled there; Invoke waits
            // until it has run.
            Invoke(new Action(() =>
            {
                TB_IMGPath.Text = matrix220.IMAGE2_Path;
            }));
            // As a background thread, the poll loop does not keep the process alive once the
            // foreground threads end.
            Thread IMGThread = new Thread(Matrix_Image) { IsBackground = true };
            IMGThread.Start();
        }

        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            Invoke(new Action(() =>
            {
                // With ControlBox off and no border, this button is the only way offered to
                // minimize.
                this.WindowState = FormWindowState.Minimized;
            }));
        }

        private void Btn_Close_Click(object sender, EventArgs e)
        {
            // Hiding instead of closing keeps the poll thread alive. It stops refreshing the list
            // until the window is shown again.
            ShowSelect = false;
            this.Hide();
        }

        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            // Hide() also raises this event, and showing the form again sets the flag back to
            // true, so the poll loop resumes on its next pass.
            ShowSelect = Visible;
        }

        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string path = null;
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                path = fbd.SelectedPath;
                TB_IMGPath.Text = path;
                // The poll loop reads IMAGE2_Path on each pass, so the new folder is listed
                // without saving. Cancel leaves both the text box and the path unchanged.
                matrix220.IMAGE2_Path = TB_IMGPath.Text;
            }
        }

        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            // Only the first 64 lines of config.ini are read, and only those are written back.
            string[] iniStr = new string[64];

            string path = matrix220.IMAGE2_Path;
            string iniPath = Application.StartupPath + @"\config.ini";
            StreamReader sr = new StreamReader(iniPath);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    iniStr[i] = sr.ReadLine();
                    if (iniStr[i] == null)
                    {
                        break;
                    }
                    // The key before the first '=' must match exactly. For path D:\imgs,
                    // "IMAGE2_path=C:\old" becomes "IMAGE2_path=D:\imgs". With no such line, the
                    // other lines are written back as read.
                    if (iniStr[i].Split('=')[0] == "IMAGE2_path")
                    {
                        iniStr[i] = "IMAGE2_path=" + path;
                    }
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            sr.Close();
            try
            {
                // The old file is removed so the rewrite starts from an empty file; a failure is
                // only reported.
                File.Delete(iniPath);
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            FileStream fs = new FileStream(iniPath, FileMode.OpenOrCreate);
            StreamWriter sw = new StreamWriter(fs);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    if (iniStr[i] == null)
                    {
                        break;
                    }
                    if (i + 1 == iniStr.Length || iniStr[i + 1] == null)
                    {
                        sw.Write(iniStr[i]);
                    }
                    else
                    {
                        sw.WriteLine(iniStr[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// Background poll loop that runs until the window is closed. It reads the folder once per
        /// pass and rebuilds the list only when the file names differ from the previous pass. The
        /// path is read on each pass, so a folder picked later is watched at once.
        /// </summary>
        void Matrix_Image()
        {
            // Normal passes wait 200 ms. After a failed folder read, such as a missing folder, the
            // loop waits 30 s so the error is not reported five times a second.
            int SleepTime = 200;
            bool listedBefore = false;
            bool unchanged = false;

            string path = matrix220.IMAGE2_Path;
            DirectoryInfo theFolder = null;
            FileInfo[] files = null;
            FileInfo[] lastFiles = null;

            while (!IsDisposed)
            {
                try
                {
                    path = matrix220.IMAGE2_Path;
                    theFolder = new DirectoryInfo(path);
                    files = theFolder.GetFiles();
                    SleepTime = 200;
                }
                catch (Exception ex)
                {
                    matrix220.ShowData("Error：" + ex.Message, Color.Red);
                    SleepTime = 30000;
                    Thread.Sleep(SleepTime);
                    continue;
                }
                Thread.Sleep(SleepTime);
                if (files.Length == 0)
                {
                    // An empty folder counts as unchanged when the last pass was empty or absent,
                    // so the list is neither cleared nor refilled.
                    unchanged = lastFiles == null || lastFiles.Length == 0;
                }
                // The comparison runs only after the first pass (listedBefore set), so the first
                // listing always rebuilds the list. An empty folder skips the rebuild unless the
                // last pass listed files.
                for (int i = 0; i < files.Length; i++)
                {
                    if (listedBefore)
                    {
                        // With any file present, a count change decides on the first index. Last
                        // pass a,b and now a,b,c gives 2 vs 3, so the list is rebuilt. The same
                        // names at the same positions leave it untouched.
                        if (files.Length != lastFiles.Length)
                        {
                            unchanged = false;
                            break;
                        }
                        else
                        {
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
                }
                // While the window is hidden (ShowSelect false) the list is not rebuilt, and
                // lastFiles does not advance either, so changes made while hidden show once it is
                // shown again.
                if (!unchanged)
                {
                    if (!ShowSelect)
                    {
                        Thread.Sleep(SleepTime);
                        continue;
                    }
                    this.Invoke(new Action(() =>
                    {
                        listBox_Matrix.Items.Clear();
                    }));
                    this.Invoke(new Action(() =>
                    {
                        foreach (FileInfo d in files)
                        {
                            // Inserting at index 0 reverses the GetFiles order: files a,b,c show
                            // as c,b,a.
                            listBox_Matrix.Items.Insert(0, d.Name);
                        }
                    }));

                    ///使其停留在第一行
                    if (listBox_Matrix.Items.Count == 0)
                    {
                        this.Invoke(new Action(() =>
                        {
                            // Index -1 clears the selection, and the selection handler then
                            // returns at once because SelectedItem is null.
                            listBox_Matrix.SelectedIndex = -1;
                        }));
                    }
                    else
                    {
                        this.Invoke(new Action(() =>
                        {
                            // Setting index 0 raises SelectedIndexChanged on the UI thread, which
                            // loads the top image into the picture box.
                            listBox_Matrix.SelectedIndex = 0;
                        }));
                    }
                }
                listedBefore = true;
                lastFiles = files;

                Thread.Sleep(SleepTime);
            }
        }

        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
            {
                return;
            }
            string IMGname = listBox_Matrix.SelectedItem.ToString();
            string IMGpath = matrix220.IMAGE2_Path + "\\" + IMGname;
            Bitmap img = null;
            // The fifth underscore field is the flag. For "A_B_C_D_000.bmp" it is "000.bmp", so
            // the frame turns red; any other value turns it lime. With fewer than five fields, the
            // error is reported, flag_str stays null and the frame colour is left as it was.
            string[] Split_str = IMGname.Split('_');
            string flag_str = null;
            try
            {
                flag_str = Split_str[4];
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            try
            {
                // The whole file is read and closed before decoding, so the Bitmap shown holds no
                // handle to the file.
                FileStream fs = File.OpenRead(IMGpath);
                int filebyte = 0;
                filebyte = (int)fs.Length;
                byte[] image = new byte[filebyte];
                fs.Read(image, 0, filebyte);
                fs.Close();
                // FromStream is given the bytes that Read took from the file, and the Bitmap copy
                // is made before the decoded image is released.
                Image result = System.Drawing.Image.FromStream(new MemoryStream(image));
                img = new Bitmap(result);
                result.Dispose();
                // The previous background image is disposed before it is replaced, so repeated
                // selections do not pile up bitmaps.
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = img;
                if (flag_str.ToLower() == "000.bmp")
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
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
        }
    }
}

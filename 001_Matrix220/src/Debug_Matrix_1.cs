/*
 * Lists the image files in one folder in a borderless window. A background thread polls the folder
 * named by the main form's IMAGE1_Path and refills the list in the reverse of the folder listing
 * order. Selecting an entry loads that file into the picture box and colours the frame by a field
 * in the file's name. IMAGE1_Path on the main form is the shared state: the folder button changes
 * it at once, and the save button writes it into config.ini. Closing the form disposes it, which
 * ends the polling loop; the X button only hides it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Matrix220
{
    public partial class Debug_Matrix_1 : Form
    {


        #region 拖动窗口代码段

        /// <summary>
        /// The form has no border or control box, so a mouse press on the form or the picture box
        /// drags the window: capture is released, then the window is sent the system drag-move
        /// command, as if its title bar were grabbed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        //拖动无窗体的控件
        private const uint WM_SYSCOMMAND = 0x0112;
        private const uint SC_DRAGMOVE = 0xF012;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);

        //窗口的鼠标移动事件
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
        #endregion
        #region 设置变量
        /// <summary>
        /// Looked up once, when this form is constructed, among the forms already open under the
        /// name Matrix220. Every handler here reads or writes this instance's IMAGE1_Path and
        /// reports errors through its ShowData, so the main form must be open before this form is
        /// created.
        /// </summary>
        Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;
        #endregion
        public Debug_Matrix_1()
        {
            InitializeComponent();
        }

        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            // Startup work runs off the UI thread. Main_Thread's Invoke waits for the UI thread,
            // so the text box is filled only after Load has returned.
            Thread thread1 = new Thread(Main_Thread);
            thread1.Start();
        }

        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disposing here sets IsDisposed, which is the exit condition of the polling loop in
            // Matrix_Image.
            Dispose();
        }
        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {
        }
        /// <summary>
        /// Written on the UI thread and read by the polling thread; false stops list rebuilding.
        /// </summary>
        bool ShowSelect;

        private void Main_Thread()
        {
            // Set before the polling thread starts, so its first pass may fill the list.
            ShowSelect = true;
            this.Invoke(new Action(() =>
            {
                TB_IMGPath.Text = matrix220.IMAGE1_Path;
            }));

            // A background thread does not keep the process alive once the foreground threads have
            // ended.
            Thread main_thread_Matrix_Image = new Thread(Matrix_Image) { IsBackground = true };
            main_thread_Matrix_Image.Start();
        }
        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                WindowState = FormWindowState.Minimized;
            }));
        }

        /// <summary>
        /// Hides the window instead of closing it, and pauses list updates through ShowSelect
        /// until the window is shown again.
        /// </summary>
        private void Btn_Close_Click(object sender, EventArgs e)
        {
            ShowSelect = false;
            this.Hide();
        }

        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            // Keeps ShowSelect in step with visibility, so showing the window again after the X
            // button resumes list updates.
            ShowSelect = Visible;
        }

        /// <summary>
        /// Cancelling the dialog keeps the current path, here and on the main form.
        /// </summary>
        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string path = matrix220.IMAGE1_Path;
            FolderBrowserDialog folder = new FolderBrowserDialog();
            if (folder.ShowDialog() == DialogResult.OK)
            {
                path = folder.SelectedPath;
            }
            // The polling thread reads IMAGE1_Path on each pass, so the new folder is listed on
            // the next pass. config.ini is left unchanged until the save button is pressed.
            TB_IMGPath.Text = path;
            matrix220.IMAGE1_Path = TB_IMGPath.Text;
        }

        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            // Only the first 64 lines of config.ini are read and written back.
            string[] IMGPath_configs = new string[64];
            string path = matrix220.IMAGE1_Path;
            // config.ini sits in the program's startup folder.
            string configIniPath = Application.StartupPath + @"\config.ini";

            #region 读取
            StreamReader reader = new StreamReader(configIniPath);
            try
            {
                for (int i = 0; i < IMGPath_configs.Length; i++)
                {
                    IMGPath_configs[i] = reader.ReadLine();
                    if (IMGPath_configs[i] != null)
                    {
                        // The key is the text before the first '=', matched case-sensitively. If
                        // no line has the key image1_path, none is added.
                        if (IMGPath_configs[i].Split('=')[0] == "image1_path")
                        {
                            IMGPath_configs[i] = "image1_path=" + path;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                matrix220.ShowData($"Error：{ex.Message}", Color.Red);
            }
            reader.Close();

            #endregion
            #region 写入
            try
            {
                // The file is deleted and created again, so the rewritten lines replace its whole
                // content.
                File.Delete(configIniPath);
            }
            catch (Exception ex)
            {
                matrix220.ShowData($"Error：{ex.Message}", Color.Red);
            }
            FileStream F2 = new FileStream(configIniPath, FileMode.OpenOrCreate);
            StreamWriter writer2 = new StreamWriter(F2);
            try
            {
                for (int i = 0; i < IMGPath_configs.Length; i++)
                {
                    if (IMGPath_configs[i] == null)
                    {
                        break;
                    }
                    else if (i + 1 == IMGPath_configs.Length || IMGPath_configs[i + 1] == null)
                    {
                        writer2.Write(IMGPath_configs[i]);
                    }
                    else
                    {
                        writer2.WriteLine(IMGPath_configs[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData($"Error：{ex.Message}", Color.Red);
            }
            writer2.Close();
            F2.Close();
            #endregion
        }

        /// <summary>
        /// Polls the folder on a background thread until the window is closed. The folder path is
        /// read on each pass, so a path chosen later is watched at once. The list is rebuilt only
        /// when the file count or any name at the same index differs from the previous pass. A
        /// failed folder read backs off to 30 s; otherwise each pass sleeps 200 ms twice, so about
        /// 400 ms.
        /// </summary>
        private void Matrix_Image()
        {
            int SleepTime = 200;
            // listedBefore stays false until a pass finishes, so on the first pass the comparison
            // loop does nothing and unchanged keeps its starting false. A non-empty folder is
            // therefore listed at once, while an empty one is not.
            bool listedBefore = false, unchanged = false;
            string path = matrix220.IMAGE1_Path;
            DirectoryInfo dir = null;
            FileInfo[] oldfiles = null;
            FileInfo[] files = null;
            while (!IsDisposed)
            {
                try
                {
                    path = matrix220.IMAGE1_Path;
                    dir = new DirectoryInfo(path);
                    files = dir.GetFiles();
                    SleepTime = 200;
                }
                catch (Exception ex)
                {
                    matrix220.ShowData($"Error：{ex.Message}", Color.Red);
                    SleepTime = 30 * 1000;
                    Thread.Sleep(SleepTime);
                    continue;
                }
                Thread.Sleep(SleepTime);
                if (files.Length == 0)
                {
                    // An empty folder is a change only when the last pass listed files.
                    unchanged = oldfiles == null || oldfiles.Length == 0;
                }
                // Names are compared at the same index, in the order GetFiles returns them, so a
                // rename, an addition or a removal each counts as a change.
                for (int i = 0; i < files.Length; i++)
                {
                    if (listedBefore)
                    {
                        if (files.Length != oldfiles.Length)
                        {
                            unchanged = false;
                            break;
                        }
                        else
                        {
                            if (files[i].Name == oldfiles[i].Name)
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
                // unchanged stays true after the first pass unless a difference is found, so an
                // unchanged folder causes no UI work.
                if (!unchanged)
                {
                    // While the window is hidden, no list updates are made. The snapshot does not
                    // advance either, so changes made while hidden are shown once it is shown
                    // again.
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
                        foreach (FileInfo i in files)
                        {
                            // Inserting each name at index 0 reverses the listing: files a, b, c
                            // show as c, b, a, and index 0 (c) is selected below.
                            listBox_Matrix.Items.Insert(0, i.Name);
                        }
                    }));
                    if (listBox_Matrix.Items.Count == 0)
                    {
                        this.Invoke(new Action(() =>
                        {
                            // With no files left, -1 clears the selection.
                            listBox_Matrix.SelectedIndex = -1;
                        }));
                    }
                    else
                    {
                        this.Invoke(new Action(() =>
                        {
                            // Selecting the top entry raises SelectedIndexChanged on the UI
                            // thread, which loads that file's picture.
                            listBox_Matrix.SelectedIndex = 0;
                        }));
                    }
                }
                // The snapshot advances only on passes that are not skipped while the window is
                // hidden.
                listedBefore = true;
                oldfiles = files;
                Thread.Sleep(SleepTime);
            }
        }


        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Nothing is loaded while no item is selected, as when the list has been cleared or
            // emptied.
            if (listBox_Matrix.SelectedItem == null)
            {
                return;
            }
            string FileName = listBox_Matrix.SelectedItem.ToString();
            string PATH = matrix220.IMAGE1_Path + @"\" + FileName;
            Bitmap bitmap = null;
            string[] fields = FileName.Split('_');
            string SendResult = null;
            try
            {
                // The fifth '_'-separated field of the name decides the frame colour; for example,
                // a_b_c_d_000.bmp gives 000.bmp. A name with fewer than five fields is reported
                // here and leaves SendResult null. The colour step then throws inside the second
                // try, after the picture is already shown, so the error is reported and the frame
                // keeps its last colour.
                SendResult = fields[4];
            }
            catch (Exception ex)
            {
                matrix220.ShowData($"Error：{ex.Message}", Color.Red);
            }
            try
            {
                // Reading the whole file into memory first means no handle stays open on it while
                // the picture is shown.
                FileStream fs = File.OpenRead(PATH);
                int filelength = 0;
                filelength = (int)fs.Length;
                Byte[] image = new Byte[filelength];
                fs.Read(image, 0, filelength);
                fs.Close();
                // The image is decoded from the array that holds the whole file, so the file is
                // closed before a picture that fails to decode is reported.
                System.Drawing.Image result = System.Drawing.Image.FromStream(new MemoryStream(image));
                // Copying into a new Bitmap lets the display outlive the decoded image.
                bitmap = new Bitmap(result);
                result.Dispose();

                // The previous background image is disposed before it is replaced, so each new
                // selection frees the last bitmap.
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = bitmap;
                // The test ignores case: 000.BMP also gives red, while any other field, such as
                // 001.bmp, gives lime.
                if (SendResult.ToLower() == "000.bmp")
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
                matrix220.ShowData($"Error：{ex.Message}", Color.Red);
            }
        }
    }
}

/*
 * Runs a borderless window that watches the folder named by the main form's IMAGE10_Path, lists
 * the files in it and shows the selected one as an image. Load starts a thread that copies the
 * shared path into the text box and then starts a background polling loop. That loop compares each
 * folder snapshot with the last one it recorded and rebuilds the list only while the form is
 * visible. Selecting a list item loads the file and colours the frame from a field of its name.
 * The path buttons change the shared path in memory and rewrite its line in config.ini.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Timers;
using System.Threading;
using System.Data.OleDb;
using System.IO;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Media;
using System.Windows.Forms;

namespace Matrix220
{
    public partial class Debug_Matrix_10 : Form
    {
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);

        /// <summary>
        /// Sending WM_SYSCOMMAND with this command right after ReleaseCapture lets the window
        /// manager move the window, so the borderless form can be dragged with the mouse.
        /// </summary>
        private const uint WM_SYSCOMMAND = 0x0112;
        private const uint SC_DRAGMOVE = 0xF012;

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
        /// Kept equal to the form's visibility; the polling loop refreshes the list only while this
        /// is true.
        /// </summary>
        bool ShowSelect = false;

        /// <summary>
        /// Found by name among the open forms when this form is constructed; if no form named
        /// "Matrix220" is open, this is null and the first path read or error report throws
        /// NullReferenceException.
        /// </summary>
        Matrix220 matrix220 = System.Windows.Forms.Application.OpenForms["Matrix220"] as Matrix220;

        public Debug_Matrix_10()
        {
            InitializeComponent();
        }

        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            // Main_Thread does not run on the UI thread, so it must use Invoke to touch controls.
            System.Threading.Thread thread4 = new System.Threading.Thread(Main_Thread);
            thread4.Start();
        }

        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void Main_Thread()
        {
            ShowSelect = true;
            //Cross-Thread Safe
            this.Invoke(new Action(() =>
            {
                this.TB_IMGPath.Text = matrix220.IMAGE10_Path;
            }));
            //Cross-Thread Safe
            Thread thread_1 = new Thread(Matrix_Image) { IsBackground = true };
            thread_1.Start();
        }


        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                this.WindowState = FormWindowState.Minimized;
            }));
        }

        private void Btn_Close_Click(object sender, EventArgs e)
        {
            // Closing only hides the form, so the polling loop, which runs until IsDisposed, keeps
            // going; ShowSelect false stops it from rebuilding the list meanwhile.
            ShowSelect = false;
            this.Hide();
        }

        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            // Also covers Show and Hide calls made from other code.
            ShowSelect = Visible;
        }

        /// <summary>
        /// The chosen folder takes effect at once for the polling loop and image loading, because
        /// both read the shared path; it is written to config.ini only by the save button.
        /// </summary>
        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string rootpath = matrix220.IMAGE10_Path;
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                rootpath = dialog.SelectedPath;
            }
            // If the dialog is cancelled, rootpath keeps the shared path, so the text box and the
            // shared path stay as they were.
            this.TB_IMGPath.Text = rootpath;
            matrix220.IMAGE10_Path = this.TB_IMGPath.Text;
        }

        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            // Reads up to 64 lines of config.ini and replaces any line whose key before the first
            // '=' is IMAGE10_path. For example, "IMAGE10_path=D:\old" becomes "IMAGE10_path=" plus
            // the current shared path. If no such line exists, nothing is added.
            string[] ini_lines = new string[64];
            //读取界面文本
            string IMGPath = matrix220.IMAGE10_Path;
            string iniPath = System.Windows.Forms.Application.StartupPath + @"\config.ini";
            //从文件中读取信息
            StreamReader sr = new StreamReader(iniPath);
            try
            {
                //将配置文件信息读取出来保存到数组中
                for (int a = 0; a < 64; a++)
                {
                    ini_lines[a] = sr.ReadLine();
                    // A null line marks end of file; the slots after it stay null, and the write
                    // loop treats the first null as the end.
                    if (ini_lines[a] == null)
                    {
                        break;
                    }
                    if (ini_lines[a].Split('=')[0] == "IMAGE10_path")
                    {
                        ini_lines[a] = "IMAGE10_path" + "=" + IMGPath;
                    }
                }
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }
            sr.Close();
            //把旧的配置文件删除
            try
            {
                File.Delete(iniPath);
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }

            FileStream fs = new FileStream(iniPath, FileMode.OpenOrCreate);

            StreamWriter sw = new StreamWriter(fs);

            try
            {
                //把数组里的数据写入配置文件
                for (int a = 0; a < 64; a++)
                {
                    if (ini_lines[a] == null)
                    {
                        break;
                    }
                    // The last line is written without a line break. With three lines, a=2 sees
                    // ini_lines[3] null and calls Write. The a+1==64 test keeps the lookahead
                    // inside the array.
                    if (a + 1 == ini_lines.Length || ini_lines[a + 1] == null)
                    {
                        sw.Write(ini_lines[a]);
                    }
                    else
                    {
                        sw.WriteLine(ini_lines[a]);
                    }
                }
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }
            sw.Close();
            fs.Close();
        }

        private void Matrix_Image()
        {
            // 200 ms between passes normally; after a failed folder read, such as a missing
            // folder, it waits 30 s and tries again.
            int sleepTime = 200;
            bool first_in = false;
            bool unchanged = false;
            // The path is read on each pass, so a folder chosen later is watched at once. The
            // loop ends when the window is closed.
            string IMAGE10_Path = matrix220.IMAGE10_Path;
            DirectoryInfo folder = null;
            FileInfo[] files = null;
            FileInfo[] file_ago = null;
            while (!IsDisposed)
            {
                try
                {
                    IMAGE10_Path = matrix220.IMAGE10_Path;
                    folder = new DirectoryInfo(IMAGE10_Path);
                    //获取指定路径下面的所有文件
                    files = folder.GetFiles();
                    sleepTime = 200;
                }
                catch (Exception ee)
                {
                    matrix220.ShowData("Error：" + ee.Message, Color.Red);
                    sleepTime = 1000 * 30;
                    Thread.Sleep(sleepTime);
                    continue;
                }
                Thread.Sleep(sleepTime);
                // With an empty folder the comparison loop below does nothing, so this line alone
                // decides whether the list is rebuilt.
                if (files.Length == 0)
                {
                    // Empty is a change only when the last snapshot held files.
                    unchanged = file_ago == null || file_ago.Length == 0;
                }
                // Only runs after a snapshot has been recorded. On the first pass unchanged stays
                // false, so a non-empty folder is always listed. Later passes compare names
                // position by position, and a count difference or the first mismatch means
                // changed: old [a,b] against new [a,b,c] rebuilds the list.
                for (int n = 0; n < files.Length; n++)
                {
                    if (first_in == true)
                    {
                        if (files.Length != file_ago.Length)
                        {
                            unchanged = false;
                            break;
                        }
                        if (files[n].Name == file_ago[n].Name)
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
                    // Skips the pass without recording the snapshot, so a change made while hidden
                    // still differs from file_ago and is listed once the form is shown again.
                    if (ShowSelect == false)
                    {
                        Thread.Sleep(sleepTime);
                        continue;
                    }
                    //Cross-Thread Safe
                    this.Invoke(new Action(() =>
                    {
                        this.listBox_Matrix.Items.Clear();
                    }));
                    //Cross-Thread Safe
                    this.Invoke(new Action(() =>
                    {

                        // Inserting each name at index 0 reverses GetFiles order: files a, b, c
                        // are listed as c, b, a.
                        foreach (FileInfo img in files)
                        {
                            this.listBox_Matrix.Items.Insert(0, img.Name);
                        }
                    }));
                    //Cross-Thread Safe
                    if (listBox_Matrix.Items.Count == 0)
                    {
                        this.Invoke(new Action(() =>
                        {
                            listBox_Matrix.SelectedIndex = -1;
                        }));
                    }
                    else
                    {
                        this.Invoke(new Action(() =>
                        {
                            listBox_Matrix.SelectedIndex = 0;
                        }));
                    }
                }
                // Recorded only after a pass that was not skipped.
                first_in = true;
                file_ago = files;
                Thread.Sleep(sleepTime);
            }
        }

        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.listBox_Matrix.SelectedItem == null)
            {
                return;
            }
            // The full path is built from the current shared path, so a path change between
            // listing and selecting looks for the file in the new folder.
            string name = this.listBox_Matrix.SelectedItem.ToString();
            string filename = matrix220.IMAGE10_Path + @"\" + name;
            Bitmap origImage = null;
            // The fifth '_'-separated field decides the frame colour: "a_b_c_d_000.bmp" gives red,
            // and any other fifth field gives lime. With fewer than five fields the error is
            // reported and code stays null. The image is then still shown, but code.ToLower()
            // throws, so the colour is left unchanged and a second error is reported.
            string[] fields = name.Split('_');
            string code = null;
            try
            {
                code = fields[4];
            }
            catch (Exception ee)
            {
                matrix220.ShowData("Error：" + ee.Message, Color.Red);
            }
            try
            {
                // The whole file is read into memory and its handle closed before decoding, so the
                // file is not held open while it is displayed.
                FileStream fs = File.OpenRead(filename);
                int filelength = 0;
                filelength = (int)fs.Length; //获得文件长度 
                Byte[] image = new Byte[filelength]; //建立一个字节数组 
                fs.Read(image, 0, filelength); //按字节流读取 
                fs.Close();
                // Wrap the decoded image in a new Bitmap. GDI+ needs the source stream to stay
                // open for an Image made from it, and the copy lets the decoded image be released
                // on the line below.
                System.Drawing.Image result = System.Drawing.Image.FromStream(new MemoryStream(image));
                origImage = new Bitmap(result);
                result.Dispose();
                // The previous image is disposed before it is replaced, so each selection does not
                // leave a GDI+ bitmap behind.
                this.pictureBox_Matrix.BackgroundImage?.Dispose();
                this.pictureBox_Matrix.BackgroundImage = origImage;
                if (code.ToLower() == "000.bmp")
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

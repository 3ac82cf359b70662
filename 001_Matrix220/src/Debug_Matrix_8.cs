/*
 * Shows image files from the folder held in the main form's IMAGE8_Path and lets the user pick and
 * save that folder. On load, a short-lived thread copies the path into the text box and starts
 * Matrix_Image as a background polling thread. That thread fills the list whenever the file names
 * change and selects the top entry. Selecting an entry fires the list's handler, which loads the
 * file into the picture box and colours the frame by the file name. The ShowSelect flag is written
 * on the UI thread and read by the polling thread, which pauses list updates while it is false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Drawing.Imaging;

namespace Matrix220
{
    public partial class Debug_Matrix_8 : Form
    {
        /// <summary>
        /// Found by form name when this form is constructed; every member below dereferences it
        /// without a null check, so the main form must already be open.
        /// </summary>
        Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);
        //移动窗口
        const uint WM_SYSCOMMAND = 0x0112;
        const uint SC_DRAGMOVE = 0xF012;

        /// <summary>
        /// The form has no border or title bar, so this is how it gets dragged: mouse capture is
        /// released first, then the system move command lets Windows track the mouse.
        /// </summary>
        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        /// <summary>
        /// The picture box covers most of the window, so it starts the same drag as the form
        /// background.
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
        public Debug_Matrix_8()
        {
            
            InitializeComponent();
        }

        /// <summary>
        /// Load guarantees the window handle exists, which the Invoke inside Main_Thread needs.
        /// </summary>
        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            Thread t = new Thread(new ThreadStart(Main_Thread));
            t.Start();
        }

        /// <summary>
        /// Starts false and is set true by Main_Thread.
        /// </summary>
        bool ShowSelect;
        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {
            
        }


        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Invoke blocks until the UI thread has set the text. The polling thread is marked
        /// background so it cannot keep the process alive.
        /// </summary>
        private void Main_Thread()         
        {
            ShowSelect = true;
            this.Invoke(new Action(() =>
                {
                    TB_IMGPath.Text = matrix220.IMAGE8_Path;
                }));
            Thread t = new Thread(new ThreadStart(Matrix_Image)) { IsBackground = true };
            t.Start();
        }

        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            this.Invoke(new Action(() =>
                {
                    this.WindowState = FormWindowState.Minimized;
                }));
        }

        /// <summary>
        /// The form is hidden rather than closed, so it is not disposed and the polling loop keeps
        /// running.
        /// </summary>
        private void Btn_Close_Click(object sender, EventArgs e)
        {
            ShowSelect = false;
            this.Hide();
        }
        /// <summary>
        /// Keeps ShowSelect in step with any Show or Hide call, not only the close button.
        /// </summary>
        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            ShowSelect = Visible;
        }

        /// <summary>
        /// The shared path changes at once, so polling switches folders on its next pass, but
        /// config.ini is only updated by the save button.
        /// </summary>
        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string sPath = matrix220.IMAGE8_Path;
            FolderBrowserDialog fb = new FolderBrowserDialog();
            // A cancelled dialog leaves sPath on the shared path, so nothing changes.
            if (fb.ShowDialog() == DialogResult.OK)
                sPath = fb.SelectedPath;
            TB_IMGPath.Text = sPath;
            matrix220.IMAGE8_Path = TB_IMGPath.Text;
        }

        /// <summary>
        /// Rewrites config.ini, replacing the line whose key before the first '=' is exactly
        /// "IMAGE8_path", e.g. "IMAGE8_path=C:\old" becomes "IMAGE8_path=D:\img". The value comes
        /// from the shared path, not the text box. If no such line exists, nothing is added.
        /// </summary>
        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            // Caps the file at 64 lines; any lines after the 64th are not written back.
            string[] inittext = new string[64];

            string IMGPath = matrix220.IMAGE8_Path;

            string path = Application.StartupPath + "\\config.ini";
            StreamReader objReader1 = new StreamReader(path);

            try
            {
                for (int i1 = 0; i1 < 64; i1++)
                {
                    inittext[i1] = objReader1.ReadLine();
                    if (inittext[i1] == null)
                    {
                        break;
                    }
                    // A line without '=' yields the whole line, so it never matches.
                    if (inittext[i1].Split('=')[0] == "IMAGE8_path")
                    {
                        inittext[i1] = "IMAGE8_path" + "=" + IMGPath;
                    }
                }

            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            objReader1.Close();


            try
            {
                // Deleting first makes the recreated file start empty; OpenOrCreate on the old
                // file would leave trailing bytes when the new text is shorter.
                File.Delete(path);
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }

            FileStream fsWriter = new FileStream(path, FileMode.OpenOrCreate);
            StreamWriter objWriter = new StreamWriter(fsWriter);

            try
            {
                for (int i2 = 0; i2 < 64; i2++)
                {
                    if (inittext[i2] == null)
                    {
                        break;
                    }
                    // The last line is written without a newline to keep the file's original
                    // ending. With 64 lines or more, the last kept line is the array's last.
                    if (i2 + 1 == inittext.Length || inittext[i2 + 1] == null)
                    {
                        objWriter.Write(inittext[i2]);
                    }
                    else
                    {
                        objWriter.WriteLine(inittext[i2]);
                    }

                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }


            // Closing the writer flushes the buffered text to the file.
            objWriter.Close();
            fsWriter.Close();
        }


        /// <summary>
        /// Background polling loop: runs on its own thread until the window is closed, rescans
        /// the folder and refreshes the list only when the file set changed. Example: 3 files then
        /// 4 files, and the count differs, so the list is rebuilt.
        /// </summary>
        private void Matrix_Image()
        {
            // A successful pass sleeps twice, here and at the loop label, so about 400 ms per
            // pass.
            int WaitTime = 200;                              //等待刷新数据的时间，默认200ms
            // False until the first pass ends, so the first pass never compares against filesTemp.
            bool FirstFiles = false;                         //第一次找到文件
            // Carries over between passes.
            bool unchanged = false;                          //文件未变化

            // The path is read again on each pass, so a folder picked later is watched at once.
            string PathTemp = matrix220.IMAGE8_Path;         //读取图片保存路径          
            DirectoryInfo theFolder = null;                  //实例化一个 DirectoryInfo
            FileInfo[] files = null;
            FileInfo[] filesTemp = null;
            // Hiding does not end the loop; only disposal of the form does.
            while (!IsDisposed)
            {
                #region 确定文件名
                try
                {
                    PathTemp = matrix220.IMAGE8_Path;
                    theFolder = new DirectoryInfo(PathTemp);
                    files = theFolder.GetFiles();
                    //遍历文件夹
                    WaitTime = 200;
                }
                catch (Exception ex)
                {
                    // A missing folder lands here, e.g., then the next try waits 30 s. filesTemp
                    // keeps the last good snapshot.
                    matrix220.ShowData("Error：" + ex.Message, Color.Red);
                    WaitTime = 30000;
                    goto loop;
                }
                #endregion
                Thread.Sleep(WaitTime);
                // An empty folder marks "no change" unless the last scan found files, so the list
                // is cleared when the last file disappears.
                if (files.Length == 0)
                {
                    unchanged = filesTemp == null || filesTemp.Length == 0;
                }
                // Compares names position by position. Example: previous [a, b], now [a, c]: at
                // index 1 the names differ, so the list is rebuilt. A file rewritten under the
                // same name is not seen as a change.
                for (int i1 = 0; i1 < files.Length; i1++)
                {
                    // On the first pass filesTemp is null, unchanged stays false, and the list is
                    // always filled.
                    if (FirstFiles)
                    {
                        if (files.Length != filesTemp.Length)
                        {
                            unchanged = false;
                            break;
                        }
                        if (files[i1].Name == filesTemp[i1].Name)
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
                if (!unchanged)
                {
                    // A hidden window skips list updates and the snapshot below, so the change is
                    // shown once the window is shown again.
                    if (ShowSelect == false)
                    {
                        goto loop;
                    }
                    // Each Invoke blocks this thread until the UI thread has run it.
                    this.Invoke(new Action(() =>
                    {
                        listBox_Matrix.Items.Clear();
                    }));
                    this.Invoke(new Action(() =>
                    {
                        foreach (FileInfo FName in files)
                        {
                            // Inserting at index 0 reverses the order GetFiles returned, e.g. [a,
                            // b, c] shows as c, b, a.
                            listBox_Matrix.Items.Insert(0, FName.Name);
                        }
                    }));
                    if (listBox_Matrix.Items.Count == 0)
                    {
                        this.Invoke(new Action(() =>
                        {
                            listBox_Matrix.SelectedIndex = -1;
                        }));
                    }
                    else
                    {
                        // Setting index 0 raises SelectedIndexChanged, which loads that file into
                        // the picture box.
                        this.Invoke(new Action(() =>
                        {
                            listBox_Matrix.SelectedIndex = 0;
                        }));
                    }
                }
                // Reached only on a visible or unchanged pass; hidden passes jump past it.
                FirstFiles = true;
                filesTemp = files;
            loop:
                Thread.Sleep(WaitTime);
            }
        }

        /// <summary>
        /// Builds the full path from the shared folder and the selected name, then loads it into
        /// the picture box.
        /// </summary>
        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
            {
                return;
            }
            string FNameTemp = listBox_Matrix.SelectedItem.ToString();
            string sFilePath = matrix220.IMAGE8_Path + "\\" + FNameTemp;

            Bitmap bmp = null;


            string[] fname = FNameTemp.Split('_');
            string imgOK = null;
            try
            {
                // The fifth '_'-separated part, e.g. "a_b_c_d_000.bmp" gives "000.bmp". With fewer
                // parts the error is reported and imgOK stays null.
                imgOK = fname[4];
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            try
            {
                FileStream fs = File.OpenRead(sFilePath); //OpenRead
                int filelength = 0;
                filelength = (int)fs.Length; //获得文件长度 
                Byte[] image = new Byte[filelength]; //建立一个字节数组 
                // The whole file is read into the array first, and FromStream decodes the array
                // once the file is closed.
                fs.Read(image, 0, filelength); //按字节流读取
                fs.Close();
                // The Bitmap copy lets result be disposed right away.
                System.Drawing.Image result = System.Drawing.Image.FromStream(new MemoryStream(image));
                bmp = new Bitmap(result);
                result.Dispose();
                // The old image is disposed before it is replaced.
                this.pictureBox_Matrix.BackgroundImage?.Dispose();
                this.pictureBox_Matrix.BackgroundImage = bmp;
                // A null imgOK throws here after the image is already shown; the catch reports it
                // and the frame colour stays as before.
                if (imgOK.ToLower() == "000.bmp")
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
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
        }



    }
}

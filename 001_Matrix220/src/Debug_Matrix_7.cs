/*
 * Lists the image files in a folder and shows them one at a time, and lets the user pick that
 * folder and write it to config.ini. On load, a worker thread copies the main window's IMAGE7_Path
 * into the text box and starts a background poller, Matrix_Image, which rebuilds the list box
 * whenever the folder listing changes. Selecting a list entry loads that file into the picture box
 * and colours the frame by its name. The path lives on the main form and is read by the picker,
 * the save button, the poller and the viewer, so a new folder takes effect on the next poll.
 * ShowSelect, written on the UI thread, stops list rebuilds while the form is hidden.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Matrix220
{

    public partial class Debug_Matrix_7 : Form
    {
        /// <remarks>
        /// 窗体拖拽程序开始
        /// </remarks>
        #region 窗体拖拽程序开始

        private const uint WM_SYSCOMMAND = 0x112;
        private const uint SC_DRAGMOVE = 0xF012;

        /// <summary>
        /// The form has no border, so it is dragged by releasing the mouse capture and sending
        /// WM_SYSCOMMAND with the drag-move value, as the handlers below do.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);
        #endregion

        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        /// <summary>
        /// Mouse-down on the picture drags the window the same way as mouse-down on the form.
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
        /// This initializer runs before the constructor body and finds the main form by name among
        /// the open forms; every later access to the path or to ShowData goes through this
        /// reference.
        /// </summary>
        Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;                     //向主窗口获取需要显示的数据
        public Debug_Matrix_7()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns at once; the path copy and the start of the poller run on their own thread.
        /// </summary>
        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            Thread Main_Thread_TD = new Thread(Main_Thread);
            Main_Thread_TD.Start();
        }

        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        /// <summary>
        /// Read by the poller thread and written by the close button and VisibleChanged on the UI
        /// thread.
        /// </summary>
        bool ShowSelect;
        private void Main_Thread()
        {
            // The picture loop only updates the list while this is true; Btn_Close sets it false
            // and hides the form, but the threads keep running until the form is shown again.
            ShowSelect = true;
            // The text box belongs to the UI thread, so the worker marshals the write through
            // Invoke and waits for it to finish.
            this.Invoke(new Action(() =>
            {
                TB_IMGPath.Text = matrix220.IMAGE7_Path;               //读取主窗口中的图片保存路径
            }));

            Thread Matrix_Image_TD = new Thread(Matrix_Image) { IsBackground = true };                      //再开启一个线程，用来显示图片控件中的图片
            Matrix_Image_TD.Start();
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
            ShowSelect = false;
            this.Hide();
        }

        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            // Showing the form again turns list updates back on, so a change seen while it was
            // hidden is drawn then.
            ShowSelect = Visible;
        }

        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            // Starts from the current path so that a cancelled dialog leaves the setting as it
            // was.
            string input_text = matrix220.IMAGE7_Path;
            FolderBrowserDialog FolderBrowserDialog_input = new FolderBrowserDialog();
            if (FolderBrowserDialog_input.ShowDialog() == DialogResult.OK)
            {
                input_text = FolderBrowserDialog_input.SelectedPath;
            }
            // If the dialog is cancelled, input_text keeps the current path, so the text box and
            // the main window keep it too.
            TB_IMGPath.Text = input_text;                                                                               //显示获取到的路径

            matrix220.IMAGE7_Path = TB_IMGPath.Text;                                                          //将IMAGE1-Path的变量内容传到主窗口对应变量
        }

        /// <summary>
        /// Writes the current IMAGE7_Path to config.ini. It replaces the line whose key before the
        /// first '=' is IMAGE7_path. If no such line exists, none is added. Only the first 64 lines
        /// are read and written back.
        /// </summary>
        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            string[] text_IMGPath = new string[64];
            string IMGPath = matrix220.IMAGE7_Path;
            string IMGPath_Filepath = Application.StartupPath + @"\config.ini";

            StreamReader sr_IMG = new StreamReader(IMGPath_Filepath);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    text_IMGPath[i] = sr_IMG.ReadLine();
                    if (text_IMGPath[i] == null)                                                                                //读取到最后一行时，在下一行止，退出循环
                    {
                        break;
                    }
                    if (text_IMGPath[i].Split('=')[0] == "IMAGE7_path")
                    {
                        text_IMGPath[i] = "IMAGE7_path=" + IMGPath;
                    }
                }
            }
            catch (Exception eR)
            {
                matrix220.ShowData("Error：" + eR.Message, Color.Red);
            }
            sr_IMG.Close();

            try
            {
                // The file is deleted and recreated rather than edited in place. The reader must
                // be closed first, which the line above does.
                File.Delete(IMGPath_Filepath);
            }
            catch (Exception eD)
            {
                matrix220.ShowData("Error：" + eD.Message, Color.Red);
            }

            FileStream fs_IMG = new FileStream(IMGPath_Filepath, FileMode.OpenOrCreate);
            StreamWriter swIMG = new StreamWriter(fs_IMG);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    if (text_IMGPath[i] == null)
                    {
                        break;
                    }
                    // The last stored line is written without a newline, so a file that had no
                    // trailing newline keeps that form; e.g. three lines give two WriteLine calls
                    // and one Write.
                    if (i + 1 == text_IMGPath.Length || text_IMGPath[i + 1] == null)
                    {
                        swIMG.Write(text_IMGPath[i]);                                                               //写入最后一行，无换行
                    }
                    else
                    {
                        swIMG.WriteLine(text_IMGPath[i]);                                                           //写入一行，并换行            
                    }
                }
            }
            catch (Exception eW)
            {
                matrix220.ShowData("Error：" + eW.Message, Color.Red);
            }
            swIMG.Close();
            fs_IMG.Close();
        }

        /// <summary>
        /// Polls the image folder every 200 ms until the form is closed and rebuilds the list when
        /// the file count or any name differs from the previous pass. The folder path is read on
        /// each pass, so a later change of IMAGE7_Path is watched at once.
        /// </summary>
        private void Matrix_Image()
        {
            int threadDelay = 200;
            bool DetermineExist = false;
            bool DetermineSame = false;
            string AllImage_Path = matrix220.IMAGE7_Path;
            DirectoryInfo TheFolder = null;
            FileInfo[] thefileInfo = null;
            FileInfo[] thefileInfo_last = null;
            // Ends only when the form is disposed. Hiding the form does not stop it.
            while (!IsDisposed)
            {
                try
                {
                    AllImage_Path = matrix220.IMAGE7_Path;
                    TheFolder = new DirectoryInfo(AllImage_Path);              //图片保存路径
                    thefileInfo = TheFolder.GetFiles();
                    threadDelay = 200;
                }
                catch (Exception e)
                {
                    // If the folder is missing or unreadable, the error is reported and the next
                    // try comes 30 s later; the last listing is kept for comparison.
                    matrix220.ShowData("Error：" + e.Message, Color.Red);
                    threadDelay = 30000;
                    Thread.Sleep(threadDelay);
                    continue;
                }
                Thread.Sleep(threadDelay);

                // An empty folder counts as unchanged, unless the last pass listed files.
                if (thefileInfo.Length == 0)
                {
                    // E.g. an empty folder after a pass that listed files gives false, so the list
                    // is cleared and the selection set to -1.
                    DetermineSame = thefileInfo_last == null || thefileInfo_last.Length == 0;
                }
                for (int i = 0; i < thefileInfo.Length; i++)                    //如果在文件夹中读取到图片，刷新一次图片路径显示
                {
                    // On the first pass there is no earlier listing, and DetermineSame is still
                    // false from its start value, so the list is always built once.
                    if (DetermineExist)                                         //先判断是不是第一次运行，如果不是才进行循环读取判断，防止第一次运行createline读取不到上一次image_last的值导致读取异常
                    {
                        // Names are compared position by position. If the last pass had a, b, c
                        // and this one has a, b, c, d, the count differs and the list is rebuilt.
                        // If both hold the same names in a different order, that also counts as a
                        // change.
                        if (thefileInfo.Length != thefileInfo_last.Length)       //用长度判断是否有新图片产生
                        {
                            DetermineSame = false;
                            break;                                              //只要出现名字不同，则表明有新图片生成，直接退出循环
                        }
                        //最后检查每一个图片控件中的图片是否有刷新，如果刷新则显示图片名
                        if (thefileInfo[i].Name == thefileInfo_last[i].Name)        //如果每一个都相同则退出，表示没有 新生成图片 大于 当前控件数量
                        {
                            DetermineSame = true;
                        }
                        else
                        {
                            DetermineSame = false;
                            break;
                        }
                    }
                }
                if (DetermineSame == false)
                {
                    // thefileInfo_last is not updated on this path, so the change stays pending
                    // until ShowSelect is true again.
                    if (ShowSelect == false)
                    {
                        Thread.Sleep(threadDelay);
                        continue;
                    }

                    //将图片名字写入到listBox1控件中
                    this.Invoke(new Action(() =>                            //删除所有内容
                    {
                        listBox_Matrix.Items.Clear();
                    }));

                    this.Invoke(new Action(() =>                            //重新再写入图片名
                    {
                        foreach (FileInfo FileInfo in thefileInfo)
                        {
                            // Inserting at index 0 reverses the order that GetFiles returns; files
                            // a, b, c appear as c, b, a.
                            listBox_Matrix.Items.Insert(0, FileInfo.Name);
                        }
                    }));

                    // Reads the item count from the poller thread, after the Invoke calls above
                    // have finished.
                    if (listBox_Matrix.Items.Count == 0)                            //防止报错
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
                            // Selecting index 0 raises SelectedIndexChanged, which loads the top
                            // file into the picture box.
                            listBox_Matrix.SelectedIndex = 0;                           //防止还未创建保存路径，所以在这里才去修正一次，确保返回读图
                        }));
                    }
                }

                DetermineExist = true;
                // Saved only after a pass that was compared and, if needed, drawn; the next pass
                // compares against it.
                thefileInfo_last = thefileInfo;

                Thread.Sleep(threadDelay);
            }
        }

        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
            {
                return;
            }
            String image_name = listBox_Matrix.SelectedItem.ToString();
            // The file path is built from the path as it is now, not the path the list was built
            // from.
            string image_path = matrix220.IMAGE7_Path + @"\" + image_name;
            Bitmap Image_bitmap = null;

            string[] image_serial = image_name.Split('_');                               //用"_“分割图片名称中的唯一数量，只留自己的线号
            string image_number = null;
            try
            {
                // The fifth '_'-separated part of the name; for a name with fewer parts the error
                // is reported and image_number stays null.
                image_number = image_serial[4];                                             //取出唯一数量
            }
            catch (Exception eN)
            {
                matrix220.ShowData("Error：" + eN.Message, Color.Red);
            }
            try
            {
                // The bytes are read and the file closed before decoding, and the image is copied
                // into a new Bitmap, so the picture box holds no open handle on the file.
                FileStream image_file = File.OpenRead(image_path);
                int image_length = 0;
                image_length = (int)image_file.Length;
                byte[] image_bytes = new byte[image_length];
                image_file.Read(image_bytes, 0, image_length);
                image_file.Close();
                Image img = Image.FromStream(new MemoryStream(image_bytes));

                Image_bitmap = new Bitmap(img);
                img.Dispose();
                // The old background image is disposed before it is replaced, so repeated
                // selections do not pile up undisposed bitmaps.
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = Image_bitmap;

                // Compared without regard to case; e.g. a name whose fifth part is "000.BMP" gives
                // a red frame, and any other fifth part gives lime. The picture is assigned before
                // this check, so a failure here still leaves the new image shown.
                if (image_number.ToLower() == "000.bmp")
                {
                    groupBox_Matrix.BackColor = Color.Red;
                }
                else
                {
                    groupBox_Matrix.BackColor = Color.Lime;
                }

            }
            catch (Exception eX)
            {
                matrix220.ShowData("Error：" + eX.Message, Color.Red);
            }
        }
    }
}

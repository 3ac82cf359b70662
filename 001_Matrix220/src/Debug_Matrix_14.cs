/*
 * Shows the images in one watched folder in a borderless window. Load starts Main_Thread, which
 * copies the main form's IMAGE14_Path into the text box and starts a background poller. The poller
 * rebuilds the list when the folder's file names change, and picking a list entry loads that image
 * and colours its frame from part of the file name. ShowSelect follows the window's visibility, so
 * the poller skips list updates while the window is hidden. The folder can be picked with a dialog
 * and saved by rewriting its key in config.ini beside the executable.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace Matrix220
{
    public partial class Debug_Matrix_14 : Form
    {
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);

        bool ShowSelect;

        /// <summary>
        /// Sending WM_SYSCOMMAND with SC_DRAGMOVE after ReleaseCapture lets Windows move the form
        /// with the mouse. The designer gives the form no border or title bar, so this drag is how
        /// it is moved.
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
        /// This is looked up once, when the form is built, so the form named "Matrix220" must
        /// already be open. It supplies the shared IMAGE14_Path and the ShowData message output
        /// used throughout.
        /// </summary>
        Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;

        public Debug_Matrix_14()
        {
            InitializeComponent();
        }

        //=============================
        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            // Main_Thread uses Invoke to reach the text box, because it runs off the UI thread.
            Thread TD_Main_Thread = new Thread(Main_Thread);
            TD_Main_Thread.Start();
        }

        //=============================
        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {
            
        }

        //=============================
        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {
            
        }

        //=============================
        private void Main_Thread()
        {
            // The poller reads this flag from its own thread. VisibleChanged and the close button
            // change it later.
            ShowSelect = true;

            this.Invoke((Action)(() =>
            {
                TB_IMGPath.Text = matrix220.IMAGE14_Path;
            }));

            // As a background thread, the poller does not keep the process alive. Its loop ends
            // only once the form is disposed.
            Thread TD_Matrix_Image = new Thread(Matrix_Image) { IsBackground = true };
            TD_Matrix_Image.Start();
        }

        //=============================
        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            this.Invoke((Action)(() =>
            {
                this.WindowState = FormWindowState.Minimized;
            }));
        }

        //=============================
        private void Btn_Close_Click(object sender, EventArgs e)
        {
            // The form is hidden, not closed, so the poller keeps running and the form can be
            // shown again with its state intact.
            ShowSelect = false;
            this.Hide();
        }

        //=============================
        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            ShowSelect = Visible;
        }

        //=============================
        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            // If the dialog is cancelled, the current path is kept. The shared path changes at
            // once, so the poller watches the new folder on its next pass, but config.ini changes
            // only through the save button.
            string vResult = matrix220.IMAGE14_Path;
            FolderBrowserDialog folder = new FolderBrowserDialog();

            if(folder.ShowDialog() == DialogResult.OK)
            {
                vResult = folder.SelectedPath;
            }

            TB_IMGPath.Text = vResult;
            matrix220.IMAGE14_Path = TB_IMGPath.Text;
        }

        //=============================
        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            int ii;
            string[] ini_reader = new string[64];
            string ini_store;
            string system_path;

            ini_store = matrix220.IMAGE14_Path;
            system_path = Application.StartupPath + "\\config.ini";

            // The whole file is read into memory, and matching lines are replaced, before the file
            // is deleted and written anew. At most 64 lines are read or written back.
            StreamReader ini_file_reader = new StreamReader(system_path);

            try
            {
                for (ii = 0; ii < 64; ii++)
                {
                    ini_reader[ii] = ini_file_reader.ReadLine();

                    if (ini_reader[ii] == null)
                    {
                        break;
                    }

                    string[] words = ini_reader[ii].Split('=');

                    // The key is the text before the first '='. For example, with the path D:\img,
                    // "IMAGE14_path=C:\old" becomes "IMAGE14_path=D:\img". If no line has this
                    // key, nothing is added.
                    if (words[0] == "IMAGE14_path")
                    {
                        ini_reader[ii] = "IMAGE14_path" + "=" + ini_store;
                    }
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }

            ini_file_reader.Close(); //关闭原来的文本文件

            try
            {
                File.Delete(system_path);
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }

            FileStream ini_File_stream = new FileStream(system_path, FileMode.OpenOrCreate);
            StreamWriter ini_File_writer = new StreamWriter(ini_File_stream);

            try
            {
                for (ii = 0; ii < 64; ii++)
                {
                    if (ini_reader[ii] == null)
                    {
                        break;
                    }

                    // The first test keeps the 64th entry from indexing past the array. The last
                    // line is written without a newline, so the file ends without one.
                    if (ii + 1 == ini_reader.Length || ini_reader[ii + 1] == null)
                    {
                        ini_File_writer.Write(ini_reader[ii]);
                    }
                    else
                    {
                        ini_File_writer.WriteLine(ini_reader[ii]);
                    }
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            ini_File_writer.Close();
            ini_File_stream.Close();
        }

        //=============================
        private void Matrix_Image()
        {
            int SleepTime = 200;
            bool FirstLoad = false;
            bool unchanged = false;

            // The folder is read on each pass, so picking a new folder later changes what this
            // loop watches at once. The loop ends when the window is closed.
            string IMAGE_Path = matrix220.IMAGE14_Path;

            // files_cp holds the previous pass's listing, and it is compared with the current one
            // by count and then by name at each index.
            DirectoryInfo TheFolder = null;
            FileInfo[] files = null;

            FileInfo[] files_cp = null;

            while (!IsDisposed)
            {
                //监控IMG路径

                try
                {
                    IMAGE_Path = matrix220.IMAGE14_Path;
                    TheFolder = new DirectoryInfo(IMAGE_Path);
                    files = TheFolder.GetFiles();
                    SleepTime = 200;
                }
                catch (Exception ex)
                {
                    matrix220.ShowData("Error：" + ex.Message, Color.Red);
                    // When the folder cannot be listed, the poller reports the error and waits
                    // 30000 ms before it tries again.
                    SleepTime = 30000;
                    Thread.Sleep(SleepTime);
                    continue;
                }


                // Each normal pass sleeps twice, 200 ms here and 200 ms at the end, so the folder
                // is checked about every 400 ms.
                Thread.Sleep(SleepTime);

                // An empty folder counts as unchanged, so the list is not rebuilt for it, unless
                // the previous pass listed files.
                if (files.Length == 0)
                {
                    unchanged = files_cp == null || files_cp.Length == 0; //证明:追踪的文件夹内是空的
                }

                for (int ii = 0; ii < files.Length; ii++)
                {
                    //监控到追踪文件夹改动.(前提聚焦于非首次运行程序)
                    if (FirstLoad == true)
                    {
                        if (files.Length != files_cp.Length)
                        {
                            unchanged = false;
                            break;
                        }
                        else
                        {
                            if (files[ii].Name == files_cp[ii].Name)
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

                if (unchanged == false)
                {
                    // While the form is hidden, the loop skips past the assignment to files_cp.
                    // The change stays pending and is shown once the window is visible again.
                    if (ShowSelect == false)
                    {
                        Thread.Sleep(SleepTime);
                        continue;
                    }

                    this.Invoke((Action)(() =>
                       {
                           listBox_Matrix.Items.Clear();
                       }));

                    this.Invoke((Action)(() =>
                    {
                        for (int ii = 0; ii < files.Length; ii++)
                        {
                            // Inserting each name at index 0 lists the files in reverse of
                            // GetFiles order.
                            listBox_Matrix.Items.Insert(0, files[ii].Name);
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
                            // Selecting the first entry raises SelectedIndexChanged, which loads
                            // the image of the last file that GetFiles returned.
                            listBox_Matrix.SelectedIndex = 0;
                        }));
                    }
                }

                FirstLoad = true;

                files_cp = files;


                Thread.Sleep(SleepTime);
            }
        }

        //=============================
        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
            {
                return;
            }

            string img_name = listBox_Matrix.SelectedItem.ToString();
            string img_path = matrix220.IMAGE14_Path + "\\" + img_name;
            Bitmap bitmap = null;

            // For a name such as a_b_c_d_000.bmp, part 4 is "000.bmp", and that part decides the
            // frame colour below.
            string[] array_name = img_name.Split('_');

            string mtx_value = null;

            try
            {
                mtx_value = array_name[4];
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }


            try
            {
                FileStream fs;

                // The file is read fully into memory and closed before it is decoded, so the file
                // is not held open while the image is shown.
                fs = File.OpenRead(img_path);
                int filebytelength = 0;
                filebytelength = (int)fs.Length;
                Byte[] image = new Byte[filebytelength];
                fs.Read(image, 0, filebytelength);
                fs.Close();
                System.Drawing.Image result = System.Drawing.Image.FromStream(new MemoryStream(image)); //读取图片到Image
                // Copying into a new Bitmap gives an image that does not depend on the decoded
                // image once it is released.
                bitmap = new Bitmap(result);
                result.Dispose();
                // The previous background image is disposed before it is replaced, so each
                // selection does not leave the old bitmap undisposed.
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = bitmap;


                // If the name had fewer than five parts, mtx_value is null and this call throws
                // after the image is already shown. The frame colour then stays as it was, and a
                // second error is reported.
                if (mtx_value.ToLower() == "000.bmp")
                {
                    groupBox_Matrix.BackColor = System.Drawing.Color.Red;
                }
                else
                {
                    groupBox_Matrix.BackColor = System.Drawing.Color.Lime;
                }

            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
        }
    }
}

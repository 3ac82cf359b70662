using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;


namespace Matrix220
{
    public partial class Debug_Matrix_6 : Form
    {
        private const uint WM_SYSCOMMAND = 0x0112;
        private const uint SC_DRAGMOVE = 0xf012;
        private bool ShowSelect;
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);
        /// <summary>
        /// ReleaseCapture followed by SC_DRAGMOVE lets the borderless form be dragged by its body
        /// or picture.
        /// </summary>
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
        /// <summary>
        /// This handler is not wired in the designer; the list uses
        /// listBox_Matrix_SelectedIndexChanged.
        /// </summary>
        private void listBox_Matrix1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReleaseCapture();
            SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        private Matrix220 matrix220 = (Application.OpenForms["Matrix220"] as Matrix220);

        public Debug_Matrix_6()
        {
            InitializeComponent();
        }
        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            Thread thread_Main = new Thread(Main_Thread);
            thread_Main.Start();
        }
        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }
        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }



        private void Main_Thread()
        {
            // Must be true before the poll thread starts, or the first listing is skipped.
            ShowSelect = true;
            this.Invoke(new Action(delegate ()
            {
                TB_IMGPath.Text = matrix220.IMAGE6_Path;
            }));

            Thread matrix_Image_Thread = new Thread(Matrix_Image) { IsBackground = true };
            matrix_Image_Thread.Start();
        }


        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            this.Invoke(new Action(delegate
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
            ShowSelect = Visible;
        }

        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string path = matrix220.IMAGE6_Path;
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                path = dialog.SelectedPath;
            }
            // Cancelling the dialog leaves the text box and IMAGE6_Path on the current path.
            TB_IMGPath.Text = path;
            matrix220.IMAGE6_Path = TB_IMGPath.Text;
        }
        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            // Only the first 64 lines of config.ini are kept; any later lines are lost when the
            // file is rewritten.
            string[] str = new string[64];
            string IMGPath = matrix220.IMAGE6_Path;
            string fileName = Application.StartupPath + "\\config.ini";
            StreamReader sr = new StreamReader(fileName);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    str[i] = sr.ReadLine();
                    if (str[i] == null)
                        break;
                    else
                    {
                        // Only a key written exactly as "IMAGE6_path" before the first '=' is
                        // replaced. If no such line exists, the path is not added.
                        if (str[i].Split(new Char[] { '=' })[0] == "IMAGE6_path")
                        {
                            str[i] = "IMAGE6_path="+ IMGPath;
                        }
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
                // The file is deleted and then recreated; if writing fails after this point the
                // settings file may be left empty.
                File.Delete(fileName);
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate);
            StreamWriter sw = new StreamWriter(fs);
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    if (str[i] == null)
                        break;
                    else
                    {
                        // The last line is written without a trailing newline. When the file has
                        // 64 lines or more, the last kept line is the last one of the array.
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
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            sw.Close();
            fs.Close();
        }




        /// <summary>
        /// Polls the image folder on its own thread until the window is closed. The folder path is
        /// read on each pass, so a path chosen later is picked up at once. On a listing error it
        /// waits 30000 ms before retrying; otherwise it waits 200 ms twice per pass.
        /// </summary>
        private void Matrix_Image()
        {
            int sleeptime = 200;
            bool listedBefore = false;
            bool unchanged = false;
            string IMAGE6_path = matrix220.IMAGE6_Path;
            DirectoryInfo dir = null;
            FileInfo[] files = null, files_temp = null;

            while (!IsDisposed)
            {
                try
                {
                    IMAGE6_path = matrix220.IMAGE6_Path;
                    dir = new DirectoryInfo(IMAGE6_path);
                    files = dir.GetFiles();
                    sleeptime = 200;
                }
                catch (Exception ex)
                {
                    matrix220.ShowData("Error：" + ex.Message, Color.Red);
                    sleeptime = 30000;
                    goto Exit_Sleep;
                }
                Thread.Sleep(sleeptime);
                // An empty folder counts as unchanged unless the last pass listed files, so the
                // list is cleared when all files are removed.
                if (files.Length == 0)
                    unchanged = files_temp == null || files_temp.Length == 0;

                // The list is rebuilt only when unchanged is false, i.e. the count or any name at
                // the same index differs from the previous pass. listedBefore stays false on the
                // first pass, so the first listing is always shown unless the folder is empty.
                for (int i = 0; i < files.Length; i++)
                {
                    if (listedBefore)
                    {
                        if (files.Length != files_temp.Length)
                        {
                            unchanged = false;
                            break;
                        }
                        else
                        {
                            if (files[i].Name == files_temp[i].Name)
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
                if (unchanged==false)
                {
                    // While the window is hidden by the close button the list is not refreshed,
                    // but files_temp is not updated either, so the change is still detected after
                    // the window is shown again.
                    if(ShowSelect == false)
                    {
                        goto Exit_Sleep;
                    }
                    this.Invoke(new Action(delegate
                    {
                        listBox_Matrix.Items.Clear();
                    }));
                    this.Invoke(new Action(delegate
                    {
                        foreach (FileInfo file in files)
                        {
                            // Inserting each file at index 0 reverses GetFiles order, so the last
                            // file returned ends up first in the list.
                            listBox_Matrix.Items.Insert(0, file.Name);
                        }

                    }));
                    // Reads Items.Count from this worker thread rather than through Invoke.
                    if(listBox_Matrix.Items.Count == 0)
                    {
                        this.Invoke(new Action(delegate
                        {
                            listBox_Matrix.SelectedIndex = -1;
                        }));
                    }
                    else
                    {
                        this.Invoke(new Action(delegate
                        {
                            listBox_Matrix.SelectedIndex = 0;
                        }));
                    }

                }
                listedBefore = true;
                files_temp = files;
                Exit_Sleep:
                Thread.Sleep(sleeptime);
            }
        }
        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
                return;
            string filename = listBox_Matrix.SelectedItem.ToString();
            string src_path = matrix220.IMAGE6_Path + "\\" + filename;
            Bitmap bmp_src = null;
            string result = null;
            // The fifth '_'-separated part of the file name, e.g. "a_b_c_d_000.bmp", decides the
            // colour: "000.bmp" marks the read red, anything else green. With fewer parts result
            // stays null and ToLower throws inside the next try, so no colour is set.
            string[] fields = filename.Split(new Char[] { '_' });
            try
            {
                result = fields[4];
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            try
            {
                FileStream src = File.OpenRead(src_path);
                int src_Len = 0;
                src_Len = (int)src.Length;
                byte[] src_b = new byte[src_Len];
                // This reads the whole file, and Image.FromStream decodes those bytes after the
                // file is closed.
                src.Read(src_b, 0, src_Len);
                src.Close();
                Image img = Image.FromStream(new MemoryStream(src_b));
                // Copying into a new Bitmap lets the decoded image be released while the picture
                // is still shown.
                bmp_src = new Bitmap(img);
                img.Dispose();
                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = bmp_src;
                if (result.ToLower() == "000.bmp")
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

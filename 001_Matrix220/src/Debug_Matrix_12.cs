using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Matrix220
{
    public partial class Debug_Matrix_12 : Form
    {
        //窗口拖动相关
        //声明API函数
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);
        //自定义常量
        const uint WM_SYSCOMMAND = 0x0112;
        const uint SC_DRAGMOVE = 0xF012;
        //窗口是否显示
        private bool ShowSelect;
        //拖动整个
        private void Debug_Matrix_1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();//释放鼠标
            // Once capture is released, this system command lets the borderless form be dragged
            // from any point on its client area.
            SendMessage(Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }
        //拖动pictureBox_Matrix1
        private void pictureBox_Matrix1_MouseDown(object sender, MouseEventArgs e)
        {
            ReleaseCapture();//释放鼠标
            SendMessage(Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }
        //拖动listBox1
        private void listBox_Matrix1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting an item in the list also starts a window drag.
            ReleaseCapture();//释放鼠标
            SendMessage(Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
        }

        //窗口指针
        private Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;
        public Debug_Matrix_12()
        {
            InitializeComponent();
        }
        //窗口初始化
        private void Debug_Matrix_1_Load(object sender, EventArgs e)
        {
            // Loading runs on a worker thread so the form can show at once; that thread then
            // starts the folder scan.
            Thread Thread_Debug_Matrix1 = new Thread(Main_Thread);
            Thread_Debug_Matrix1.Start();
        }
        private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
        {

        }
        private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }
        //主线程
        private void Main_Thread()
        {
            this.ShowSelect = true;
            this.Invoke(new Action(() =>
            {
                TB_IMGPath.Text = matrix220.IMAGE12_Path;
            }));

            Thread Matrix_Thread2 = new Thread(new ThreadStart(Matrix_Image)) { IsBackground = true };
            Matrix_Thread2.Start();
        }
        //最小化按钮
        private void Btn_Mini_Click(object sender, EventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                this.WindowState = FormWindowState.Minimized;//最小化窗体
            }));
        }
        //关闭按钮
        private void Btn_Close_Click(object sender, EventArgs e)
        {
            this.ShowSelect = false;
            this.Hide();
        }
        //显示窗体
        private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
        {
            this.ShowSelect = this.Visible;
        }

        //图片路径
        private void Btn_Select1_Click(object sender, EventArgs e)
        {
            string path = matrix220.IMAGE12_Path;
            FolderBrowserDialog folder = new FolderBrowserDialog();
            if (folder.ShowDialog() == DialogResult.OK)
            {
                path = folder.SelectedPath;
            }
            // If the dialog is cancelled, path keeps IMAGE12_Path, so the box and IMAGE12_Path
            // stay as they were.
            TB_IMGPath.Text = path;
            matrix220.IMAGE12_Path = TB_IMGPath.Text;
        }
        //保存路径
        //写入配置
        private void Btn_IMGPath1_Click(object sender, EventArgs e)
        {
            string[] strArray = new string[64];
            string path = matrix220.IMAGE12_Path;
            //获取配置文件所在路径
            string configFile = Application.StartupPath + "\\config.ini";
            //打开配置文件进行读取
            StreamReader streamReader = new StreamReader(configFile);
            try
            {
                // Only the first 64 lines are kept; any lines past that are lost when the file is
                // rewritten below.
                for (int i = 0; i < 64; i++)
                {
                    strArray[i] = streamReader.ReadLine();
                    if (strArray[i] == null)
                    {
                        break;
                    }
                    string[] a_str = strArray[i].Split('=');
                    if (a_str[0] == "IMAGE12_path")
                    {
                        // Only a key that matches exactly, case included, is replaced; if the key
                        // is missing, no line is added and the path is not saved.
                        strArray[i] = "IMAGE12_path" + "=" + path;
                    }

                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            streamReader.Close();

            try
            {
                // The file is deleted and then created again, so it is emptied before the new
                // lines are written.
                File.Delete(configFile);//删掉原文件
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            FileStream stream = new FileStream(configFile, FileMode.OpenOrCreate);
            StreamWriter streamWriter = new StreamWriter(stream);
            //开始写入
            try
            {
                for (int i = 0; i < 64; i++)
                {
                    if (strArray[i] == null)
                    {
                        break;
                    }
                    // The last slot has no index i + 1, so in a file that fills all 64 slots it
                    // is the last line.
                    if (i + 1 == strArray.Length || strArray[i + 1] == null)
                    {
                        // The last line is written with no line break, so the file does not end in
                        // an empty line.
                        streamWriter.Write(strArray[i]);//不换行，生成一个不带尾行空格的尾行
                    }
                    else
                    {
                        streamWriter.WriteLine(strArray[i]);//换行
                    }
                }
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }
            streamWriter.Close();
            stream.Close();//拆分文件写入方式，数据将被保存到文件中
        }

        //查看图片
        private void Matrix_Image()
        {
            int ms = 200;
            bool listedBefore = false;
            bool unchanged = false;
            // The path is read on each scan, so a folder chosen later is watched at once, as the
            // image loader uses it. The loop ends when the window is closed.
            string path = matrix220.IMAGE12_Path;
            DirectoryInfo theFolder = null;
            FileInfo[] thefileInfo = null;
            FileInfo[] thefileInfo_cmp = null;
            while (!IsDisposed)
            {
                try
                {
                    path = matrix220.IMAGE12_Path;
                    theFolder = new DirectoryInfo(path);
                    thefileInfo = theFolder.GetFiles();
                    ms = 200;//默认200ms查询
                }
                catch (Exception ex)
                {
                    matrix220.ShowData("Error：" + ex.Message, Color.Red);
                    // While the folder cannot be read, the scan slows to one try every 30 s so the
                    // log is not flooded every 200 ms.
                    ms = 30000;//出错30s查询
                    Thread.Sleep(ms);
                    continue;
                }
                Thread.Sleep(ms);
                // An empty folder never enters the loop below, so unchanged is set here to keep the
                // list from being cleared again on every scan; the list is still cleared once
                // when the last scan listed files.
                if (thefileInfo.Length == 0)
                {
                    unchanged = thefileInfo_cmp == null || thefileInfo_cmp.Length == 0;
                }
                for (int i = 0; i < thefileInfo.Length; i++)
                {
                    if (listedBefore == true)
                    {
                        // Lengths are compared only from the second scan on, because
                        // thefileInfo_cmp stays null until the first pass ends; on the first pass
                        // unchanged stays false, so the list is filled once.
                        if (thefileInfo.Length != thefileInfo_cmp.Length)
                        {
                            unchanged = false;
                            break;//当图片数量不匹配时，触发更新，跳出循环
                        }
                        else
                        {
                            // Names are compared by position, so the same files in a different
                            // order also count as a change and refill the list.
                            if (thefileInfo[i].Name == thefileInfo_cmp[i].Name)
                            {
                                unchanged = true;
                            }
                            else
                            {
                                unchanged = false;
                                break;//当有一张图片不匹表，触发更新，跳出循环
                            }
                        }
                    }
                }
                if (unchanged == false)
                {
                    // While the window is hidden no refresh is made, and the snapshot below is
                    // not taken; changes made while hidden therefore show when it is shown
                    // again.
                    if (this.ShowSelect == false)//在最前面且需要在更改窗口使用跳出
                    {
                        Thread.Sleep(ms);
                        continue;
                    }
                    this.Invoke(new Action(() =>
                    {
                        listBox_Matrix.Items.Clear();
                    }));
                    this.Invoke(new Action(() =>
                    {
                        foreach (FileInfo x in thefileInfo)
                        {
                            // Each name goes to the top, so the list shows files in the reverse of
                            // GetFiles order and index 0 is the last one returned.
                            listBox_Matrix.Items.Insert(0, (object)x.Name);
                        }
                    }));
                    // Items.Count is read on this worker thread, outside Invoke, after the fill
                    // above has finished.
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
                listedBefore = true;//置位
                thefileInfo_cmp = thefileInfo;

                Thread.Sleep(ms);
            }
        }

        //根据前面获取的文件名加载图片
        private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox_Matrix.SelectedItem == null)
            {
                return;
            }
            string img_name = listBox_Matrix.SelectedItem.ToString();
            string img_path = matrix220.IMAGE12_Path + "\\" + img_name;
            Bitmap objBitmap = null;
            string[] img_name_split = img_name.Split('_');//请根据图片命名规则修改
            string result = null;//结果判断
            try
            {
                // The pass/fail mark is the fifth part of the name split on '_'; a name with fewer
                // parts leaves result null, and the colour check below then throws into the catch.
                result = img_name_split[4];
            }
            catch (Exception ex)
            {
                matrix220.ShowData("Error：" + ex.Message, Color.Red);
            }

            try
            {
                FileStream fs = File.OpenRead(img_path);
                int filelength = 0;
                filelength = (int)fs.Length;//获得文件长度
                Byte[] image = new Byte[filelength];//建立一个字节数组
                // This read moves the stream to its end, so FromStream decodes the bytes read
                // rather than the stream.
                fs.Read(image, 0, filelength);//按字节流读取
                fs.Close();
                System.Drawing.Image result1 = System.Drawing.Image.FromStream(new MemoryStream(image));
                objBitmap = new Bitmap(result1);
                result1.Dispose();

                pictureBox_Matrix.BackgroundImage?.Dispose();
                pictureBox_Matrix.BackgroundImage = objBitmap;

                //触发大组显示状态
                if (result.ToLower() == "000.bmp")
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

/*
 * Reads the folder list from config.ini when the window loads and opens one debug window per
 * button, logging what those windows report. Load fills the public IMAGEn_Path fields, one per
 * window number, and each Debug_Matrix_N window reads and writes its own field. The windows call
 * ShowData from other threads, and it adds a timestamped, coloured line to the log list on the UI
 * thread. Each button reuses the window of that name while it is still in Application.OpenForms
 * and creates a new one otherwise. Closing this window ends the whole process.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Matrix220
{
    public partial class Matrix220 : Form
    {
        #region 设置变量
        /// <summary>
        /// The folder each Debug_Matrix_N window watches, read from config.ini on load. A window
        /// reads and writes its own one.
        /// </summary>
        public string IMAGE1_Path;
        /// <summary>
        /// Numbers 3 and 4 have no field, button or window; the same gap runs through the buttons
        /// and click handlers below.
        /// </summary>
        public string IMAGE2_Path;
        public string IMAGE5_Path;
        public string IMAGE6_Path;
        public string IMAGE7_Path;
        public string IMAGE8_Path;
        public string IMAGE9_Path;
        public string IMAGE10_Path;
        public string IMAGE11_Path;
        public string IMAGE12_Path;
        public string IMAGE13_Path;
        public string IMAGE14_Path;
        public string IMAGE15_Path;
        public string IMAGE16_Path;
        #endregion

        /// <summary>
        /// InitializeComponent builds the controls and wires Load and FormClosed; the path fields
        /// stay null until Load has run.
        /// </summary>
        public Matrix220()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs before the window is first shown, so the fields are filled before any button can be
        /// clicked.
        /// </summary>
        private void Matrix220_Load(object sender, EventArgs e)
        {
            // config.ini must sit in the program's folder; ReadAllLines throws from Load if it is
            // missing.
            string[] configs = File.ReadAllLines(Application.StartupPath + @"\config.ini");
            // The key for window 1 is lower-case and the rest are upper-case, and Read_Config
            // compares with ==, which is case-sensitive, so config.ini must spell each key exactly
            // like this.
            IMAGE1_Path = Read_Config(configs, "image1_path");
            IMAGE2_Path = Read_Config(configs, "IMAGE2_path");
            IMAGE5_Path = Read_Config(configs, "IMAGE5_path");
            IMAGE6_Path = Read_Config(configs, "IMAGE6_path");
            IMAGE7_Path = Read_Config(configs, "IMAGE7_path");
            IMAGE8_Path = Read_Config(configs, "IMAGE8_path");
            IMAGE9_Path = Read_Config(configs, "IMAGE9_path");
            IMAGE10_Path = Read_Config(configs, "IMAGE10_path");
            IMAGE11_Path = Read_Config(configs, "IMAGE11_path");
            IMAGE12_Path = Read_Config(configs, "IMAGE12_path");
            IMAGE13_Path = Read_Config(configs, "IMAGE13_path");
            IMAGE14_Path = Read_Config(configs, "IMAGE14_path");
            IMAGE15_Path = Read_Config(configs, "IMAGE15_path");
            IMAGE16_Path = Read_Config(configs, "IMAGE16_path");
        }

        /// <summary>
        /// Closing the main window ends the process, with every window it opened.
        /// </summary>
        private void Matrix220_FormClosed(object sender, FormClosedEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Returns the text after the first '=' of the line whose key is exactly Head.
        /// </summary>
        private string Read_Config(string[] configs, string Head)
        {
            // The first matching line wins, so a duplicate key further down is ignored.
            foreach (string config in configs)
            {
                // Only the text before the first '=' is compared; for "IMAGE2_path=D:\img" that is
                // "IMAGE2_path".
                if (config.Split('=')[0] == Head)
                {
                    // Skipping the key and its '=' keeps the rest whole, so "IMAGE2_path=D:\a=b"
                    // yields "D:\a=b".
                    return config.Substring(Head.Length + 1);
                }
            }
            // With no matching line the caller's field is set to null.
            return null;
        }

        /// <summary>
        /// The windows call this from their worker threads, so the log is written through Invoke.
        /// </summary>
        public void ShowData(string Value, Color color)
        {
            // Invoke blocks the calling thread until the UI thread has added the line, so log
            // lines appear in the order the calls were made.
            this.Invoke(new Action(() =>
            {
                // Two spaces separate the message from the local time; EnsureVisible scrolls the
                // list so the newest line stays in view.
                ListView_Log.Items.Add(new ListViewItem(Value + "  " + DateTime.Now.ToString()) { ForeColor = color }).EnsureVisible();
            }));
        }

        #region 打开调试窗口
        // X on a window only hides it, so a click shows the window again while it is open and
        // opens a new one once it has been closed.
        private void Btn_Matrix1_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_1"] ?? new Debug_Matrix_1()).Show();
        }

        /// <summary>
        /// OpenForms is searched by the form's Name, so the lookup only finds a window whose Name
        /// is exactly this string.
        /// </summary>
        private void Btn_Matrix2_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_2"] ?? new Debug_Matrix_2()).Show();
        }

        private void Btn_Matrix5_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_5"] ?? new Debug_Matrix_5()).Show();
        }

        private void Btn_Matrix6_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_6"] ?? new Debug_Matrix_6()).Show();
        }

        private void Btn_Matrix7_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_7"] ?? new Debug_Matrix_7()).Show();
        }

        private void Btn_Matrix8_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_8"] ?? new Debug_Matrix_8()).Show();
        }

        private void Btn_Matrix9_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_9"] ?? new Debug_Matrix_9()).Show();
        }

        private void Btn_Matrix10_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_10"] ?? new Debug_Matrix_10()).Show();
        }

        private void Btn_Matrix11_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_11"] ?? new Debug_Matrix_11()).Show();
        }

        private void Btn_Matrix12_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_12"] ?? new Debug_Matrix_12()).Show();
        }

        private void Btn_Matrix13_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_13"] ?? new Debug_Matrix_13()).Show();
        }

        private void Btn_Matrix14_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_14"] ?? new Debug_Matrix_14()).Show();
        }

        private void Btn_Matrix15_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_15"] ?? new Debug_Matrix_15()).Show();
        }

        private void Btn_Matrix16_Click(object sender, EventArgs e)
        {
            (Application.OpenForms["Debug_Matrix_16"] ?? new Debug_Matrix_16()).Show();
        }
        #endregion
    }
}

/*
 * A borderless window that watches the folder named by the main form's IMAGE9_Path, lists the
 * files in it, shows the selected one as a picture and colours its frame from a field in the file
 * name. It also lets the user pick that folder and write it into config.ini. On load, a helper
 * thread copies the path into the text box and starts a background polling thread, which reads the
 * path on each pass and rebuilds the list through Invoke only while ShowSelect is true. When the
 * rebuilt list selects its first item, the selection handler loads that file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Matrix220
{
  public class Debug_Matrix_9 : Form
  {
    /// <summary>
    /// WM_SYSCOMMAND with SC_DRAGMOVE asks Windows to start moving the window as if its caption
    /// were being dragged.
    /// </summary>
    private const uint WM_SYSCOMMAND = 274;
    private const uint SC_DRAGMOVE = 61458;
    /// <summary>
    /// Written by the UI handlers and read by the polling thread; while false, the polling thread
    /// leaves the list untouched.
    /// </summary>
    private bool ShowSelect;
    private IContainer components;
    private Button Btn_Close;
    private Button Btn_Mini;
    private ListBox listBox_Matrix;
    private PictureBox pictureBox_Matrix;
    private GroupBox groupBox_Matrix;
    private GroupBox groupBox_debug_Matrix1;
    public Button Btn_Select1;
    public Button Btn_IMGPath1;
    private TextBox TB_IMGPath;
    private Label label2;
    private Label label1;

    [DllImport("user32.dll")]
    public static extern bool ReleaseCapture();

    [DllImport("user32.dll")]
    public static extern bool SendMessage(IntPtr hwnd, uint wMsg, uint wParam, string lParam);

    /// <summary>
    /// The form has no border or caption, so releasing the mouse capture and sending the drag-move
    /// command lets the user drag it by its background.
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

    private void listBox_Matrix1_SelectedIndexChanged(object sender, EventArgs e)
    {
      ReleaseCapture();
      SendMessage(this.Handle, WM_SYSCOMMAND, SC_DRAGMOVE, null);
    }

    /// <summary>
    /// Runs before the constructor body; it is null if no open form named "Matrix220" of that type
    /// exists, and every later use of matrix220 depends on it.
    /// </summary>
    private Matrix220 matrix220 = Application.OpenForms["Matrix220"] as Matrix220;

    public Debug_Matrix_9() => this.InitializeComponent();

    private void Debug_Matrix_1_Load(object sender, EventArgs e)
    {
      // Main_Thread runs on its own foreground thread so the Load handler returns at once.
      new Thread(this.Main_Thread).Start();
    }

    private void Debug_Matrix_1_FormClosing(object sender, FormClosingEventArgs e)
    {
    }

    private void Debug_Matrix_1_FormClosed(object sender, FormClosedEventArgs e)
    {
    }

    private void Main_Thread()
    {
      this.ShowSelect = true;
      // The text box belongs to the UI thread, so the update is marshalled through Invoke.
      this.Invoke((Action) (() => this.TB_IMGPath.Text = this.matrix220.IMAGE9_Path));
      // Marked as background so the endless polling loop does not keep the process alive after the
      // windows close.
      new Thread(this.Matrix_Image) { IsBackground = true }.Start();
    }

    private void Btn_Mini_Click(object sender, EventArgs e)
    {
      this.Invoke((Action) (() => this.WindowState = FormWindowState.Minimized));
    }

    private void Btn_Close_Click(object sender, EventArgs e)
    {
      // The form is hidden, not closed, so the watch thread keeps running. Clearing ShowSelect
      // stops the list updates until the form is shown again.
      this.ShowSelect = false;
      this.Hide();
    }

    private void Debug_Matrix_1_VisibleChanged(object sender, EventArgs e)
    {
      // Showing the form again turns list updates back on.
      this.ShowSelect = this.Visible;
    }

    private void Btn_Select1_Click(object sender, EventArgs e)
    {
      string path = this.matrix220.IMAGE9_Path;
      FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
      if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
        path = folderBrowserDialog.SelectedPath;
      // If the dialog is cancelled, the path stays as it was.
      this.TB_IMGPath.Text = path;
      // The polling thread reads IMAGE9_Path on its next pass, so the new folder is listed without
      // saving.
      this.matrix220.IMAGE9_Path = this.TB_IMGPath.Text;
    }

    /// <summary>
    /// Reads at most 64 lines of config.ini and replaces any line whose key before '=' is
    /// IMAGE9_path. It then deletes the file and writes the kept lines back. Lines past the 64th
    /// are not written back, and if no such key exists none is added.
    /// </summary>
    private void Btn_IMGPath1_Click(object sender, EventArgs e)
    {
      string[] configs = new string[64];
      string image9Path = this.matrix220.IMAGE9_Path;
      string path = Application.StartupPath + "\\config.ini";
      StreamReader streamReader = new StreamReader(path);
      try
      {
        for (int index = 0; index < configs.Length; ++index)
        {
          configs[index] = streamReader.ReadLine();
          if (configs[index] == null)
            break;
          if (configs[index].Split('=')[0] == "IMAGE9_path")
            configs[index] = "IMAGE9_path=" + image9Path;
        }
      }
      catch (Exception ex)
      {
        this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
      }
      streamReader.Close();
      try
      {
        File.Delete(path);
      }
      catch (Exception ex)
      {
        this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
      }
      FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate);
      StreamWriter streamWriter = new StreamWriter(fileStream);
      try
      {
        for (int index = 0; index < configs.Length && configs[index] != null; ++index)
        {
          // The last kept line gets no trailing newline; with three lines, the first two use
          // WriteLine and the third uses Write.
          if (index + 1 == configs.Length || configs[index + 1] == null)
            streamWriter.Write(configs[index]);
          else
            streamWriter.WriteLine(configs[index]);
        }
      }
      catch (Exception ex)
      {
        this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
      }
      streamWriter.Close();
      fileStream.Close();
    }

    private void Matrix_Image()
    {
      // 200 ms between passes normally; after a listing failure it waits 30000 ms before trying
      // again.
      int millisecondsTimeout = 200;
      bool listedBefore = false;
      bool unchanged = false;
      // The folder path is read on each pass, so a folder chosen later is watched at once. The
      // loop ends when the form is closed.
      string image9Path = this.matrix220.IMAGE9_Path;
      DirectoryInfo directoryInfo = null;
      FileInfo[] files = null;
      FileInfo[] previousFiles = null;
      while (!this.IsDisposed)
      {
        try
        {
          image9Path = this.matrix220.IMAGE9_Path;
          directoryInfo = new DirectoryInfo(image9Path);
          files = directoryInfo.GetFiles();
          millisecondsTimeout = 200;
        }
        catch (Exception ex)
        {
          this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
          millisecondsTimeout = 30000;
          Thread.Sleep(millisecondsTimeout);
          continue;
        }
        Thread.Sleep(millisecondsTimeout);
        // An empty folder counts as unchanged unless the last pass listed files.
        if (files.Length == 0)
          unchanged = previousFiles == null || previousFiles.Length == 0;
        // The list is rebuilt only when the file count or any name at the same position differs
        // from the last pass. On the first pass listedBefore is false, so the list is always
        // filled once.
        for (int index = 0; index < files.Length; ++index)
        {
          if (listedBefore)
          {
            if (files.Length == previousFiles.Length)
            {
              if (files[index].Name == previousFiles[index].Name)
              {
                unchanged = true;
              }
              else
              {
                unchanged = false;
                break;
              }
            }
            else
            {
              unchanged = false;
              break;
            }
          }
        }
        // A change while ShowSelect is false jumps past the bookkeeping below, so previousFiles
        // keeps the old listing and the change is still seen once the form is visible again.
        if (!unchanged)
        {
          if (this.ShowSelect)
          {
            this.Invoke((Action) (() => this.listBox_Matrix.Items.Clear()));
            this.Invoke((Action) (() =>
            {
              // Inserting at index 0 reverses the order: GetFiles returning a, b, c gives the list
              // c, b, a.
              foreach (FileInfo fileInfo in files)
                this.listBox_Matrix.Items.Insert(0, fileInfo.Name);
            }));
            if (this.listBox_Matrix.Items.Count == 0)
              this.Invoke((Action) (() => this.listBox_Matrix.SelectedIndex = -1));
            else
              this.Invoke((Action) (() => this.listBox_Matrix.SelectedIndex = 0));
          }
          else
          {
            Thread.Sleep(millisecondsTimeout);
            continue;
          }
        }
        listedBefore = true;
        previousFiles = files;
        Thread.Sleep(millisecondsTimeout);
      }
    }

    /// <summary>
    /// Builds the full path from IMAGE9_Path and the selected name, then shows that file and
    /// colours the frame.
    /// </summary>
    private void listBox_Matrix_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.listBox_Matrix.SelectedItem == null)
        return;
      string fileName = this.listBox_Matrix.SelectedItem.ToString();
      string filePath = this.matrix220.IMAGE9_Path + "\\" + fileName;
      Bitmap bitmap = null;
      string[] fields = fileName.Split('_');
      string result = null;
      try
      {
        // The fifth '_'-separated part of the name carries the result, for example
        // "a_b_c_d_000.bmp" gives "000.bmp". A name with fewer than five parts leaves result null
        // and logs an error.
        result = fields[4];
      }
      catch (Exception ex)
      {
        this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
      }
      try
      {
        // The whole file is read into memory and the stream closed first, so the image file is not
        // left open while it is shown.
        FileStream fileStream = File.OpenRead(filePath);
        int count = (int) fileStream.Length;
        byte[] buffer = new byte[count];
        fileStream.Read(buffer, 0, count);
        fileStream.Close();
        Image image = Image.FromStream(new MemoryStream(buffer));
        // Copying into a new Bitmap lets the decoded image and its memory stream be released right
        // away.
        bitmap = new Bitmap(image);
        image.Dispose();
        // The previous picture is disposed before it is replaced, so each shown bitmap is released
        // once.
        this.pictureBox_Matrix.BackgroundImage?.Dispose();
        this.pictureBox_Matrix.BackgroundImage = bitmap;
        // The frame turns red for "000.bmp" in any letter case and lime otherwise. When result is
        // null, ToLower throws after the picture is already replaced, so the colour stays as
        // before and an error is logged.
        if (result.ToLower() == "000.bmp")
          this.groupBox_Matrix.BackColor = Color.Red;
        else
          this.groupBox_Matrix.BackColor = Color.Lime;
      }
      catch (Exception ex)
      {
        this.matrix220.ShowData("Error：" + ex.Message, Color.Red);
      }
    }

    /// <summary>
    /// Releases the designer components along with the form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Sets up the controls and wires the close, minimise, list, picture and form events; the text
    /// box shows "C:\" until Main_Thread overwrites it.
    /// </summary>
    private void InitializeComponent()
    {
      this.Btn_Close = new Button();
      this.Btn_Mini = new Button();
      this.listBox_Matrix = new ListBox();
      this.pictureBox_Matrix = new PictureBox();
      this.groupBox_Matrix = new GroupBox();
      this.groupBox_debug_Matrix1 = new GroupBox();
      this.label2 = new Label();
      this.Btn_Select1 = new Button();
      this.Btn_IMGPath1 = new Button();
      this.TB_IMGPath = new TextBox();
      this.label1 = new Label();
      ((ISupportInitialize) this.pictureBox_Matrix).BeginInit();
      this.groupBox_Matrix.SuspendLayout();
      this.groupBox_debug_Matrix1.SuspendLayout();
      this.SuspendLayout();
      this.Btn_Close.BackColor = Color.LightGray;
      this.Btn_Close.Cursor = Cursors.Hand;
      this.Btn_Close.FlatAppearance.BorderSize = 0;
      this.Btn_Close.FlatStyle = FlatStyle.Flat;
      this.Btn_Close.Location = new Point(976, 3);
      this.Btn_Close.Name = "Btn_Close";
      this.Btn_Close.Size = new Size(45, 25);
      this.Btn_Close.TabIndex = 8;
      this.Btn_Close.TabStop = false;
      this.Btn_Close.Text = "X";
      this.Btn_Close.UseVisualStyleBackColor = false;
      this.Btn_Close.Click += new EventHandler(this.Btn_Close_Click);
      this.Btn_Mini.BackColor = Color.LightGray;
      this.Btn_Mini.Cursor = Cursors.Hand;
      this.Btn_Mini.FlatAppearance.BorderSize = 0;
      this.Btn_Mini.FlatStyle = FlatStyle.Flat;
      this.Btn_Mini.Location = new Point(929, 3);
      this.Btn_Mini.Name = "Btn_Mini";
      this.Btn_Mini.Size = new Size(45, 25);
      this.Btn_Mini.TabIndex = 9;
      this.Btn_Mini.TabStop = false;
      this.Btn_Mini.Text = "一";
      this.Btn_Mini.UseVisualStyleBackColor = false;
      this.Btn_Mini.Click += new EventHandler(this.Btn_Mini_Click);
      this.listBox_Matrix.BorderStyle = BorderStyle.FixedSingle;
      this.listBox_Matrix.FormattingEnabled = true;
      this.listBox_Matrix.ItemHeight = 12;
      this.listBox_Matrix.Location = new Point(746, 24);
      this.listBox_Matrix.Name = "listBox_Matrix";
      this.listBox_Matrix.Size = new Size(248, 638);
      this.listBox_Matrix.TabIndex = 11;
      this.listBox_Matrix.SelectedIndexChanged += new EventHandler(this.listBox_Matrix_SelectedIndexChanged);
      this.pictureBox_Matrix.BackgroundImageLayout = ImageLayout.Stretch;
      this.pictureBox_Matrix.BorderStyle = BorderStyle.FixedSingle;
      this.pictureBox_Matrix.Location = new Point(6, 24);
      this.pictureBox_Matrix.Name = "pictureBox_Matrix";
      this.pictureBox_Matrix.Size = new Size(734, 638);
      this.pictureBox_Matrix.TabIndex = 10;
      this.pictureBox_Matrix.TabStop = false;
      this.pictureBox_Matrix.MouseDown += new MouseEventHandler(this.pictureBox_Matrix1_MouseDown);
      this.groupBox_Matrix.Controls.Add(this.pictureBox_Matrix);
      this.groupBox_Matrix.Controls.Add(this.listBox_Matrix);
      this.groupBox_Matrix.Location = new Point(12, 34);
      this.groupBox_Matrix.Name = "groupBox_Matrix";
      this.groupBox_Matrix.Size = new Size(1000, 674);
      this.groupBox_Matrix.TabIndex = 12;
      this.groupBox_Matrix.TabStop = false;
      this.groupBox_debug_Matrix1.Controls.Add(this.label2);
      this.groupBox_debug_Matrix1.Controls.Add(this.Btn_Select1);
      this.groupBox_debug_Matrix1.Controls.Add(this.Btn_IMGPath1);
      this.groupBox_debug_Matrix1.Controls.Add(this.TB_IMGPath);
      this.groupBox_debug_Matrix1.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, (byte) 134);
      this.groupBox_debug_Matrix1.Location = new Point(18, 714);
      this.groupBox_debug_Matrix1.Name = "groupBox_debug_Matrix1";
      this.groupBox_debug_Matrix1.Size = new Size(994, 146);
      this.groupBox_debug_Matrix1.TabIndex = 13;
      this.groupBox_debug_Matrix1.TabStop = false;
      this.groupBox_debug_Matrix1.Text = "图片保存路径";
      this.label2.BorderStyle = BorderStyle.FixedSingle;
      this.label2.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 134);
      this.label2.ForeColor = Color.Red;
      this.label2.Location = new Point(13, 93);
      this.label2.Name = "label2";
      this.label2.Size = new Size(456, 40);
      this.label2.TabIndex = 35;
      this.label2.Text = "注意：选择路径后请保存设置，即时生效！";
      this.label2.TextAlign = ContentAlignment.MiddleCenter;
      this.Btn_Select1.Cursor = Cursors.Hand;
      this.Btn_Select1.FlatAppearance.BorderColor = Color.Red;
      this.Btn_Select1.FlatAppearance.BorderSize = 2;
      this.Btn_Select1.FlatAppearance.MouseDownBackColor = Color.Yellow;
      this.Btn_Select1.FlatAppearance.MouseOverBackColor = Color.Lime;
      this.Btn_Select1.FlatStyle = FlatStyle.Flat;
      this.Btn_Select1.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, (byte) 134);
      this.Btn_Select1.Location = new Point(892, 47);
      this.Btn_Select1.Name = "Btn_Select1";
      this.Btn_Select1.Size = new Size(89, 40);
      this.Btn_Select1.TabIndex = 34;
      this.Btn_Select1.Text = "选择路径";
      this.Btn_Select1.UseVisualStyleBackColor = true;
      this.Btn_Select1.Click += new EventHandler(this.Btn_Select1_Click);
      this.Btn_IMGPath1.Cursor = Cursors.Hand;
      this.Btn_IMGPath1.FlatAppearance.BorderColor = Color.Red;
      this.Btn_IMGPath1.FlatAppearance.BorderSize = 2;
      this.Btn_IMGPath1.FlatAppearance.MouseDownBackColor = Color.Yellow;
      this.Btn_IMGPath1.FlatAppearance.MouseOverBackColor = Color.Lime;
      this.Btn_IMGPath1.FlatStyle = FlatStyle.Flat;
      this.Btn_IMGPath1.Font = new Font("宋体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, (byte) 134);
      this.Btn_IMGPath1.Location = new Point(892, 93);
      this.Btn_IMGPath1.Name = "Btn_IMGPath1";
      this.Btn_IMGPath1.Size = new Size(89, 40);
      this.Btn_IMGPath1.TabIndex = 33;
      this.Btn_IMGPath1.Text = "保存设置";
      this.Btn_IMGPath1.UseVisualStyleBackColor = true;
      this.Btn_IMGPath1.Click += new EventHandler(this.Btn_IMGPath1_Click);
      this.TB_IMGPath.BorderStyle = BorderStyle.FixedSingle;
      this.TB_IMGPath.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 134);
      this.TB_IMGPath.ImeMode = ImeMode.Disable;
      this.TB_IMGPath.Location = new Point(13, 47);
      this.TB_IMGPath.Multiline = true;
      this.TB_IMGPath.Name = "TB_IMGPath";
      this.TB_IMGPath.Size = new Size(873, 40);
      this.TB_IMGPath.TabIndex = 0;
      this.TB_IMGPath.Text = "C:\\";
      this.TB_IMGPath.TextAlign = HorizontalAlignment.Center;
      this.label1.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 134);
      this.label1.ForeColor = Color.Red;
      this.label1.Location = new Point(8, 9);
      this.label1.Name = "label1";
      this.label1.Size = new Size(114, 26);
      this.label1.TabIndex = 37;
      this.label1.Text = "Matrix[9]";
      this.label1.TextAlign = ContentAlignment.MiddleCenter;
      this.AutoScaleDimensions = new SizeF(6f, 12f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(1027, 870);
      this.ControlBox = false;
      this.Controls.Add(this.label1);
      this.Controls.Add(this.groupBox_debug_Matrix1);
      this.Controls.Add(this.Btn_Close);
      this.Controls.Add(this.Btn_Mini);
      this.Controls.Add(this.groupBox_Matrix);
      this.FormBorderStyle = FormBorderStyle.None;
      this.Name = nameof (Debug_Matrix_9);
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "读码器[1]";
      this.FormClosing += new FormClosingEventHandler(this.Debug_Matrix_1_FormClosing);
      this.FormClosed += new FormClosedEventHandler(this.Debug_Matrix_1_FormClosed);
      this.Load += new EventHandler(this.Debug_Matrix_1_Load);
      this.VisibleChanged += new EventHandler(this.Debug_Matrix_1_VisibleChanged);
      this.MouseDown += new MouseEventHandler(this.Debug_Matrix_1_MouseDown);
      ((ISupportInitialize) this.pictureBox_Matrix).EndInit();
      this.groupBox_Matrix.ResumeLayout(false);
      this.groupBox_debug_Matrix1.ResumeLayout(false);
      this.groupBox_debug_Matrix1.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}

/*
 * Drives the real Matrix220 window from xUnit through one shared fixture, MainWindow, which writes
 * config.ini, runs the form on its own STA thread and reaches private controls and the IMAGEn_Path
 * fields by reflection. Every test class in the "Matrix220" collection gets the same fixture, so
 * one main window serves all tests, and each test's Dispose closes the Debug_Matrix_ windows it
 * opened. A test sets IMAGEn_Path before clicking a button, because a window opens on the folder
 * in that field, and then polls with Until, because the windows update on their own threads.
 * OpenFiles reads /proc/self/fd through libc, so that test runs only on Linux.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The real main window, run on its own UI thread as Program.Main runs it, with a config.ini
    /// that points every window at a folder of its own.
    /// </summary>
    public class MainWindow : IDisposable
    {
        /// <summary>
        /// The window numbers that have a button; Open, Key and ImagePath build control, key and
        /// field names from these.
        /// </summary>
        public static readonly int[] Windows = { 1, 2, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
        /// <summary>
        /// A new GUID per fixture keeps each run's folders apart; Dispose removes the whole tree.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "matrix220-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The file Matrix220_Load reads, beside the runner's StartupPath; it is overwritten and
        /// not restored.
        /// </summary>
        public readonly string ConfigPath = Path.Combine(Application.StartupPath, "config.ini");
        /// <summary>
        /// Created on the ui thread, so all access to its controls has to go through Ui.
        /// </summary>
        public Matrix220.Matrix220 Form;
        /// <summary>
        /// The paths as Load read them, taken before any test changes the fields.
        /// </summary>
        public Dictionary<int, string> Loaded;

        public MainWindow()
        {
            // Keys other than the image ones sit before and after them, so Read_Config has to skip
            // lines whose key differs.
            List<string> config = new List<string> { "equipment_application=Matrix220", "software_version=1.0" };
            foreach (int n in Windows)
            {
                Directory.CreateDirectory(Folder(n));
                // For n = 2 this adds "IMAGE2_path=<Root>/matrix2".
                config.Add(Key(n) + "=" + Folder(n));
            }
            config.Add("software_name=Matrix220");
            // The lines are joined with "\n"; ReadAllLines splits on it as well as on "\r\n".
            File.WriteAllText(ConfigPath, string.Join("\n", config));

            // Set from a Load handler added after InitializeComponent's one, so by the time it
            // fires Matrix220_Load has already filled the fields.
            ManualResetEvent loaded = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                // Mono's TextBox now and then throws from its VisibleChanged handler when a window
                // is shown; the program's user sees Mono's exception dialog and goes on.
                Application.ThreadException += (sender, e) => Console.WriteLine(e.Exception);
                // Creating the form on this thread makes it the thread that Invoke and BeginInvoke
                // marshal to.
                Form = new Matrix220.Matrix220();
                Form.Load += (sender, e) => loaded.Set();
                // Closing it ends the process with status 0: nothing in these tests may close it.
                Form.FormClosing += (sender, e) => e.Cancel = true;
                Application.Run(Form);
            });
            // Windows Forms needs a single-threaded apartment, as Program.Main gets from
            // [STAThread].
            ui.SetApartmentState(ApartmentState.STA);
            // The form never closes, so a background thread lets the test process end without it.
            ui.IsBackground = true;
            ui.Start();
            // Fails the whole fixture if Load has not run within 20 s.
            Assert.True(loaded.WaitOne(20000), "the main window did not load");
            // Plain fields, so they can be read from the test thread without Invoke.
            Loaded = Windows.ToDictionary(n => n, ImagePath);
        }

        /// <summary>
        /// Folder(5) is Root/matrix5.
        /// </summary>
        public string Folder(int n) => Path.Combine(Root, "matrix" + n);

        /// <summary>The config.ini key as window n writes it.</summary>
        public static string Key(int n) => n == 1 ? "image1_path" : "IMAGE" + n + "_path";

        /// <summary>
        /// GetField without binding flags finds only public instance fields, which the IMAGEn_Path
        /// fields are.
        /// </summary>
        public string ImagePath(int n) => (string)typeof(Matrix220.Matrix220).GetField("IMAGE" + n + "_Path").GetValue(Form);

        /// <summary>
        /// A window opens on whatever this field holds, so tests set it before calling Open.
        /// </summary>
        public void SetImagePath(int n, string path) => typeof(Matrix220.Matrix220).GetField("IMAGE" + n + "_Path").SetValue(Form, path);

        /// <summary>
        /// Invoke runs the delegate on the ui thread, waits for it and returns its result as
        /// object, cast back here.
        /// </summary>
        public T Ui<T>(Func<T> action) => (T)Form.Invoke(action);

        public void Ui(Action action) => Form.Invoke(action);

        /// <summary>
        /// Reaches private fields such as the designer's controls; a misspelt name makes GetField
        /// return null and the call throw.
        /// </summary>
        public static T Get<T>(Control form, string name) =>
            (T)form.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>Clicks the main window's button for window n and returns the window it opened.</summary>
        public Form Open(int n) => Ui(() =>
        {
            // PerformClick runs the click handler at once on the ui thread, so the window is in
            // OpenForms on the next line.
            Get<Button>(Form, "Btn_Matrix" + n).PerformClick();
            // Last takes the most recently opened form of that name if more than one is listed.
            return Application.OpenForms.Cast<Form>().Last(f => f.Name == "Debug_Matrix_" + n);
        });

        public string[] List(Form window) => Ui(() => Get<ListBox>(window, "listBox_Matrix").Items.Cast<object>().Select(i => i.ToString()).ToArray());

        /// <summary>The log lines shown in red.</summary>
        public string[] RedLines() => Ui(() => Get<ListView>(Form, "ListView_Log").Items.Cast<ListViewItem>()
            .Where(i => i.ForeColor.ToArgb() == Color.Red.ToArgb()).Select(i => i.Text).ToArray());

        /// <summary>
        /// Polls done every 100 ms on the calling thread and fails with the message what once the
        /// deadline passes.
        /// </summary>
        public static void Until(Func<bool> done, string what, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                // The deadline is checked only after done returns false, so a condition that holds
                // on the last poll still passes.
                Assert.True(DateTime.Now < end, what);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Writes a blank BMP width by width/2 pixels, 64 giving 64×32; Shows tells pictures apart
        /// by their width.
        /// </summary>
        public static void Picture(string path, int width)
        {
            using (Bitmap bitmap = new Bitmap(width, width / 2))
            {
                bitmap.Save(path, ImageFormat.Bmp);
            }
        }

        public void Dispose()
        {
            // Removes every folder the tests made; config.ini stays.
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// One MainWindow instance is shared by all tests in this collection, and xUnit runs them one
    /// after another.
    /// </summary>
    [CollectionDefinition("Matrix220")]
    public class MainWindowCollection : ICollectionFixture<MainWindow> { }

    [Collection("Matrix220")]
    public class MatrixTests : IDisposable
    {
        readonly MainWindow main;

        /// <summary>
        /// xUnit passes in the shared fixture.
        /// </summary>
        public MatrixTests(MainWindow main)
        {
            this.main = main;
        }

        /// <summary>Closes every window a test opened, so that the next test's clicks open new ones.</summary>
        public void Dispose() => main.Ui(() =>
        {
            // ToArray takes a copy first, because closing a window removes it from OpenForms while
            // it is being enumerated.
            foreach (Form window in Application.OpenForms.Cast<Form>().Where(f => f.Name.StartsWith("Debug_Matrix_")).ToArray())
            {
                window.Close();
            }
        });

        [Fact]
        public void Each_button_opens_its_window_on_the_folder_read_from_config_ini()
        {
            foreach (int n in MainWindow.Windows)
            {
                // Checks what Load read, then resets the field, which earlier tests may have
                // changed.
                Assert.Equal(main.Folder(n), main.Loaded[n]);
                main.SetImagePath(n, main.Folder(n));
                Form window = main.Open(n);
                // Polled, because the window fills the text box after it opens.
                MainWindow.Until(() => main.Ui(() => MainWindow.Get<TextBox>(window, "TB_IMGPath").Text) == main.Folder(n), "window " + n + " shows its folder");
                Assert.True(main.Ui(() => window.Visible));
            }
        }

        [Fact]
        public void Each_window_lists_its_folder_shows_the_top_picture_and_colours_the_frame()
        {
            // Every window starts on its own "watch" folder holding one 64-wide picture named
            // _000.
            Dictionary<int, Form> windows = OpenOn("watch", "a_b_c_d_000.BMP", 64);
            // With only the _000 picture present the frame is expected to be red.
            Shows(windows, n => new[] { "a_b_c_d_000.BMP" }, Color.Red);

            foreach (int n in MainWindow.Windows)
            {
                // Swapping in a 32-wide _001 picture lets Shows tell the new top picture from the
                // old one by width.
                File.Delete(Path.Combine(main.ImagePath(n), "a_b_c_d_000.BMP"));
                MainWindow.Picture(Path.Combine(main.ImagePath(n), "a_b_c_d_001.bmp"), 32);
            }
            // With the _001 picture the frame is expected to be lime.
            Shows(windows, n => new[] { "a_b_c_d_001.bmp" }, Color.Lime);

            foreach (int n in MainWindow.Windows)
            {
                MainWindow.Picture(Path.Combine(main.ImagePath(n), "a_b_c_d_002.bmp"), 48);
            }
            // New names go on top, so the list is GetFiles' order reversed.
            Shows(windows, n => new DirectoryInfo(main.ImagePath(n)).GetFiles().Select(f => f.Name).Reverse().ToArray(), Color.Lime);

            // A folder that did not change leaves the list alone.
            foreach (int n in MainWindow.Windows)
            {
                // A marker item that would vanish if the window rebuilt its list.
                main.Ui(() => MainWindow.Get<ListBox>(windows[n], "listBox_Matrix").Items.Add("unchanged"));
            }
            // Had the window relisted the unchanged folder within these 1.5 s, the marker would be
            // gone.
            Thread.Sleep(1500);
            foreach (int n in MainWindow.Windows)
            {
                Assert.Contains("unchanged", main.List(windows[n]));
            }

            // A folder that loses its last file empties the list.
            foreach (int n in MainWindow.Windows)
            {
                foreach (string file in Directory.GetFiles(main.ImagePath(n)))
                {
                    File.Delete(file);
                }
            }
            foreach (int n in MainWindow.Windows)
            {
                // The window must clear its list instead of keeping the last names it saw.
                MainWindow.Until(() => main.List(windows[n]).Length == 0, "window " + n + " empties its list");
            }

            // A folder chosen while the window is open is watched at once.
            foreach (int n in MainWindow.Windows)
            {
                // The new folder holds a 40-wide _000 picture, so the window must move to it and
                // turn red again.
                string folder = Directory.CreateDirectory(Path.Combine(main.Folder(n), "switched")).FullName;
                MainWindow.Picture(Path.Combine(folder, "a_b_c_d_000.bmp"), 40);
                // Changing the field while the window is open is all the switch takes.
                main.SetImagePath(n, folder);
            }
            Shows(windows, n => new[] { "a_b_c_d_000.bmp" }, Color.Red);
        }

        /// <summary>Opens every window on a new folder of its own that holds one picture.</summary>
        Dictionary<int, Form> OpenOn(string name, string picture, int width)
        {
            Dictionary<int, Form> windows = new Dictionary<int, Form>();
            foreach (int n in MainWindow.Windows)
            {
                // Each call gets its own subfolder, so tests do not see each other's pictures.
                string folder = Directory.CreateDirectory(Path.Combine(main.Folder(n), name)).FullName;
                MainWindow.Picture(Path.Combine(folder, picture), width);
                main.SetImagePath(n, folder);
                // The field is set before the click, so the window opens on this folder.
                windows[n] = main.Open(n);
            }
            return windows;
        }

        /// <summary>
        /// Waits until each window lists its folder, selects the first entry and shows that picture
        /// in a frame of the given colour.
        /// </summary>
        void Shows(Dictionary<int, Form> windows, Func<int, string[]> files, Color frame)
        {
            // Expects each window to list the given names, select entry 0 and show that picture in
            // the given frame colour.
            foreach (int n in MainWindow.Windows)
            {
                Form window = windows[n];
                string[] list = files(n);
                int width;
                // using closes the file again, so the test does not hold open the picture the
                // window has to load.
                using (Image top = Image.FromFile(Path.Combine(main.ImagePath(n), list[0])))
                {
                    width = top.Width;
                }
                // All the conditions sit in one Until, so they must hold at the same moment; with
                // no image BackgroundImage?.Width is null and never matches.
                MainWindow.Until(() => main.List(window).SequenceEqual(list) && main.Ui(() =>
                    MainWindow.Get<ListBox>(window, "listBox_Matrix").SelectedIndex == 0
                    && MainWindow.Get<GroupBox>(window, "groupBox_Matrix").BackColor.ToArgb() == frame.ToArgb()
                    && MainWindow.Get<PictureBox>(window, "pictureBox_Matrix").BackgroundImage?.Width == width),
                    "window " + n + " lists " + string.Join(", ", list) + " and shows the first in a " + frame.Name + " frame");
            }
        }

        [Fact]
        public void Save_rewrites_only_the_windows_own_line_of_config_ini()
        {
            // The windows keep 64 lines of config.ini; a file of exactly 64 keeps its last one.
            string[] config = File.ReadAllLines(main.ConfigPath);
            // Pads config.ini up to 64 lines: with the fixture's 17 lines this adds line17=17
            // through line63=63.
            File.WriteAllLines(main.ConfigPath, config.Concat(Enumerable.Range(config.Length, 64 - config.Length).Select(i => "line" + i + "=" + i)));
            foreach (int n in MainWindow.Windows)
            {
                // A fresh "saved" folder differs from the folder config.ini holds, so saving has
                // to change a line.
                string folder = Directory.CreateDirectory(Path.Combine(main.Folder(n), "saved")).FullName;
                main.SetImagePath(n, folder);
                Form window = main.Open(n);
                string[] before = File.ReadAllLines(main.ConfigPath);
                // Btn_IMGPath1 saves the window's current folder to config.ini.
                main.Ui(() => MainWindow.Get<Button>(window, "Btn_IMGPath1").PerformClick());
                // Lines are matched by the text before the first '=', as Read_Config matches them;
                // only key n changes.
                string[] expected = before.Select(line => line.Split('=')[0] == MainWindow.Key(n) ? MainWindow.Key(n) + "=" + folder : line).ToArray();
                // Makes sure the save has something to change, so the final check cannot pass on
                // an untouched file.
                Assert.NotEqual(before, expected);
                // The line count must stay at 64: the last line must survive the rewrite.
                Assert.Equal(64, expected.Length);
                Assert.Equal(expected, File.ReadAllLines(main.ConfigPath));
            }
        }

        [Fact]
        public void Minimise_and_hide_and_a_hidden_window_is_not_refreshed_until_shown_again()
        {
            Dictionary<int, Form> windows = OpenOn("hide", "a_b_c_d_001.bmp", 32);
            Shows(windows, n => new[] { "a_b_c_d_001.bmp" }, Color.Lime);
            foreach (int n in MainWindow.Windows)
            {
                // Btn_Mini must minimise the window.
                main.Ui(() => MainWindow.Get<Button>(windows[n], "Btn_Mini").PerformClick());
                MainWindow.Until(() => main.Ui(() => windows[n].WindowState) == FormWindowState.Minimized, "window " + n + " is minimised");
                // Btn_Close must hide the window, leaving it in OpenForms.
                main.Ui(() => MainWindow.Get<Button>(windows[n], "Btn_Close").PerformClick());
                Assert.False(main.Ui(() => windows[n].Visible));
                // Added while the window is hidden; the list must stay unchanged until it is shown
                // again.
                MainWindow.Picture(Path.Combine(main.ImagePath(n), "a_b_c_d_002.bmp"), 48);
            }
            Thread.Sleep(1500);
            foreach (int n in MainWindow.Windows)
            {
                // Still only the old name after 1.5 s: a hidden window does not relist its folder.
                Assert.Equal(new[] { "a_b_c_d_001.bmp" }, main.List(windows[n]));
            }

            // The button shows the hidden window again, which then lists what changed meanwhile.
            foreach (int n in MainWindow.Windows)
            {
                // The click finds the hidden window in OpenForms and shows that same instance.
                Assert.Same(windows[n], main.Open(n));
                Assert.True(main.Ui(() => windows[n].Visible));
            }
            // Once shown, the window catches up: the newer picture goes on top.
            Shows(windows, n => new DirectoryInfo(main.ImagePath(n)).GetFiles().Select(f => f.Name).Reverse().ToArray(), Color.Lime);
        }

        [Fact]
        public void A_closed_window_stops_watching_and_the_button_opens_a_new_one()
        {
            Dictionary<int, Form> windows = OpenOn("close", "a_b_c_d_001.bmp", 32);
            Shows(windows, n => new[] { "a_b_c_d_001.bmp" }, Color.Lime);
            foreach (int n in MainWindow.Windows)
            {
                // Close from code, not Btn_Close, so the window leaves OpenForms.
                main.Ui(() => windows[n].Close());
                // Deleting the folder would make a window still watching it log the path in red.
                Directory.Delete(main.ImagePath(n), true);
            }
            // A window that still watched its folder would report it missing.
            Thread.Sleep(1500);
            foreach (int n in MainWindow.Windows)
            {
                Assert.DoesNotContain(main.RedLines(), line => line.Contains(main.ImagePath(n)));
                // With the old window closed, the button has to create a new instance.
                Assert.NotSame(windows[n], main.Open(n));
            }
        }

        [Fact]
        public void A_missing_folder_is_reported_in_red_and_tried_again()
        {
            Dictionary<int, Form> windows = new Dictionary<int, Form>();
            foreach (int n in MainWindow.Windows)
            {
                // A path that does not exist yet.
                main.SetImagePath(n, Path.Combine(main.Folder(n), "missing"));
                windows[n] = main.Open(n);
            }
            foreach (int n in MainWindow.Windows)
            {
                // Each window must log a red line naming its missing folder.
                MainWindow.Until(() => main.RedLines().Any(line => line.Contains(main.ImagePath(n))), "window " + n + "'s missing folder is in the log");
                // Creates the folder with one picture, for the window's next try.
                MainWindow.Picture(Path.Combine(Directory.CreateDirectory(main.ImagePath(n)).FullName, "a_b_c_d_001.bmp"), 32);
            }
            // After a failed listing a window waits 30 s before it looks again.
            foreach (int n in MainWindow.Windows)
            {
                // 45 s leaves room for the 30 s wait after a failed listing.
                MainWindow.Until(() => main.List(windows[n]).Length == 1, "window " + n + " lists the folder once it exists", 45);
            }
        }

        [Fact]
        public void A_short_name_and_an_unreadable_picture_are_reported_in_red()
        {
            foreach (int n in MainWindow.Windows)
            {
                string folder = Directory.CreateDirectory(Path.Combine(main.Folder(n), "bad")).FullName;
                // Unlike a_b_c_d_000, this name splits on '_' into fewer than five fields.
                MainWindow.Picture(Path.Combine(folder, "short_name.bmp"), 32);
                main.SetImagePath(n, folder);
                // Counted before opening, so lines from earlier tests cannot satisfy the wait.
                int shortNames = main.RedLines().Count(line => line.Contains("Index was outside the bounds of the array"));
                Form window = main.Open(n);
                MainWindow.Until(() => main.RedLines().Count(line => line.Contains("Index was outside the bounds of the array")) > shortNames, "window " + n + " reports a name with fewer than five fields");
                Thread.Sleep(300);

                // A baseline, so any new red line counts as the report for the unreadable picture.
                int errors = main.RedLines().Length;
                File.Delete(Path.Combine(folder, "short_name.bmp"));
                // Text under a .bmp name, so loading it as a picture fails.
                File.WriteAllText(Path.Combine(folder, "a_b_c_d_000.bmp"), "not a picture");
                MainWindow.Until(() => main.RedLines().Length > errors, "window " + n + " reports an unreadable picture");
                // After the failed load this process must not still hold the file open; OpenFiles
                // lists the paths behind /proc/self/fd.
                Assert.DoesNotContain(Path.Combine(folder, "a_b_c_d_000.bmp"), OpenFiles());
                // Hides the window before the next number is set up.
                main.Ui(() => MainWindow.Get<Button>(window, "Btn_Close").PerformClick());
            }
        }

        [Fact]
        public void Choosing_a_folder_puts_it_in_the_text_box_and_IMAGEn_Path()
        {
            foreach (int n in MainWindow.Windows)
            {
                main.SetImagePath(n, main.Folder(n));
                Form window = main.Open(n);
                MainWindow.Until(() => main.Ui(() => MainWindow.Get<TextBox>(window, "TB_IMGPath").Text) == main.Folder(n), "window " + n + " shows its folder");

                // Cancelling the dialog keeps the folder. A user's next click comes after this
                // click's handler has returned, so the test waits for that too.
                Form dialog = Dialog(window, n, out IAsyncResult pressed);
                // Cancel is found by its text among all nested controls; Single throws unless
                // there is exactly one.
                main.Ui(() => All(dialog).OfType<Button>().Single(b => b.Text == "Cancel").PerformClick());
                // Waiting for the click handler to return makes sure the field and text box have
                // been handled before they are checked.
                MainWindow.Until(() => pressed.IsCompleted, "window " + n + "'s folder dialog closes");
                Assert.Equal(main.Folder(n), main.ImagePath(n));
                Assert.Equal(main.Folder(n), main.Ui(() => MainWindow.Get<TextBox>(window, "TB_IMGPath").Text));

                dialog = Dialog(window, n, out pressed);
                string chosen = main.Ui(() =>
                {
                    // The user picks the first folder in the dialog's tree and presses OK.
                    TreeView tree = All(dialog).OfType<TreeView>().Single();
                    // Selecting the first root node stands in for the user's pick.
                    tree.SelectedNode = tree.Nodes[0];
                    All(dialog).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    // The chosen path is read from the node's RealPath property, looked up by
                    // reflection with non-public flags as well.
                    return (string)tree.SelectedNode.GetType().GetProperty("RealPath", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree.SelectedNode);
                });
                Assert.False(string.IsNullOrEmpty(chosen));
                MainWindow.Until(() => pressed.IsCompleted, "window " + n + "'s folder dialog closes");
                // OK must copy the chosen path into IMAGEn_Path and into the text box.
                Assert.Equal(chosen, main.ImagePath(n));
                Assert.Equal(chosen, main.Ui(() => MainWindow.Get<TextBox>(window, "TB_IMGPath").Text));
                Form reopened = main.Open(n);
                // A window opened again must start on the chosen folder.
                MainWindow.Until(() => main.Ui(() => MainWindow.Get<TextBox>(reopened, "TB_IMGPath").Text) == chosen, "a reopened window " + n + " watches the chosen folder");
            }
        }

        /// <summary>Presses 选择路径 and returns the folder dialog it opens; pressed completes when the click's handler returns.</summary>
        Form Dialog(Form window, int n, out IAsyncResult pressed)
        {
            // BeginInvoke, not Invoke: the click handler stays inside the modal dialog until it
            // closes, and Invoke would block the test thread there too.
            pressed = main.Form.BeginInvoke(new Action(() => MainWindow.Get<Button>(window, "Btn_Select1").PerformClick()));
            Form dialog = null;
            // Polled, because the dialog appears only once the queued click runs on the ui thread;
            // it is the first modal form in OpenForms.
            MainWindow.Until(() => (dialog = main.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal))) != null, "window " + n + "'s folder dialog opens");
            return dialog;
        }

        /// <summary>
        /// Depth-first, each control before its children, so controls inside panels and group boxes
        /// are found too.
        /// </summary>
        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Linux C library call that reads the target of a symbolic link.
        /// </summary>
        [DllImport("libc")]
        static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>The files this process holds open.</summary>
        static string[] OpenFiles() => Directory.GetFiles("/proc/self/fd").Select(fd =>
        {
            // readlink writes no terminating zero and returns the byte count, or -1 on failure,
            // which becomes "".
            byte[] buffer = new byte[4096];
            int length = readlink(fd, buffer, buffer.Length);
            return length > 0 ? System.Text.Encoding.UTF8.GetString(buffer, 0, length) : "";
        }).ToArray();
    }
}

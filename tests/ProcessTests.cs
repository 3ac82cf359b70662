/*
 * Starts the built programs as child processes and checks what they leave behind. Programs copies
 * matching files from the output folder into a fresh temporary folder, starts a program there with
 * the stubs folder searched first on PATH, and gathers its standard output lines. The main window
 * test uses xdotool to find and click windows, then sends a close request through Xlib and expects
 * the process to end within ten seconds. Each update test builds a folder with a config, an
 * installed old program and tar packages, starts the update server, and runs UPDATE. It then
 * checks the installed program, the log under the folder's C: subfolder and the server's output
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Both programs end their own process (Matrix220 on closing, UPDATE by killing itself), so
    /// these run them as the user does, as child processes started from the output folder's files.
    /// </summary>
    public static class Programs
    {
        /// <summary>
        /// Root is two folders above the folder holding the test assembly, and bin and stubs are
        /// resolved under it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Programs).Assembly.Location), "..", ".."));
        public static readonly string Output = Path.Combine(Root, "bin");
        public static readonly string Stubs = Path.Combine(Root, "stubs");

        /// <summary>A fresh folder holding the output folder's files that match the patterns.</summary>
        public static string Folder(params string[] patterns)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets its own
            // folder.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "matrix220-run-" + Guid.NewGuid().ToString("N"))).FullName;
            // File.Copy does not overwrite, so two patterns that match the same file make the
            // second copy throw.
            foreach (string file in patterns.SelectMany(pattern => Directory.GetFiles(Output, pattern)))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            return folder;
        }

        /// <summary>Starts a program in a folder with stubs/ on PATH and MONO_IOMAP=all.</summary>
        public static Process Start(string file, string arguments, string folder, List<string> output = null)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The stubs folder goes first, with the Unix ":" separator, so its programs win over
            // any of the same name later on PATH.
            start.EnvironmentVariables["PATH"] = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process process = Process.Start(start);
            // Handlers run on another thread, hence the lock. A null Data marks the end of the
            // stream, and with no list the lines are dropped.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null && output != null) lock (output) output.Add(e.Data); };
            // Standard error is read and discarded so a chatty child cannot block on a full pipe.
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static string Run(string file, string arguments, string folder)
        {
            List<string> output = new List<string>();
            Process process = Start(file, arguments, folder, output);
            Assert.True(process.WaitForExit(60000), file + " " + arguments + " ended");
            // After the timed wait succeeds, the wait without a timeout also lets the asynchronous
            // output handlers finish, so output is complete before it is joined.
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, file + " " + arguments + " failed");
            return string.Join("\n", output);
        }
    }

    /// <summary>Asks a window to close, as a window manager's close button does.</summary>
    static class X11
    {
        /// <summary>
        /// Pointer-sized fields stand for Xlib's long fields. Size pads the struct to 192 bytes,
        /// the size of an XEvent on 64-bit systems, so XSendEvent can read a whole event.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            public IntPtr data0, data1, data2, data3, data4;
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

        public static void Close(IntPtr window)
        {
            // A null name opens the display given by the DISPLAY environment variable, on a
            // connection separate from the program's own.
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XClientMessageEvent message = new XClientMessageEvent
            {
                type = 33, // ClientMessage
                window = window,
                message_type = XInternAtom(display, "WM_PROTOCOLS", false),
                format = 32,
                data0 = XInternAtom(display, "WM_DELETE_WINDOW", false),
            };
            // With propagate false and an empty event mask, the event goes to the client that
            // created the window, as a window manager's WM_DELETE_WINDOW request does.
            XSendEvent(display, window, false, IntPtr.Zero, ref message);
            // Closing the connection flushes the queued event to the server.
            XCloseDisplay(display);
        }
    }

    public class MainWindowProcessTests
    {
        [Fact]
        public void Closing_the_main_window_ends_the_program_while_a_window_watches_its_folder()
        {
            string folder = Programs.Folder("Matrix220.exe*");
            // image1_path points at the run folder itself, giving the opened window an existing
            // folder to watch.
            File.WriteAllText(Path.Combine(folder, "config.ini"), "image1_path=" + folder);
            // Windows already on screen are remembered so that only the ones this run opens are
            // counted.
            string[] before = Windows("^Matrix220$|^X$");
            Process matrix = Programs.Start("mono", "Matrix220.exe", folder);
            try
            {
                string main = null;
                MainWindow.Until(() => (main = Windows("^Matrix220$").Except(before).FirstOrDefault()) != null, "Matrix220 shows its main window");
                // Matrix[1] is the first button; its window's watcher threads are foreground threads.
                Programs.Run("xdotool", "windowactivate --sync " + main + " mousemove --window " + main + " 60 30 click 1", folder);
                MainWindow.Until(() => Windows("^X$").Except(before).Any(), "Matrix[1] opens its window");
                // xdotool prints window ids in decimal, so the id parses as a long.
                X11.Close(new IntPtr(long.Parse(main)));
                Assert.True(matrix.WaitForExit(10000), "Matrix220 ended");
            }
            finally
            {
                // The process is killed only when the test failed before it exited, so no program
                // outlives the run.
                if (!matrix.HasExited) matrix.Kill();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>The visible windows whose names match.</summary>
        static string[] Windows(string name)
        {
            List<string> output = new List<string>();
            // The ids come back one per line, and an empty array means no visible window matched.
            Process search = Programs.Start("xdotool", "search --onlyvisible --name " + name, Path.GetTempPath(), output);
            search.WaitForExit();
            lock (output) return output.ToArray();
        }
    }

    /// <summary>
    /// Tests in one xUnit collection run one after another, so these runs of UPDATE and the update
    /// server never overlap.
    /// </summary>
    [Collection("UPDATE")]
    public class UpdateTests : IDisposable
    {
        const string ProductCode = "{6F1C2B0E-3A52-4D8B-9E77-2C1D0A5B8F40}";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder with the
        /// UPDATE files and all DLLs.
        /// </summary>
        readonly string folder = Programs.Folder("UPDATE.exe*", "*.dll");
        readonly string packages;
        readonly List<string> server = new List<string>();
        Process serverProcess;

        public UpdateTests()
        {
            packages = Directory.CreateDirectory(Path.Combine(folder, "packages")).FullName;
            // Log reads its file from this C: subfolder.
            Directory.CreateDirectory(Path.Combine(folder, "C:"));
            File.WriteAllText(Path.Combine(folder, "config.ini"), string.Join("\n",
                "equipment_application=Matrix220", "software_version=1.0", "software_name=Matrix220", "application_proCode=" + ProductCode));
            // The installed old version, so that msiexec /x can remove it.
            Package(Path.Combine(folder, "old.msi"), "old program");
            Programs.Run(Path.Combine(Programs.Stubs, "msiexec.exe"), "/i old.msi /passive", folder);
            Assert.Equal("old program", Program());
        }

        /// <summary>
        /// A setup package of the stand-in msiexec. Its 512-byte tar blocks make it 3584 bytes, so
        /// the download ends in a part block. Without a program it installs nothing.
        /// </summary>
        void Package(string path, string program)
        {
            string content = Directory.CreateDirectory(path + ".content").FullName;
            // The 1000-character padding gives the program two 512-byte blocks. With a header
            // each, one block for ProductCode and two end blocks, that is 7 × 512 = 3584 bytes;
            // without a program it is 4 × 512 = 2048.
            if (program != null) File.WriteAllText(Path.Combine(content, "Matrix220.exe"), program.PadRight(1000, '.'));
            File.WriteAllText(Path.Combine(content, "ProductCode"), ProductCode);
            Programs.Run("tar", "-b 1 -cf " + path + " -C " + content + (program != null ? " Matrix220.exe" : "") + " ProductCode", folder);
        }

        /// <summary>
        /// Trimming the dots undoes the padding, so a package made with "old program" reads back as
        /// "old program".
        /// </summary>
        string Program() => File.ReadAllText(Path.Combine(folder, "Matrix220.exe")).TrimEnd('.');

        /// <summary>
        /// A missing log counts as empty, so Contains checks fail and DoesNotContain checks pass.
        /// </summary>
        string Log() => File.Exists(Path.Combine(folder, "C:", "AlneraCloud.log")) ? File.ReadAllText(Path.Combine(folder, "C:", "AlneraCloud.log")) : "";

        void Serve()
        {
            // The server is given the packages folder, and its output lines collect in server.
            serverProcess = Programs.Start("mono", Path.Combine(Programs.Output, "UpdateServer.exe") + " " + packages, folder, server);
            // The lock guards the list against the output handler adding lines at the same time.
            MainWindow.Until(() => { lock (server) return server.Any(line => line.StartsWith("listening")); }, "the update server listens");
        }

        void Update()
        {
            Process update = Programs.Start("mono", "UPDATE.exe", folder);
            Assert.True(update.WaitForExit(120000), "UPDATE ended");
        }

        [Fact]
        public void A_newer_version_is_downloaded_and_replaces_the_installed_program()
        {
            // Version 1.1 in the file name is newer than software_version=1.0 in the config.
            Package(Path.Combine(packages, "Matrix220_1.1.msi"), "new program");
            Serve();
            Update();
            Assert.Equal("new program", Program());
            Assert.Contains("文件写入成功", Log());
            Assert.Contains("软件卸载成功", Log());
            Assert.Contains("软件安装成功", Log());
            Assert.Contains("sent Matrix220_1.1.msi, every echo matched", string.Join("\n", server));
            // The downloaded setup package must be gone from C: once the update has finished.
            Assert.False(File.Exists(Path.Combine(folder, "C:", "setup.msi")));
        }

        [Fact]
        public void A_failed_install_is_tried_again_on_the_uninstalled_program()
        {
            // A package with no program installs nothing, so the first install fails.
            Package(Path.Combine(packages, "Matrix220_1.1.msi"), null);
            Serve();
            Process update = Programs.Start("mono", "UPDATE.exe", folder);
            MainWindow.Until(() => Log().Contains("软件安装失败"), "the first install fails", 150);
            // The next try downloads a package that installs.
            Package(Path.Combine(packages, "Matrix220_1.1.msi"), "new program");
            Assert.True(update.WaitForExit(150000), "UPDATE ended");
            Assert.Equal("new program", Program());
            Assert.Contains("软件安装成功", Log());
            // The retry must not log a failed uninstall.
            Assert.DoesNotContain("软件卸载失败", Log());
        }

        [Fact]
        public void The_same_version_shuts_down_without_a_download()
        {
            // The package carries the installed version, 1.0.
            Package(Path.Combine(packages, "Matrix220_1.0.msi"), "same program");
            Serve();
            Update();
            Assert.Contains("Shutdown", server);
            // No server line starts with "sent", so nothing was downloaded.
            Assert.DoesNotContain(server, line => line.StartsWith("sent"));
            Assert.Equal("old program", Program());
            Assert.DoesNotContain("文件写入", Log());
        }

        [Fact]
        public void An_unreachable_server_is_logged()
        {
            // No server is started, so UPDATE finds nothing listening.
            Update();
            Assert.Contains("UPDATE002", Log());
            Assert.Equal("old program", Program());
        }

        public void Dispose()
        {
            // The server is killed only if a test started it and it is still running, before the
            // folder it runs in is deleted.
            if (serverProcess != null && !serverProcess.HasExited) serverProcess.Kill();
            Directory.Delete(folder, true);
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit.Runners;

namespace Tests
{
    /// <summary>
    /// Runs the tests in this process and ends it: the windows' watcher threads are foreground
    /// threads and would keep any runner alive.
    /// </summary>
    static class Runner
    {
        [DllImport("libc")]
        static extern void _exit(int status);

        static int Main()
        {
            object output = new object();
            ManualResetEvent done = new ManualResetEvent(false);
            ExecutionCompleteInfo result = null;
            AssemblyRunner runner = AssemblyRunner.WithoutAppDomain(typeof(Runner).Assembly.Location);
            runner.OnTestPassed = info => { lock (output) Console.WriteLine("[PASS] " + info.TestDisplayName); };
            runner.OnTestFailed = info => { lock (output) Console.WriteLine("[FAIL] " + info.TestDisplayName + "\n" + info.ExceptionMessage + "\n" + info.ExceptionStackTrace); };
            runner.OnExecutionComplete = info => { result = info; done.Set(); };
            runner.Start(parallel: false);
            done.WaitOne();
            Console.WriteLine((result.TotalTests - result.TestsFailed - result.TestsSkipped) + " passed, " + result.TestsFailed + " failed");
            Console.Out.Flush();
            // Mono's own shutdown after Windows Forms and GDI+ may crash and hang in its crash
            // reporter, so the process ends at once with the tests' status.
            _exit(result.TestsFailed == 0 && result.TotalTests > 0 ? 0 : 1);
            return 0;
        }
    }
}

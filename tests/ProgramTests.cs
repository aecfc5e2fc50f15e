/*
 * Runs the built program in a child dotnet process, with a fresh temp folder as its working
 * directory so each test gets its own log. The first test launches against a live sleep process
 * and expects a second launch to report it is already running. The theory expects bad arguments to
 * print an error and write no log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SatinSyncStart.Tests
{
    // Runs the built program as a user does, with stubs/ first on PATH.
    public class ProgramTests
    {
        static string Run(string dir, params string[] args)
        {
            // Only standard output is redirected, so each assertion sees stdout alone.
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SatinSyncStart.dll"));
            foreach (string arg in args) info.ArgumentList.Add(arg);
            // Stubs folder is reached by climbing four levels from the test output directory.
            string stubs = Path.Combine(AppContext.BaseDirectory, "../../../../stubs");
            info.Environment["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            using Process process = Process.Start(info);
            // Reading to the end before WaitForExit keeps a full pipe from blocking the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        static void WaitFor(Func<bool> done)
        {
            // Polls at most 100 times at 100 ms, about ten seconds, then returns without failing.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        }

        [Fact]
        public void LaunchesWithCmdCharactersStrippedThenReportsAlreadyRunning()
        {
            string dir = Directory.CreateTempSubdirectory().FullName, log = Path.Combine(dir, "satin-sync.log");
            using Process owned = Process.Start("sleep", "60");
            try
            {
                Assert.Equal("", Run(dir, "path=/a b&c|d<e>f^g%h\\", $"process={owned.Id}"));
                WaitFor(() => File.Exists(log) && new FileInfo(log).Length > 0);
                // The log shows & | < > ^ % removed while spaces and backslashes stay, with each
                // argument quoted.
                Assert.Equal($"'path=/a bcdefgh\\' 'process={owned.Id}'\n", File.ReadAllText(log));
                // The same process id makes the second run stop early, so the log keeps one line.
                Assert.Equal("Already running\n", Run(dir, "path=/b", $"process={owned.Id}"));
                Assert.Single(File.ReadAllLines(log));
            }
            finally
            {
                owned.Kill();
                WaitFor(() => Process.GetProcessesByName("satin-sync").Length == 0);
            }
        }

        [Theory]
        [InlineData("path", "Index was outside the bounds of the array.\n")]
        [InlineData("process=x", "The input string 'x' was not in a correct format.\n")]
        public void ReportsBadArgumentWithoutLaunching(string arg, string message)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // A bare "path" with no value is expected to give an index error, and "x" a
            // number-format error.
            Assert.Equal(message, Run(dir, arg));
            Assert.False(File.Exists(Path.Combine(dir, "satin-sync.log")));
        }
    }
}

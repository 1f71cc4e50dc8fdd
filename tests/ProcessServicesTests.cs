using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ObraRo.Tests
{
    public class ProcessServicesTests
    {
        [Fact]
        public void RunCommandReportsTheExitCode()
        {
            bool result = false;
            // "true" exits with 0 and "false" with 1, so RunCommand returns true only for the
            // first.
            Assert.Equal(0, TestFolder.CloseFormsWhile(() => result = ProcessServices.RunCommand("true", "")));
            Assert.True(result);
            Assert.Equal(1, TestFolder.CloseFormsWhile(() => result = ProcessServices.RunCommand("false", "")));
            Assert.False(result);
        }

        [Fact]
        public void LaunchFileOfAMissingPathFails()
        {
            bool result = true;
            // A path that does not exist gives false.
            Assert.Equal(1, TestFolder.CloseFormsWhile(() => result = ProcessServices.LaunchFile("/no/such/file.txt")));
            Assert.False(result);
        }

        [Fact]
        public void LaunchProcessStartsAnExecutable()
        {
            string folder = TestFolder.Create();
            string launcher = Path.Combine(folder, "launch");
            // The script leaves a marker file that shows it ran.
            File.WriteAllText(launcher, "#!/bin/sh\ntouch " + folder + "/started\n");
            Process.Start("chmod", "+x " + launcher).WaitForExit();

            Assert.True(ProcessServices.LaunchProcess(launcher));
            // LaunchProcess returns before the script runs, so the marker is polled for up to 50 ×
            // 100 ms = 5 s.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(folder, "started")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(Path.Combine(folder, "started")));
        }

        [Fact]
        public void CountAndKillAUniquelyNamedProgram()
        {
            // A copy of sleep under a name of this test's own, so no other process is touched.
            string name = "oro" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // The program is a copy of /bin/sleep, so it behaves the same but can be counted and
            // killed by name.
            string program = Path.Combine(TestFolder.Create(), name);
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", "+x " + program).WaitForExit();

            Stopwatch watch = Stopwatch.StartNew();
            // With both flags false, the call returns at once instead of waiting out the 60-second
            // sleep, as the stopwatch check shows.
            Assert.True(ProcessServices.RunCommand(program, "60", false, false));
            Assert.True(ProcessServices.RunCommand(program, "60", false, false));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
            int count = 0;
            // Both copies must be counted.
            Assert.True(ProcessServices.IsProcessRunning(name, ref count));
            Assert.Equal(2, count);

            Assert.True(ProcessServices.KillProcesses(name));
            // The processes may end only after KillProcesses returns, so this polls for up to 5 s.
            for (int i = 0; i < 50 && ProcessServices.IsProcessRunning(name); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(ProcessServices.IsProcessRunning(name));
        }
    }
}

using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace ObraRo
{
    /// <summary>Methods for launching processes, etc.</summary>
    public static class ProcessServices
    {        
        /// <summary>
        /// Returns at once; the result of LaunchFile is dropped, and any message box is shown from
        /// a pool thread.
        /// </summary>
        public static void LaunchFileInSeperateThread(string filename)
        {
            WaitCallback callback = new WaitCallback(LaunchFileWorker);
            ThreadPool.QueueUserWorkItem(callback, filename);
        }

        private static void LaunchFileWorker(object param)
        {
            LaunchFile((string)param);
        }

        public static bool LaunchFile(string filename)
        {
            // A directory is accepted too, so Process.Start opens it in the shell instead of
            // failing.
            if (File.Exists(filename) || Directory.Exists(filename))
            {
                try
                {
                    Process.Start(filename);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    KSLLogging.Log(ex);
                    return false;
                }
                return true;
            }

            // Reached when the path is neither a file nor a directory; the user is told and
            // nothing is started.
            MessageBox.Show(filename + " not found.");
            return false;
        }

        /// <summary>
        /// Same as LaunchFileInSeperateThread, but with no existence check before starting the
        /// command.
        /// </summary>
        public static void LaunchProcessInSeperateThread(string command)
        {
            WaitCallback callback = new WaitCallback(LaunchProcessWorker);
            ThreadPool.QueueUserWorkItem(callback, command);
        }

        private static void LaunchProcessWorker(object param)
        {
            LaunchProcess((string)param);
        }

        public static bool LaunchProcess(string command)
        {
            try
            {
                Process.Start(command);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                KSLLogging.Log(ex);
                return false;
            }

            return true;
        }

        public static bool RunCommand(string cmd, string arguments)
        {
            // Defaults to showing the window and blocking until the command exits.
            return RunCommand(cmd, arguments, true, true);
        }

        public static bool RunCommand(string cmd, string arguments, bool showWindow, bool waitForExit)
        {
            bool result = true;
            Process p = null;
            try
            {
                p = new Process();

                p.StartInfo.FileName = cmd;
                p.StartInfo.Arguments = arguments;                
                // CreateNoWindow is set only from showWindow; the shell-execute setting is left as
                // it is.
                p.StartInfo.CreateNoWindow = !showWindow;

                // Start the process.
                result = p.Start();

                // Waits here for the process to exit.
                if (waitForExit)
                {
                    p.WaitForExit();
                    // Any nonzero exit code counts as failure. When waitForExit is false, the exit
                    // code is never checked and the result only reflects whether Start succeeded.
                    if (p.ExitCode != 0)
                    {
                        MessageBox.Show("Command failed with return code: "
                            + p.ExitCode.ToString(), "Error");
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                KSLLogging.Log(ex);
                result = false;
            }
            finally
            {
                if (p != null)
                {
                    p.Dispose();
                }
            }
            return result;
        }

        public static bool IsProcessRunning(string processName)
        {
            int count = 0;
            return IsProcessRunning(processName, ref count);
        }

        public static bool IsProcessRunning(string processName, ref int count)
        {   
            // The name is matched without path or ".exe"; count is always overwritten, even when
            // zero processes match.
            count = Process.GetProcessesByName(processName).Length;                        
            return (count > 0);
        }
        
        public static bool KillProcesses(string processName)
        {
            try
            {
                // The first process that fails to die stops the loop, so processes after it are
                // left running and false is returned.
                foreach (Process p in System.Diagnostics.Process.GetProcessesByName(processName))
                {                    
                    p.Kill();        
                }                               
            }
            catch (Exception ex)
            {
                KSLLogging.Log(ex);
                return false;
            }
            return true;            
        }
    }
}

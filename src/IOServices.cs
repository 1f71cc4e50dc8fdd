/*
 * Gathers static file-system helpers: classifying project-file extensions, per-user storage, a
 * shared temporary folder, recursive copy, delete and rename over folder trees, running commands
 * through a temporary batch file, and resolving or reconnecting mapped network drives through
 * mpr.dll. LiveProjectTempFolder is created under the system temp path on first use and cached.
 * GetTempFileName hands out empty files in it, and CleanupLiveProjectTempFolder deletes the files
 * it holds. Exists retries a failed lookup after RestoreNetworkConnection, so a dropped mapped
 * drive can come back before a file is reported missing. Many methods log through KSLLogging and
 * return null or false instead of throwing.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace ObraRo
{
    public class IOServices
    {
        /// <summary>
        /// The extension constants keep their leading dot, matching what Path.GetExtension returns,
        /// and are compared case-insensitively.
        /// </summary>
        private const string mppExtension = ".mpp";
        private const string mptExtension = ".mpt";
        private const string mpxExtension = ".mpx";
        private const string xmlExtension = ".xml";
        /// <summary>
        /// Level 1 asks WNetGetUniversalName for a UNIVERSAL_NAME_INFO result.
        /// </summary>
        private const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        /// <summary>
        /// Win32 status meaning the supplied buffer is too small; the API then writes the required
        /// size back into bufferSize.
        /// </summary>
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_NOT_CONNECTED = 2250;
        private const int MAX_PATH = 260;
        private const string LiveProjectTempFolderName = "LiveProject Temporary";

        /// <summary>
        /// Built on the first read of UserAppDataPath and reused afterwards.
        /// </summary>
        private static string userAppDataPathCached;
	    /// <summary>
	    /// Stays null until LiveProjectTempFolder succeeds once, and is reset to null after a
	    /// failure so that the next read tries again.
	    /// </summary>
	    private static string liveprojectTempFolder = null;

        /// <summary>
        /// Maps a path on a redirected drive letter to its network form.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetUniversalName(string localPath, int dwInfoLevel, IntPtr buffer, ref int bufferSize);
        /// <summary>
        /// Reconnects a remembered network connection for a device name such as "Z:".
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetRestoreConnectionW(IntPtr hWnd, string localDrive);


        /// <summary>
        /// Return true if the filename contains a valid directory path to a MS-Project file.
        /// </summary>
        public static bool IsMSProjectExtension(string filename)
        {
            string extension = GetExtension(filename);
            // Only .mpp, .mpt and .mpx count here; .xml is recognised separately by IsMsdpiFile.
            return IsMppFile(extension) || IsMpxFile(extension);
        }

        /// <summary>
        /// Returns true if the extension is valid for a MS Project file with an MPP format.
        /// </summary>
        public static bool IsMppFile(string extension)
        {
            return (extension.Equals(mppExtension, StringComparison.CurrentCultureIgnoreCase) ||
                    extension.Equals(mptExtension, StringComparison.CurrentCultureIgnoreCase));             
        }

        /// <summary>
        /// Returns true if the extension is valid for a MS Project file with an MPX format.
        /// </summary>
        public static bool IsMpxFile(string extension)
        {
            return (extension.Equals(IOServices.mpxExtension, StringComparison.CurrentCultureIgnoreCase));
        }
        /// <summary>
        /// Returns true if the extension is valid for a MSDPI (KID) file.
        /// </summary>
        public static bool IsMsdpiFile(string extension)
        {
            return (extension.Equals(IOServices.xmlExtension, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Return the extension portion of the filename.
        /// </summary>
        public static string GetExtension(string filename)
        {
            if (filename == null)
            {
                return null;
            }
            string name = SecureFile.GetFilename(filename);
            // Path.GetExtension gives ".mpp" for "plan.mpp" and an empty string for a name without
            // a dot, and an empty string matches no project extension.
            return Path.GetExtension(name);
        }

        public static string UserAppDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(userAppDataPathCached))
                {
                    // Yields ApplicationData\CompanyName\ProductName, with both names taken from
                    // the running assembly's attributes.
                    userAppDataPathCached = Path.Combine(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        Application.CompanyName), Application.ProductName);
                }
                return userAppDataPathCached;
            }
        }

        public static FileStream GetIsolatedStorageFile(string filename, ref IsolatedStorageFile store)
        {
            try
            {
                // A domain with an activation context (an application started from a deployment
                // manifest) keeps the file in its isolated store; store is handed back so the
                // caller can dispose it after closing the stream.
                if (AppDomain.CurrentDomain.ActivationContext != null)
                {
                    store = IsolatedStorageFile.GetUserStoreForApplication();
                    IsolatedStorageFileStream result =
                        new IsolatedStorageFileStream(filename, FileMode.OpenOrCreate, store);
                    return result;
                }
                else
                {
                    // FileMode.OpenOrCreate does not create directories, so the AppData folder is
                    // created first.
                    Directory.CreateDirectory(UserAppDataPath);
                    // OpenOrCreate keeps existing contents, so readers see earlier data and
                    // writers overwrite from position 0.
                    FileStream fs = new FileStream(Path.Combine(UserAppDataPath, filename), FileMode.OpenOrCreate);
                    return fs;
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
            }
            // Any failure is logged and yields null, so callers must check the stream before use.
            return null;
        }

       public static bool CopyFromIsolatedStorageFile(string source, string destination)
        {
            bool result = false;
            IsolatedStorageFile store = null;
            try
            {
                // A null source stream throws when Position is set below; that lands in the catch
                // and the method returns false.
                using (FileStream sStream = GetIsolatedStorageFile(source, ref store))
                using (FileStream dStream = new FileStream(destination, FileMode.Create, FileAccess.Write))
                {
                    // 0x10000 is 65536 bytes copied per Read.
                    int bufferSize = 0x10000;
                    byte[] buffer = new byte[bufferSize];
                    // The store stream is opened with OpenOrCreate, so it is rewound to copy the
                    // whole file.
                    sStream.Position = 0;
                    int bytesRead;
                    do
                    {
                        // The loop ends once Read returns 0, and the final zero-length Write adds
                        // nothing.
                        bytesRead = sStream.Read(buffer, 0, bufferSize);
                        dStream.Write(buffer, 0, bytesRead);
                    } while (bytesRead != 0);
                }
                result = true;
            }
            catch (Exception) { ; }
            finally
            {
                // store is set only on the isolated-storage path, and it is disposed after both
                // streams have been closed by the using blocks.
                if (store != null)
                {
                    store.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Return the Filespec for the server's temporary folder.
        /// </summary>
        public static string LiveProjectTempFolder
        {
            get
            {
                if (liveprojectTempFolder != null)
                {
                    return liveprojectTempFolder;
                }

                try
                {
                    // For example, the temp path plus "LiveProject Temporary"; CreateDirectory is
                    // only called when the folder is absent.
                    liveprojectTempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), LiveProjectTempFolderName);
                    if (!System.IO.Directory.Exists(liveprojectTempFolder))
                    {
                        System.IO.Directory.CreateDirectory(liveprojectTempFolder);
                    }
                    return liveprojectTempFolder;
                }
                catch (Exception e)
                {
                    // Clearing the cache lets the next read retry creating the folder.
                    liveprojectTempFolder = null;
                    KSLLogging.Log(e);
                }
                return null;
            }
        }

        public static string GetTempFileName()
        {
            string tempFolder = LiveProjectTempFolder;
            if (tempFolder == null)
            {
                // Falls back to the system temp folder when the shared folder can't be made.
                return System.IO.Path.GetTempFileName();
            }
            try
            {
                string tempFile = System.IO.Path.Combine(tempFolder, System.IO.Path.GetRandomFileName());
                // Creating and closing the file at once reserves the random name as an empty file,
                // just as Path.GetTempFileName does.
                System.IO.File.Create(tempFile).Close();
                return tempFile;
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
            }
            return System.IO.Path.GetTempFileName();
        }

        public static void CleanupLiveProjectTempFolder()
        {
            string tempFolder = LiveProjectTempFolder;
            if (tempFolder == null)
            {
                return;
            }
            try
            {
                System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(tempFolder);
                // Only files directly in the folder are removed; subfolders and their contents
                // stay.
                System.IO.FileInfo[] files = directory.GetFiles();
                foreach (System.IO.FileInfo file in files)
                {
                    // The first failed delete ends the loop, so the files after it remain.
                    System.IO.File.Delete(file.FullName);
                }                
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
            }
        }

        // This CopyFolder copies files but not directories that are attributed as hidden
        public static void CopyFolder(string sourceFolder, string destinationFolder)
        {
            // Destination would be backupRoot\filename
            System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(sourceFolder);
            
            // destinationFolder must already exist for the top level, since only subfolders are
            // created below, at each level before recursing into them.
            CopyFolderFiles(sourceFolder, destinationFolder);

            // Handle subfolders
            foreach (System.IO.DirectoryInfo subDirectory in directory.GetDirectories())
            {
                string destDirectory = System.IO.Path.Combine(destinationFolder, subDirectory.Name);
                System.IO.Directory.CreateDirectory(destDirectory);
                CopyFolder(subDirectory.FullName, destDirectory);
            }
        }

        public static void CopyFolderFiles(string sourceFolder, string destinationFolder)
        {
           // Destination would be backupRoot\filename
            System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(sourceFolder);
            
            // Copy files into new destination
            System.IO.FileInfo[] bareFiles = directory.GetFiles();
            foreach (System.IO.FileInfo bareFile in bareFiles)
            {
                string filePath = System.IO.Path.Combine(destinationFolder, bareFile.Name);
                // true overwrites a file of the same name in the destination.
                System.IO.File.Copy(bareFile.FullName, filePath, true);
            }
        }

        public static void CopyFile(string sourceFile, string destinationFolder)
        {
            // Destination would be backupRoot\filename
            string filePath = System.IO.Path.Combine(destinationFolder, GetFileName(sourceFile));
            // The destination keeps the source's file name, and an existing copy is overwritten.
            System.IO.File.Copy(sourceFile, filePath, true);
        }

        public static void DeleteDirectory(string target)
        {
            // Best effort: each failure is swallowed and the rest go on. Files go first so that
            // the directories can be empty when Directory.Delete, which is not recursive here,
            // reaches them.
            foreach (string file in System.IO.Directory.GetFiles(target))
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch { ; }
            }

            foreach (string subDirectory in System.IO.Directory.GetDirectories(target))
            {
                // The recursive call has already tried to delete subDirectory at its end, so this
                // second attempt also just swallows any failure.
                DeleteDirectory(subDirectory);
                try
                {
                    System.IO.Directory.Delete(subDirectory);
                }
                catch { ; }
            }

            try
            {
                // Succeeds only if everything inside was removed; otherwise the folder stays with
                // no error reported.
                System.IO.Directory.Delete(target);
            }
            catch { ; }
        }

        public static void StripExtension(string sourceFolder, string extension)
        {
            // false selects stripping; AddExtension passes true to append instead, and neither
            // skips any extension.
            StripExtension(sourceFolder, extension, false, null);            
        }

        public static void AddExtension(string sourceFolder, string extension)
        {
            StripExtension(sourceFolder, extension, true, null);
        }

        public static void StripExtension(string sourceFolder, string extension, bool addExtension, List<string> ignoredExtensions)
        {
            System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(sourceFolder);

            // Files at this level are renamed before the walk descends, so every folder in the
            // tree is handled.
            StripExtensionFromFiles(sourceFolder, extension, addExtension, ignoredExtensions);

            // Handle subfolders
            foreach (System.IO.DirectoryInfo subDirectory in directory.GetDirectories())
            {
                StripExtension(subDirectory.FullName, extension, addExtension, ignoredExtensions);
            }
        }

        public static void StripExtensionFromFiles(string sourceFolder, string extension, bool addExtension, List<string> ignoredExtensions)
        {
            System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(sourceFolder);

            // Strip out extensions from messaged files to revert back to MTF
            System.IO.FileInfo[] bareFiles = directory.GetFiles();
            // GetFiles returns a snapshot taken before any rename, so a renamed file is not
            // visited again in this pass.
            foreach (System.IO.FileInfo bareFile in bareFiles)
            {
                string filename = bareFile.FullName;
                // Matches FileInfo.Extension, including its dot and case-sensitively, against the
                // ignore list; a null list ignores nothing.
                if (ignoredExtensions == null || !ignoredExtensions.Contains(bareFile.Extension))
                {
                    if (!addExtension)
                    {
                        // Only an exact, case-sensitive match on the last extension is stripped.
                        if (bareFile.Extension == extension)
                        {
                            // With extension ".msg", "C:\in\a.txt.msg" becomes "C:\in\a.txt".
                            string truncName = filename.Substring(0, filename.Length - extension.Length);
                            bareFile.MoveTo(truncName);
                        }
                    }
                    else
                    {
                        // Appended to every file regardless of its current extension: "a.txt" plus
                        // ".msg" gives "a.txt.msg". MoveTo throws if the target exists, which ends
                        // the whole walk.
                        string newName = filename + extension;
                        bareFile.MoveTo(newName);
                    }
                }
            }
 
        }

        public static bool DeleteFileSafe(string filename)
        {
            try
            {
                // A file that is already absent counts as success.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
                // false means the delete itself threw.
                return false;
            }
            return true;
        }

        public static string GetFileName(string path)
        {
            try
            {
                // Path.GetFileName throws on a path it rejects; the manual split below then takes
                // the text after the last backslash, and yields null if there is no backslash.
                return System.IO.Path.GetFileName(path);
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
            }

            try
	        {
		        int slashPosition = path.LastIndexOf('\\');
		        if (slashPosition != -1)
		        {
			        return path.Substring(slashPosition+1);
		        }
	        }
	        catch (Exception e)
	        {
                KSLLogging.Log(e);
	        }
	        return null;
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            try
            {
                // Returns null instead of throwing when the path is rejected.
                return System.IO.Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
            }
            return null;
        }

        public static void RemoveReadOnly(string filename)
        {
            if (File.Exists(filename))
            {
                // Clears only the ReadOnly bit and leaves the other attributes as they were.
                File.SetAttributes(filename, File.GetAttributes(filename) & ~(FileAttributes.ReadOnly));
            }
        }

        public static void SetReadOnly(string filename)
        {
            if (File.Exists(filename))
            {
                File.SetAttributes(filename, File.GetAttributes(filename) | FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// Take an array of commands, place them into a text batch file, and execute the batchfile.
        /// </summary>
        public static int RunCmdsInBatchFile(string filename, List<string> lines, int maxTime)
        {
            // File.CreateText replaces any existing file at filename before the commands are
            // written.
            CreateTextFile(filename, lines);

	        int exitCode = 0;
            System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo(filename);
            processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;
            processStartInfo.CreateNoWindow = true;
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(processStartInfo))
            {
                // maxTime is in milliseconds; zero or less waits with no limit.
                if (maxTime > 0)
                {
                    // If the timeout expires the process is still running, so it is ended before
                    // its ExitCode is read and the batch file deleted.
                    if (!process.WaitForExit(maxTime)) // In milli-seconds.
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
                else
                {
                    process.WaitForExit();
                }
                exitCode = process.ExitCode;
            }

            // The batch file is removed once the process has ended; a failed delete is only
            // logged.
            DeleteFileSafe(filename);

	        return exitCode;
        }

        public static void CreateTextFile(string filename, List<string> lines)
        {
            // Each entry becomes one line of the batch file, in list order.
            using (StreamWriter stream = File.CreateText(filename))
            {
                foreach (string line in lines)
                {
                    stream.WriteLine(line);
                }
                stream.Flush();
            }
        }

        public static bool Exists(string path)
        {
            if (File.Exists(path))
            {
                return true;
            }
            else
            {
                // This runs only after the first check fails; the reconnect attempt makes no
                // change when the drive is already ready.
                IOServices.RestoreNetworkConnection(path);
                if (File.Exists(path))
                {
                    return true;
                }
            }
            return false;
        }
        
        public static string ConvertLocalPathToUnc(string localPath)
        {
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int bufferSize = 0;
                // The first call passes no buffer and size 0 to learn the size needed, which the
                // API reports together with ERROR_MORE_DATA.
                int status = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, buffer, ref bufferSize);
                if (status == ERROR_MORE_DATA)
                {
                    buffer = Marshal.AllocHGlobal(bufferSize);
                    // The second call fills a buffer of exactly the reported size.
                    status = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, buffer, ref bufferSize);
                    if (status != 0)
                    {
                        return null;
                    }
                }
                else
                {
                    // Any other status on the size probe, such as a path that is not on a
                    // redirected drive, gives null.
                    return null;
                }
                // Level 1 fills a UNIVERSAL_NAME_INFO: a pointer to the UNC name, which the
                // buffer holds after it.
                return Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer));
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
            }
            finally
            {
                // FreeHGlobal does nothing for IntPtr.Zero, so returns made before the allocation
                // pass through here without effect.
                Marshal.FreeHGlobal(buffer);
            }
            return null;
        }

        /// <summary>
        /// Reestablish a lost directory connection so a file can be accessed or saved.
        /// </summary>
	    public static bool RestoreNetworkConnection(String path)
	    {
		    try
		    {

			    // For "Z:\plans\a.mpp" the root is "Z:\"; a UNC root makes DriveInfo throw, and
			    // that case ends in the catch with false.
			    string driveLetter = System.IO.Path.GetPathRoot(path);
			    DriveInfo drive = new DriveInfo(driveLetter);
			
			    // if we can access the drive, the drive exists, and so our problem is not
			    // in network mappings
			    if (drive.IsReady) return false;

			    // WNetRestoreConnectionW takes the device name without the backslash, so "Z:\" is
			    // cut to "Z:".
			    if (driveLetter != null && driveLetter.Length > 2)
			    {
				    driveLetter = driveLetter.Substring(0, 2);
			    }

			    // 0 means the connection was restored; a positive code is raised as a
			    // Win32Exception, logged, and reported as false.
			    int status = WNetRestoreConnectionW(IntPtr.Zero, driveLetter);
			    if(status > 0)
				    throw new Win32Exception(status);
		    }
		    catch (Exception e)
		    {
			    KSLLogging.Log(e);
                return false;
		    }

		    // true only when the drive was not ready and the reconnect call returned 0.
		    return true;
	    }
    }
}

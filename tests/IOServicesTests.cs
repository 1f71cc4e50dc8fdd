using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Xunit;

namespace ObraRo.Tests
{
    public class IOServicesTests
    {
        [Fact]
        public void ProjectExtensions()
        {
            Assert.True(IOServices.IsMSProjectExtension("plan.mpp"));
            Assert.True(IOServices.IsMSProjectExtension("plan.MPT"));
            Assert.True(IOServices.IsMSProjectExtension("plan.mpx"));
            // An appended .lpsec still counts by the extension before it.
            Assert.True(IOServices.IsMSProjectExtension("plan.mpp.lpsec"));
            Assert.False(IOServices.IsMSProjectExtension("plan.txt"));
            // IsMsdpiFile takes just an extension and ignores case.
            Assert.True(IOServices.IsMsdpiFile(".XML"));
            Assert.False(IOServices.IsMsdpiFile(".mpp"));
        }

        [Fact]
        public void TempFilesLiveInTheTempFolderUntilCleanup()
        {
            Assert.True(Directory.Exists(IOServices.LiveProjectTempFolder));
            string tempFile = IOServices.GetTempFileName();
            // The temp file is created at once, empty, inside the temp folder.
            Assert.Equal(IOServices.LiveProjectTempFolder, Path.GetDirectoryName(tempFile));
            Assert.Equal(0, new FileInfo(tempFile).Length);

            IOServices.CleanupLiveProjectTempFolder();
            // Directory.GetFiles throws on a missing folder. Cleanup therefore empties the folder
            // but keeps it.
            Assert.Empty(Directory.GetFiles(IOServices.LiveProjectTempFolder));
        }

        [Fact]
        public void CopyAndDeleteFolders()
        {
            string source = TestFolder.Create();
            Directory.CreateDirectory(Path.Combine(source, "sub", "deeper"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "deeper", "b.txt"), "b");
            string destination = TestFolder.Create();

            // Subfolders are copied with their contents into a destination that already exists.
            IOServices.CopyFolder(source, destination);
            Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(destination, "sub", "deeper", "b.txt")));

            string single = TestFolder.Create();
            // The second argument is a folder, and the copy keeps the file's name.
            IOServices.CopyFile(Path.Combine(source, "a.txt"), single);
            Assert.Equal("a", File.ReadAllText(Path.Combine(single, "a.txt")));

            IOServices.DeleteDirectory(destination);
            Assert.False(Directory.Exists(destination));
        }

        [Fact]
        public void StripAndAddExtensionsThroughSubfolders()
        {
            string folder = TestFolder.Create();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "plan.mpp.tmp"), "");
            File.WriteAllText(Path.Combine(folder, "sub", "notes.txt.tmp"), "");
            File.WriteAllText(Path.Combine(folder, "sub", "keep.log"), "");

            // The suffix is removed in subfolders too, and files without it are left alone.
            IOServices.StripExtension(folder, ".tmp");
            Assert.True(File.Exists(Path.Combine(folder, "plan.mpp")));
            Assert.True(File.Exists(Path.Combine(folder, "sub", "notes.txt")));

            // After this call notes.txt carries .bak, while keep.log, whose extension is in the
            // list, keeps its name.
            IOServices.StripExtension(folder, ".bak", true, new List<string> { ".log" });
            Assert.True(File.Exists(Path.Combine(folder, "sub", "notes.txt.bak")));
            Assert.True(File.Exists(Path.Combine(folder, "sub", "keep.log")));
            IOServices.AddExtension(folder, ".x");
            // AddExtension appends to every file, so plan.mpp gained .bak above and now .x as
            // well.
            Assert.True(File.Exists(Path.Combine(folder, "plan.mpp.bak.x")));
        }

        [Fact]
        public void FileHelpers()
        {
            string folder = TestFolder.Create();
            string path = Path.Combine(folder, "lines.txt");
            IOServices.CreateTextFile(path, new List<string> { "one", "two" });
            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(path));

            IOServices.SetReadOnly(path);
            Assert.True(File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));
            IOServices.RemoveReadOnly(path);
            Assert.False(File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));

            Assert.Equal("lines.txt", IOServices.GetFileName(path));
            Assert.Equal("lines", IOServices.GetFileNameWithoutExtension(path));
            Assert.Equal(".txt", IOServices.GetExtension(path));
            Assert.True(IOServices.Exists(path));
            Assert.False(IOServices.Exists(Path.Combine(folder, "missing.txt")));
            // A folder does not count as existing; only files do.
            Assert.False(IOServices.Exists(folder));
        }

        /// <summary>
        /// Creates an empty file and waits for chmod to finish, so the execute bit is set before
        /// the file is used.
        /// </summary>
        static string Executable(string name)
        {
            string path = Path.Combine(TestFolder.Create(), name);
            File.WriteAllText(path, "");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        [Fact]
        public void BatchFileRunsAndIsDeletedEvenAfterMaxTime()
        {
            // The files are made executable first, as a shell runs only those here; writing the
            // commands keeps that mode.
            string batch = Executable("quick.sh");
            // The return value is the script's exit code, and the batch file is deleted
            // afterwards.
            Assert.Equal(3, IOServices.RunCmdsInBatchFile(batch, new List<string> { "#!/bin/sh", "exit 3" }, 0));
            Assert.False(File.Exists(batch));

            batch = Executable("slow.sh");
            Stopwatch watch = Stopwatch.StartNew();
            // exec lets sleep take over the shell's process. With a limit of 500, the call must
            // return well before the 60-second sleep ends.
            IOServices.RunCmdsInBatchFile(batch, new List<string> { "#!/bin/sh", "exec sleep 60" }, 500);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
            Assert.False(File.Exists(batch));
        }

        [Fact]
        public void UserFilesOpenAndCopyOut()
        {
            // UserAppDataPath is pointed at a folder that does not exist yet, so no user's data is
            // removed.
            FieldInfo cached = typeof(IOServices).GetField("userAppDataPathCached", BindingFlags.NonPublic | BindingFlags.Static);
            // The private static field is found by name. If it is renamed, GetField gives null and
            // SetValue throws NullReferenceException.
            cached.SetValue(null, Path.Combine(TestFolder.Create(), "user"));
            try
            {
                Assert.False(Directory.Exists(IOServices.UserAppDataPath));
                IsolatedStorageFile store = null;
                // A unique name keeps this file apart from any other in the store.
                string name = "iso-" + Guid.NewGuid().ToString("N") + ".txt";
                using (FileStream stream = IOServices.GetIsolatedStorageFile(name, ref store))
                {
                    Assert.NotNull(stream);
                    // The writer is never disposed, so AutoFlush is what gets the text into the
                    // stream before the stream closes.
                    new StreamWriter(stream) { AutoFlush = true }.Write("per user");
                }
                // The file lands in UserAppDataPath, so the call above also created that folder.
                Assert.Equal("per user", File.ReadAllText(Path.Combine(IOServices.UserAppDataPath, name)));

                string destination = Path.Combine(TestFolder.Create(), "copy.txt");
                Assert.True(IOServices.CopyFromIsolatedStorageFile(name, destination));
                Assert.Equal("per user", File.ReadAllText(destination));

                Directory.CreateDirectory(Path.Combine(IOServices.UserAppDataPath, "folder"));
                // A folder of that name is not copied, and the call returns false.
                Assert.False(IOServices.CopyFromIsolatedStorageFile("folder", destination));
            }
            finally
            {
                // Cleared again so other tests do not see this test's folder.
                cached.SetValue(null, null);
            }
        }
    }
}

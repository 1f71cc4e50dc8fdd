using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace ObraRo.Tests
{
    public class SecureFileTests
    {
        /// <summary>
        /// A serializable subclass that GetSecureFile is expected to reject by its type.
        /// </summary>
        [Serializable]
        class OtherSecureFile : SecureFile
        {
        }

        static string WriteData(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SavedFileReadsBackWithTheParticipantPasswordOnly()
        {
            string folder = TestFolder.Create();
            string source = WriteData(folder, "plan.mpp", "project data");
            string path = Path.Combine(folder, "plan.mpp.lpsec");
            SecureFile secureFile = new SecureFile();
            // No admin password is set, so null passes as the admin password.
            Assert.True(secureFile.UpdateParticipantPassword(null, "participant"));
            Assert.True(secureFile.ReadFileData(null, source));
            Assert.True(SecureFile.SaveSecureFile(null, path, secureFile));

            SecureFile loaded = SecureFile.GetSecureFile(path, true);
            // GetSecureFile reads from disk and gives a new object.
            Assert.NotSame(secureFile, loaded);
            Assert.Equal(File.ReadAllBytes(source), loaded.GetFileData("participant"));
            // A wrong or null participant password gives null, not the data.
            Assert.Null(loaded.GetFileData("wrong"));
            Assert.Null(loaded.GetFileData(null));
            Assert.True(SecureFile.ValidateParticipantPassword(path, "participant"));
        }

        [Fact]
        public void WrongAdminPasswordChangesNothing()
        {
            string folder = TestFolder.Create();
            string first = WriteData(folder, "first.mpp", "first");
            string second = WriteData(folder, "second.mpp", "second");
            string path = Path.Combine(folder, "plan.mpp.lpsec");
            SecureFile secureFile = new SecureFile();
            secureFile.UpdateAdminPassword(null, "admin");
            // A wrong current admin password is rejected, and "admin" stays in force, as the later
            // saves show.
            Assert.False(secureFile.UpdateAdminPassword("wrong", "other"));
            secureFile.ReadFileData("admin", first);

            // A refused save must not create the file.
            Assert.False(SecureFile.SaveSecureFile("wrong", path, secureFile));
            Assert.False(File.Exists(path));
            Assert.True(SecureFile.SaveSecureFile("admin", path, secureFile));
            Assert.False(SecureFile.UpdateSecureFile("wrong", path, second));

            // A refused read keeps the data read before. With no participant password set,
            // GetFileData(null) returns it.
            Assert.False(secureFile.ReadFileData("wrong", second));
            Assert.Equal(File.ReadAllBytes(first), secureFile.GetFileData(null));
            Assert.False(secureFile.WriteFileData("wrong", Path.Combine(folder, "out.mpp")));
            Assert.False(File.Exists(Path.Combine(folder, "out.mpp")));
            Assert.True(secureFile.WriteFileData("admin", Path.Combine(folder, "out.mpp")));
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(Path.Combine(folder, "out.mpp")));

            // A missing source file fails the update.
            Assert.False(SecureFile.UpdateSecureFile("admin", path, Path.Combine(folder, "missing.mpp")));
            Assert.True(SecureFile.UpdateSecureFile("admin", path, second));
            // The update replaces the data inside the saved container.
            Assert.Equal(File.ReadAllBytes(second), SecureFile.GetSecureFile(path, true).GetFileData(null));
        }

        [Fact]
        public void PathWithoutAContainerThrows()
        {
            string path = WriteData(TestFolder.Create(), "plain.lpsec", "not a container");
            // A file that is not a container throws instead of giving false.
            Assert.ThrowsAny<Exception>(() => SecureFile.ValidateParticipantPassword(path, "x"));
        }

        [Fact]
        public void ContainerNames()
        {
            Assert.True(SecureFile.IsSecureFile("plan.mpp.lpsec"));
            Assert.True(SecureFile.IsSecureFile("plan.mpp.LPSEC"));
            Assert.False(SecureFile.IsSecureFile("plan.mpp"));
            // GetFilename removes .lpsec and leaves other names as they are.
            Assert.Equal("plan.mpp", SecureFile.GetFilename("plan.mpp.lpsec"));
            Assert.Equal("plan.mpp", SecureFile.GetFilename("plan.mpp"));
        }

        [Fact]
        public void ProjectFileReadsBackWithItsHiddenColumns()
        {
            string folder = TestFolder.Create();
            string source = WriteData(folder, "plan.mpp", "project data");
            string path = Path.Combine(folder, "plan.mpp.lpsec");
            SecureProjectFile projectFile = new SecureProjectFile();
            projectFile.UpdateAdminPassword(null, "admin");
            projectFile.ReadFileData("admin", source);
            // The hidden column lists are saved with the container.
            projectFile.SetHiddenTaskColumns("admin", new List<string> { "Cost", "Work" });
            projectFile.SetHiddenResourceColumns("admin", new List<string> { "Rate" });
            Assert.True(SecureFile.SaveSecureFile("admin", path, projectFile));

            // GetSecureFile gives back the derived type.
            SecureProjectFile loaded = Assert.IsType<SecureProjectFile>(SecureFile.GetSecureFile(path, true));
            Assert.Equal(File.ReadAllBytes(source), loaded.GetFileData(null));
            Assert.Equal(new List<string> { "Cost", "Work" }, loaded.GetHiddenTaskColumns());
            Assert.Equal(new List<string> { "Rate" }, loaded.GetHiddenResourceColumns());
        }

        [Fact]
        public void ContainerOfAnotherTypeReadsAsNull()
        {
            string path = Path.Combine(TestFolder.Create(), "other.lpsec");
            using (MemoryStream stream = new MemoryStream())
            {
                // Serialized and encrypted with SecureFile.Key, the file decrypts and
                // deserializes, but its type is one GetSecureFile does not accept.
                new BinaryFormatter().Serialize(stream, new OtherSecureFile());
                EncryptionServices.EncryptToFile(stream, path, SecureFile.Key);
            }
            // The type check gives null and leaves its reason in ErrorMessage.
            Assert.Null(SecureFile.GetSecureFile(path, true));
            Assert.Contains("Unexpected type", SecureFile.ErrorMessage);
        }
    }
}

using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;

namespace ObraRo.Tests
{
    public class EncryptionServicesTests
    {
        [Fact]
        public void TextRoundTripNeedsTheSameKey()
        {
            string cipher = EncryptionServices.EncryptToString("Plan for 2027", "first key");
            Assert.NotEqual("Plan for 2027", cipher);
            Assert.Equal("Plan for 2027", EncryptionServices.DecryptToString(cipher, "first key"));

            // A wrong key may throw CryptographicException or give other text. Either passes, as
            // long as the original text does not come back.
            string wrong = null;
            try
            {
                wrong = EncryptionServices.DecryptToString(cipher, "second key");
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual("Plan for 2027", wrong);
        }

        [Fact]
        public void FileRoundTrips()
        {
            string folder = TestFolder.Create();
            // A fixed seed makes the data the same on every run.
            byte[] data = new byte[70000];
            new Random(7).NextBytes(data);
            string plain = Path.Combine(folder, "plain.bin");
            File.WriteAllBytes(plain, data);

            EncryptionServices.EncryptFile(plain, Path.Combine(folder, "enc.bin"), "key");
            Assert.NotEqual(data, File.ReadAllBytes(Path.Combine(folder, "enc.bin")));
            EncryptionServices.DecryptFile(Path.Combine(folder, "enc.bin"), Path.Combine(folder, "dec.bin"), "key");
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "dec.bin")));

            // The stream-to-file and file-to-bytes pair must read back the same data as the
            // file-to-file pair.
            EncryptionServices.EncryptToFile(new MemoryStream(data), Path.Combine(folder, "enc2.bin"), "key");
            Assert.Equal(data, EncryptionServices.DecryptFromFile(Path.Combine(folder, "enc2.bin"), "key"));
        }

        [Fact]
        public void EncryptPasswordIsAStableHash()
        {
            // The hash is the same on every call and differs by letter case. It does not contain
            // the password. Null and "" both give "".
            string hash = EncryptionServices.EncryptPassword("secret");
            Assert.Equal(hash, EncryptionServices.EncryptPassword("secret"));
            Assert.NotEqual(hash, EncryptionServices.EncryptPassword("Secret"));
            Assert.DoesNotContain("secret", hash);
            Assert.Equal("", EncryptionServices.EncryptPassword(null));
            Assert.Equal("", EncryptionServices.EncryptPassword(""));
        }
    }
}

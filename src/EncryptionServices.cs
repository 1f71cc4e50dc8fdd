/*
 * Provides password-keyed symmetric encryption and a one-way password hash. In-memory strings and
 * byte arrays go through Rijndael (AES) with a 256-bit key, while the file methods use DES. Both
 * algorithms derive their key and IV from the caller's key string through PasswordDeriveBytes, so
 * the same key string rebuilds the same key and IV on every call. The string helpers wrap the
 * byte-array methods with UTF-16 text encoding and Base64. Each decrypt routine must be paired
 * with the encrypt routine of the same algorithm, and no state is shared between calls because
 * every method builds its own provider.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.IO;


namespace ObraRo
{
    public class EncryptionServices
    {
        /// <summary>
        /// Derives a 32-byte key and then a 16-byte IV from one PasswordDeriveBytes instance. The
        /// IV is the bytes that follow the key, so swapping the two GetBytes calls or changing
        /// their sizes gives different values, and existing ciphertext could no longer be
        /// decrypted.
        /// </summary>
        private static RijndaelManaged CreateRijndael(string key)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(key,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 
                 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00});

            return new RijndaelManaged
            {
                Key = pdb.GetBytes(32),
                IV = pdb.GetBytes(16)
            };
        }

        /// <summary>
        /// Uses the same derivation as CreateRijndael but with an 8-byte key and IV for DES, so one
        /// key string yields unrelated keys for the two algorithms.
        /// </summary>
        private static DESCryptoServiceProvider CreateDES(string key)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(key,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 
                 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00});

            return new DESCryptoServiceProvider
            {
                Key = pdb.GetBytes(8),
                IV = pdb.GetBytes(8)
            };
        }

        /// <summary>
        /// Encodes text as UTF-16, two bytes per character, and encrypts with the provider's
        /// default CBC mode and PKCS7 padding, so output grows to the next multiple of 16 bytes.
        /// For example, "abc" is 6 plain bytes and 16 cipher bytes.
        /// </summary>
        public static byte[] Encrypt(string text, string key)
        {
            // Rijndael is AES
            RijndaelManaged rijndael = CreateRijndael(key);

            byte[] cipherBytes = null;

            // Create  stream to hold the data
            using (MemoryStream msCipherText = new MemoryStream())
            {
                // Create CryptoStream to handle to data and manage the encryption
                using (CryptoStream csEncrypt = new CryptoStream(msCipherText, rijndael.CreateEncryptor(),
                           CryptoStreamMode.Write))
                {

                    // Convert text into a byte array
                    byte[] plainTextBytes = System.Text.Encoding.Unicode.GetBytes(text);

                    // Encrypt the data
                    csEncrypt.Write(plainTextBytes, 0, plainTextBytes.Length);
                    // FlushFinalBlock writes the padded last block; reading the memory stream
                    // before it would lose the tail of the ciphertext.
                    csEncrypt.FlushFinalBlock();

                    // read the encrypted data
                    cipherBytes = msCipherText.ToArray();
                }
            }

            // Release resources held by the object
            if (rijndael != null)
            {
                // Clear disposes the provider and wipes its key material once the encryptor has
                // finished.
                rijndael.Clear();
            }

            // returns result byte array
            return cipherBytes;

        }

        /// <summary>
        /// Base64 of Encrypt's output, so the 16 bytes for "abc" become 24 characters.
        /// DecryptToString(string, string) reverses it.
        /// </summary>
        public static string EncryptToString(string text, string key)
        {
            string textResult = null;

            byte[] encryptedData = Encrypt(text, key);

            if (encryptedData != null)
            {
                textResult = Convert.ToBase64String(encryptedData);
            }

            return textResult;
        }

        /// <summary>
        /// Reverses Encrypt with the same derived key and IV. A wrong key or altered data usually
        /// fails the padding check in FlushFinalBlock and throws CryptographicException rather than
        /// returning bytes.
        /// </summary>
        public static byte[] Decrypt(byte[] encryptedData, string key)
        {
            RijndaelManaged rijndael = CreateRijndael(key);

            byte[] decryptBytes = null;

            // Create  stream to hold the data
            using (MemoryStream msDecrypt = new MemoryStream())
            {
                // Create CryptoStream to handle to data and manage the decryption
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt,
               
                          rijndael.CreateDecryptor(),
                          CryptoStreamMode.Write))
                {

                    // Decrypt the data
                    csDecrypt.Write(encryptedData, 0,
                              encryptedData.Length);

                    // Complete the process
                    csDecrypt.FlushFinalBlock();

                    // read the decrypted data
                    decryptBytes = msDecrypt.ToArray();

                }
            }

            // Release resources held by the object
            if (rijndael != null)
            {
                rijndael.Clear();
            }
            // Return the decrypted data byte array
            return decryptBytes;
        }

        /// <summary>
        /// Expects the Base64 produced by EncryptToString; invalid Base64 throws FormatException
        /// before decryption starts. The result is read back as UTF-16 to match the encoding
        /// Encrypt used.
        /// </summary>
        public static string DecryptToString(string encryptedText, string key)
        {
            // Convert base64 string into byte array
            byte[] encryptedData = Convert.FromBase64String(encryptedText);

            string decryptedText = null;

            byte[] bytesDecipherText = Decrypt(encryptedData, key);

            if (bytesDecipherText != null)
            {
                decryptedText = System.Text.Encoding.Unicode.GetString(bytesDecipherText);
            }

            return decryptedText;
        }

        /// <summary>
        /// Same as the Base64 overload but takes raw ciphertext as returned by Encrypt.
        /// </summary>
        public static string DecryptToString(byte[] encryptedData, string key)
        {
            string decryptedText = null;

            byte[] bytesDecipherText = Decrypt(encryptedData, key);

            if (bytesDecipherText != null)
            {
                decryptedText = System.Text.Encoding.Unicode.GetString(bytesDecipherText);
            }

            return decryptedText;
        }

        /// <summary>
        /// Streams the file through DES in 32768-byte chunks, and an existing output file is
        /// overwritten. Output is padded to a multiple of 8 bytes, so a 20-byte file becomes 24
        /// bytes. Only DecryptFile or DecryptFromFile can read it, not Decrypt.
        /// </summary>
        public static void EncryptFile(string input, string output, string key)
        {
            // Open the input stream
            using (FileStream inSt = new FileStream(input, FileMode.Open, FileAccess.Read))
            {
                // Open the output stream
                using (FileStream outSt = new FileStream(output, FileMode.Create, FileAccess.Write))
                {
                    // Init provider
                    DESCryptoServiceProvider provider = CreateDES(key);
                    // Encrypt and copy all bytes from input stream to output stream
                    using (CryptoStream enc = new CryptoStream(outSt, provider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        int blockSize = (1 << 15);

                        byte[] data = new byte[blockSize];

                        int readBytes = 0;

                        do
                        {
                            // The loop ends when Read returns 0. The final padded block is written
                            // when the CryptoStream is disposed at the end of its using block,
                            // before outSt closes.
                            readBytes = inSt.Read(data, 0, blockSize); enc.Write(data, 0, readBytes);
                        }
                        while (readBytes != 0);
                    }
                }
            }
        }

        /// <summary>
        /// Like EncryptFile, but reads from a caller-supplied stream that this method does not
        /// dispose.
        /// </summary>
        public static void EncryptToFile(Stream input, string output, string key)
        {
            // Open the output stream
            using (FileStream outSt = new FileStream(output, FileMode.Create, FileAccess.Write))
            {
                // Init provider
                DESCryptoServiceProvider provider = CreateDES(key);
                // Encrypt and copy all bytes from input stream to output stream
                using (CryptoStream enc = new CryptoStream(outSt, provider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    int blockSize = (1 << 15);

                    byte[] data = new byte[blockSize];

                    int readBytes = 0;

                    // Rewinds to the start so that content the caller already wrote or read is
                    // included. The stream must support seeking, or setting Position throws
                    // NotSupportedException.
                    input.Position = 0;

                    do
                    {
                        readBytes = input.Read(data, 0, blockSize);
                        enc.Write(data, 0, readBytes);
                    }
                    while (readBytes != 0);
                }
            }
        }

        /// <summary>
        /// Reverses EncryptFile with the same key string. A wrong key usually throws
        /// CryptographicException when the CryptoStream is disposed, and by then earlier blocks may
        /// already be in the output file.
        /// </summary>
        public static void DecryptFile(string input, string output, string key)
        {
            using (FileStream inSt = new FileStream(input, FileMode.Open, FileAccess.Read))
            {
                // Open the output file
                using (FileStream outSt = new FileStream(output, FileMode.Create, FileAccess.Write))
                {
                    // Create DES algorithm
                    DESCryptoServiceProvider provider = CreateDES(key);

                    // Decrypt and copy all bytes from input stream to output stream
                    using (CryptoStream dec = new CryptoStream(outSt, provider.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        int blockSize = (1 << 15);

                        byte[] data = new byte[blockSize];

                        int numBytes = 0;

                        do
                        {
                            numBytes = inSt.Read(data, 0, blockSize);
                            dec.Write(data, 0, numBytes);
                        } while (numBytes != 0);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole DES-encrypted file into memory and decrypts it in one pass, returning
        /// the plain bytes instead of writing a file. The length is cast to int, so this fits only
        /// files under 2 GB.
        /// </summary>
        public static byte[] DecryptFromFile(string input, string key)
        {
            byte[] encryptedData = null;

            using (FileStream encodedFile = new FileStream(input, FileMode.Open, FileAccess.Read))
            {
                encryptedData = new byte[encodedFile.Length];
                encodedFile.Read(encryptedData, 0, (int)encodedFile.Length);
            }

            // Create DES algorithm
            DESCryptoServiceProvider provider = CreateDES(key);

            byte[] decryptedData = null;
            
            // Create the stream
            using (MemoryStream decrypted = new MemoryStream() )
            {
                // Decrypt and copy all bytes
                using (CryptoStream dec = new CryptoStream(decrypted, provider.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    dec.Write(encryptedData, 0, encryptedData.Length);
                    // FlushFinalBlock removes the padding, so ToArray returns exactly the original
                    // plaintext length.
                    dec.FlushFinalBlock();
                    decryptedData = decrypted.ToArray();
                }
            }

            return decryptedData;
        }

        /// <summary>
        /// Returns an uppercase hex SHA-512 digest of the UTF-8 bytes, which cannot be turned back
        /// into the password. The 64 hash bytes print as 128 hex digits joined by 63 hyphens, 191
        /// characters in all. Null or empty input returns an empty string instead of a hash. The
        /// same password always gives the same string, so a password is checked by comparing
        /// hashes.
        /// </summary>
        public static string EncryptPassword( string password )
        {
            if (string.IsNullOrEmpty(password))
            {
                return string.Empty;
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(password);
            byte[] encryptedBytes;
            SHA512 sha = new SHA512Managed();

            encryptedBytes = sha.ComputeHash(bytes);

            sha.Clear();

            return BitConverter.ToString(encryptedBytes);
        }
    }
}

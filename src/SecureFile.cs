/*
 * Stores one file's bytes with transformed admin and participant passwords in a single object.
 * That object is saved as BinaryFormatter output encrypted with the static Key, under the ".lpsec"
 * extension. Static methods load and save containers by path through one cache shared by all
 * callers and guarded by one lock. Instance methods check a password before giving out or changing
 * data, and their changes stay in memory until Serialize writes them, as UpdateSecureFile does
 * after ReadFileData. Failures are logged and their message kept in the static ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObraRo
{    
    [Serializable]
    public class SecureFile
    {
        public const string SecureFileExtension = ".lpsec";

        /// <summary>
        /// Guards every read and write of SecureFileCache.
        /// </summary>
        private static Object SecureFileCacheLock = new Object();

        [NonSerialized]
        protected static Dictionary<string, SecureFile> SecureFileCache = new Dictionary<string, SecureFile>();
        /// <summary>
        /// A null or empty value means no admin password is set, and ValidateAdminPassword then
        /// accepts any input.
        /// </summary>
        protected string AdminPassword;
        /// <summary>
        /// A null or empty value likewise opens the file data to any participant password.
        /// </summary>
        protected string ParticipantPassword;
        protected byte[] fileData;
        /// <summary>
        /// Every Serialize and Deserialize call in this class uses this field.
        /// </summary>
        public static string Key = "REPLACE_WITH_SECURE_FILE_KEY";
        /// <summary>
        /// Holds the last failure message, which success never clears. The static
        /// ValidateParticipantPassword and ValidateAdminPassword use it as their exception text.
        /// </summary>
        public static string ErrorMessage = string.Empty;

        /// <summary>
        /// Only the types that a saved SecureFile or SecureProjectFile holds are bound: the two
        /// classes and the column lists. Any other type in the stream throws, and Deserialize then
        /// returns null.
        /// </summary>
        private sealed class SecureFileBinder : SerializationBinder
        {
            /// <summary>
            /// Only the type name is compared; the assembly name is ignored.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Type type in new Type[] { typeof(SecureFile), typeof(SecureProjectFile), typeof(List<String>) })
                {
                    if (typeName == type.FullName)
                    {
                        return type;
                    }
                }
                throw new SerializationException("Unexpected type in secure file: " + typeName);
            }
        }

        /// <summary>
        /// Replaces the stored bytes of an existing container with the contents of source, then
        /// rewrites the container at path. The object changed is the cached one, so other callers
        /// see the new bytes as soon as ReadFileData succeeds. Returns false when the container
        /// cannot be loaded or the admin password fails.
        /// </summary>
        public static bool UpdateSecureFile(string adminPassword, string path, string source)
        {
            try
            {
                SecureFile secureFile = GetSecureFile(path);
                
                if (secureFile != null && secureFile.ValidateAdminPassword(adminPassword))
                {
                    if (!secureFile.ReadFileData(adminPassword, source))
                    {
                        return false;
                    }
                    if (!Serialize(secureFile, path, Key))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
                ErrorMessage = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the container to path but caches it only if the path has no entry yet. An older
        /// cached object for the same path stays, and GetSecureFile without force keeps returning
        /// it.
        /// </summary>
        public static bool SaveSecureFile(string adminPassword, string path, SecureFile secureFile)
        {
            try
            {
                if (secureFile.ValidateAdminPassword(adminPassword))
                {
                    if (Serialize(secureFile, path, Key))
                    {
                        lock(SecureFileCacheLock)
                        {
                            if (!SecureFileCache.ContainsKey(path))
                            {
                                SecureFileCache.Add(path, secureFile);
                            }                            
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
                ErrorMessage = e.Message;
                return false;
            }
            return true;
        }

        public static SecureFile GetSecureFile(string path)
        {
            return GetSecureFile(path, false);
        }

        /// <summary>
        /// With force false, a cached entry is returned without reading the file. Otherwise the
        /// file is decrypted and deserialized inside the lock, and the cache is refreshed on
        /// success. A failed read returns the cached copy if there is one; with neither, the outer
        /// catch logs the error and null is returned.
        /// </summary>
        public static SecureFile GetSecureFile(string path, bool force)
        {
            SecureFile secureFile = null;

            try
            {
                lock (SecureFileCacheLock)
                {
                    if (!force && SecureFileCache.ContainsKey(path))
                    {
                        secureFile = SecureFileCache[path];
                    }
                    else
                    {
                        try
                        {
                            secureFile = Deserialize(path, Key);
                            // Deserialize reports failure as null rather than throwing, so a
                            // failed read falls back to any cached entry here.
                            if (secureFile != null)
                            {
                                if (SecureFileCache.ContainsKey(path))
                                {
                                    SecureFileCache[path] = secureFile;
                                }
                                else
                                {
                                    SecureFileCache.Add(path, secureFile);
                                }
                            }
                            else if (SecureFileCache.ContainsKey(path))
                            {
                                secureFile = SecureFileCache[path];
                            }
                        }
                        catch (Exception e)
                        {
                            if (SecureFileCache.ContainsKey(path))
                            {
                                secureFile = SecureFileCache[path];
                            }
                            
                            if (secureFile == null)
                            {
                                // Rethrown only when nothing cached can be returned, so the outer
                                // catch records it.
                                throw e;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
                ErrorMessage = e.Message;
            }
            return secureFile;
        }

        /// <summary>
        /// Unlike the instance method, this throws when the container cannot be loaded, using the
        /// last ErrorMessage as the text.
        /// </summary>
        public static bool ValidateParticipantPassword(string path, string password)
        {
            SecureFile secureFile = GetSecureFile(path);
            if (secureFile == null)
            {
                throw new Exception(ErrorMessage);
            }
            return secureFile.ValidateParticipantPassword(password);
        }

        public static bool ValidateAdminPassword(string path, string password)
        {
            SecureFile secureFile = GetSecureFile(path);
            if (secureFile == null)
            {
                throw new Exception(ErrorMessage);
            }
            return secureFile.ValidateAdminPassword(password);
        }

        public static bool IsSecureFileExtension(string extension)
        {
            if (extension == null)
            {
                return false;
            }
            // The comparison ignores case, so ".LPSEC" also counts.
            return extension.Equals(SecureFileExtension, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool IsSecureFile(string filename)
        {
            // Path.GetExtension gives only the last extension, so "a.lpsec.txt" is not a
            // container.
            return IsSecureFileExtension(Path.GetExtension(filename));
        }

        /// <summary>
        /// Returns the inner file name of a container name: "report.pdf.lpsec" gives "report.pdf".
        /// Names without the container extension come back whole.
        /// </summary>
        public static string GetFilename(string filename)
        {
            string extension = Path.GetExtension(filename);
            if (IsSecureFileExtension(extension))
            {                
                return filename.Substring(0, filename.Length - extension.Length);
            }
            return filename;
        }

        /// <summary>
        /// Serializes the whole instance, passwords included, into memory and then hands it to
        /// EncryptionServices.EncryptToFile. Any exception becomes false.
        /// </summary>
        protected static bool Serialize(SecureFile instance, string output, string key)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter dataFormatter = new BinaryFormatter();
                    dataFormatter.Serialize(stream, instance);
                    EncryptionServices.EncryptToFile(stream, output, key);
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
                ErrorMessage = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decrypts the whole file into memory before deserializing. Any failure, including a type
        /// the binder refuses, is logged and gives null.
        /// </summary>
        protected static SecureFile Deserialize(string input, string key)
        {
            SecureFile secureFile = null;
            try
            {
                using (MemoryStream stream = new MemoryStream(EncryptionServices.DecryptFromFile(input, key)))
                {
                    BinaryFormatter dataFormatter = new BinaryFormatter();
                    dataFormatter.Binder = new SecureFileBinder();
                    secureFile = (SecureFile)dataFormatter.Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
                ErrorMessage = e.Message;
            }
            return secureFile;
        }

        /// <summary>
        /// Returns the stored array itself rather than a copy, so writes to it change this
        /// container. Returns null on a wrong password or when no data has been read.
        /// </summary>
        public byte[] GetFileData(string password)
        {
            if (ValidateParticipantPassword(password))
            {
                return fileData;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Requires the current admin password. The new value lives only in memory until the
        /// container is serialized again.
        /// </summary>
        public bool UpdateParticipantPassword(string adminPassword, string password)
        {
            if (ValidateAdminPassword(adminPassword))
            {
                ParticipantPassword = EncryptionServices.EncryptPassword(password);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool UpdateAdminPassword(string adminPassword, string password)
        {
            if (ValidateAdminPassword(adminPassword))
            {
                AdminPassword = EncryptionServices.EncryptPassword(password);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// With no stored password, any input passes. Otherwise the input must be non-empty and its
        /// EncryptPassword result must equal the stored value.
        /// </summary>
        public bool ValidateParticipantPassword(string password)
        {
            return (string.IsNullOrEmpty(ParticipantPassword)) ||
                (!string.IsNullOrEmpty(password) && EncryptionServices.EncryptPassword(password) == ParticipantPassword);
        }

        public bool ValidateAdminPassword(string password)
        {
            return (string.IsNullOrEmpty(AdminPassword)) ||
                (!string.IsNullOrEmpty(password) && EncryptionServices.EncryptPassword(password) == AdminPassword);
        }

        /// <summary>
        /// Copies the source to a temporary file, reads the whole copy into fileData in place of
        /// the previous bytes, then deletes the copy.
        /// </summary>
        public bool ReadFileData(string adminPassword, string filename)
        {
            try
            {
                if (ValidateAdminPassword(adminPassword))
                {
                    string tempFile = IOServices.GetTempFileName();
                    File.Copy(filename, tempFile, true);
                    using (FileStream fileStream = new FileStream(tempFile, FileMode.Open, FileAccess.Read))
                    {
                        fileData = new byte[fileStream.Length];
                        fileStream.Read(fileData, 0, (int)fileStream.Length);
                    }
                    IOServices.DeleteFileSafe(tempFile);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
                ErrorMessage = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses when there is no data, before checking the password. The target file is created
        /// or overwritten with the stored bytes.
        /// </summary>
        public bool WriteFileData(string adminPassword, string filename)
        {
            if (fileData == null || fileData.Length == 0)
            {
                return false;
            }

            try
            {
                if (ValidateAdminPassword(adminPassword))
                {                    
                    using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                    {
                        fileStream.Write(fileData, 0, fileData.Length);
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                KSLLogging.Log(e);
                ErrorMessage = e.Message;
                return false;
            }
            return true;
        }
    }
}

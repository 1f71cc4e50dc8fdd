using System;
using System.IO;

namespace ObraRo
{
    /// <summary>
    /// Packs FILE into FILE.lpsec with an admin and a participant password, reads it back from
    /// disk with the participant password and writes the data to FILE.out.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Exits with 2 on wrong usage and 1 when packing, reading or opening fails.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: mono Example.exe FILE ADMINPASSWORD PARTICIPANTPASSWORD");
                return 2;
            }
            string file = args[0];
            string admin = args[1];
            string participant = args[2];
            string container = file + SecureFile.SecureFileExtension;

            // A container is packed only when none exists yet. On a later run the existing
            // container is read, and the admin password given is not checked against it.
            if (!File.Exists(container))
            {
                SecureFile secureFile = new SecureFile();
                // A new SecureFile has no password set, so null is passed as the current one.
                secureFile.UpdateParticipantPassword(null, participant);
                secureFile.UpdateAdminPassword(null, admin);
                // The file is read and saved with the admin password just set, so both calls are
                // checked against it.
                if (!secureFile.ReadFileData(admin, file) || !SecureFile.SaveSecureFile(admin, container, secureFile))
                {
                    Console.WriteLine("Could not pack " + file + ": " + SecureFile.ErrorMessage);
                    return 1;
                }
                Console.WriteLine("Packed " + file + " into " + container);
            }

            SecureFile loaded = SecureFile.GetSecureFile(container, true);
            if (loaded == null)
            {
                Console.WriteLine("Could not read " + container + ": " + SecureFile.ErrorMessage);
                return 1;
            }
            // GetFileData gives null, not an exception, when the participant password does not
            // match.
            byte[] data = loaded.GetFileData(participant);
            if (data == null)
            {
                Console.WriteLine("Wrong participant password: " + container + " was not opened");
                return 1;
            }
            File.WriteAllBytes(file + ".out", data);
            Console.WriteLine("Read " + data.Length + " bytes from " + container + " into " + file + ".out");
            return 0;
        }
    }
}

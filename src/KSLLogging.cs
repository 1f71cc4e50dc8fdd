/*
 * Appends entries to a log file in the user's application data folder. Each entry is the assembly
 * version, the current time, the object's text and a blank line, and a null object writes nothing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ObraRo
{
    public class KSLLogging
    {
        private static string LogFileName = Application.UserAppDataPath + "\\KSLLog.log";

        public static void Log(object obj)
        {
            if (obj == null) { return; }
            // Any exception from opening or writing the file is caught and discarded, so the
            // caller sees no error.
            try
            {
                using (StreamWriter sw = new StreamWriter(LogFileName, true))
                {
                    sw.WriteLine(Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    sw.WriteLine(DateTime.Now);
                    sw.WriteLine(obj);
                    sw.WriteLine();
                }
            }
            catch (Exception)
            {
            }
        }

        public static string GetLogFilename()
        {
            return LogFileName;
        }

    }
}

/*
 * Appends timestamped error lines to log.txt in a BrimeRo folder under the user's application data
 * directory. Both logError overloads first call checkLogFileExist to create the folder and file.
 * They then open the file in append mode and write one line per entry with the date, time, error
 * type and message.
 */
using System;
using System.IO;

namespace RevitPlugin.Base
{
    internal static class ErrorLog
    {
        private static string filepath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrimeRo", "log.txt");
        internal static void logError(BaseClass baseClass)
        {
            checkLogFileExist();
            string sLogFormat = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";

            // The true argument opens the file for appending, so earlier entries are kept.
            StreamWriter sw = new StreamWriter(filepath, true);
            baseClass.ForEach(m =>
            {
                sw.WriteLine(sLogFormat + "ErrorType " + m.ErrorType + "---- Message " + m.Message);
            });
            sw.Flush();
            sw.Close();
        }
        internal static void logError(string Message, ErrorTypeEnums ErrorType)
        {
            checkLogFileExist();
            string sLogFormat = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";

            StreamWriter sw = new StreamWriter(filepath, true);
            sw.WriteLine(sLogFormat + "ErrorType " + ErrorType + "---- Message " + Message);
            sw.Flush();
            sw.Close();
        }
        private static void checkLogFileExist()
        {
            if (!System.IO.Directory.Exists(Path.GetDirectoryName(filepath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            }

            if (!File.Exists(filepath))
            {
                // The using block disposes the stream returned by File.Create at once, so the
                // writer can open the file afterwards.
                using(File.Create(filepath))
                {

                }
            }
        }
    }
}

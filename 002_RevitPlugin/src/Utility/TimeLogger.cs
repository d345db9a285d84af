/*
 * Measures how long lock, unlock, delta download and delta upload steps take, and appends each
 * duration in milliseconds to a text file next to the plugin assembly. Each Start method stores
 * the current local time in its own static field. The matching Stop method subtracts that stored
 * time from the current time and passes the line to LogTime. Start must run before its Stop, and a
 * second Start replaces the earlier stored time. Every method catches its exceptions and passes
 * them to LogManager, so no timing call throws to its caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace RevitPlugin.Utility
{
   internal class TimeLogger
    {
		/// <summary>
		/// Set once from the folder of the executing assembly. Because it is a public static field,
		/// assigning it redirects all later writes.
		/// </summary>
		public static string timeLoggerPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TimeLogger.txt");

		/// <summary>
		/// Start time read by StopLockTime; the next three fields pair in the same way with their
		/// own Start and Stop methods.
		/// </summary>
		private static DateTime _lockApi;

		private static DateTime _unlockApi;

		private static DateTime _deltaDnldApi;

		private static DateTime _deltaUpldApi;

		private static DateTime _lastModifiedCheck;

        public static void StartLockTime()
        {
            try
            {
                _lockApi = DateTime.Now;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        public static void StopLockTime()
        {
            try
            {
                // Elapsed time is the difference between two local clock readings, e.g. a start at
                // 10:00:00.000 and a stop at 10:00:01.250 log 1250.
                TimeSpan ts = DateTime.Now - _lockApi;
                LogTime("Lock API took    :   " + ts.TotalMilliseconds);
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        public static void StartUnlockTime()
        {
            try
            {
                _unlockApi = DateTime.Now;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        public static void StopUnlockTime()
        {
            try
            {
                TimeSpan ts = DateTime.Now - _unlockApi;
                LogTime("Unlock API took    :   " + ts.TotalMilliseconds);
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        public static void StartDeltaDnldTime()
        {
            try
            {
                _deltaDnldApi = DateTime.Now;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        public static void StopDeltaDnldTime(string filePath)
        {
            try
            {
                TimeSpan ts = DateTime.Now - _deltaDnldApi;

                string message = "Download delta took    :   " + ts.TotalMilliseconds;
                string sizeText = "";
                // Size text is added only if the file exists when timing stops; otherwise the line
                // ends with the empty suffix.
                if (File.Exists(filePath))
                {
                    string fileSize = new FileInfo(filePath).Length.ToFileSizeString();
                    sizeText += "  File Size   :   " + fileSize;
                }

                LogTime(message, sizeText);
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        public static void StartDeltaUpldTime()
        {
            try
            {
                _deltaUpldApi = DateTime.Now;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        public static void StopDeltaUpldTime(string filePath)
        {
            try
            {
                TimeSpan ts = DateTime.Now - _deltaUpldApi;
                string message = "Upload Delta took    :   " + ts.TotalMilliseconds;
                string sizeText = "";
                if (File.Exists(filePath))
                {
                    string fileSize = new FileInfo(filePath).Length.ToFileSizeString();
                    sizeText += "  File Size   :   " + fileSize;
                }
                LogTime(message, sizeText);
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        #region Private Methods

        private static void LogTime(string message, string sizeText = "")
        { 
            try
            {
                //Cleanup Log for capacity
                if (File.Exists(timeLoggerPath) && new FileInfo(timeLoggerPath).Length > 20971520)
                {
                    // The whole log is deleted once it passes 20971520 bytes (20 × 1024 × 1024),
                    // so it restarts empty instead of dropping old lines.
                    timeLoggerPath.FileDelete();
                }

                //Create File If File Doesn't Exist
                if (!File.Exists(timeLoggerPath))
                {
                    // Disposing closes the handle that File.Create returns, so AppendText below
                    // can open the file.
                    File.Create(timeLoggerPath).Dispose();
                }

                // Each line holds the local timestamp, the message with its millisecond value,
                // then " ms  " and any size text.
                string sMessage = DateTime.Now + "    " + message + " ms  " + sizeText;

                //Open the File
                using (StreamWriter sw = File.AppendText(timeLoggerPath))
                {
                    //Write To File
                    sw.WriteLine(sMessage);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
        }

        #endregion
    }

}

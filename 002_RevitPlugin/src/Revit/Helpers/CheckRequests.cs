/*
 * Single shared object that throttles a repeated action by time. DownloadDelta returns true at
 * most once per 120 seconds, counted from when the instance was created or from the last true
 * result. Its two parameters are not read.
 */
using RevitPlugin.Utility;
using System;
using System.Diagnostics;

namespace RevitPlugin.Revit.Helpers
{
    class CheckRequests
    {
        private static CheckRequests instance;

        RevitHelper revitHelper = new RevitHelper();

        Stopwatch bdStopWatch = new Stopwatch();

        private CheckRequests()
        {
            bdStopWatch.Start();
        }

        public static CheckRequests GetCheckRequests()
        {
            // The first call creates the instance and starts its stopwatch; later calls reuse it,
            // so the 120-second window is shared by all callers.
            if (instance == null)
            {
                instance = new CheckRequests();
            }
            return instance;
        }

        public bool DownloadDelta(string docName, string serverPath)
        {
            try
            {
                // For example, a call at 130 s restarts the clock and returns true, and a call 10
                // s later returns false.
                if (bdStopWatch.Elapsed >= TimeSpan.FromSeconds(120))
                {
                    bdStopWatch.Restart();
                    return true;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
                // A failure also counts as due, so the caller proceeds as if the interval had
                // passed.
                return true;
            }
            return false;
        }
    }
}

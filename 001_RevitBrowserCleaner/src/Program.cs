/*
 * A console tool that, given a revitVersion=NN argument, waits until no Revit or
 * RevitBrowserSubprocess process of that major version is running, then deletes that version's
 * browser cache folder. A named mutex stops a second instance from running the cleaner at the same
 * time. Deletion is retried once a second, up to 60 times, and each failure is printed.
 */
using System;
using System.Reflection;
using System.Threading;

namespace RevitBrowserCleaner
{
    internal class Program
    {
        /// <summary>
        /// The constructor asks for initial ownership; if another process already holds this name,
        /// ownership is not granted and the later zero-timeout WaitOne returns false.
        /// </summary>
        private static readonly Mutex mutex = new Mutex(true, "{8B10B111-23A4-4CDE-8721-EF2054954EFA}");

        private static void RunCleaner()
        {
            string revitVersion = Helper.GetRevitVersionFromCommandLine();

            if (string.IsNullOrEmpty(revitVersion))
                Console.WriteLine("Revit version did not set.");
            else
            {
                Console.WriteLine("RevitVersion: " + revitVersion);

                // Neither wait has a time limit, and the subprocess is only checked after every
                // matching main process has exited.
                while (Helper.IsRevitProcessExists(revitVersion))
                {
                    Console.WriteLine("RevitProcess is running. Waiting for it to close...");
                    Thread.Sleep(1000);
                }

                while (Helper.IsRevitBrowserSubprocessExists(revitVersion))
                {
                    Console.WriteLine("RevitBrowserSubprocess is running. Waiting for it to close...");
                    Thread.Sleep(1000);
                }

                if (!Helper.IsRevitBrowserCacheDirectoryExists(revitVersion))
                    Console.WriteLine("The directory \"" + Helper.RevitBrowserCacheDirectory(revitVersion) + "\" not exists.");
                else
                {
                    // If all 60 attempts fail, the loop ends after the last error message and
                    // prints no summary.
                    for (int x = 0; x < 60; x++)
                    {
                        string message = Helper.ClearRevitBrowserCache(revitVersion);

                        if (message == null)
                        {
                            Console.WriteLine("The browser cache has been successfully cleared.");
                            break;
                        }
                        else
                        {
                            Console.WriteLine("The clearing of the browser cache encountered the following error:" + Environment.NewLine + message);
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
        }

        private static void Main()
        {
            try
            {
                Console.WriteLine("RevitBrowserCleaner v" + Assembly.GetExecutingAssembly().GetName().Version);

                // This call returns at once; if the constructor already took ownership, it still
                // succeeds because the mutex can be re-entered by its owner.
                if(mutex.WaitOne(TimeSpan.Zero, true)) 
                    RunCleaner();
                else
                    Console.WriteLine("Another instance is already running.");
            }
            catch(Exception e) { Console.WriteLine("Exception: " + e.Message); }
        }
    }
}

/*
 * Runs the built cleaner as a separate process against a throwaway data folder, then checks its
 * console output and which cache folders remain. Each test instance gets its own folder under the
 * temp path, and Dispose deletes it recursively. The folder is passed through both XDG_DATA_HOME
 * and LOCALAPPDATA, so the same run works whichever variable the platform reads for
 * LocalApplicationData. A version is given as a two-digit suffix, and the expected folder is built
 * from it in the same way the cleaner must build it.
 */
using System;
using System.Diagnostics;
using System.IO;
using RevitBrowserCleaner;
using Xunit;

namespace RevitBrowserCleaner.Tests
{
    public class CleanerTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance has its own folder
        /// name.
        /// </summary>
        private readonly string dataHome = Path.Combine(Path.GetTempPath(), "cleaner-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dataHome))
                Directory.Delete(dataHome, true);
        }

        /// <summary>Starts the built cleaner as its users do, with LocalApplicationData pointed at a temp folder.</summary>
        private string RunCleaner(string arguments)
        {
            // The cleaner's executable is found through Helper, a type compiled into it. Under
            // Mono the executable is not started directly: it is passed, quoted, as the first
            // argument to the mono launcher.
            string exe = typeof(Helper).Assembly.Location;
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Example: under Mono, with "revitVersion=97", the command line is mono "<exe>"
            // revitVersion=97.
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            info.EnvironmentVariables["LOCALAPPDATA"] = dataHome;
            using (Process process = Process.Start(info))
            {
                // All output is read before waiting, so a child that fills the redirected pipe
                // cannot block. A run longer than 60 seconds fails the test.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }

        /// <summary>
        /// Example: version "97" gives &lt;dataHome&gt;/Autodesk/Revit/Autodesk Revit
        /// 2097/CefCache.
        /// </summary>
        private string CacheFolder(string version) => Path.Combine(dataHome, "Autodesk", "Revit", "Autodesk Revit 20" + version, "CefCache");

        [Fact]
        public void DeletesTheCacheFolderOfTheGivenVersion()
        {
            string cache = CacheFolder("97");
            Directory.CreateDirectory(Path.Combine(cache, "Cache"));
            File.WriteAllText(Path.Combine(cache, "Cache", "data_0"), "cached");
            // The neighbouring 96 folder must survive, which shows that only the named version's
            // cache is removed, nested files included.
            string other = CacheFolder("96");
            Directory.CreateDirectory(other);

            string output = RunCleaner("revitVersion=97");

            Assert.Contains("RevitVersion: 97", output);
            Assert.Contains("The browser cache has been successfully cleared.", output);
            Assert.False(Directory.Exists(cache));
            Assert.True(Directory.Exists(other));
        }

        /// <summary>
        /// No argument at all and an empty value after "=" must both be reported as unset, with no
        /// version line printed.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("revitVersion=")]
        public void ReportsAMissingOrEmptyVersion(string arguments)
        {
            string output = RunCleaner(arguments);

            Assert.Contains("Revit version did not set.", output);
            Assert.DoesNotContain("RevitVersion:", output);
        }

        [Fact]
        public void ReportsAMissingCacheFolder()
        {
            // Nothing is created for 95, so the output must name the full expected path as missing
            // and must not claim success.
            string output = RunCleaner("revitVersion=95");

            Assert.Contains("not exists.", output);
            Assert.Contains(CacheFolder("95"), output);
            Assert.DoesNotContain("successfully cleared", output);
        }
    }
}

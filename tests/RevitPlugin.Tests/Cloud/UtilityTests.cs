/*
 * Checks Utility rules on real registry keys under HKEY_CURRENT_USER and real files. The
 * constructor snapshots four keys. Dispose deletes the values added since the snapshot, writes the
 * saved values back and removes the work folder. The tests cover the download-info round trip, log
 * entries and uploads, bookmark equality, and whether usage data is posted depending on consent.
 * The log and analytics tests use the signed-in user's token and a local HttpListener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.UI.ViewModel;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using Xunit;

namespace RevitPlugin.Tests.Cloud
{
    /// <summary>
    /// Rules of the cloud part's Utility classes that no job test reaches: the download info file,
    /// the log and the analytics address. The registry keys the tests write are put back afterwards.
    /// </summary>
    public class UtilityTests : IDisposable
    {
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "utility-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Maps each key name to its value names and values as they were found.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> savedKeys = new Dictionary<string, Dictionary<string, object>>();

        public UtilityTests()
        {
            // CreateSubKey opens a key or creates it, so a missing key is recorded as empty.
            foreach (string name in new[] { StringResources.dwnldFileInfoStorage, StringResources.CurrentUser, StringResources.SecondUser, StringResources.credentialStorage })
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(name))
                    savedKeys[name] = key.GetValueNames().ToDictionary(value => value, value => key.GetValue(value));
        }

        public void Dispose()
        {
            if (Directory.Exists(workDir))
                Directory.Delete(workDir, true);
            foreach (var saved in savedKeys)
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(saved.Key))
                {
                    // Values that did not exist before the test are deleted first. The saved
                    // values are then restored.
                    foreach (string value in key.GetValueNames().Where(value => !saved.Value.ContainsKey(value)))
                        key.DeleteValue(value);
                    foreach (var value in saved.Value)
                        key.SetValue(value.Key, value.Value);
                }
        }

        [Fact]
        public void DownloadInfoRoundTripsThroughFileInfoJsonAndRegistry()
        {
            // Paths under C:\ProgramData lose their first three characters, the drive prefix, and
            // are moved into workDir. Example: C:\ProgramData\X becomes <workDir>/ProgramData/X.
            BasicLocalPaths paths = BasicLocalPaths.Create("Tower.rvt");
            // The project layout sits under C:\ProgramData; here it is moved below workDir.
            foreach (PropertyInfo property in typeof(BasicLocalPaths).GetProperties())
                if (property.GetValue(paths) is string path && path.StartsWith(@"C:\ProgramData"))
                    property.SetValue(paths, Path.Combine(workDir, path.Substring(3).Replace('\\', Path.DirectorySeparatorChar)));
            // Creates the link, change-data and backup folders, which are checked at the end.
            DirectoryHelper.CreateAllDirectories(paths);
            DownloadInfo info = DownloadInfo.getDownloadInfo();
            info.FileName = "Tower.rvt";
            info.ServerPath = "/Shared/Projects/Tower.rvt";
            info.LastModified = "Sun, 13 Dec 2026 10:00:00 GMT";

            // One write must fill both fileInfo.json and the registry's download values, as the
            // two asserts below show.
            JsonHelper.WriteDownloadInfo(info, paths);
            info.CleanUp();

            DownloadInfo read = JsonConvert.DeserializeObject<DownloadInfo>(File.ReadAllText(paths.InfoFilePath));
            Assert.Equal(("Tower.rvt", "/Shared/Projects/Tower.rvt", "Sun, 13 Dec 2026 10:00:00 GMT"), (read.FileName, read.ServerPath, read.LastModified));
            RegistryHelper registry = RegistryHelper.Instance;
            Assert.Equal(("Tower.rvt", "/Shared/Projects/Tower.rvt", "Sun, 13 Dec 2026 10:00:00 GMT"), (registry.GetDwnldName(), registry.GetDwnldPath(), registry.GetLastModified()));
            // After CleanUp, a fresh getDownloadInfo returns an instance with no file name.
            Assert.Null(DownloadInfo.getDownloadInfo().FileName);
            Assert.True(Directory.Exists(paths.LinkFolderPath) && Directory.Exists(paths.TempDatFolderPath) && Directory.Exists(paths.BackupFolderPath));
        }

        [Fact]
        public void LogManagerAppendsEntriesToTheUsersLog()
        {
            // A unique marker keeps entries from earlier runs in the shared log from matching.
            string marker = Guid.NewGuid().ToString("N");
            LogManager.Instance.WriteMessage("message " + marker);
            LogManager.Instance.AddExceptionInLog(new InvalidOperationException("failure " + marker));
            LogManager.Instance.UploadDownloadSuccessEntry("download " + marker, 1536, TimeSpan.FromMilliseconds(250));

            string log = File.ReadAllText(LogManager.logPath);
            Assert.Contains("message " + marker, log);
            Assert.Contains("Exception\t:\tfailure " + marker, log);
            // Example: 1536 bytes is 1536/1024 = 1.5 KB, shown with the time in milliseconds,
            // tab-separated.
            Assert.Contains("download " + marker + "\tFile Size\t:\t1.5 KB\tTime\t:\t250 ms", log);
            // A log path that does not exist gives null.
            Assert.Null(LogManager.Instance.UploadLog(Path.Combine(workDir, "missing.txt")));

            // Send Logs: the user's log lands on the cloud server stand-in under its per-user name.
            Assert.NotNull(LogManager.Instance.UploadLog(LogManager.logPath));
            using (var wc = new WebClient())
            {
                wc.Headers.Add("Authorization", "OAUTH oauth_token=" + RegistryHelper.Instance.GetToken() + ", oauth_version = 2.0");
                // The trailing slash of the upload path is trimmed before logEgnyte is appended.
                string sent = wc.DownloadString(BuildUri.GetUri(RegistryHelper.Instance.GetHost(), StringResources.FilesContentMethod + StringResources.GetUpldPath().TrimEnd('/') + StringResources.logEgnyte));
                Assert.Contains("download " + marker, sent);
            }
        }

        [Fact]
        public void BookmarksWithTheSamePathAreOneKey()
        {
            // Two bookmarks with different IDs but the same path make one set entry. The Contains
            // check with only Path set shows that equality depends on Path.
            var bookmarks = new HashSet<BookMarkViewModel>
            {
                new BookMarkViewModel { ID = "1", Name = "Projects", Path = "/Shared/Projects" },
                new BookMarkViewModel { ID = "2", Name = "Projects", Path = "/Shared/Projects" }
            };

            Assert.Single(bookmarks);
            Assert.Contains(new BookMarkViewModel { Path = "/Shared/Projects" }, bookmarks);
        }

        [Fact]
        public void UsageDataGoesToTheCodesAddressOnTheConfiguredHostOnlyWithConsent()
        {
            // Binding port 0 gets a free port number, which is released and then given to
            // HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:" + port + "/");
                listener.Start();
                // A background task accepts one request, reads its body, closes the response and
                // returns the method, path and body.
                Task<string> request = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    context.Response.Close();
                    return context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body;
                });
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(StringResources.credentialStorage))
                {
                    // The "service" value in credentialStorage sets the host that usage data is
                    // sent to.
                    key.SetValue("service", "http://localhost:" + port);
                }

                RegistryHelper.Instance.SetGACurrentUser(false);
                // Without consent, PostData returns false. With consent, it returns true and its
                // request reaches the listener.
                Assert.False(BigQueryHelper.PostData());
                RegistryHelper.Instance.SetGACurrentUser(true);
                Assert.True(BigQueryHelper.PostData());
                // Result blocks until the listener has taken the request.
                Assert.StartsWith("POST /Home/RevitEgnyteGAEvent userName=", request.Result);
            }
        }
    }
}

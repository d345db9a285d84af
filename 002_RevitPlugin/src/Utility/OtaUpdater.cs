using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace RevitPlugin.Utility
{
    /// <summary>
    /// Checks a remote manifest and stages newer add-in DLLs under otaLibs/Latest. ReplaceDlls
    /// swaps them in and keeps the replaced ones in otaLibs/Previous.
    /// </summary>
    internal class OtaUpdater
    {
        public static string cdnPath = "https://updates.example/RevitAddin";
        private static readonly object _syncObject = new object();
        private static OtaUpdater _otaUpdater = null;
        private Version curVer;
        string otaLibFolder = "";
        string latestFolder = "";
        string previousFolder = "";
        public bool isUpdateAvailable = false;
        string assemFolder = "";
        private bool updatesInPlace = false;

        public static OtaUpdater GetInstance()
        {
            if (_otaUpdater == null)
            {
                _otaUpdater = new OtaUpdater();
            }

            return _otaUpdater;
        }

        private OtaUpdater()
        {
            lock (_syncObject)
            {
                curVer = Assembly.GetExecutingAssembly().GetName().Version;
                var diInfo = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                assemFolder = diInfo.FullName;
                // otaLibs is a sibling of the add-in folder, so staged and backup DLLs never mix
                // with the loaded ones.
                otaLibFolder = Path.Combine(diInfo.Parent.FullName, "otaLibs");
                latestFolder = Path.Combine(otaLibFolder, "Latest");
                previousFolder = Path.Combine(otaLibFolder, "Previous");
            }
        }

        /// <summary>
        /// async void means callers cannot await this or see its errors. Every failure ends in the
        /// catch, and callers learn the result through isUpdateAvailable.
        /// </summary>
        public async void CheckManifest()
        {
            // This setting applies process-wide, not just to these downloads.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            ManifestData data = new ManifestData();
            try
            {
                // Clears .dll_bak leftovers from an earlier swap before checking again.
                RemoveBakDll();
                var uriBuilder = new UriBuilder(cdnPath + "/manifest.json");
                var client = new WebClient();
                data = JsonConvert.DeserializeObject<ManifestData>(client.DownloadString(uriBuilder.Uri));

                if (!string.IsNullOrWhiteSpace(data.DllLatestVersion))
                {
                    // For example, "dlls.2.5.1.zip" gives version 2.5.1.
                    var newVer = data.DllLatestVersion.Replace("dlls.", "").Replace(".zip", "");
                    Version availVer = new Version(newVer);
                    // Only major.minor.build are compared and revision is ignored. A missing build
                    // (-1) counts as 0, so 2.5 equals 2.5.0.
                    var availKey = new Version(availVer.Major, availVer.Minor, Math.Max(availVer.Build, 0));
                    var curKey = new Version(curVer.Major, curVer.Minor, Math.Max(curVer.Build, 0));

                    if (availKey > curKey)
                    {
                        var downLoaded = await DownloadDlls(data.DllLatestVersion);

                        if (downLoaded)
                        {
                            // Previous must be gone before ReplaceDlls runs, because its CopyTo
                            // calls do not overwrite and would throw on existing names.
                            if (Directory.Exists(previousFolder))
                            {
                                Directory.Delete(previousFolder, true);
                            }
                            // Both flags are set only after a complete download and extraction.
                            isUpdateAvailable = true;
                            updatesInPlace = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private async Task<bool> DownloadDlls(string fileName)
        {
            try
            {
                // Only a bare file name is accepted, so the manifest entry cannot point outside
                // otaLibs.
                if (string.IsNullOrWhiteSpace(fileName) || Path.GetFileName(fileName) != fileName)
                {
                    return false;
                }

                if (!Directory.Exists(otaLibFolder))
                {
                    Directory.CreateDirectory(otaLibFolder);
                }

                var uriBuilder = new UriBuilder(cdnPath + "/" + fileName);
                var uri = uriBuilder.Uri;
                var client = new WebClient();
                var updatesZip = await client.DownloadDataTaskAsync(uri);
                File.WriteAllBytes(Path.Combine(otaLibFolder, fileName), updatesZip);

                // Latest is emptied so files from an earlier staging are not taken as part of this
                // update. ExtractAll with Throw also fails on existing files.
                if (Directory.Exists(latestFolder))
                {
                    Directory.Delete(latestFolder, true);
                }

                Directory.CreateDirectory(latestFolder);

                using (var zip = new ZipFile(Path.Combine(otaLibFolder, fileName)))
                {
                    zip.Password = "PASS";
                    zip.Encryption = EncryptionAlgorithm.None;

                    // The trailing separator makes the prefix test exact, so a path under
                    // "Latest2" does not match "Latest".
                    var latestRoot = Path.GetFullPath(latestFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // Every entry is checked before any is extracted, so one entry resolving
                    // outside Latest aborts with nothing extracted.
                    foreach (var entry in zip.Entries)
                    {
                        var target = Path.GetFullPath(Path.Combine(latestFolder, entry.FileName));
                        if (!target.StartsWith(latestRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }

                    zip.ExtractAll(latestFolder, ExtractExistingFileAction.Throw);
                }

                return true;
            }
            catch(Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Runs only when CheckManifest staged an update and every required DLL is in Latest. Each
        /// current DLL is backed up to Previous and renamed to name_bak, then the new copies take
        /// the original names.
        /// </summary>
        public void ReplaceDlls()
        {
            var renamed = new List<string>();
            try
            {
                if (updatesInPlace && IsAllFileInPlace())
                {
                    Directory.CreateDirectory(previousFolder);

                    var assemDir = new DirectoryInfo(assemFolder);
                    var assemFiles = assemDir.GetFiles();
                    foreach (FileInfo file in assemFiles)
                    {
                        if (file.Name.ToLower().EndsWith(".dll"))
                        {
                            //Copy the current dll in the previous folder
                            file.CopyTo(Path.Combine(previousFolder, file.Name));
                            //Change the current dll from the assembly folder with a temp name
                            var tempName = Path.Combine(assemFolder, file.Name + "_bak");
                            file.MoveTo(tempName);
                            renamed.Add(tempName);
                        }
                    }

                    var latestFld = new DirectoryInfo(latestFolder);
                    foreach (FileInfo latestFile in latestFld.GetFiles())
                    {
                        // Overwrite is allowed, and non-DLL files in Latest are copied too.
                        latestFile.CopyTo(Path.Combine(assemFolder, latestFile.Name), true);
                    }

                    // With Latest gone, a second call does nothing until a new download, because
                    // IsAllFileInPlace then fails.
                    latestFld.Delete(true);
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
                // The DLLs renamed above are put back, so the add-in folder keeps working DLLs.
                try
                {
                    // Rollback copies each _bak file back over its original name and leaves the
                    // _bak files for RemoveBakDll. DLLs not yet renamed when the failure hit were
                    // never touched.
                    foreach (string bak in renamed)
                    {
                        File.Copy(bak, bak.Substring(0, bak.Length - "_bak".Length), true);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.AddExceptionInLog(ex);
                }
            }
        }

        /// <summary>
        /// True only when every listed DLL exists in Latest, and extra files are allowed. Any IO
        /// error, such as Latest missing, counts as false.
        /// </summary>
        private bool IsAllFileInPlace()
        {
            try
            {
                var allAssemNames = new List<string>();
                allAssemNames.Add("Egnyte.Api.dll");
                allAssemNames.Add("MaterialDesignColors.dll");
                allAssemNames.Add("MaterialDesignThemes.Wpf.dll");
                allAssemNames.Add("Microsoft.Expression.Interactions.dll");
                allAssemNames.Add("Microsoft.Threading.Tasks.dll");
                allAssemNames.Add("Newtonsoft.Json.dll");
                allAssemNames.Add("RevitPlugin.dll");
                allAssemNames.Add("System.Windows.Interactivity.dll");

                var latestFld = new DirectoryInfo(latestFolder);
                var latestFileNames = latestFld.GetFiles().Select(x => x.Name).ToList();

                foreach (var assemName in allAssemNames)
                {
                    if (!latestFileNames.Contains(assemName))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Errors are ignored so a _bak file that cannot be deleted does not stop the update check.
        /// It is tried again on the next check.
        /// </summary>
        private void RemoveBakDll()
        {
            try
            {
                var assemDir = new DirectoryInfo(assemFolder);

                foreach (FileInfo file in assemDir.GetFiles())
                {
                    if (file.Name.EndsWith(".dll_bak"))
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}

/*
 * Tests the logic that the document events and updater rely on, without loading
 * ExternalApplication. One user is the registry's signed-in user. A second user is added to the
 * server's users.json and signed in through its code-then-token flow. Call sends raw requests to
 * the server so the tests can set up state or read back locks and their expiry, independently of
 * the helpers under test. Model tests build centrals and locals in temp folders and delete them
 * once their assertions pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using Xunit;

namespace RevitPlugin.Tests.Cloud
{
    /// <summary>
    /// What the document events and the updater rest on (ExternalApplication itself does not load
    /// under Mono: its EgnyteHelper field holds a WPF window): the check of another open cloud
    /// project, the change data's recorded state, the locks of a synchronize and the change-data
    /// lock held by another user, against the cloud server stand-in.
    /// </summary>
    public class EventsTests
    {
        /// <summary>
        /// A random folder per instance keeps server paths apart between tests.
        /// </summary>
        private readonly string folder = "/Shared/cloudc-tests/" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// GET downloads the response text. Any other method uploads the body with that verb, so a
        /// null body is used only with GET. The host is always localhost.
        /// </summary>
        private static string Call(string token, string method, string path, string body)
        {
            using (var wc = new WebClient())
            {
                wc.Headers.Add("Authorization", "OAUTH oauth_token=" + token + ", oauth_version = 2.0");
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/octet-stream");
                Uri uri = BuildUri.GetUri("localhost", path);
                return method == "GET" ? wc.DownloadString(uri) : Encoding.UTF8.GetString(wc.UploadData(uri, method, Encoding.UTF8.GetBytes(body)));
            }
        }

        /// <summary>Signs in a second user of the stand-in (added to its users.json once): its code, then its token.</summary>
        private static string OtherUsersToken()
        {
            // The server's data folder is read from server.data in CLOUD_CERTS, or in
            // /root/.cloudserver when that variable is unset.
            string certs = Environment.GetEnvironmentVariable("CLOUD_CERTS") ?? "/root/.cloudserver";
            string users = Path.Combine(File.ReadAllText(Path.Combine(certs, "server.data")).Trim(), ".cloudserver", "users.json");
            JArray list = JArray.Parse(File.ReadAllText(users));
            // The user is added only once. Its id is the current maximum plus one, so it clashes
            // with no existing id.
            if (!list.Any(u => (string)u["username"] == "cloudc-other"))
            {
                list.Add(new JObject { ["id"] = list.Max(u => (long)u["id"]) + 1, ["username"] = "cloudc-other", ["password"] = "other-password", ["email"] = "other@example.com", ["first_name"] = "Other", ["last_name"] = "Designer", ["sso"] = false });
                // The list is written to a ".new" file and swapped in with File.Replace rather
                // than rewritten in place.
                File.WriteAllText(users + ".new", list.ToString());
                File.Replace(users + ".new", users, null);
            }
            Uri signIn = BuildUri.GetUri(RegistryHelper.Instance.GetDomain() + ".egnyte.com", "/puboauth/token");
            using (var wc = new WebClient())
            {
                // A GET with Basic credentials returns a one-time code.
                wc.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("cloudc-other:other-password")));
                string code = (string)JObject.Parse(wc.DownloadString(signIn))["code"];
                // The Basic header is removed before the exchange. A form-encoded POST with
                // grant_type=authorization_code turns the code into an access token.
                wc.Headers.Remove("Authorization");
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                return (string)JObject.Parse(wc.UploadString(signIn, "grant_type=authorization_code&code=" + code))["access_token"];
            }
        }

        [Fact]
        public void OpeningIsRefusedWhileAnotherCloudProjectIsOpen()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "events-" + Guid.NewGuid().ToString("N"))).FullName;
            // A random name keeps info files left by earlier runs from matching.
            string name = "Tower" + Guid.NewGuid().ToString("N");
            // The central's project folder and its info file, named as the code joins them ("\").
            string info = StringResources.projectPath + "\\" + name + StringResources.fileInfo;
            File.WriteAllText(info, "{}");
            string cloudModel = Path.Combine(dir, name + "_tester.rvt"), plainModel = Path.Combine(dir, "Plain.rvt");
            // The cloud model is a workshared local whose central lies in the project folder named
            // for the info file.
            File.WriteAllText(cloudModel, new JObject { ["isWorkshared"] = true, ["centralPath"] = @"C:\Projects\" + name + @"\Central\" + name + ".rvt", ["elements"] = new JArray() }.ToString());
            File.WriteAllText(plainModel, "{ \"elements\": [] }");
            var app = new Autodesk.Revit.ApplicationServices.Application();
            // The static app lets RevitValidate see the opened documents. It is reset to null at
            // the end.
            RevitPlugin.Revit.ExternalApplication.app = app;
            var uiApp = new Autodesk.Revit.UI.UIApplication(app);
            uiApp.OpenAndActivateDocument(cloudModel);

            // While the cloud model itself is active, the check is false. Once a plain model is
            // activated with the cloud model still open, it turns true.
            Assert.False(new RevitValidate().IsAnyActiveEgnyteProject());
            uiApp.OpenAndActivateDocument(plainModel);
            Assert.True(new RevitValidate().IsAnyActiveEgnyteProject());

            RevitPlugin.Revit.ExternalApplication.app = null;
            File.Delete(info);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AnotherUsersSynchronizeMovesTheChangeDataTheSessionRecorded()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "events-" + Guid.NewGuid().ToString("N"))).FullName;
            string central = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Tower", "Central")).FullName, "Tower.rvt");
            var app = new Autodesk.Revit.ApplicationServices.Application();
            CloudHelpersTests.SaveNewCentral(app, central);
            // Two locals of the same central stand for two users.
            foreach (string local in new[] { "mine", "other" })
                WorksharingUtils.CreateNewLocal(ModelPathUtils.ConvertUserVisiblePathToModelPath(central), ModelPathUtils.ConvertUserVisiblePathToModelPath(Path.Combine(dir, "Tower_" + local + ".rvt")));
            Document mine = app.OpenDocumentFile(Path.Combine(dir, "Tower_mine.rvt"));
            // The backup folder holding the change data is derived from the local's path.
            string backup = BasicLocalPaths.Extract(mine.PathName).BackupFolderPath;
            var opened = new LocalDate();
            opened.setLocalDate(backup);
            var unchanged = new LocalDate();
            // Two readings taken with nothing changed in between must compare equal.
            unchanged.setLocalDate(backup);

            // The other local's synchronize rewrites the central's change data, so a reading taken
            // afterwards must differ from the first.
            app.OpenDocumentFile(Path.Combine(dir, "Tower_other.rvt")).SynchronizeWithCentral(new TransactWithCentralOptions(), new SynchronizeWithCentralOptions());
            var synchronized = new LocalDate();
            synchronized.setLocalDate(backup);

            Assert.True(unchanged.Equals(opened));
            Assert.False(synchronized.Equals(opened));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SynchronizingHoldsTheCentralForTwoHoursAndTheChangeDataForOne()
        {
            string token = RegistryHelper.Instance.GetToken();
            var lockUnlock = new LockUnlock();
            // The pairs are the central with 7200 seconds (two hours) and the change data with
            // 3600 seconds (one hour).
            foreach (var (name, timeout) in new[] { ("Tower.rvt", 7200), ("Tower_backup/tempDat.zip", 3600) })
            {
                string path = folder + "/" + name, lockedBy = "";
                Call(token, "POST", "/api/v1/fs-content" + path, "x");

                // LockWithData must report "OK" and send the given timeout with the lock.
                Assert.Equal("OK", lockUnlock.LockWithData(path, ref lockedBy, timeout));

                JObject info = (JObject)JObject.Parse(Call(token, "GET", "/api/v1/fs" + path, null))["lock_info"];
                Assert.Equal(RegistryHelper.Instance.GetUserName(), (string)info["username"]);
                // Expiry is taken as remaining seconds in UTC. Example: 7200 must fall within
                // 7140..7205, which allows for time elapsed and slight clock drift.
                Assert.InRange((DateTime.Parse((string)info["expires"]).ToUniversalTime() - DateTime.UtcNow).TotalSeconds, timeout - 60, timeout + 5);
            }
        }

        [Fact]
        public void ChangeDataLockedByAnotherUserIsReportedWithItsHolderAndLeftLockedOnClosing()
        {
            string dat = folder + "/Tower_backup/tempDat.zip";
            string token = RegistryHelper.Instance.GetToken();
            Call(token, "POST", "/api/v1/fs-content" + dat, "x");
            // The second user locks the change data for 300 seconds through a JSON lock action.
            Call(OtherUsersToken(), "POST", "/api/v1/fs" + dat, "{\"action\":\"lock\",\"lock_timeout\":300}");
            var lockUnlock = new LockUnlock();
            string lockedBy = "";

            Assert.Equal("Locked", lockUnlock.LockedBy(dat, ref lockedBy));
            // The holder is reported by the first and last name from users.json, joined by a
            // space.
            Assert.Equal("Other Designer", lockedBy);
            // UnlockIfLocked returns true, yet the other user's lock stays on the server.
            Assert.True(lockUnlock.UnlockIfLocked(dat));
            Assert.True((bool)JObject.Parse(Call(token, "GET", "/api/v1/fs" + dat, null))["locked"]);
        }
    }
}

/*
 * Exercises the add-in's cloud and model helpers end to end. Uploads and lock queries go straight
 * to the server's REST paths with the signed-in user's token from RegistryHelper, while the
 * helpers under test make their own calls, so both views of the server must agree. Each instance
 * works below its own random folder under /Shared. Model tests write JSON model files into temp
 * folders, open them through the Revit API types, and delete the folders only after their
 * assertions pass. SaveNewCentral is also used by EventsTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Autodesk.Revit.DB;
using Egnyte.Api.Files;
using Egnyte.Api.Models;
using Newtonsoft.Json.Linq;
using RevitPlugin.Revit.Helpers;
using RevitPlugin.Revit.Helpers.CustomMetadata;
using RevitPlugin.UI.ViewModel.Helpers;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using Xunit;

namespace RevitPlugin.Tests.Cloud
{
    /// <summary>
    /// The cloud helpers the commands and document events rest on (locks, file checks, the central's
    /// metadata), against the cloud server stand-in that the test run starts (stubs/CloudServer/start.sh,
    /// signin.sh: the registry points the add-in at it).
    /// </summary>
    public class CloudHelpersTests
    {
        /// <summary>
        /// A fresh folder per instance keeps tests from seeing each other's files on the server.
        /// </summary>
        private readonly string folder = "/Shared/cloudb-tests/" + Guid.NewGuid().ToString("N");

        /// <summary>Puts a file on the server as the signed-in user.</summary>
        private string Upload(string name, string content)
        {
            // A name may hold subfolders, as in "Tower_backup/tempDat.zip", and the file is then
            // placed below them.
            string path = folder + "/" + name;
            RegistryHelper registry = RegistryHelper.Instance;
            using (var wc = new WebClient())
            {
                // The registry's token goes in an OAUTH authorization header. UploadData POSTs the
                // raw bytes to fs-content followed by the file's path.
                wc.Headers.Add("Authorization", "OAUTH oauth_token=" + registry.GetToken() + ", oauth_version = 2.0");
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/octet-stream");
                wc.UploadData(BuildUri.GetUri(registry.GetHost(), "/api/v1/fs-content" + path), Encoding.UTF8.GetBytes(content));
            }
            return path;
        }

        private static bool IsLocked(string path)
        {
            RegistryHelper registry = RegistryHelper.Instance;
            using (var wc = new WebClient())
            {
                wc.Headers.Add("Authorization", "OAUTH oauth_token=" + registry.GetToken() + ", oauth_version = 2.0");
                // The file's metadata is read from the fs path, and its "locked" field is taken as
                // the answer.
                return (bool)JObject.Parse(wc.DownloadString(BuildUri.GetUri(registry.GetHost(), "/api/v1/fs" + path)))["locked"];
            }
        }

        /// <summary>Saves a new workshared model as a central (with its backup folder) at path.</summary>
        internal static void SaveNewCentral(Autodesk.Revit.ApplicationServices.Application app, string path)
        {
            // Worksharing is enabled, with the two workset names, before the save, so the
            // save-as-central option has a workshared document to act on.
            Document central = app.NewProjectDocument(UnitSystem.Metric);
            using (var t = new Transaction(central, "worksharing"))
            {
                t.Start();
                central.EnableWorksharing("Shared Levels and Grids", "Workset1");
                t.Commit();
            }
            var options = new SaveAsOptions();
            options.SetWorksharingOptions(new WorksharingSaveAsOptions { SaveAsCentral = true });
            central.SaveAs(path, options);
            // Closing without saving leaves only the central on disk, ready for callers to create
            // locals from it.
            central.Close(false);
        }

        [Fact]
        public void LockingTheCentralMakesTheUserItsHolder()
        {
            string central = Upload("Tower.rvt", "{}");
            var lockUnlock = new LockUnlock();
            // lockedBy is passed by ref and receives the holder's name from the helper.
            string lockedBy = "";

            Assert.Equal("OK", lockUnlock.Lock(central, ref lockedBy));

            Assert.True(IsLocked(central));
            // For the user's own lock, LockedBy still answers "OK" and fills in that user's name.
            // EventsTests shows the "Locked" answer for another user's lock.
            Assert.Equal("OK", lockUnlock.LockedBy(central, ref lockedBy));
            Assert.Equal(RegistryHelper.Instance.GetUserName(), lockedBy);
        }

        [Fact]
        public void ACentralIsInTheCloudOnlyWithItsBackupAndChangeData()
        {
            var lockUnlock = new LockUnlock();
            Upload("Tower.rvt", "{}");
            Upload("Tower_backup/Tower.zip", "x");
            // A central counts as being in the cloud only when the backup folder also holds
            // tempDat.zip. A backup zip with another name is not enough.
            Assert.False(lockUnlock.IfCentralExistsInCloud(folder, "Tower.rvt"));
            Assert.False(lockUnlock.CheckFileExists(folder + "/Tower_backup/tempDat.zip"));

            Upload("Tower_backup/tempDat.zip", "x");
            Assert.True(lockUnlock.IfCentralExistsInCloud(folder, "Tower.rvt"));
        }

        [Fact]
        public void SavedCentralMetadataReadsBackWithAnEmptyLinkFolder()
        {
            string central = Upload("Tower.rvt", "{}");
            var helper = new CustomMetadataHelper(central);

            // A second helper instance reads the value back, so the values must come from the
            // server and not from the instance that wrote them.
            Assert.True(helper.SetValue(true, central));

            WorksharedData data = new CustomMetadataHelper(central).GetValue();
            // The four values are compared as one tuple. The link folder reads back as an empty
            // string, not null.
            Assert.Equal((true, false, central, ""), (data.IsCentral, data.IsLinked, data.CentralPath, data.LinkFolderPath));
        }

        [Fact]
        public void ALinkPathIsAddedToTheCentralsListOnce()
        {
            string central = Upload("Tower.rvt", "{}");
            string links = folder + "/Tower_backup/Links";
            var helper = new CustomMetadataHelper(central);

            // Three updates, with A repeated: the list keeps the first-seen order and holds A
            // once.
            helper.UpdateValue(true, central, links, links + "/A.rvt");
            helper.UpdateValue(true, central, links, links + "/B.rvt");
            helper.UpdateValue(true, central, links, links + "/A.rvt");

            Assert.Equal(new[] { links + "/A.rvt", links + "/B.rvt" }, helper.GetValue().LinkFilePaths);
        }

        [Theory]
        [InlineData("Plan.dwg")]
        [InlineData("Plan.DWG")]
        [InlineData("Plan.dgn")]
        public void ReloadingLinksCopiesThemIntoTheLinksFolderAndPointsThemThere(string cad)
        {
            // "elsewhere" holds the link sources, and Central/Links is the target folder beside
            // the model.
            string dir = Path.Combine(Path.GetTempPath(), "xref-" + Guid.NewGuid().ToString("N"));
            string elsewhere = Directory.CreateDirectory(Path.Combine(dir, "elsewhere")).FullName;
            string links = Directory.CreateDirectory(Path.Combine(dir, "Central", "Links")).FullName;
            File.WriteAllText(Path.Combine(elsewhere, "Site.rvt"), "{}");
            File.WriteAllText(Path.Combine(elsewhere, cad), "dwg");
            string model = Path.Combine(dir, "Central", "Tower.rvt");
            // The model is a JSON list of elements with class, id, name and path. The View element
            // is not a link and must not be reported.
            File.WriteAllText(model, new JObject
            {
                ["elements"] = new JArray(
                    new JObject { ["class"] = "View", ["id"] = 1, ["name"] = "Plan" },
                    new JObject { ["class"] = "RevitLinkType", ["id"] = 2, ["name"] = "Site.rvt", ["path"] = Path.Combine(elsewhere, "Site.rvt") },
                    new JObject { ["class"] = "CADLinkType", ["id"] = 3, ["name"] = cad, ["path"] = Path.Combine(elsewhere, cad) })
            }.ToString());
            Document doc = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(model);

            // ReloadLinks returns the names of the links it moved, in element order.
            List<string> names = new XrefHelper(doc).ReloadLinks(links);

            Assert.Equal(new[] { "Site.rvt", cad }, names);
            // The id is mapped to its name by position: id 2 gives names[0] ("Site.rvt"), and id 3
            // gives names[1] (the CAD file).
            foreach (long id in new long[] { 2, 3 })
                Assert.Equal(Path.Combine(links, names[(int)id - 2]), ModelPathUtils.ConvertModelPathToUserVisiblePath(doc.GetElement(new ElementId(id)).GetExternalFileReference().GetAbsolutePath()));
            // The Revit link's path type is expected to be Relative.
            Assert.Equal(PathType.Relative, ((RevitLinkType)doc.GetElement(new ElementId(2))).PathType);
            // The CAD file is copied with its content intact and its name's case kept.
            Assert.Equal("dwg", File.ReadAllText(Path.Combine(links, cad)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AnIfcLinkIsRegeneratedInTheLinksFolderAndTheOriginalIsLeft()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xref-" + Guid.NewGuid().ToString("N"));
            string elsewhere = Directory.CreateDirectory(Path.Combine(dir, "elsewhere")).FullName;
            string links = Directory.CreateDirectory(Path.Combine(dir, "Central", "Links")).FullName;
            File.WriteAllText(Path.Combine(elsewhere, "Site.ifc"), "ifc");
            // Site.ifc.RVT sits beside its IFC source, which is the link the model points at.
            File.WriteAllText(Path.Combine(elsewhere, "Site.ifc.RVT"), "{}");
            string model = Path.Combine(dir, "Central", "Tower.rvt");
            File.WriteAllText(model, new JObject
            {
                ["elements"] = new JArray(
                    new JObject { ["class"] = "RevitLinkType", ["id"] = 2, ["name"] = "Site.ifc.RVT", ["path"] = Path.Combine(elsewhere, "Site.ifc.RVT") })
            }.ToString());
            Document doc = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(model);

            // The reported name is the IFC file's name, not the .RVT link's name.
            Assert.Equal(new[] { "Site.ifc" }, new XrefHelper(doc).ReloadLinks(links));

            Assert.Equal("{}", File.ReadAllText(Path.Combine(elsewhere, "Site.ifc.RVT")));
            // The file in Links carries "title" Site.ifc, which shows it was produced from the IFC
            // and not copied from the original .RVT.
            Assert.Equal("Site.ifc", (string)JObject.Parse(File.ReadAllText(Path.Combine(links, "Site.ifc.RVT")))["title"]);
            Assert.Equal(Path.Combine(links, "Site.ifc.RVT"), ModelPathUtils.ConvertModelPathToUserVisiblePath(doc.GetElement(new ElementId(2)).GetExternalFileReference().GetAbsolutePath()));
            Directory.Delete(dir, true);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheCloudBrowserListsAFoldersFoldersAndFilesAndTheUsersBookmarks()
        {
            string central = Upload("Tower.rvt", "{}");
            Upload("Links/Plan.dwg", "dwg");
            EgnyteApiHelpers helpers = EgnyteApiHelpers.Instance;

            // Result is untyped, so it is cast to FileOrFolderMetadata and read as a folder.
            FolderMetadata listing = ((FileOrFolderMetadata)(await helpers.ListFileFolders(folder)).Result).AsFolder;
            string bookmark = (string)(await helpers.CreateBookmark(folder)).Result;
            var bookmarks = (List<BookmarkDetails>)(await helpers.ListBookmarks()).Result;
            // The bookmark is deleted before the asserts, so it is removed even if an assertion
            // fails.
            await helpers.DeleteBookmark(bookmark);

            Assert.Equal(folder + "/Links", Assert.Single(listing.Folders).Path);
            Assert.Equal(central, Assert.Single(listing.Files).Path);
            Assert.Contains(bookmarks, b => b.Id == bookmark && b.Path == folder);
            // A missing folder gives an Error status rather than an exception.
            Assert.Equal(ResponseStatus.Error, (await helpers.ListFileFolders(folder + "/Missing")).Status);
        }

        [Fact]
        public void ANewerCentralOnTheServerHasAnotherLastModified()
        {
            string central = Upload("Tower.rvt", "{}");
            var lockUnlock = new LockUnlock();
            string downloaded = lockUnlock.LastModified(central);

            // The wait is over a second, so even a timestamp kept to whole seconds must change
            // after the second upload.
            System.Threading.Thread.Sleep(1100);
            Upload("Tower.rvt", "{ \"elements\": [] }");

            Assert.NotEqual("", downloaded);
            Assert.NotEqual(downloaded, lockUnlock.LastModified(central));
            // A file that does not exist gives an empty string.
            Assert.Equal("", lockUnlock.LastModified(folder + "/Missing.rvt"));
        }

        [Fact]
        public void RelinquishIsRefusedUntilTheLocalIsSynchronizedAndReloadLatestFollows()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "relinquish-" + Guid.NewGuid().ToString("N"))).FullName;
            var app = new Autodesk.Revit.ApplicationServices.Application();
            string centralPath = Path.Combine(dir, "Tower.rvt"), localPath = Path.Combine(dir, "Tower_user.rvt");
            SaveNewCentral(app, centralPath);
            WorksharingUtils.CreateNewLocal(ModelPathUtils.ConvertUserVisiblePathToModelPath(centralPath), ModelPathUtils.ConvertUserVisiblePathToModelPath(localPath));
            var uiApp = new Autodesk.Revit.UI.UIApplication(app);
            Document local = uiApp.OpenAndActivateDocument(localPath).Document;
            using (var t = new Transaction(local, "level"))
            {
                t.Start();
                // A level added in a committed transaction leaves the local with changes not yet
                // synchronized.
                local.AddElement(new Level());
                t.Commit();
            }

            // Relinquishing is refused while those changes are pending. Instead the helper posts
            // ReloadLatest, which the application records in postedCommands.
            Assert.False(new RelinquishHelper(uiApp).RelinquishAllMine());

            Assert.Equal("ID_ReloadLatest", Assert.Single(app.postedCommands).Name);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ARestoredCopyKeepsItsDownloadInfoAsTheRestoreInfoAndOpensRestoreBackup()
        {
            // The project folder "Tower" lies under a random parent, with the download info in
            // Data/fileInfo.json.
            string project = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "restore-" + Guid.NewGuid().ToString("N"), "Tower")).FullName;
            string info = Path.Combine(Directory.CreateDirectory(Path.Combine(project, "Data")).FullName, "fileInfo.json");
            File.WriteAllText(info, "{\"FileName\":\"Tower.rvt\"}");
            var app = new Autodesk.Revit.ApplicationServices.Application();
            // The static field tells the command which download-info file to use.
            RevitPlugin.Revit.Commands.RestoreBackup.downloadInfoPath = info;

            new RevitPlugin.Revit.Commands.RestoreBackup().Restore(new Autodesk.Revit.UI.UIApplication(app));

            Assert.False(File.Exists(info));
            // The path is joined by plain concatenation, so StringResources.restoreInfo carries
            // its own leading separator. The content must be unchanged, which shows the info file
            // was moved, not rewritten.
            Assert.Equal("{\"FileName\":\"Tower.rvt\"}", File.ReadAllText(project + StringResources.restoreInfo));
            Assert.Equal("ID_RestoreBackup", Assert.Single(app.postedCommands).Name);
            Directory.Delete(Path.GetDirectoryName(project), true);
        }
    }
}

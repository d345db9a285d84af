/*
 * Handles file locking and lookups against a cloud file store for Revit documents, using HTTP
 * calls built from the host, domain, token and user name kept in the registry helper. Lock and
 * LockWithData post a lock action and fall back to LockedBy when no lock token comes back or the
 * call throws. The unlock methods post an unlock action and, if that throws, check the file's
 * metadata through the API client. The existence checks back the central-model helpers, and the
 * status methods return plain strings that callers compare: "OK", "Locked", "Disconnected",
 * "locked" or "unlocked".
 */
using System;
using Newtonsoft.Json;
using System.Text;
using System.Net;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.UI;
using RevitPlugin.UI.View;

using RevitPlugin.Utility;
using RevitPlugin.Validators;

namespace RevitPlugin.Revit.Helpers
{
    class LockUnlock
    {
        /// <summary>
        /// Posts a lock action for the file and returns "OK" when the server hands back a lock
        /// token; otherwise it defers to LockedBy, or returns "Disconnected" when the failure came
        /// with no working connection.
        /// </summary>
        public string Lock(string fileNameWithPath, ref string lockedByUser, int timeout = 3600)
        {
            try
            {
                #region Variables
                timeout = 3600;
                RegistryHelper _registry = RegistryHelper.Instance;

                var uri = BuildUri.GetUri(_registry.GetHost(), "/api/v1/fs" + fileNameWithPath);

                ExtendedWebClient wc = new ExtendedWebClient(uri);
                wc.Timeout = 30000;
                // Every request in this class authorizes with this same header, built from the
                // token stored in the registry.
                string oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0" ;
                wc.Headers.Add("Authorization", oauthHeader);

                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                #endregion

                var lockCommand = new
                {
                    action = "lock",
                    lock_timeout = timeout
                };

                // UploadString throws on a non-success HTTP status, so a refused lock ends up in
                // the catch block, not in the token check.
                var myResponse = (wc.UploadString(uri, "POST", JsonConvert.SerializeObject(lockCommand)));

                LogManager.Instance.UploadDownloadSuccessEntry("Locked :   " + fileNameWithPath);

                // Reading the response as a string dictionary means a missing "lock_token" key
                // throws KeyNotFoundException, which also goes to the catch block.
                var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(myResponse);

                if (!dict["lock_token"].Equals(""))
                    return "OK";
                else
                    return LockedBy(fileNameWithPath, ref lockedByUser);

            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);

                // TestInternet also returns true when no token is stored, so in that case the lock
                // owner is still queried.
                if (NetworkHelper.TestInternet())
                {
                    return LockedBy(fileNameWithPath, ref lockedByUser);
                }
                else
                {
                    return "Disconnected";
                }
            }
        }


        /// <summary>
        /// Asks the public file-info endpoint who holds the lock and fills lockedByUser with that
        /// owner. It returns "OK" only when the owner's user name equals the registry user name. On
        /// an exception it returns "Locked" while the network test passes, and "Disconnected"
        /// otherwise.
        /// </summary>
        public string LockedBy(string fileNameWithPath, ref string lockedByUser)
        {
            try
            {
                #region Variables
                RegistryHelper _registry = RegistryHelper.Instance;
                // The endpoint expects forward slashes, so a Windows-style path such as
                // "\Shared\P\Tower.rvt" is sent as "/Shared/P/Tower.rvt".
                string serverPath = fileNameWithPath.Replace("\\", "/");
                WebClient wc = new WebClient();
                string oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                wc.Headers.Add("Authorization", oauthHeader);
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                #endregion

                var postData = new { path = serverPath };
                var requestBody = JsonConvert.SerializeObject(postData);
                

                // Unlike the other calls, this one uses a plain WebClient with no timeout set
                // here, and the host is built from the registry domain, not the registry host.
                JObject root = JsonConvert.DeserializeObject<JObject>(wc.UploadString("https://" + _registry.GetDomain() + ".egnyte.com/rest/public/1.0/fsi", "POST", requestBody));
                // If the response has no "lock" object or no "isLocked" value, the cast throws and
                // the catch path decides the result.
                var isLocked = (bool)((JObject)root.GetValue("lock")).GetValue("isLocked");

                if (isLocked)
                {


                    var owner = (JObject)((JObject)root.GetValue("lock")).GetValue("owner");
                    var UserName = owner.GetValue("username"); var FirstName = owner.GetValue("firstName"); var LastName = owner.GetValue("lastName");

                    // For the same user, lockedByUser receives the login name, and for anyone else
                    // it receives "first last". UnlockIfLocked depends on this to tell the two
                    // cases apart.
                    if (UserName.ToString().Equals(_registry.GetUserName()))
                    {
                        LogManager.Instance.UploadDownloadSuccessEntry("Locked by same user");
                        lockedByUser = UserName.ToString();
                        return "OK";
                    }
                    lockedByUser = FirstName + " " + LastName;
                    return "Locked";
                }
                else
                {
                    return "Locked";
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
                if (NetworkHelper.TestInternet())
                {
                    return "Locked";
                }
                return "Disconnected";
            }
        }


        /// <summary>
        /// Like Lock, but when the current user already holds the lock, it releases it and locks
        /// again for 7200 seconds; when that release fails the held lock is reported ("OK") as it
        /// is. On failure it falls back the same way Lock does.
        /// </summary>
        public string LockWithData(string fileNameWithPath, ref string lockedByUser, int timeout = 3600)
        {
            try
            {
                #region Variables
                RegistryHelper _registry = RegistryHelper.Instance;
                var uri = BuildUri.GetUri(_registry.GetHost(), "/api/v1/fs" + fileNameWithPath);

                ExtendedWebClient wc = new ExtendedWebClient(uri);
                wc.Timeout = 30000;
                string oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                wc.Headers.Add("Authorization", oauthHeader);

                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                #endregion

                var lockCommand = new
                {
                    action = "lock",
                    lock_timeout = timeout
                };
                var myResponse = (wc.UploadString(uri, "POST", JsonConvert.SerializeObject(lockCommand)));
               

                LogManager.Instance.UploadDownloadSuccessEntry("Locked :   " + fileNameWithPath);

                var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(myResponse);

                if (!dict["lock_token"].Equals(""))
                    return "OK";
                else
                {
                    string lockStatus = LockedBy(fileNameWithPath, ref lockedByUser);
                    // A lock held by this same user is reacquired rather than reported as
                    // "Locked". The recursive call runs with the longer timeout, and only after
                    // the release succeeded, so a failing release cannot recurse without end.
                    if (lockStatus.Equals("OK") && UnLock(fileNameWithPath))
                    {
                        // The 7200 passed here is the timeout sent with the second lock request.
                        lockStatus = LockWithData(fileNameWithPath, ref lockedByUser, 7200);
                    }
                    return lockStatus;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.UploadDownloadSuccessEntry("networkHelper");
                LogManager.Instance.AddExceptionInLog(e);
                if (NetworkHelper.TestInternet())
                {
                    string lockStatus;
                    lockStatus = LockedBy(fileNameWithPath, ref lockedByUser);
                    // This mirrors the reacquire step in the try block, so a thrown request and an
                    // empty token are handled the same way.
                    if (lockStatus.Equals("OK") && UnLock(fileNameWithPath))
                    {
                        lockStatus = LockWithData(fileNameWithPath, ref lockedByUser, 7200);
                    }
                    return lockStatus;
                }
                else
                {
                    return "Disconnected";
                }

            }

        }


        /// <summary>
        /// Returns true when the unlock request succeeds. When the request throws, it still returns
        /// true if the file's metadata reports it as unlocked; any other outcome gives false.
        /// </summary>
        public bool UnLock(string fileNameWithPath)
        {
            try
            {
                #region Variables
                RegistryHelper _registry = RegistryHelper.Instance;

                var uri = BuildUri.GetUri(_registry.GetHost(), "/api/v1/fs" + fileNameWithPath);

                ExtendedWebClient wc = new ExtendedWebClient(uri);
                wc.Timeout = 30000;
                string oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                wc.Headers.Add("Authorization", oauthHeader);
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                #endregion

                var unlockCommand = new
                {
                    action = "unlock"
                };
                // The response body is not read; success is judged only by UploadString not
                // throwing.
                var myResponse = (wc.UploadString(uri, "POST", JsonConvert.SerializeObject(unlockCommand)));

                LogManager.Instance.UploadDownloadSuccessEntry("UnLocked :   " + fileNameWithPath);
                return true;
            }
            catch (Exception e)
            {
                try
                {
                    // The metadata call is run synchronously, blocking until it completes.
                    var response = new EgnyteHelper().GetEgnyteClient().Files.ListFileOrFolder(fileNameWithPath).GetAwaiter().GetResult();
                    // The result is cast to file metadata. If the path is a folder or the lookup
                    // fails, the inner catch logs it and the method falls through to false.
                    if (!((Egnyte.Api.Files.FileBasicMetadata)response.AsFile).Locked)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.AddExceptionInLog(ex);

                }
                LogManager.Instance.AddExceptionInLog(e);
                return false;
            }
        }


        /// <summary>
        /// Only fileNameWithPath is used. If the request fails, the metadata check runs in its own
        /// try, as in UnLock, so a failing lookup still ends in false.
        /// </summary>
        public bool UnlockWithData(string projectServerPath, string fileNameWithPath, string docName, string fileName)
        {
            try
            {
                #region Variables
                RegistryHelper _registry = RegistryHelper.Instance;

                var uri = BuildUri.GetUri(_registry.GetHost(), "/api/v1/fs" + fileNameWithPath);

                ExtendedWebClient wc = new ExtendedWebClient(uri);
                wc.Timeout = 30000;
                string oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                wc.Headers.Add("Authorization", oauthHeader);

                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                #endregion

                var unlockCommand = new
                {
                    action = "unlock",

                };
                var myResponse = (wc.UploadString(uri, "POST", JsonConvert.SerializeObject(unlockCommand)));

                LogManager.Instance.UploadDownloadSuccessEntry("UnLocked :   " + fileNameWithPath);
                return true;
            }
            catch (Exception e)
            {
                try
                {
                    var response = new EgnyteHelper().GetEgnyteClient().Files.ListFileOrFolder(fileNameWithPath).GetAwaiter().GetResult();
                    if (!((Egnyte.Api.Files.FileBasicMetadata)response.AsFile).Locked)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.AddExceptionInLog(ex);
                }
                LogManager.Instance.UploadDownloadSuccessEntry("UnlockWithData");
                LogManager.Instance.AddExceptionInLog(e);
                return false;

            }
        }


        /// <summary>
        /// Releases the lock only when the current user holds it. It returns true when nothing
        /// needed unlocking or the unlock succeeded, and false if UnLock fails or anything throws.
        /// </summary>
        public bool UnlockIfLocked(string fileNameWithPath)
        {
            bool returner = false;
            try
            {
                RegistryHelper _registry = RegistryHelper.Instance;
                string lockedBy = "";
                // Only the ref value is used here; the returned status string is ignored.
                LockedBy(fileNameWithPath, ref lockedBy);
                // LockedBy writes the login name only for a lock held by this user and writes
                // "first last" for other owners, so only the user's own lock matches here.
                if (lockedBy.Equals(_registry.GetUserName()))
                {
                    returner = UnLock(fileNameWithPath);

                }
                else
                    returner = true;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }

            return returner;
        }


        /// <summary>
        /// Reports whether the file is locked by reading its metadata. On failure it returns the
        /// exception message itself, so callers must handle text other than "locked" or "unlocked".
        /// </summary>
        public string FileCheck(string fileNameWithPath)
        {
            try
            {
                #region Variables
                RegistryHelper _registry = RegistryHelper.Instance;

                var uri = BuildUri.GetUri(_registry.GetHost(), "/api/v1/fs" + fileNameWithPath);

                ExtendedWebClient wc = new ExtendedWebClient(uri);
                wc.Timeout = 30000;
                string oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                wc.Headers.Add("Authorization", oauthHeader);

                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                #endregion

                var myResponse = (wc.DownloadString(uri));

                JObject root = JsonConvert.DeserializeObject<JObject>(myResponse);
                // A missing "locked" field makes this cast throw, which returns the exception
                // message.
                if ((bool)root.GetValue("locked"))
                {
                    return "locked";
                }
                else
                    return "unlocked";
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
                return e.Message;
            }
        }


        /// <summary>
        /// Returns true only when three items are all found in the cloud folder: the central model,
        /// its zipped backup, and tempDat.zip in the backup folder.
        /// </summary>
        public bool IfCentralExistsInCloud(string folderPath, string centralFileName)
        {
            try
            {
                // The last four characters are dropped as the extension. For example, folder "/P"
                // with "Tower.rvt" checks "/P/Tower.rvt", "/P/Tower_backup/Tower.zip" and
                // "/P/Tower_backup/tempDat.zip". A name shorter than four characters throws, and
                // the method returns false.
                string CentralName = centralFileName.Substring(0, centralFileName.Length - 4);
                string centralPathInCloud = folderPath + "/" + CentralName + ".rvt";
                string centralBackupInCloud = folderPath + "/" + CentralName + "_backup/" + CentralName + ".zip";
                string tempDatInCloud = folderPath + "/" + CentralName + "_backup/tempDat.zip";

                // The && chain stops at the first missing file, so later checks make no request.
                if (CheckFileExists(centralPathInCloud) && CheckFileExists(centralBackupInCloud)
                         && CheckFileExists(tempDatInCloud))
                    return true;
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            return false;
        }

        /// <summary>
        /// Looks for this user's local copy of the central model whose central file still exists,
        /// and asks whether to keep it. It returns true only when both files exist and the dialog
        /// is not answered Yes; in every other case it returns false.
        /// </summary>
        public bool IfCentralExistsInLocal(string docPath)
        {
            try
            {
                string localPath = RevitHelper.GetUserPath();
                // For "/P/Tower.rvt" this gives "Tower.rvt", then "Tower". Without a "/",
                // LastIndexOf gives -1, so the whole string is used.
                int i = docPath.LastIndexOf("/") + 1;
                string centralFileName = docPath.Substring(i);
                centralFileName = centralFileName.Substring(0, centralFileName.Length - 4);
                // The local file is expected at <user path>\Tower\Tower_<user name>.rvt.
                string localFileWithPath = System.IO.Path.Combine(localPath, centralFileName, centralFileName + "_" + Utilis.Instance.userName + ".rvt");

                // BasicFileInfo.Extract reads the central-model path stored inside the local file,
                // so the local copy counts only if its central file is also reachable.
                if (System.IO.File.Exists(localFileWithPath) && System.IO.File.Exists(Autodesk.Revit.DB.BasicFileInfo.Extract(localFileWithPath).CentralPath))
                {
                    TaskDialog dialog = new TaskDialog("Create Local")
                    {
                        MainInstruction = "File Already Exists.",
                        MainContent = StringResources.localExists,
                        CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes,
                    };

                    // Yes returns false and No returns true, so a caller testing for true sees
                    // "keep the existing local".
                    if (dialog.Show() == TaskDialogResult.Yes)
                    {
                        return false;
                    }
                    return true;
                }

            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
            }
            return false;
        }

        /// <summary>
        /// Fetches the path's metadata and returns true only when the path the server reports
        /// matches the requested one. An HTTP error, such as a path that is not found, throws and
        /// gives false.
        /// </summary>
        public bool CheckFileExists(string fileNameWithPath)
        {
            try
            {
                LogManager.Instance.WriteMessage(fileNameWithPath);
                RegistryHelper _registry = RegistryHelper.Instance;

                var uri = BuildUri.GetUri(_registry.GetHost(), "/api/v1/fs" + fileNameWithPath);

                ExtendedWebClient wc = new ExtendedWebClient(uri);
                wc.Timeout = 30000;
                string oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                wc.Headers.Add("Authorization", oauthHeader);
                
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                


                var myResponse = (wc.DownloadString(uri));

                JObject root = JsonConvert.DeserializeObject<JObject>(myResponse);

                // Converting same string to UTF8  
                string input = (string)root.GetValue("path");
                // The reported path is encoded with the system default code page and then decoded
                // as UTF-8 before it is compared.
                byte[] bytes = Encoding.Default.GetBytes(input);
                string tmp = Encoding.UTF8.GetString(bytes);

                LogManager.Instance.WriteMessage(input);
                // Checking file Exists in cloud                
                if (tmp.Equals(fileNameWithPath))
                {
                    LogManager.Instance.WriteMessage("true");
                    return true;
                }
                else
                {
                    LogManager.Instance.WriteMessage("false");
                    return false;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
                return false;
            }
        }

        /// <summary>
        /// Returns the "last_modified" value as text, or an empty string when the request or
        /// parsing fails.
        /// </summary>
        public string LastModified(string serverPath)
        {
            #region Variables
            RegistryHelper _registry = RegistryHelper.Instance;
            string lastModified = "";
            #endregion

            try
            {
                var uri = BuildUri.GetUri(_registry.GetHost(), "/api/v1/fs" + serverPath);
                ExtendedWebClient wc = new ExtendedWebClient(uri);
                wc.Timeout = 30000;
                string oauthHeader = "OAUTH oauth_token=" + _registry.GetToken() + ", oauth_version = 2.0";
                wc.Headers.Add("Authorization", oauthHeader);
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                var myResponse = (wc.DownloadString(uri));

                JObject root = JsonConvert.DeserializeObject<JObject>(myResponse);
                // A missing "last_modified" field makes ToString run on null; the catch then
                // returns the empty string.
                lastModified = root.GetValue("last_modified").ToString();

                return lastModified;

            }
            catch (Exception e)
            {
                LogManager.Instance.AddExceptionInLog(e);
                return lastModified;
            }

        }

    }
}

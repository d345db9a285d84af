/*
 * Holds the plugin's fixed text in one static class. It covers API paths and two URL builders for
 * the file service, user-facing messages and captions, embedded-resource names for icons, registry
 * key paths and value names, and local file and folder paths. Most entries are read-only
 * properties that return a literal, so every read gives the same string. A few, such as the temp,
 * log and project paths, are rebuilt on every read from the user profile, the user name or the
 * executing assembly's folder. The two URL builders read the domain from RegistryHelper.Instance
 * on each call, and nothing here keeps state between reads.
 */
using System.IO;
using System.Reflection;


namespace RevitPlugin.Utility
{
    /// <summary>
    /// No access modifier, so the class is internal to this assembly. Every member is static, so
    /// callers read it through the type name and never create an instance.
    /// </summary>
    class StringResources
    {
        #region Egnyte Api Strings
        #region API PART
        /// <summary>
        /// These are relative API paths with no scheme or host, so a caller must join them to the
        /// account's base address. Being const, their values are copied into calling code at
        /// compile time, so a change only reaches another assembly after it is rebuilt.
        /// </summary>
        public const string FilesMethod = "/api/v1/fs";
        public const string FilesContentMethod = "/api/v1/fs-content";
        /// <summary>
        /// The chunked variant is a separate path rather than an option on the plain content path.
        /// Choosing between the two means choosing a different constant.
        /// </summary>
        public const string FilesChunkedContentMethod = "/api/v1/fs-content-chunked";

        /// <summary>
        /// Builds the address from scratch on every call: the scheme, then whatever GetDomain
        /// returns at that moment, then the fixed host suffix and path. With domain "acme" the host
        /// starts with "acme." followed by the service suffix. The trailing slash lets a caller
        /// append a file id directly.
        /// </summary>
        public static string FileCheckUrl()
        {
            RegistryHelper registryObj = RegistryHelper.Instance;
            return "https://" + registryObj.GetDomain() + ".egnyte.com/api/v1/fs/ids/file/";
        }
        /// <summary>
        /// Same construction as FileCheckUrl, but it targets the v2 users path and has no trailing
        /// slash. Anything appended to it must bring its own separator.
        /// </summary>
        public static string UserInfoUrl()
        {
            RegistryHelper registryObj = RegistryHelper.Instance;
            return "https://" + registryObj.GetDomain() + ".egnyte.com/api/v2/users";
        }

        #endregion
        #region LOCATION PART
        /// <summary>
        /// The per-user RevitTemp folder. It is the same folder as
        /// tempStoragePath without the trailing separator, and MakeTempDir creates it.
        /// </summary>
        public static string TempFolderPath()
        {
            // ApplicationData resolves to the current Windows user's roaming profile folder, so
            // each user on a machine gets a separate RevitTemp folder.
            string tempFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\RevitTemp";
            return tempFolderPath;
        }
        /// <summary>
        /// Unlike the local paths in this class, this one uses forward slashes at both ends, so a
        /// file name can be appended directly. It is a method rather than a const, so its value is
        /// not compiled into callers.
        /// </summary>
        public static string GetUpldPath()
        {
            return "/Shared/CentralStorage/New/";
        }
        #endregion
        #endregion

        /// <summary>
        /// From here on, most members are properties that return a literal. The getter runs on each
        /// access but yields the same text, so these behave like constants without being copied
        /// into callers' compiled code.
        /// </summary>
        public static string errorClosingDocument
        {
            get { return "Some issue occured in the current Revit session. Please restart Revit to start working"; }
        }

        public static string relatFail
        {
            get { return "Reload Latest Failed"; }
        }

        public static string relatLoginMC
        {
            // The message sends the user to a button by its caption. If that caption changes,
            // every message that names it needs the same edit.
            get { return "You must login before you Reload Latest. Go to Egnyte tab and click Egnyte Drive to login."; }
        }

        public static string saveWSetFail
        {
            get { return "Unable to save the workset. Please check your internet connection and try again."; }
        }
        public static string saveReqFail
        {
            get { return "Unable to save the requests. Please check your internet connection and try again."; }
        }

        /// <summary>
        /// Entries sharing a stem with MI and MC endings come in pairs. The MI text is a short line
        /// and the MC text is the longer explanation.
        /// </summary>
        public static string saveReqRemMI
        {
            get { return "Remider to save requests."; }
        }
        public static string saveReqRemMC
        {
            // The \n splits the text into two lines. The escaped double quotes wrap "Save
            // Requests", which matches the saveRequests caption, so the two should change
            // together.
            get { return "Please save the requests after editing requests.\nGo to\"Egnyte Tab\" and click \"Save Requests\""; }
        }
        public static string saveWSetRemMI
        {
            get { return "Remider to save worksets."; }
        }
        public static string saveWSetRemMC
        {
            // The quoted "Save Worksets" matches the saveWorksets caption, so renaming that
            // caption means updating this text too.
            get { return "Please save the worksets after updating worksets.\nGo to\"Egnyte Tab\" and click \"Save Worksets\""; }
        }

        public static string dltNtUnlcd
        {
            get { return "Unable to unlock delta file. Please do it manually."; }
        }

        public static string ntRvt
        {
            // The extension named here is the same one held by fileExtension.
            get { return "You are not allowed to download this file type. Please download .rvt file."; }
        }

        public static string linkDwnldAttMes
        {
            get { return "This is an external reference file. You are only allowed to open Central Model. All the reference file will be downloaded along with the Central Model."; }
        }

        public static string syncFail
        {
            get { return "Synchonization Failed"; }
        }

        public static string cntrlNtDnldMI
        {
            get { return "Central file download unsuccessful."; }
        }
        public static string cntrlNtDnldMC
        {
            get { return "Unable to download Revit Files due to network failure. Synchronization failed. Please try again."; }
        }
        /// <summary>
        /// Differs from cntrlNtDnldMC only in naming the delta instead of the Revit files.
        /// </summary>
        public static string cntrlNtDnldMCd
        {
            get { return "Unable to download delta due to network failure. Synchronization failed. Please try again."; }
        }

        public static string editingRequests
        {
            get { return "Editing Requests"; }
        }

        public static string editingRequestsMI
        {
            get { return "Please use the Editing Request button provided in the Egnyte Tab."; }
        }

        public static string openWorksetMI
        {
            get { return "Please use Open Worksets button of Egnyte Tab."; }
        }

        public static string saveRequests
        {
            // This caption and the two below are the button texts that the reminder messages quote
            // word for word.
            get { return "Save Requests"; }
        }
        public static string openWorksets
        {
            get { return "Open Worksets"; }
        }
        public static string saveWorksets
        {
            get { return "Save Worksets"; }
        }

        public static string saveWSetWar
        {
            get { return "Please save Worksets"; }
        }

        public static string saveReqWar
        {
            get { return "Please save Requests"; }
        }

        public static string notWrksrd
        {
            get { return "You can not edit requests as the document is not workshared."; }
        }

        public static string notLogedinMI
        {
            get { return "You are not logged in."; }
        }
        public static string notLogedinMC
        {
            get { return "Please login. To login go to Egnyte tab and click Egnyte Connect."; }
        }

        public static string noIntMI
        {
            get { return "Not Connected!"; }
        }
        public static string noIntMC
        {
            get { return "Unable to connect to your egnyte account. Please try again"; }
        }

        public static string noIntMcClosWarning
        {
            // Unlike noIntMC, this variant warns that data will not be saved and that the model
            // can be corrupted.
            get { return "Unable to connect to your egnyte account. We will not be able to save required data. This can corrupt your model."; }
        }

        public static string unblToOpen
        {
            get { return "Unable to open. Please try again."; }
        }
        public static string unblToSave
        {
            get { return "Unable to save. Please try again."; }
        }

        public static string reconcileMI
        {
            get { return "Revit cannot reconcile the diferences between local file and the central model."; }
        }
        public static string reconcileMC
        {
            // One long sentence chain that describes the restore-and-backup window.
            // restoreWindowTitle holds that window's caption.
            get { return "In the next window restore and backup window will popup. Please click open to see the possible restore points. Please rollback to a known restore point and synchronize as soon as the rollback is complete."; }
        }

        public static string loginFD
        {
            get { return "You are not logged in. You cannot modify any element. Go to Egnyte tab and click Egnyte Drive to login."; }
        }

        public static string noIntFD
        {
            get { return "Unable to connect to your egnyte account."; }
        }

        public static string cntrlBusyFD
        {
            get { return "Unable to save changes. Central model is busy. Delta files are locked."; }
        }

        public static string errorNtHndld
        {
            get { return "You are not allowed to edit this element. Editing this element can corrupt the central and the local model. To edit this element please checkout entire Workset."; }
        }

        public static string errorNtHndld2
        {
            get { return "Unable to connect to revit database. Please try again."; }
        }



        public static string linksUploading
        {
            get { return "Links are uploading at background. Please wait."; }
        }

        public static string lockIcon
        {
            // Manifest resource names are the default namespace, the folder path joined with dots,
            // and the file name. GetManifestResourceStream matches them exactly, so the casing
            // here, including the upper-case extension, must match the embedded file.
            get { return "RevitPlugin.Resources.Lock1.PNG"; }
        }
        public static string unlockIcon
        {
            get { return "RevitPlugin.Resources.Unlock.PNG"; }
        }

        public static string LinksUploaded
        {
            get { return "All the link files uploaded successfully"; }
        }

        #region Internet Connection Issue
       
        public static string CheckInternetConn
        {
            get { return "Please check your internet connection."; }
        }       


        public static string notValidDocument
        {
            get { return "Not a valid document."; }
        }
        public static string neverSaved
        {
            // This entry and the two after it each describe a different reason a document cannot
            // be synchronized: it was never saved, it is the central model, or it has no central
            // model.
            get { return "This type of document cannot be synchronized as it has never been saved."; }
        }
        public static string isCentral
        {
            get { return "This is a central model. You can synchronize only a local model with the central model."; }
        }
        public static string isCreatedLocal
        {
            get { return "This type of document cannot be synchronized as no central model is associated with it."; }
        }

        public static string centralExistMessage
        {
            get { return "This File is already a central file. Open a local file and then click on central."; }
        }
        public static string permissionDenied
        {
            get { return "You do not have permission to upload in this location."; }
        }
        public static string promtToOpen
        {
            get { return "Please open any revit file to upload in the drive."; }
        }
        public static string promtToLocal
        {
            get { return "This is a local file. You can only upload central file. Please open the non Workshared Model and then try to save it."; }
        }
        public static string notCentraLocal
        {
            get { return "This is niether central nor local. First create central and then you can create new local."; }
        }
        public static string promtToRelinquish
        {
            get { return "Do you wnat to relinqish all worksets?"; }
        }
        public static string fileLocked
        {
            get { return "This file is locked. Please wait until the lock is released."; }
        }



        /// <summary>
        /// A hyphenated GUID without braces. Any code that parses or compares it gets this exact
        /// text on every read.
        /// </summary>
        public static string GUID
        {
            get { return "A6E54F06-EA24-4D03-A2FB-45ABB43C5BAA"; }
        }

        public static string egnyteTab
        {
            // The tab and panel names are user-visible labels and are returned verbatim on every
            // read.
            get { return "Egnyte"; }
        }

        public static string egnytePanel
        {
            get { return "Egnyte Panel"; }
        }

        public static string driveButtonTooltip
        {
            get { return "Click here to open Egnyte drive. Published on 26th September 2019"; }
        }

        public static string cntRelqMd
        {
            get { return "Cannot Relinquish Elements in Local File."; }
        }
        public static string cntRelqMi
        {
            get { return "Revit cannot relinquish the changed element(s) because the project has not been saved to central."; }
        }
        public static string cntRelqMc
        {
            get { return "You must relinquish changed elements or worksets at the time of synchronization. Do you want to Synchronize and Modify Settings now?"; }
        }

        public static string cntRelqMc2
        {
            // Returns the same text as cntRelqMc.
            get { return "You must relinquish changed elements or worksets at the time of synchronization. Do you want to Synchronize and Modify Settings now?"; }
        }
        
        public static string reloadFailMi
        {
            get { return "Central file is locked."; }
        }
        public static string reloadFailMc
        {
            get { return "The central file is locked by other user. Please try again after sometime."; }
        }

        public static string deltaBusy
        {
            get { return "Delta files are busy."; }
        }
        
        public static string centralBusy
        {
            get { return "Central model is busy. Please try again after sometime."; }
        }
        public static string centralNotDnld
        {
            get { return "Central model download unsuccessful."; }
        }
        public static string centralNotDnldNF
        {
            get { return "Unable to download central file due to network failure. Please try again."; }
        }

        public static string noInternetMi
        {
            get { return "Not Connected."; }
        }
        public static string noInternetMc
        {
            get { return "Unable to connect to your egnyte account. Please try again."; }
        }

        public static string syncWarning
        {
            get { return "Synchronization Warning"; }
        }

        public static string syncMessage
        {
            // Starts with a space because a name is placed in front of it. For example,
            // "Model.rvt" plus this text reads "Model.rvt is synchronizing with central. Please
            // wait."
            get { return " is synchronizing with central. Please wait."; }
        }

        public static string centralLocked
        {
            get { return "Central model is locked."; }
        }

        public static string fileInfo
        {
            // The Data entries start with a backslash and have no trailing one, so they go
            // straight onto a folder path that lacks a separator. For example, "D:\Work\A" becomes
            // "D:\Work\A\Data\fileInfo.json".
            get { return "\\Data\\fileInfo.json"; }
        }
        public static string restoreInfo
        {
            get { return "\\Data\\restore.json"; }
        }
        public static string ErrorMessage
        {
            get { return "\\Data\\errorMessage.txt"; }
        }
        public static string element
        {
            // element and datDate name entries without an extension. Whatever is stored there is
            // identified only by these exact names.
            get { return "\\Data\\elements"; }
        }
        public static string datDate
        {
            get { return "\\Data\\datdate"; }
        }

        public static string centralLock
        {
            // Both lock entries sit in the same Data folder as the JSON files, so they move with
            // it if that prefix changes.
            get { return "\\Data\\central.lock"; }
        }

        public static string deltaLock
        {
            get { return "\\Data\\delta.lock"; }
        }

        public static string logEgnyte
        {
            // Rebuilt on every read from Environment.UserName and starts with a forward slash. For
            // user "user1" it yields "/LogFile_user1.txt", and customerLogs yields the same text.
            get { return "/LogFile_" + System.Environment.UserName + ".txt"; }
        }
        public static string customerLogs
        {
            get { return "/LogFile_" + System.Environment.UserName + ".txt"; }
        }

        public static string projectPath
        {
            // A fixed machine-wide folder under ProgramData that every user on the machine shares,
            // unlike the per-user RevitTemp folder. The trailing backslash lets a name be appended
            // directly, and ProjectFolder is the same folder without it.
            get { return "C:\\ProgramData\\Autodesk\\Revit_Temp\\Projects\\"; }
        }
        public static string tempPath
        {
            get { return "C:\\ProgramData\\Autodesk\\Revit_Temp\\temp\\"; }
        }

        /// <summary>
        /// The Central_Zip folder sits beside Projects and temp under the same Revit_Temp root, so
        /// moving that root means editing all of these paths.
        /// </summary>
        public static string projectZip
        {
            get { return "C:\\ProgramData\\Autodesk\\Revit_Temp\\Central_Zip\\"; }
        }

        public static string defaultWorkset1
        {
            // These match, by exact text, the names Revit gives the two worksets it creates when
            // worksharing is enabled in an English session.
            get { return "Shared Levels and Grids"; }
        }
        public static string defaultWorkset2
        {
            get { return "Workset 1"; }
        }

        public static string dwnldWindowTitle
        {
            get { return "Egnyte Connect"; }
        }
        public static string restoreWindowTitle
        {
            get { return "Restore Backup"; }
        }
        public static string saveWindowTitle
        {
            get { return "Egnyte Save"; }
        }
        #endregion

        public static string serverDrive
        {
            // The escaped literal is one backslash character.
            get { return "\\"; }
        }
        /// <summary>
        /// Must stay the same folder as TempFolderPath() with a separator added. ClearTemp lists this
        /// path, while MakeTempDir creates the one returned by TempFolderPath().
        /// </summary>
        public static string tempStoragePath
        {
            // Rebuilt from the profile folder on every read. Its trailing separator is why
            // ClearTemp can use it directly as the folder to list.
            get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\RevitTemp\\"; }
        }
        
        public static string tempFilePath
        {
            // A Temp subfolder of RevitTemp with no trailing separator. ClearTemp lists only
            // top-level files, so files in this subfolder are left in place.
            get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\RevitTemp\\Temp"; }
        }
        public static string credentialStorage
        {
            // Relative key paths with no hive prefix, so the hive is chosen by whoever opens them.
            // All four share the same SOFTWARE parent key.
            get { return @"SOFTWARE\Egnyte\Revit\Token"; }
        }
        public static string dwnldFileInfoStorage
        {
            get { return @"SOFTWARE\Egnyte\Revit\Download"; }
        }

        public static string folderIconPng
        {
            // Folder1 and Folder1Tree are separate embedded images, one for list views and one for
            // the tree view, as their names show.
            get { return "RevitPlugin.Resources.Folder1.png"; }
        }
        public static string treeFolderIconPng
        {
            get { return "RevitPlugin.Resources.Folder1Tree.png"; }
        }
        public static string fileIconPng
        {
            get { return "RevitPlugin.Resources.File1.png"; }
        }
        public static string rvtIconPng
        {
            get { return "RevitPlugin.Resources.rvt_icon.png"; }
        }
        public static string ifcIconPng
        {
            get { return "RevitPlugin.Resources.ifc_icon.png"; }
        }
        public static string dwgIconPng
        {
            get { return "RevitPlugin.Resources.dwg_icon.png"; }
        }
        public static string zipIconPng
        {
            get { return "RevitPlugin.Resources.zip_icon.png"; }
        }
        public static string txtIconPng
        {
            get { return "RevitPlugin.Resources.txt_icon.png"; }
        }
        public static string htmlIconPng
        {
            get { return "RevitPlugin.Resources.html_icon.png"; }
        }
        public static string pdfIconPng
        {
            // Unlike the other type icons, this one is named pdf.png rather than pdf_icon.png.
            get { return "RevitPlugin.Resources.pdf.png"; }
        }
        public static string redirectUrl
        {
            // OAuth 2.0 requires the redirect address sent in a request to match the one
            // registered for the client exactly. Any edit here must be made in the registration
            // too.
            get { return "https://localhost:44303/Home/oauth"; }
        }
        public static string egnyteAppId
        {
            get { return "YOUR_EGNYTE_APP_ID"; }
        }

        #region Api
        /// <summary>
        /// These four entries and the two GA credential entries all point at the same host and
        /// port. Moving that server means changing all six.
        /// </summary>
        public static string VersionCheckUrl
        {
           
            get { return "http://203.0.113.10:35432/Home/Version"; }
        }
        public static string DownloadAppUrl
        {
            
            get { return "http://203.0.113.10:35432/Home/Application"; }
        }
        public static string ZohoEntry
        {
           
            get { return "http://203.0.113.10:35432/Home/ZOHOToken"; }
        }
        public static string ExceptionUrl
        {
            get { return "http://203.0.113.10:35432/Home/ExceptionHandler"; }
        }
        #endregion
        public static string NotFoundError
        {
            get { return "Not found"; }
        }
        public static string gettingUserDetail
        {
            // Log entries like this one start with a space so the text joined in front needs no
            // separator. ClearTemp passes tempCleared to LogManager this way.
            get { return " User details downloaded from Egnyte server"; }
        }
        public static string checkingFile
        {
            get { return " File details checked successfully on Egnyte server."; }
        }
        public static string fileOpenSuccess
        {
            get { return " File opened successfully in Autocad."; }
        }
        public static string saveCurDocSuccess
        {
            get { return " Current document saved successfully."; }
        }
        public static string getDocIdSuccess
        {
            get { return " Egnyte id from document extracted successfully."; }
        }
        public static string syncStart
        {
            get { return " Syncing files from Egnyte server start."; }
        }
        public static string syncEnd
        {
            get { return " Syncing files from Egnyte server End."; }
        }
        public static string credentialAdded
        {
            get { return " User credentials added successfully."; }
        }
        public static string credentialRemoved
        {
            get { return " User credentials removed successfully."; }
        }
        public static string dwlndInfoAdded
        {
            get { return " Download info added successfully."; }
        }
        public static string dwlndInfoRemoved
        {
            get { return " Download info removed successfully."; }
        }
        public static string tempCleared
        {
            get { return " Temp Cleared successfully"; }
        }
        public static string ExceMailSuccess
        {
            get { return " "; }
        }
        public static string ExceMailError
        {
            get { return " Error occured in sending Exception mail."; }
        }
        public static string ErrorCreateCentral
        {
            get { return "First save the file and then create central"; }
        }
        public static string logFilename
        {
            // Rebuilt on every read from the folder that holds the executing assembly. For user
            // "user1" it ends in "\LogFile_user1.log", a different name and extension from
            // logEgnyte.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\LogFile_" + System.Environment.UserName + ".log"; }
        }
        public static string TimeStamp
        {
            // Stored next to the plugin assembly, like logFilename, so writing it needs write
            // access to that folder.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\TimeStamp.txt"; }
        }
        public static string DatTimeLogs
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\DatTimeLogs.txt"; }
        }
        public static string docDatabaseId
        {
            // A fixed key name. Data stored under it can only be found again with this exact text.
            get { return "FileId"; }
        }


        public static string syncData
        {
            get { return "Wait while sync data from server"; }
        }
        public static string warningMessage
        {
            get { return "Warning!"; }
        }

        public static string doubleCheckSyncWarning
        {
            get { return "Looks like the project was saved in Egnyte Connect and now connection is lost. Please save your work and restart Revit and then try to synchronize."; }
        }

        public static string synchronizing
        {
            get { return "Synchronize!"; }
        }
        public static string syncFailed
        {
            get { return "Synchronization Failed"; }
        }
        public static string syncException
        {
            get { return "Couldn't communicate with Egnyte server. Please try again after sometime."; }
        }
        public static string syncLoginMC
        {
            get { return "You must login before you synchronize. Go to Egnyte tab and click Egnyte Drive to login."; }
        }
        public static string syncFailNoInternet
        {
            get { return "Cannot complete synchronization please try again."; }
        }
        public static string syncUploadFailNetError
        {
            get { return "Unable to upload the file after synchronization. Please check your internet connection and synchronize again."; }
        }
        public static string localExists
        {
            get { return "The local model already exists. Do you want to create a new local and overwrite existing?"; }
        }
        public static string uploadingLinksMI
        {
            get { return "Uploading Links!!!"; }
        }
        public static string uploadingLinksMC
        {
            get { return "The external link files are still getting uploaded at the background. You will be notified once it is done. Please synchronize after that."; }
        }
        public static string noIdDoc
        {
            get { return "The file doesn't contain egnyte id save it as new on server"; }
        }
        public static string whileDownload
        {
            get { return "Wait the file is downloading  from server"; }
        }
        public static string downloadComplete
        {
            get { return " Download Complete "; }
        }
        public static string downloadNotComplete
        {
            get { return " File download not completed. Please Check Your internet connection and try again. "; }
        }
        public static string downloadError
        {
            get { return "Server downloading error"; }
        }
        public static string whileUpload
        {
            get { return "Wait the file is uploading to server"; }
        }
        public static string uploadComplete
        {
            get { return " Upload complete "; }
        }
        public static string uploadNotCmplt
        {
            get { return " File upload not completed "; }
        }
        public static string noFileOnServer
        {
            get { return "There is no file on server with this id save it manually"; }
        }
        public static string tokenKey
        {
            // Matches the access_token parameter that OAuth 2.0 uses in token responses, including
            // the redirect fragment of the implicit flow that urlPart5 requests.
            get { return "access_token"; }
        }
        /// <summary>
        /// Short key names for stored values. Renaming one makes entries saved under the old name
        /// unreachable through the new one.
        /// </summary>
        public static string dwnldName
        {
            get { return "name"; }
        }
        public static string dwnldPath
        {
            get { return "path"; }
        }
        public static string lastModified
        {
            get { return "lastmodified"; }
        }
        public static string GAKey
        {
            get { return "GACapture"; }
        }
        public static string domainKey
        {
            get { return "domain"; }
        }
        public static string deviceId
        {
            get { return "deviceId"; }
        }
        public static string userName
        {
            get { return "username"; }
        }
        public static string noTokenEx
        {
            // Exactly the .NET Framework ArgumentNullException message for a parameter named
            // token, CRLF included. Newer runtimes word it as "Value cannot be null. (Parameter
            // 'token')", so any match against an exception message depends on the runtime.
            get { return "Value cannot be null.\r\nParameter name: token"; }
        }
        public static string CurrentUser
        {
            // Relative keys under the same SOFTWARE parent as credentialStorage. The hive is again
            // left to the code that opens them.
            get { return @"SOFTWARE\Egnyte\Revit\CurrentUser"; }
        }
        public static string SecondUser
        {
            get { return @"SOFTWARE\Egnyte\Revit\SecondUser"; }
        }
        public static string regEmail
        {
            get { return "Email"; }
        }
        public static string regGA
        {
            get { return "GA"; }
        }
        public static string regCRM
        {
            get { return "CRM"; }
        }
        /// <summary>
        /// The five pieces fit together in number order. The domain goes after urlPart1, a client
        /// id after urlPart2 (which ends in client_id=), and the redirect address after urlPart3.
        /// </summary>
        public static string urlPart1
        {
            get { return "https://"; }
        }
        public static string urlPart2
        {
            get { return ".egnyte.com/puboauth/token?client_id="; }
        }
        public static string urlPart3
        {
            get { return "&redirect_uri="; }
        }
        public static string urlPart4
        {
            // Two scopes separated by a space in one scope parameter, as OAuth 2.0 defines the
            // scope list.
            get { return "&scope=Egnyte.filesystem Egnyte.user"; }
        }
        public static string urlPart5
        {
            // The OAuth 2.0 implicit flow: the token comes back in the redirect fragment rather
            // than being exchanged from a code.
            get { return "&response_type=token"; }
        }
        public static string noAccess
        {
            get { return " Please provide access "; }
        }
        public static string regError
        {
            get { return "Problem with OS registry"; }
        }
        public static string arg1
        {
            // The first entry names the JavaScript function that runs a string as script. The
            // second is a statement that calls document.execCommand('Stop').
            get { return "eval"; }
        }
        public static string arg2
        {
            get { return "document.execCommand('Stop');"; }
        }
        public static string noInternet
        {
            get { return "Not Connected"; }
        }
        public static string noDomain
        {
            get { return "Please enter domain name"; }
        }
        public static string wrongDomain
        {
            get { return "Please check the domain name"; }
        }
        public static string wrongDomainorInternetIssue
        {
            get { return "Please check the domain name or internet connection"; }
        }
        public static string requestTimeOut
        {
            get { return "Request Time Out."; }
        }
        public static string requestTimeOutErrorMessage
        {
            get { return "Looks like the server is taking to long to respond, this can be caused by either poor connectivity or an error with our servers. Please try again in a while"; }
        }
        public static string egnyteLogo
        {
            get { return "RevitPlugin.Resources.logo.png"; }
        }
        public static string HomeLogo
        {
            get { return "RevitPlugin.Resources.Home.png"; }
        }
        public static string leftArrow
        {
            get { return "RevitPlugin.Resources.Left_Arrow.png"; }
        }
        public static string EULA_Path
        {
            get { return "RevitPlugin.Resources.EULA.txt"; }
        }
        public static string lblenterDomain
        {
            get { return "Enter Your Domain "; }
        }
        public static string txtenterDomain
        {
            get { return "Enter Domain Name"; }
        }
        public static string btnContinue
        {
            // Contains a non-ASCII arrow, so the source file's encoding must keep that character
            // intact.
            get { return "Continue →"; }
        }
        public static string fileExtension
        {
            // Lower case with a leading dot, the same form that Path.GetExtension returns for such
            // a file.
            get { return ".rvt"; }
        }
        public static string noFileName
        {
            get { return " Please enter file name "; }
        }
        public static string replaceMessage
        {
            get { return " Do you want to raplace the file "; }
        }
        public static string replaceWarinig
        {
            get { return "warning"; }
        }
        public static string tbFileName
        {
            get { return "File Name"; }
        }
        public static string txtPlaceHolder
        {
            get { return "Enter File Name"; }
        }
        public static string updateHeader
        {
            get { return "Egnyte Update"; }
        }
        public static string SameFileChnageName
        {
            // The \n puts the question on its own line.
            get { return "File already present with this name.\nDo you want to replace? "; }
        }
        public static string logInFirst
        {
            get { return "Please log in first"; }
        }
        public static string noDoc
        {
            get { return "No Open Document In Autocad"; }
        }
        public static string appText
        {
            get { return "Egnyte"; }
        }
        public static string appDescription
        {
            get { return "Store your models directly on cloud"; }
        }
        public static string largeIcon
        {
            get { return "RevitPlugin.Resources.logo_32_32.ico"; }
        }
        public static string pdfIcon
        {
            get { return "RevitPlugin.Resources.pdfico.ico"; }
        }
        public static string saveasIcon
        {
            get { return "RevitPlugin.Resources.saveasIcon.ico"; }
        }
        public static string saveIcon
        {
            get { return "RevitPlugin.Resources.saveIcon.ico"; }
        }
        public static string lockIcon32
        {
            get { return "RevitPlugin.Resources.lock_32.ico"; }
        }
        public static string unlockIcon32
        {
            get { return "RevitPlugin.Resources.unlock_32.ico"; }
        }
        public static string edIcon32
        {
            get { return "RevitPlugin.Resources.ED_32.ico"; }
        }
        public static string worksetIcon32
        {
            get { return "RevitPlugin.Resources.workset_32.ico"; }
        }
        public static string requestIcon32
        {
            get { return "RevitPlugin.Resources.request_32.ico"; }
        }
        public static string linkIcon32
        {
            get { return "RevitPlugin.Resources.link_32.ico"; }
        }
        public static string logIcon32
        {
            get { return "RevitPlugin.Resources.log_32.ico"; }
        }
        public static string openIcon32
        {
            get { return "RevitPlugin.Resources.openFile.png"; }
        }
        public static string saveIcon32
        {
            get { return "RevitPlugin.Resources.saveFile.ico"; }
        }
        public static string restoreBackup32
        {
            get { return "RevitPlugin.Resources.backup.png"; }
        }
        public static string logOut
        {
            get { return "RevitPlugin.Resources.logout2.png"; }
        }

        public static string btnSync
        {
            get { return "Re-sync"; }
        }
        public static string btnLogout
        {
            get { return "Log Out"; }
        }
        public static string btnopen
        {
            get { return "Open"; }
        }
        public static string btnSave
        {
            get { return "Save"; }
        }
        public static string btnSaveOptions
        {
            get { return "Options"; }
        }
        public static string btnupld
        {
            get { return "Save Here"; }
        }
        public static string list_header_1
        {
            get { return "Name"; }
        }
        public static string list_header_2
        {
            get { return "Last modified"; }
        }
        public static string list_header_3
        {
            get { return "Size"; }
        }
        public static string list_header_4
        {
            get { return "UploadedBy"; }
        }
        public static string selectFile
        {
            get { return "Please select a file in filemanager"; }
        }

        public static string save_btn_Name
        {
            get { return "Save To EgnyteBox"; }
        }
        public static string save_btn_Text
        {
            get { return "Save"; }
        }
        public static string save_btn_Desc
        {
            get { return "override the file with new Update"; }
        }
        public static string saveAs_btn_Name
        {
            get { return "Save To EgnyteBox"; }
        }
        public static string saveAs_btn_Text
        {
            get { return "Save As"; }
        }
        public static string saveAs_btn_Desc
        {
            get { return "Save as a new file"; }
        }

        public static string home_btn_Name
        {
            get { return "Open Egnyte Home"; }
        }

        public static string home_btn_Text
        {
            get { return "Open From Egnyte"; }
        }
        public static string home_btn_Text_Enter
        {
            // Same caption as home_btn_Text, with a \n that breaks it over two lines.
            get { return "Open From \nEgnyte"; }
        }

        public static string home_btn_Desc
        {
            get { return "Open egnyte content for user"; }
        }

        public static string about_btn_Name
        {
            get { return "About Us"; }
        }

        public static string about_btn_Text
        {
            get { return "About Us"; }
        }

        public static string about_btn_Desc
        {
            get { return "Details for the PlugIn"; }
        }
        public static string AboutGaCaptureBtn
        {
            get { return "Ok"; }
        }
        
        public static string VesrionInfo
        {
            get { return "Product Version "; }
        }
        public static string ContactmMail
        {
            get { return "support@plugin-helpdesk.example"; }
        }
        public static string sync
        {
            get { return "Fetching file & folders list..."; }
        }

        public static string GAgeneralUrl
        {
            // The Google Analytics Measurement Protocol collect endpoint. The two entries after it
            // use the same private host as the Api region.
            get { return "http://www.google-analytics.com/collect"; }
        }
        public static string GAEventcredential
        {
            get { return "http://203.0.113.10:35432/Home/RevitEgnyteGAEvent"; }
        }
        public static string GAUsercredential
        {
            get { return "http://203.0.113.10:35432/Home/RevitEgnyteGANewUser"; }
        }
        public static string Accept
        {
            get { return "Accept"; }

        }
        public static string Decline
        {
            get { return "Decline"; }

        }
        public static string FolderImage
        {
            get { return "RevitPlugin.Resources.Images.Folder.png"; }
        }
        public static string FileIcons
        {
            // A format pattern. For example, string.Format(FileIcons, "pdf") gives
            // "RevitPlugin.Resources.Images.mime_pdf.png", which must match an embedded image name
            // exactly.
            get { return "RevitPlugin.Resources.Images.mime_{0}.png"; }
        }
        public static string HomeImage
        {
            get { return "RevitPlugin.Resources.Images.Egnyte.png"; }
        }
        public static string BackImage
        {
            get { return "RevitPlugin.Resources.Images.Back.png"; }
        }
        public static string ProjectFolder
        {
            // The same folder as projectPath but without the trailing backslash. Path.Combine can
            // join to it, while plain concatenation needs projectPath.
            get { return @"C:\ProgramData\Autodesk\Revit_Temp\Projects"; }
        }
        public static string StarDark
        {
            get { return "RevitPlugin.Resources.Images.star_dark.png"; }
        }
        public static string StarLight
        {
            get { return "RevitPlugin.Resources.Images.star_light.png"; }
        }
        public static string StarWhite
        {
            get { return "RevitPlugin.Resources.Images.star_white.png"; }
        }
        public static string EgnyteLogo
        {
            get { return "RevitPlugin.Resources.Images.Egnyte-Logo.jpg"; }
        }
        public static string EgnyteLogoRound
        {
            get { return "RevitPlugin.Resources.Images.egnyteRound.png"; }
        }
    }
}

/*
 * Reads and writes a per-file JSON record of worksharing links in a cloud metadata namespace over
 * the REST API. A helper built for a cloud path first looks up that file's metadata, whose GroupId
 * addresses the properties endpoint. SetValue and GetValue both check that the namespace exists,
 * and create it if not, before touching a file. UpdateValue reads the stored record, merges one
 * link path into it and writes it back through SetValue. Failures become false or null, except
 * that GetValue can rethrow on request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RevitPlugin.Utility;
using RevitPlugin.Validators;
using Egnyte.Api;
using Egnyte.Api.Files;
using Newtonsoft.Json;
using System.Net;

namespace RevitPlugin.Revit.Helpers.CustomMetadata
{
    /// <summary>
    /// Innermost level of the properties response: the namespace's string key, whose value is a
    /// WorksharedData record serialized as JSON.
    /// </summary>
    public class Revitworksharedata
    {
        [JsonProperty("dataKey", NullValueHandling = NullValueHandling.Ignore)]
        public string StringKey { get; set; }
    }
    /// <summary>
    /// One entry of the response's results array, carrying the values of the revitplugindata
    /// namespace.
    /// </summary>
    public class Result
    {
        [JsonProperty("revitplugindata", NullValueHandling = NullValueHandling.Ignore)]
        public Revitworksharedata Revitplugindata { get; set; }

    }
    /// <summary>
    /// Top level of the properties response that GetValue deserializes; with
    /// NullValueHandling.Ignore a JSON null leaves the property unset.
    /// </summary>
    public class CustomMetadataResponse
    {
        [JsonProperty("results", NullValueHandling = NullValueHandling.Ignore)]
        public List<Result> Results { get; set; }
    }
    internal class CustomMetadataHelper
    {

        /// <summary>
        /// Namespace name used when checking for and creating the namespace and in the URLs that
        /// SetValue and GetValue call.
        /// </summary>
        public static string customNamespace = "revitplugindata";

        public static string dataKey = "dataKey";

        private EgnyteClient _egnyteClient;

        private FileMetadata _fileMetadata;

        /// <summary>
        /// Only IsNamespaceExists fills this template with the stored token; the other requests are
        /// made through ExtendedWebClient.GetClient.
        /// </summary>
        private string _authHeaderFormat = "OAUTH oauth_token={0}, oauth_version = 2.0";

        private string _listNamespaceMethod = "/api/v1/properties/namespace";

        /// <summary>
        /// Filled with the file's GroupId and the namespace name; SetValue sends a PUT to it and
        /// GetValue a GET.
        /// </summary>
        private string _setMethod = "/api/v1/fs/ids/file/{0}/properties/{1}";

        /// <summary>
        /// Reads the token and domain from the registry, builds the API client and looks up the
        /// file at the cloud path; if that lookup fails, _fileMetadata stays null and SetValue and
        /// GetValue then end in their catch blocks.
        /// </summary>
        public CustomMetadataHelper(string path)
        {
            RegistryHelper regHelper = RegistryHelper.Instance;
            _egnyteClient = new EgnyteClient(regHelper.GetToken(), regHelper.GetDomain());
            _fileMetadata = GetFileMetadata(path);
        }

        /// <summary>
        /// Leaves the client and file metadata null, so only IsNamespaceExists and CreateNamespace,
        /// which use neither field, work on such an instance.
        /// </summary>
        public CustomMetadataHelper()
        {
            
        }

        /// <summary>
        /// Returns the file view of the cloud listing, or null when the listing throws or returns
        /// nothing; errors here are swallowed without logging.
        /// </summary>
        private FileMetadata GetFileMetadata(string path)
        {
            try
            {
                FileOrFolderMetadata fileMetadata = _egnyteClient.Files.ListFileOrFolder(path, true, false, false, false, null, null, null, null).GetAwaiter().GetResult();
                if (fileMetadata != null)
                {
                    return fileMetadata.AsFile;
                }
            }
            catch (Exception) { }

            return null;
        }

		/// <summary>
		/// Asks the server for the namespace by name. Any exception, including the WebException
		/// that DownloadString raises for a non-success status, yields false, so an outage reads
		/// the same as a missing namespace and callers then try to create it.
		/// </summary>
		public bool IsNamespaceExists 
        {
            get
            {
                try
                {
                    RegistryHelper regHelper = RegistryHelper.Instance;
                    Uri uri = BuildUri.GetUri(regHelper.GetHost(), $"{_listNamespaceMethod}/{customNamespace}");

                    ExtendedWebClient wc = new ExtendedWebClient(uri) { Timeout = 30000 };

                    string authHeader = string.Format(_authHeaderFormat, regHelper.GetToken());
                    wc.Headers.Add("Authorization", authHeader);
                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    wc.DownloadString(uri);

                    return true;
                }
                catch (Exception e) 
                {
                    RevitPlugin.Utility.LogManager.Instance.AddExceptionInLog(e);
                }
                
                return false;
            }
        }
        /// <summary>
        /// Sends a namespace definition with private scope and one string key; UploadString without
        /// a method argument sends a POST. Any failure is logged and returns false.
        /// </summary>
        public bool CreateNamespace()
        {
            try
            {
                Uri uri = BuildUri.GetUri(RegistryHelper.Instance.GetHost(), $"{_listNamespaceMethod}");
                ExtendedWebClient wc = ExtendedWebClient.GetClient(uri);
                var values = new NamespaceResponseModel
                {
                    Name = customNamespace,
                    Scope = "private",
                    DisplayName = "Worksharing data",
                    Keys = new Keys { StringKey = new Key { Type = "string", Priority = 1 } }
                };
                string json = JsonConvert.SerializeObject(values);
                wc.UploadString(uri, json);
                return true;
            }
            catch (Exception e) 
            {
                RevitPlugin.Utility.LogManager.Instance.AddExceptionInLog(e);
            }
            return false;
        }

        public bool SetValue(bool isCentral, string centralPath, string linkFolder = "", List<string> linkFiles = null)
        {
            try
            {
                // The namespace has to exist before a value can be written into it.
                if (!IsNamespaceExists)
                {
                    if (!CreateNamespace())
                    {
                        return false;
                    }
                }

                // IsLinked is always the negation of isCentral: SetValue(false, ...) stores
                // IsCentral false and IsLinked true, which is how XrefUploader marks each uploaded
                // link file.
                string dataKeyValue = JsonConvert.SerializeObject(new WorksharedData { IsCentral = isCentral, IsLinked = !isCentral, CentralPath = centralPath, LinkFolderPath = linkFolder, LinkFilePaths = linkFiles });

                // The record travels as a JSON string inside a JSON object, so it is serialized
                // twice: once as WorksharedData, then as the value of the body's key.
                var bodyDic = new Dictionary<string, string> { { "datakey", dataKeyValue } };
                string bodyJson = JsonConvert.SerializeObject(bodyDic);

                RegistryHelper regHelper = RegistryHelper.Instance;
                string nameSpaceUrl = string.Format(_setMethod, _fileMetadata.GroupId , customNamespace);
                Uri uri = BuildUri.GetUri(regHelper.GetHost(), nameSpaceUrl);
                ExtendedWebClient wc = ExtendedWebClient.GetClient(uri);
                wc.UploadString(uri, "PUT", bodyJson);
                return true;
            }
            catch (Exception e) 
            {
                RevitPlugin.Utility.LogManager.Instance.AddExceptionInLog(e);
            }
            return false;
        }

        /// <summary>
        /// Merges one link path into the stored list without duplicates, then writes it back and
        /// returns SetValue's result; when the stored value cannot be read nothing is written
        /// (false), so the stored links are kept.
        /// </summary>
        public bool UpdateValue(bool isCentral, string centralPath, string linkFolder, string linkFile)
        {
            try
            {
                List<string> values = new List<string>();
                var oldValue = GetValue(true);
                if (oldValue != null) 
                {
                    values = oldValue.LinkFilePaths;
                }
                // A stored record may have no LinkFilePaths; an empty list is used in that case.
                if (values == null)
                {
                    values = new List<string>();
                }
                // A path that is already present changes nothing, but the record is still
                // rewritten. For example, stored ["/L/a.rvt"] plus "/L/b.rvt" becomes ["/L/a.rvt",
                // "/L/b.rvt"].
                if (!values.Contains(linkFile))
                {
                    values.Add(linkFile);
                }

                return SetValue(isCentral, centralPath, linkFolder, values);
            }
            catch (Exception e) 
            {
                RevitPlugin.Utility.LogManager.Instance.AddExceptionInLog(e);
            }

            return false;
        }
        /// <summary>
        /// Returns null when the namespace cannot be created, nothing is stored, or the stored
        /// string does not look like WorksharedData (no "IsCentral" text). With throwOnError a
        /// failure (the namespace neither read nor created, a request or parse error) throws
        /// instead, so that it is not taken for "nothing stored".
        /// </summary>
        public WorksharedData GetValue(bool throwOnError = false)
        {
            try
            {
                if (!IsNamespaceExists)
                {
                    if (!CreateNamespace())
                    {
                        if (throwOnError) throw new WebException("The namespace " + customNamespace + " can be neither read nor created.");
                        return null;
                    }
                }

                RegistryHelper regHelper = RegistryHelper.Instance;
                // Same properties URL that SetValue writes to, read here with a GET.
                string nameSpaceUrl = string.Format(_setMethod, _fileMetadata.GroupId, customNamespace);
                Uri uri = BuildUri.GetUri(regHelper.GetHost(), nameSpaceUrl);
                ExtendedWebClient wc = ExtendedWebClient.GetClient(uri);

                string result = wc.DownloadString(uri);
                CustomMetadataResponse response = JsonConvert.DeserializeObject<CustomMetadataResponse>(result);
                if (response == null)
                {
                    return null;
                }

                // An empty or missing results array means nothing is stored yet and falls through
                // to null.
                if (response.Results != null && response.Results.Count > 0)
                {
                    // Only the first result is read, and the text check below rejects a stored
                    // string that is not a WorksharedData record before deserializing it.
                    string dataKeyValue = response.Results.First().Revitplugindata.StringKey;
                    if (!dataKeyValue.Contains("IsCentral"))
                    {
                        return null;
                    }

                    return JsonConvert.DeserializeObject<WorksharedData>(dataKeyValue);
                }
            }
            catch (Exception e) 
            {
                RevitPlugin.Utility.LogManager.Instance.AddExceptionInLog(e);
                if (throwOnError) throw;
            }

            return null;
        }
    }
}

// Stand-in for the cloud storage client library's metadata types, read from the service's JSON:
// a file {"is_folder":false,"name","path","size","checksum","entry_id","group_id","last_modified",
// "uploaded_by","num_versions","locked","lock_info":{"owner_id","first_name","last_name"}} or a
// folder {"is_folder":true,"name","path","files":[...],"folders":[...]}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Egnyte.Api.Files
{
    public class FileOrFolderMetadata
    {
        public bool IsFolder { get; private set; }

        public FileMetadata AsFile { get; private set; }

        public FolderMetadata AsFolder { get; private set; }

        internal static FileOrFolderMetadata FromJson(JToken json)
        {
            var isFolder = (bool?)json["is_folder"] ?? false;
            return new FileOrFolderMetadata
            {
                IsFolder = isFolder,
                AsFile = isFolder ? null : FileMetadata.FromJson(json),
                AsFolder = isFolder ? FolderMetadata.FromJson(json) : null,
            };
        }
    }

    public class FileBasicMetadata
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public string Checksum { get; set; }
        public string EntryId { get; set; }
        public string GroupId { get; set; }
        /// <summary>UTC.</summary>
        public DateTime LastModified { get; set; }
        public string UploadedBy { get; set; }
        public bool Locked { get; set; }
    }

    public class FileMetadata : FileBasicMetadata
    {
        public int NumberOfVersions { get; set; }
        public LockInfoMetadata LockInfoMetadata { get; set; }

        internal static FileMetadata FromJson(JToken json)
        {
            var lockInfo = json["lock_info"] as JObject;
            return new FileMetadata
            {
                Name = (string)json["name"],
                Path = (string)json["path"],
                Size = (long?)json["size"] ?? 0,
                Checksum = (string)json["checksum"],
                EntryId = (string)json["entry_id"],
                GroupId = (string)json["group_id"],
                LastModified = DateTime.Parse((string)json["last_modified"], CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                UploadedBy = (string)json["uploaded_by"],
                Locked = (bool?)json["locked"] ?? false,
                NumberOfVersions = (int?)json["num_versions"] ?? 0,
                LockInfoMetadata = lockInfo == null ? null : new LockInfoMetadata
                {
                    OwnerId = (int?)lockInfo["owner_id"] ?? 0,
                    FirstName = (string)lockInfo["first_name"],
                    LastName = (string)lockInfo["last_name"],
                },
            };
        }
    }

    public class LockInfoMetadata
    {
        public int OwnerId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class FolderMetadata
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public List<FolderMetadata> Folders { get; set; }
        public List<FileMetadata> Files { get; set; }

        internal static FolderMetadata FromJson(JToken json)
        {
            var folders = json["folders"] as JArray ?? new JArray();
            var files = json["files"] as JArray ?? new JArray();
            return new FolderMetadata
            {
                Name = (string)json["name"],
                Path = (string)json["path"],
                Folders = folders.Select(FromJson).ToList(),
                Files = files.Select(FileMetadata.FromJson).ToList(),
            };
        }
    }
}

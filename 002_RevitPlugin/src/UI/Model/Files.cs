/*
 * Holds one cloud file entry for display and JSON: settable properties for its identity, checksum,
 * lock state, version count, size and uploader, plus two WPF Image slots. None of the setters
 * raise change notifications themselves, although the class derives from Notify.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Controls;

namespace RevitPlugin.UI.Model
{
    public class Files : Notify
    {
        public String Checksum { get; set; }
        public string EntryId { get; set; }
        public string GroupId { get; set; }
        public DateTime LastModified { get; set; }
        public bool Locked { get; set; }
        public string Name { get; set; }
        public int NumberOfVersions { get; set; }
        /// <summary>
        /// Maps this property to the JSON key "path"; the other properties keep their own names
        /// under Newtonsoft's default matching.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }
        public string Size { get; set; }
        public string UploadedBy { get; set; }

        public Files()
        {
        }

        public Image Img { get; set; }
        public Image L_Img { get; set; }

        /// <summary>
        /// L_Img is not set here and stays null.
        /// </summary>
        public Files(string name, string entryId, string checksum, string groupId, DateTime lastModified,
            bool locked, int numberOfVersions, string path, string size, string uploadedBy, Image img)
        {
            Name = name;
            EntryId = entryId;
            Checksum = checksum;
            GroupId = groupId;
            LastModified = lastModified;
            Locked = locked;
            NumberOfVersions = numberOfVersions;
            Path = path;
            Size = size;
            UploadedBy = uploadedBy;
            Img = img;
        }


        /// <summary>
        /// Lists and combo boxes that show this object display the file name; a null Name gives
        /// null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}

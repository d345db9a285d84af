/*
 * Two small records that pair an upload with its modified time. One keeps the path and the time as
 * strings; the other keeps an UploadResult and a parsed DateTime.
 */
using System;

namespace RevitPlugin.Validators
{
    class UploadedMetaData
    {
        public UploadedMetaData(string path, string lastModified)
        {
            Path = path;
            LastModified = lastModified;
        }

        public string Path { get; set; }

        public string LastModified { get; set; }
    }

    class LinkUploadedMetaData
    {
        public LinkUploadedMetaData(UploadResult result,string lastModified)
        {
            Result = result;
            // Parsed with the current culture; text that does not parse throws, so callers must
            // pass a valid date string.
            LastModified = DateTime.Parse(lastModified);
        }

        public UploadResult Result { get; set; }
        public DateTime LastModified { get; set; }
    }
}

// Stand-in for the host's (Revit's) API: a linked model. Its "linkPath" names the linked model
// file (relative to the host model's folder); the link document is read once and shared by every
// instance of that file, and is null (an unloaded link) when the file is missing.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class RevitLinkInstance : Element
    {
        [JsonProperty("linkPath")]
        internal string linkPath;

        public Document GetLinkDocument()
        {
            Document host = Document;
            if (host == null || string.IsNullOrEmpty(linkPath)) return null;
            string path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(host.PathName) ?? "", linkPath));
            if (!File.Exists(path)) return null;
            var application = host.Application;
            Document link = application?.documents.FirstOrDefault(d => d.IsLinked && string.Equals(d.PathName, path, StringComparison.OrdinalIgnoreCase));
            if (link != null) return link;
            link = Document.Read(path, application);
            link.IsLinked = true;
            application?.documents.Add(link);
            return link;
        }
    }
}

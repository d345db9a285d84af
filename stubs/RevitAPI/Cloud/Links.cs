// Stand-in for the host's (Revit's) API, cloud storage part: linked files. A Revit link type or a
// CAD link type is an element of the model file whose "path" names the linked file (relative to
// the model's folder when its "pathType" is Relative); linking a CAD file adds its link type and
// an import instance of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum ExternalFileReferenceType { CADLink, RevitLink }

    /// <summary>
    /// This stub has only two statuses, unlike Revit, which also reports states such as Unloaded;
    /// GetLinkedFileStatus below gives Loaded whenever the file exists.
    /// </summary>
    public enum LinkedFileStatus { Loaded, NotFound }

    public enum PathType { Relative, Absolute }

    public abstract partial class LinkType : ElementType
    {
        [JsonProperty("path")]
        internal string path;

        [JsonProperty("pathType")]
        [JsonConverter(typeof(StringEnumConverter))]
        internal PathType pathType = PathType.Absolute;

        internal abstract ExternalFileReferenceType ReferenceType { get; }

        public PathType PathType
        {
            get => pathType;
            set
            {
                Document?.CheckModifiable();
                pathType = value;
                if (value == PathType.Relative && Path.IsPathRooted(path ?? "")) path = RelativePath(AbsolutePath);
            }
        }

        internal string AbsolutePath
            => string.IsNullOrEmpty(path) || Path.IsPathRooted(path) ? path : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Document.PathName) ?? "", path));

        private string RelativePath(string file)
        {
            string folder = Path.GetDirectoryName(Document.PathName);
            if (string.IsNullOrEmpty(folder)) return file;
            Uri from = new Uri(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            return Uri.UnescapeDataString(from.MakeRelativeUri(new Uri(file)).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>Points the link at another file (done by the host, outside a transaction).</summary>
        internal void Repoint(string file)
        {
            path = Path.GetFullPath(file);
            if (pathType == PathType.Relative) path = RelativePath(path);
            if (Document != null) Document.IsModified = true;
        }
    }

    public partial class RevitLinkType : LinkType
    {
        internal override ExternalFileReferenceType ReferenceType => ExternalFileReferenceType.RevitLink;

        public LinkLoadResult LoadFrom(ModelPath path, WorksetConfiguration config)
        {
            string file = ModelPathUtils.ConvertModelPathToUserVisiblePath(path);
            if (!File.Exists(file)) throw new ArgumentException("No such file: " + file, nameof(path));
            Repoint(file);
            return new LinkLoadResult();
        }

        /// <summary>
        /// The model made from the IFC file (titled with its name) is written to revitLinkedFilePath
        /// and the link shows it.
        /// </summary>
        public LinkLoadResult UpdateFromIFC(Document document, string ifcFilePath, string revitLinkedFilePath, bool recreateLink)
        {
            if (!File.Exists(ifcFilePath)) throw new ArgumentException("No such file: " + ifcFilePath, nameof(ifcFilePath));
            document.CheckModifiable();
            // This stub writes a small JSON model with the IFC file's name and no elements and
            // ignores recreateLink, unlike Revit, which converts the IFC file into a real model.
            File.WriteAllText(revitLinkedFilePath, new JObject { ["title"] = Path.GetFileName(ifcFilePath), ["elements"] = new JArray() }.ToString());
            Repoint(revitLinkedFilePath);
            return new LinkLoadResult();
        }
    }

    public partial class CADLinkType : LinkType
    {
        internal override ExternalFileReferenceType ReferenceType => ExternalFileReferenceType.CADLink;

        public ExternalResourceLoadStatus LoadFrom(string path)
        {
            if (!File.Exists(path)) throw new ArgumentException("No such file: " + path, nameof(path));
            Repoint(path);
            return ExternalResourceLoadStatus.Success;
        }
    }

    public enum ExternalResourceLoadStatus { Success }

    public partial class LinkLoadResult { }

    public partial class WorksetConfiguration { }

    public partial class ImportInstance : Element { }

    public partial class DWGImportOptions { }

    public partial class SATImportOptions { }

    public partial class SKPImportOptions { }

    public partial class ExternalFileReference
    {
        private readonly LinkType link;
        internal ExternalFileReference(LinkType link) { this.link = link; }
        public ExternalFileReferenceType ExternalFileReferenceType => link.ReferenceType;
        public ModelPath GetAbsolutePath() => ModelPathUtils.ConvertUserVisiblePathToModelPath(link.AbsolutePath);
        public LinkedFileStatus GetLinkedFileStatus() => File.Exists(link.AbsolutePath ?? "") ? LinkedFileStatus.Loaded : LinkedFileStatus.NotFound;
    }

    public partial class Element
    {
        public ExternalFileReference GetExternalFileReference()
            => this is LinkType link ? new ExternalFileReference(link) : throw new InvalidOperationException("The element is not an external file reference.");
    }

    public static partial class ExternalFileUtils
    {
        public static ICollection<ElementId> GetAllExternalFileReferences(Document document)
            => new FilteredElementCollector(document).OfClass(typeof(LinkType)).ToElementIds();
    }

    /// <summary>External resources (keynote tables...): a model of this stand-in holds none.</summary>
    public static partial class ExternalResourceUtils
    {
        public static ICollection<ElementId> GetAllExternalResourceReferences(Document document) => new List<ElementId>();
    }

    public partial class Document
    {
        public bool Link(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            // This stub ignores the import options and view and always returns true, unlike Revit,
            // which applies the options when placing the link.
            elementId = LinkCad(file);
            return true;
        }

        public ElementId Link(string file, SATImportOptions options, View pDBView) => LinkCad(file);

        public ElementId Link(string file, SKPImportOptions options, View pDBView) => LinkCad(file);

        /// <summary>Adds a CAD link type for the file and an instance of it; returns the instance's id.</summary>
        private ElementId LinkCad(string file)
        {
            if (!File.Exists(file)) throw new ArgumentException("No such file: " + file, nameof(file));
            CADLinkType type = AddElement(new CADLinkType { name = Path.GetFileName(file), path = Path.GetFullPath(file) });
            return AddElement(new ImportInstance { name = type.name, typeId = type.Id }).Id;
        }
    }
}

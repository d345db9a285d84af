// Stand-in for the host's (Revit's) API, cloud storage part: worksharing. A workshared model file
// records its central model's path ("centralPath"); a central is saved with a backup folder beside
// it ("<name>_backup") holding the permission and change data files: eperms.dat and wperms.dat
// (who borrows which element / workset, JSON), deltas.dat (one entry a synchronize), users.dat
// and requests.dat. A local model is a copy of the central; synchronizing writes its elements to
// the central, records the change and gives back what the user borrowed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        [JsonProperty("centralPath", NullValueHandling = NullValueHandling.Ignore)]
        internal string centralPath;

        [JsonProperty("worksetNames", NullValueHandling = NullValueHandling.Ignore)]
        internal List<string> worksetNames;

        public void EnableWorksharing(string worksetNameGridLevel, string worksetName)
        {
            if (isWorkshared) throw new InvalidOperationException("The document is already workshared.");
            CheckModifiable();
            isWorkshared = true;
            worksetNames = new List<string> { worksetNameGridLevel, worksetName };
        }

        public WorksetTable GetWorksetTable() => new WorksetTable(this);

        /// <summary>Views are in the view workset, types and families in the family workset, the rest in the second user workset.</summary>
        public WorksetId GetWorksetId(ElementId id)
        {
            Element element = GetElement(id);
            if (!isWorkshared || element == null) return WorksetId.InvalidWorksetId;
            // In this stub, the workset is worked out from the element's kind on every call. In
            // Revit, each element stores the workset it was placed in.
            return new WorksetId(element is View ? 3 : element is ElementType || element is Family ? 4 : 2);
        }

        internal IList<Workset> Worksets
        {
            get
            {
                if (!isWorkshared) return new List<Workset>();
                string backup = BackupFolder();
                JObject owners = Worksharing.ReadPermissions(backup, "wperms.dat");
                return new List<Workset>
                {
                    new Workset(1, WorksetKind.UserWorkset, owners),
                    new Workset(2, WorksetKind.UserWorkset, owners),
                    new Workset(3, WorksetKind.ViewWorkset, owners),
                    new Workset(4, WorksetKind.FamilyWorkset, owners),
                    new Workset(5, WorksetKind.StandardWorkset, owners),
                };
            }
        }

        /// <summary>The central's backup folder: "C:\P\Tower.rvt" has "C:\P\Tower_backup".</summary>
        internal string BackupFolder()
        {
            if (string.IsNullOrEmpty(centralPath)) return null;
            return Path.Combine(Path.GetDirectoryName(centralPath), Path.GetFileNameWithoutExtension(centralPath) + "_backup");
        }

        /// <summary>Takes the central's elements, keeping the local ones it lacks and those this
        /// user borrows.</summary>
        public void ReloadLatest(ReloadLatestOptions reloadOptions)
        {
            if (!isWorkshared || string.IsNullOrEmpty(centralPath)) throw new InvalidOperationException("The document is not a local model.");
            if (openTransaction != null) throw new InvalidOperationException("A transaction is open.");
            List<Element> latest = Read(centralPath, application).Elements.ToList();
            JObject borrowed = Worksharing.ReadPermissions(BackupFolder(), "eperms.dat");
            string user = application?.Username ?? Environment.UserName;
            List<Element> mine = Elements.Where(e => !latest.Any(c => c.Id == e.Id) || (string)borrowed[e.Id.ToString()] == user).ToList();
            ElementList = latest.Where(c => !mine.Any(e => e.Id == c.Id)).Concat(mine).ToList();
        }

        /// <summary>Raises DocumentSynchronizingWithCentral (which may cancel), writes the elements to
        /// the central, records the change in deltas.dat and users.dat, gives back what this user
        /// borrowed, saves the local model and raises DocumentSynchronizedWithCentral.</summary>
        public void SynchronizeWithCentral(TransactWithCentralOptions transactOptions, SynchronizeWithCentralOptions syncOptions)
        {
            if (!isWorkshared || string.IsNullOrEmpty(centralPath)) throw new InvalidOperationException("The document is not a local model.");
            if (application != null && !application.RaiseSynchronizing(this))
            {
                application.RaiseSynchronized(this, RevitAPIEventStatus.Cancelled);
                throw new OperationCanceledException("The synchronization was cancelled.");
            }
            RevitAPIEventStatus status = RevitAPIEventStatus.Failed;
            try
            {
                string user = application?.Username ?? Environment.UserName;
                Write(centralPath);
                string backup = BackupFolder();
                Directory.CreateDirectory(backup);
                Worksharing.Append(backup, "deltas.dat", new JObject { ["user"] = user, ["time"] = DateTime.UtcNow });
                JArray users = Worksharing.ReadList(backup, "users.dat");
                if (!users.Any(u => (string)u == user)) Worksharing.Append(backup, "users.dat", user);
                Worksharing.Relinquish(this, user);
                if (PathName != "" && !string.Equals(Path.GetFullPath(PathName), Path.GetFullPath(centralPath), StringComparison.OrdinalIgnoreCase)) Write(PathName);
                status = RevitAPIEventStatus.Succeeded;
            }
            finally
            {
                application?.RaiseSynchronized(this, status);
            }
        }

        partial void OnSavingAs(string filepath, SaveAsOptions options)
        {
            WorksharingSaveAsOptions worksharing = options.GetWorksharingOptions();
            if (worksharing == null || !worksharing.SaveAsCentral) return;
            if (!isWorkshared) throw new InvalidOperationException("Only a workshared document can be saved as a central model.");
            centralPath = Path.GetFullPath(filepath);
            string backup = BackupFolder();
            Directory.CreateDirectory(backup);
            foreach (string name in new[] { "eperms.dat", "wperms.dat" })
                File.WriteAllText(Path.Combine(backup, name), "{}");
            foreach (string name in new[] { "deltas.dat", "users.dat", "requests.dat" })
                File.WriteAllText(Path.Combine(backup, name), "[]");
        }
    }

    public partial class SaveAsOptions
    {
        private WorksharingSaveAsOptions worksharingOptions;
        /// <summary>
        /// In this stub, MaximumBackups is stored but never read, so saving keeps no backup copies.
        /// In Revit, it limits how many backups a save keeps.
        /// </summary>
        public int MaximumBackups { get; set; }
        /// <summary>
        /// Compact is stored but never read in this stub, so nothing is compacted. In Revit, it
        /// compacts the file while saving.
        /// </summary>
        public bool Compact { get; set; }
        public WorksharingSaveAsOptions GetWorksharingOptions() => worksharingOptions;
        public void SetWorksharingOptions(WorksharingSaveAsOptions worksharingOptions) => this.worksharingOptions = worksharingOptions;
    }

    public enum SimpleWorksetConfiguration { AllWorksets }

    public partial class WorksharingSaveAsOptions
    {
        public bool SaveAsCentral { get; set; }
        public SimpleWorksetConfiguration OpenWorksetsDefault { get; set; }
    }

    public enum DetachFromCentralOption { DoNotDetach, DetachAndPreserveWorksets }

    public partial class OpenOptions
    {
        /// <summary>
        /// Audit is stored but never read in this stub, so opening performs no audit. In Revit, it
        /// audits the model while opening it.
        /// </summary>
        public bool Audit { get; set; }
        public DetachFromCentralOption DetachFromCentralOption { get; set; }
    }

    public partial class TransactWithCentralOptions { }

    public partial class ReloadLatestOptions { }

    public partial class RelinquishOptions
    {
        /// <summary>
        /// The argument is ignored in this stub. In Revit, passing true sets every relinquish
        /// option, and false clears them.
        /// </summary>
        public RelinquishOptions(bool relinquishEverything) { }
    }

    /// <summary>Synchronizing gives back everything the user borrowed.</summary>
    public partial class SynchronizeWithCentralOptions { }

    public partial class RelinquishedItems
    {
        internal RelinquishedItems(ICollection<ElementId> elements, ICollection<WorksetId> worksets) { this.elements = elements; this.worksets = worksets; }
        private readonly ICollection<ElementId> elements;
        private readonly ICollection<WorksetId> worksets;
        public ICollection<ElementId> GetRelinquishedElements() => elements.ToList();
        public ICollection<WorksetId> GetRelinquishedWorksets() => worksets.ToList();
    }

    public partial class WorksharingTooltipInfo
    {
        internal WorksharingTooltipInfo(string owner) { Owner = owner; }
        public string Owner { get; }
    }

    /// <summary>A path to a model file.</summary>
    public partial class ModelPath
    {
        internal ModelPath(string path) { UserVisiblePath = path; }
        internal string UserVisiblePath { get; }
    }

    public partial class FilePath : ModelPath
    {
        public FilePath(string path) : base(path) { }
    }

    public static partial class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string strPath) => new FilePath(strPath);
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.UserVisiblePath;
    }

    /// <summary>What a model file says of itself, read without opening it.</summary>
    public partial class BasicFileInfo
    {
        public bool IsWorkshared { get; private set; }
        public bool IsCentral { get; private set; }
        public bool IsLocal { get; private set; }
        public string CentralPath { get; private set; } = "";

        /// <summary>A local model's elements are those of its central.</summary>
        public bool AllLocalChangesSavedToCentral { get; private set; }

        public static BasicFileInfo Extract(string file)
        {
            JObject json = JObject.Parse(File.ReadAllText(file));
            var info = new BasicFileInfo { IsWorkshared = (bool?)json["isWorkshared"] ?? false };
            if (info.IsWorkshared)
            {
                info.CentralPath = (string)json["centralPath"] ?? "";
                bool same = info.CentralPath != "" && string.Equals(Path.GetFullPath(info.CentralPath), Path.GetFullPath(file), StringComparison.OrdinalIgnoreCase);
                info.IsCentral = same;
                info.IsLocal = info.CentralPath != "" && !same;
                info.AllLocalChangesSavedToCentral = same || (File.Exists(info.CentralPath)
                    && JToken.DeepEquals(json["elements"], JObject.Parse(File.ReadAllText(info.CentralPath))["elements"]));
            }
            return info;
        }
    }

    public static partial class WorksharingUtils
    {
        /// <summary>A new local model: a copy of the central that names it.</summary>
        public static void CreateNewLocal(ModelPath sourcePath, ModelPath targetPath)
        {
            string source = ModelPathUtils.ConvertModelPathToUserVisiblePath(sourcePath);
            if (!BasicFileInfo.Extract(source).IsCentral) throw new ArgumentException("Not a central model: " + source, nameof(sourcePath));
            File.Copy(source, ModelPathUtils.ConvertModelPathToUserVisiblePath(targetPath), true);
        }

        /// <summary>
        /// In this stub, both option objects are ignored, and every element and workset this user
        /// holds is given back. In Revit, RelinquishOptions chooses which kinds are released.
        /// </summary>
        public static RelinquishedItems RelinquishOwnership(Document document, RelinquishOptions generalCategories, TransactWithCentralOptions options)
            => Worksharing.Relinquish(document, document.Application?.Username ?? Environment.UserName);

        public static WorksharingTooltipInfo GetWorksharingTooltipInfo(Document document, ElementId elementId)
        {
            string backup = document.BackupFolder();
            string owner = (string)Worksharing.ReadPermissions(backup, "eperms.dat")[elementId.ToString()];
            WorksetId worksetId = document.GetWorksetId(elementId);
            if (string.IsNullOrEmpty(owner) && worksetId != WorksetId.InvalidWorksetId)
                owner = (string)Worksharing.ReadPermissions(backup, "wperms.dat")[worksetId.IntegerValue.ToString()];
            return new WorksharingTooltipInfo(owner ?? "");
        }

        /// <summary>Borrows the elements nobody else holds; returns those now held by this user.</summary>
        public static ICollection<ElementId> CheckoutElements(Document document, ICollection<ElementId> elementsToCheckout)
        {
            string user = document.Application?.Username ?? Environment.UserName;
            string backup = document.BackupFolder();
            JObject owners = Worksharing.ReadPermissions(backup, "eperms.dat");
            var held = new List<ElementId>();
            foreach (ElementId id in elementsToCheckout)
            {
                string owner = (string)owners[id.ToString()];
                if (!string.IsNullOrEmpty(owner) && owner != user) continue;
                owners[id.ToString()] = user;
                held.Add(id);
            }
            if (backup != null && Directory.Exists(backup)) File.WriteAllText(Path.Combine(backup, "eperms.dat"), owners.ToString());
            return held;
        }
    }

    /// <summary>The backup folder's data files.</summary>
    internal static class Worksharing
    {
        internal static JObject ReadPermissions(string backup, string name)
        {
            string file = backup == null ? null : Path.Combine(backup, name);
            return file != null && File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        internal static JArray ReadList(string backup, string name)
        {
            string file = Path.Combine(backup, name);
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        internal static void Append(string backup, string name, JToken entry)
        {
            JArray list = ReadList(backup, name);
            list.Add(entry);
            File.WriteAllText(Path.Combine(backup, name), list.ToString());
        }

        /// <summary>Gives back every element and workset the user borrowed.</summary>
        internal static RelinquishedItems Relinquish(Document document, string user)
        {
            string backup = document.BackupFolder();
            var elements = new List<ElementId>();
            var worksets = new List<WorksetId>();
            if (backup != null && Directory.Exists(backup))
            {
                JObject eperms = ReadPermissions(backup, "eperms.dat");
                foreach (JProperty p in eperms.Properties().Where(p => (string)p.Value == user).ToList())
                {
                    elements.Add(new ElementId(long.Parse(p.Name)));
                    p.Remove();
                }
                JObject wperms = ReadPermissions(backup, "wperms.dat");
                foreach (JProperty p in wperms.Properties().Where(p => (string)p.Value == user).ToList())
                {
                    worksets.Add(new WorksetId(int.Parse(p.Name)));
                    p.Remove();
                }
                File.WriteAllText(Path.Combine(backup, "eperms.dat"), eperms.ToString());
                File.WriteAllText(Path.Combine(backup, "wperms.dat"), wperms.ToString());
            }
            return new RelinquishedItems(elements, worksets);
        }
    }

    public enum WorksetKind { FamilyWorkset, StandardWorkset, UserWorkset, ViewWorkset }

    public partial class WorksetId : IEquatable<WorksetId>
    {
        public static readonly WorksetId InvalidWorksetId = new WorksetId(-1);
        public WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public bool Equals(WorksetId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as WorksetId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(WorksetId a, WorksetId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(WorksetId a, WorksetId b) => !(a == b);
    }

    public partial class Workset
    {
        internal Workset(int id, WorksetKind kind, JObject owners)
        {
            Id = new WorksetId(id);
            Kind = kind;
            Owner = (string)owners[id.ToString()] ?? "";
        }

        public WorksetId Id { get; }
        public WorksetKind Kind { get; }
        public string Owner { get; }
    }

    public partial class WorksetTable
    {
        private readonly Document document;
        internal WorksetTable(Document document) { this.document = document; }
        public Workset GetWorkset(WorksetId id) => document.Worksets.FirstOrDefault(w => w.Id == id);
    }

    public abstract partial class WorksetFilter
    {
        internal abstract bool Passes(Workset workset);
    }

    public partial class WorksetKindFilter : WorksetFilter
    {
        private readonly WorksetKind kind;
        public WorksetKindFilter(WorksetKind worksetKind) { kind = worksetKind; }
        internal override bool Passes(Workset workset) => workset.Kind == kind;
    }

    public partial class FilteredWorksetCollector
    {
        private readonly Document document;
        private readonly List<WorksetFilter> filters = new List<WorksetFilter>();
        public FilteredWorksetCollector(Document document) { this.document = document; }
        public FilteredWorksetCollector WherePasses(WorksetFilter filter) { filters.Add(filter); return this; }
        public IList<Workset> ToWorksets() => document.Worksets.Where(w => filters.All(f => f.Passes(w))).ToList();
    }

    public enum UnitSystem { Metric }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        /// <summary>A new empty project, open and unsaved.</summary>
        public Document NewProjectDocument(UnitSystem unitSystem)
        {
            // The unit system is ignored in this stub, which always gives an empty document. In
            // Revit, the new project's units are set from it.
            var document = new Document(this);
            documents.Add(document);
            return document;
        }
    }
}

namespace Autodesk.Revit.UI
{
    public partial class UIApplication
    {
        /// <summary>Opens the model (detached from its central when the options say so) and activates it.</summary>
        public UIDocument OpenAndActivateDocument(ModelPath modelPath, OpenOptions openOptions, bool detachAndPrompt)
        {
            UIDocument ui = OpenAndActivateDocument(ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath));
            if (openOptions.DetachFromCentralOption != DetachFromCentralOption.DoNotDetach)
            {
                Document document = ui.Document;
                document.centralPath = null;
                document.PathName = "";
            }
            return ui;
        }
    }
}

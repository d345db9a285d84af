// Stand-in for the host's (Revit's) API: a document held in memory, read from and written to a
// model file. The model file is JSON: { "elements": [ { "class": "FamilyInstance", "id": 5,
// "name": ..., "category": ..., "typeId": ..., "levelId": ..., "phaseCreated": ...,
// "parameters": [ { "name": ..., "storage": "String|Double|Integer|ElementId", "value": ... } ] } ] }.
// "class" names the element's type among the Autodesk.Revit.DB types of this assembly; members
// marked [JsonProperty] on a document or an element (in any file) are saved with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Autodesk.Revit.DB
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Document
    {
        private readonly SortedDictionary<long, Element> elements = new SortedDictionary<long, Element>();
        private long nextId = 1;
        internal Application application;
        internal Transaction openTransaction;

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        internal string title;

        [JsonProperty("isFamilyDocument", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal bool isFamilyDocument;

        [JsonProperty("isWorkshared", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal bool isWorkshared;

        [JsonProperty("activeViewId", NullValueHandling = NullValueHandling.Ignore)]
        internal ElementId activeViewId;

        /// <summary>The ids the user has selected.</summary>
        [JsonProperty("selection")]
        internal List<ElementId> selection;

        [JsonProperty("elements", Order = 100, ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<Element> ElementList
        {
            get => elements.Values.ToList();
            set
            {
                elements.Clear();
                foreach (Element e in value) Adopt(e);
            }
        }

        internal Document(Application application) { this.application = application; }

        public Application Application => application;
        public string PathName { get; internal set; } = "";
        public string Title => title ?? (PathName == "" ? "Project1" : Path.GetFileNameWithoutExtension(PathName));
        public bool IsFamilyDocument => isFamilyDocument;
        public bool IsWorkshared => isWorkshared;
        public bool IsModified { get; internal set; }
        public bool IsModifiable => openTransaction != null;
        public bool IsValidObject => application == null || application.documents.Contains(this);

        internal IEnumerable<Element> Elements => elements.Values;

        public Element GetElement(ElementId id)
            => id != null && elements.TryGetValue(id.Value, out Element e) ? e : null;

        public PhaseArray Phases => new PhaseArray(elements.Values.OfType<Phase>());

        /// <summary>
        /// When no active view id is stored, this stub falls back to the first view that is not a
        /// template, where Revit gives null for a document that has no active view.
        /// </summary>
        public View ActiveView => GetElement(activeViewId) as View ?? elements.Values.OfType<View>().FirstOrDefault(v => !v.IsTemplate);

        /// <summary>
        /// Does nothing in this stub, unlike Revit, where Regenerate updates the model's computed
        /// data (geometry, dependent parameters) after changes made in the open transaction.
        /// </summary>
        public void Regenerate() { }

        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

        /// <summary>Deletes the elements and those that depend on them (their instances, the
        /// elements a view owns).</summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            CheckModifiable();
            var deleted = new List<ElementId>();
            var pending = new Queue<ElementId>(elementIds);
            while (pending.Count > 0)
            {
                ElementId id = pending.Dequeue();
                // An id that is not in the document is skipped silently here, where Revit throws
                // an ArgumentException for an element that does not exist.
                if (!elements.TryGetValue(id.Value, out Element e)) continue;
                elements.Remove(id.Value);
                e.document = null;
                deleted.Add(id);
                // In this stub, only instances of a deleted type and elements owned by a deleted
                // view are deleted along with it; Revit also deletes other dependents, such as
                // elements hosted by a deleted one.
                foreach (Element d in elements.Values.Where(x => x.GetTypeId() == id || x.OwnerViewId == id))
                    pending.Enqueue(d.Id);
            }
            return deleted;
        }

        public void Save()
        {
            if (PathName == "") throw new InvalidOperationException("The document has never been saved: use SaveAs.");
            Write(PathName);
        }

        public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());

        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (File.Exists(filepath) && !options.OverwriteExistingFile && !SamePath(filepath, PathName))
                throw new InvalidOperationException("The file already exists: " + filepath);
            OnSavingAs(filepath, options);
            Write(filepath);
            PathName = Path.GetFullPath(filepath);
            title = null;
        }

        /// <summary>Lets another part add to a save as (the worksharing options).</summary>
        partial void OnSavingAs(string filepath, SaveAsOptions options);

        /// <summary>Closes the document (raising DocumentClosing/DocumentClosed), saving it first
        /// when asked and modified.</summary>
        public bool Close(bool saveModified)
        {
            if (openTransaction != null) throw new InvalidOperationException("A transaction is still open.");
            if (application != null && !application.RaiseDocumentClosing(this)) return false;
            if (saveModified && IsModified && PathName != "") Save();
            application?.Remove(this);
            return true;
        }

        /// <summary>Adds an element created in this document under a new id.</summary>
        internal T AddElement<T>(T element) where T : Element
        {
            CheckModifiable();
            element.Id = new ElementId(nextId);
            Adopt(element);
            return element;
        }

        internal void CheckModifiable()
        {
            if (openTransaction == null)
                throw new Exceptions.ModificationOutsideTransactionException("The document may be changed only inside an open transaction.");
            IsModified = true;
        }

        private void Adopt(Element element)
        {
            if (element.Id == null || element.Id == ElementId.InvalidElementId) element.Id = new ElementId(nextId);
            element.document = this;
            elements[element.Id.Value] = element;
            nextId = Math.Max(nextId, element.Id.Value + 1);
        }

        private static bool SamePath(string a, string b)
            => b != "" && string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);

        // ---- the model file ----

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new ElementConverter() },
        });

        internal static Document Read(string path, Application application)
        {
            var document = new Document(application) { PathName = Path.GetFullPath(path) };
            using (var reader = new JsonTextReader(File.OpenText(path)))
                Serializer.Populate(reader, document);
            return document;
        }

        internal void Write(string path)
        {
            using (var writer = new StreamWriter(path))
                Serializer.Serialize(writer, this);
            IsModified = false;
        }

        /// <summary>The elements as they are now (undone to by a rollback).</summary>
        internal JArray Snapshot() => JArray.FromObject(elements.Values, Serializer);

        internal void Restore(JArray snapshot) => ElementList = snapshot.ToObject<List<Element>>(Serializer);
    }

    public partial class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    /// <summary>Writes an element with its "class" first; reads one by creating that class.</summary>
    internal class ElementConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(Element).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            JObject json = JObject.Load(reader);
            string className = (string)json["class"] ?? nameof(Element);
            Type type = typeof(Element).Assembly.GetTypes().FirstOrDefault(t => t.Name == className && typeof(Element).IsAssignableFrom(t))
                ?? throw new JsonSerializationException("Unknown element class: " + className);
            object element = Activator.CreateInstance(type, true);
            serializer.Populate(json.CreateReader(), element);
            return element;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(value.GetType());
            writer.WriteStartObject();
            writer.WritePropertyName("class");
            writer.WriteValue(value.GetType().Name);
            foreach (JsonProperty property in contract.Properties.Where(p => !p.Ignored && p.Readable))
            {
                object v = property.ValueProvider.GetValue(value);
                if (v == null || (v is System.Collections.ICollection c && c.Count == 0)
                    || (v is bool b && !b && property.DefaultValueHandling == DefaultValueHandling.Ignore)) continue;
                writer.WritePropertyName(property.PropertyName);
                if (property.Converter != null) property.Converter.WriteJson(writer, v, serializer);
                else serializer.Serialize(writer, v);
            }
            writer.WriteEndObject();
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ModificationOutsideTransactionException : System.InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
}

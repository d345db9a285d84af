// Stand-in for the host's (Revit's) API: elements, their ids and their parameters. An element's
// data lives in the document's model file (see Document.cs); members marked [JsonProperty] are
// saved with it, so an element subclass in another file may persist data of its own the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Autodesk.Revit.DB
{
    [JsonConverter(typeof(ElementIdConverter))]
    public partial class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);

        public ElementId(int id) : this((long)id) { }
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInParameter id) : this((long)id) { }
        public ElementId(BuiltInCategory id) : this((long)id) { }

        public long Value { get; }
        public int IntegerValue => (int)Value;

        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    internal class ElementIdConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ElementId);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => reader.TokenType == JsonToken.Null ? null : new ElementId(Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture));
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => writer.WriteValue(((ElementId)value).Value);
    }

    /// <summary>An element of a document. The "class" of its JSON names its type.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Element
    {
        internal Document document;

        [JsonProperty("id", Order = -10)]
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

        [JsonProperty("name", Order = -9)]
        internal string name;

        /// <summary>The category: a BuiltInCategory member name or any other category name.</summary>
        [JsonProperty("category", Order = -8)]
        internal string categoryName;

        [JsonProperty("typeId")]
        internal ElementId typeId;

        [JsonProperty("levelId")]
        internal ElementId levelId;

        [JsonProperty("phaseCreated")]
        internal ElementId phaseCreated;

        [JsonProperty("ownerViewId")]
        internal ElementId ownerViewId;

        [JsonProperty("pinned", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal bool pinned;

        [JsonProperty("parameters")]
        internal List<Parameter> parameters = new List<Parameter>();

        public Document Document => document;
        public virtual string Name { get => name ?? ""; set { Document?.CheckModifiable(); name = value; } }
        public Category Category => categoryName == null ? null : Category.Get(categoryName);
        public ElementId LevelId => levelId ?? ElementId.InvalidElementId;
        public ElementId CreatedPhaseId => phaseCreated ?? ElementId.InvalidElementId;
        public ElementId OwnerViewId => ownerViewId ?? ElementId.InvalidElementId;

        public bool Pinned { get => pinned; set { Document?.CheckModifiable(); pinned = value; } }

        public ElementId GetTypeId() => typeId ?? ElementId.InvalidElementId;

        public ParameterSet Parameters => new ParameterSet(parameters);

        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);

        public Parameter get_Parameter(BuiltInParameter parameterId) => parameters.FirstOrDefault(p => p.builtIn == parameterId) ?? ComputedParameter(parameterId);

        /// <summary>Adds a parameter to this element (used by the stand-in when the host would).</summary>
        internal Parameter AddParameter(string name, StorageType storageType, object value = null, BuiltInParameter? builtIn = null)
        {
            var p = new Parameter { name = name, storageType = storageType, value = value, builtIn = builtIn, element = this };
            parameters.Add(p);
            return p;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (parameters == null) parameters = new List<Parameter>();
            foreach (var p in parameters) p.element = this;
        }
    }

    /// <summary>A type element (family type, level type...).</summary>
    public partial class ElementType : Element
    {
        [JsonProperty("family")]
        internal string familyName;

        public virtual string FamilyName => familyName ?? "";
    }

    public partial class ElementSet
    {
    }

    public partial class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> parameters) { items = parameters.ToList(); }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A parameter of an element: a name, a storage type and a value.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class Parameter
    {
        internal Element element;

        [JsonProperty("name")]
        internal string name;

        [JsonProperty("storage")]
        [JsonConverter(typeof(StringEnumConverter))]
        internal StorageType storageType = StorageType.String;

        [JsonProperty("value")]
        internal object value;

        [JsonProperty("builtIn", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        internal BuiltInParameter? builtIn;

        [JsonProperty("readOnly", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal bool readOnly;

        public Definition Definition => new InternalDefinition(name);
        public StorageType StorageType => storageType;
        public bool IsReadOnly => readOnly;

        public string AsString() => storageType == StorageType.String ? value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        public double AsDouble() => storageType == StorageType.Double && value != null ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0.0;
        public int AsInteger() => storageType == StorageType.Integer && value != null ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : 0;
        public ElementId AsElementId() => storageType == StorageType.ElementId && value != null ? new ElementId(Convert.ToInt64(value, CultureInfo.InvariantCulture)) : ElementId.InvalidElementId;

        /// <summary>The value as text: numbers as written, an element id as that element's name.</summary>
        public string AsValueString()
        {
            if (value == null) return null;
            switch (storageType)
            {
                // Numbers are written in invariant culture with no unit conversion or unit symbol
                // in this stub, unlike Revit, which formats the value in the document's display
                // units as the user sees it.
                case StorageType.Double: return AsDouble().ToString(CultureInfo.InvariantCulture);
                case StorageType.Integer: return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    ElementId id = AsElementId();
                    return element?.Document?.GetElement(id)?.Name ?? id.ToString();
                default: return AsString();
            }
        }

        public bool Set(string v) => SetValue(StorageType.String, v);
        public bool Set(double v) => SetValue(StorageType.Double, v);
        public bool Set(int v) => SetValue(StorageType.Integer, v);

        /// <summary>A number given as text, as AsValueString writes it.</summary>
        public bool SetValueString(string text)
        {
            // Only plain invariant-culture numbers are parsed here, for Double and Integer storage
            // alone, while Revit's SetValueString reads text written with units, as its
            // AsValueString gives it.
            if (storageType == StorageType.Double && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return Set(d);
            return storageType == StorageType.Integer && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) && Set(i);
        }

        private bool SetValue(StorageType type, object v)
        {
            if (readOnly || type != storageType) return false;
            element?.Document?.CheckModifiable();
            value = v;
            return true;
        }
    }

    public abstract partial class Definition
    {
        protected Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public partial class InternalDefinition : Definition
    {
        internal InternalDefinition(string name) : base(name) { }
    }

    /// <summary>A category. Its id is the BuiltInCategory's number for one of those, and a number
    /// made from the name for any other name, so documents and links share the same ids.</summary>
    public partial class Category
    {
        private static readonly Dictionary<string, Category> all = new Dictionary<string, Category>();

        private Category(string key)
        {
            if (Enum.TryParse(key, out BuiltInCategory bic) && Enum.IsDefined(typeof(BuiltInCategory), bic))
            {
                BuiltInCategory = bic;
                Id = new ElementId(bic);
                // OST_DuctTerminal is named "Duct Terminal".
                Name = string.Concat(key.Substring(4).Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : c.ToString()));
            }
            else
            {
                BuiltInCategory = BuiltInCategory.INVALID;
                uint hash = 2166136261;
                foreach (char c in key) hash = (hash ^ c) * 16777619;
                Id = new ElementId(-100000000L - hash % 100000000);
                Name = key;
            }
        }

        internal static Category Get(string key)
        {
            lock (all)
            {
                if (!all.TryGetValue(key, out Category c)) all[key] = c = new Category(key);
                return c;
            }
        }

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }

        public static Category GetCategory(Document document, ElementId categoryId)
            => document.Elements.Select(e => e.Category).FirstOrDefault(c => c != null && c.Id == categoryId)
               ?? (Enum.IsDefined(typeof(BuiltInCategory), (int)categoryId.Value) ? Get(((BuiltInCategory)(int)categoryId.Value).ToString()) : null);
    }

    public partial class CategorySet
    {
    }
}

// Stand-in for the host's (Revit's) API: the element classes every part of the add-in meets
// (levels, phases, views, families). A model file names them in an element's "class".
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Autodesk.Revit.DB
{
    public partial class Level : Element
    {
        [JsonProperty("elevation")]
        internal double elevation;

        public double Elevation => elevation;
    }

    public partial class Phase : Element
    {
    }

    /// <summary>The document's phases in their order (the order of the model file).</summary>
    public partial class PhaseArray : IEnumerable
    {
        private readonly List<Phase> items;
        internal PhaseArray(IEnumerable<Phase> phases) { items = phases.ToList(); }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class View : Element
    {
        [JsonProperty("viewType")]
        [JsonConverter(typeof(StringEnumConverter))]
        internal ViewType viewType;

        [JsonProperty("isTemplate")]
        internal bool isTemplate;

        public ViewType ViewType => viewType;
        public bool IsTemplate => isTemplate;

        /// <summary>The level of a plan view (the element's level).</summary>
        public Level GenLevel => Document?.GetElement(LevelId) as Level;

        /// <summary>What a collector of this view holds: the model's elements, or those owned by
        /// this view.</summary>
        protected internal virtual bool Shows(Element element)
            => !(element is ElementType) && (element.OwnerViewId == ElementId.InvalidElementId || element.OwnerViewId == Id);
    }

    /// <summary>A family: its "familyCategory" is the category of its types and instances.</summary>
    public partial class Family : Element
    {
        [JsonProperty("familyCategory")]
        internal string familyCategory;

        public Category FamilyCategory => familyCategory == null ? null : Category.Get(familyCategory);

        public ISet<ElementId> GetFamilySymbolIds()
            => new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.FamilyName == Name).Select(s => s.Id));
    }

    /// <summary>A family type: its "family" names its Family element.</summary>
    public partial class FamilySymbol : ElementType
    {
        public Family Family => Document?.Elements.OfType<Family>().FirstOrDefault(f => f.Name == FamilyName);
    }

    public partial class FamilyInstance : Element
    {
        public FamilySymbol Symbol => Document?.GetElement(GetTypeId()) as FamilySymbol;
    }
}

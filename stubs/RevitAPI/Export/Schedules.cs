// Stand-in for the host's (Revit's) API: schedules. A schedule ("class": "ViewSchedule") lists the
// elements of its "scheduleCategory", one body row each after the heading row, in the columns of
// its visible "fields" ({ "name", "fieldType": "Instance|ElementType", "builtIn", "hidden" }); a
// cell is the element's (or its type's) parameter of that field, as text. Its schedulable fields
// are the parameters the elements of its category and their types have.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Autodesk.Revit.DB
{
    public partial class ViewSchedule : View
    {
        [JsonProperty("scheduleCategory")]
        internal string scheduleCategory;

        [JsonProperty("fields")]
        internal List<ScheduleField> fields = new List<ScheduleField>();

        [JsonProperty("isInternalKeynoteSchedule")]
        internal bool isInternalKeynoteSchedule;

        [JsonProperty("isTitleblockRevisionSchedule")]
        internal bool isTitleblockRevisionSchedule;

        public bool IsInternalKeynoteSchedule => isInternalKeynoteSchedule;
        public bool IsTitleblockRevisionSchedule => isTitleblockRevisionSchedule;
        public ScheduleDefinition Definition => new ScheduleDefinition(this);

        /// <summary>A new schedule of the category, with no fields.</summary>
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            Category category = Category.GetCategory(document, categoryId) ?? throw new ArgumentException("The category cannot be scheduled.", nameof(categoryId));
            return document.AddElement(new ViewSchedule { name = category.Name + " Schedule", scheduleCategory = category.BuiltInCategory == BuiltInCategory.INVALID ? category.Name : category.BuiltInCategory.ToString() });
        }

        protected internal override bool Shows(Element element)
            => !(element is ElementType) && element.Category != null && element.Category.Id == Definition.CategoryId;

        internal List<Element> Rows => Document.Elements.Where(Shows).ToList();
        internal List<ScheduleField> Columns => fields.Where(f => !f.IsHidden).ToList();

        public TableData GetTableData() => new TableData(this);

        public string GetCellText(SectionType sectionType, int row, int column)
        {
            if (sectionType == SectionType.Header) return Name;
            if (row == 0) return Columns[column].GetName();
            Element element = Rows[row - 1];
            ScheduleField field = Columns[column];
            if (field.fieldType == ScheduleFieldType.ElementType) element = Document.GetElement(element.GetTypeId());
            Parameter p = element == null ? null : field.builtIn.HasValue ? element.get_Parameter(field.builtIn.Value) : element.LookupParameter(field.name);
            return p?.AsValueString() ?? "";
        }
    }

    public partial class ScheduleDefinition
    {
        private readonly ViewSchedule schedule;
        internal ScheduleDefinition(ViewSchedule schedule) { this.schedule = schedule; }

        public ElementId CategoryId => schedule.scheduleCategory == null ? ElementId.InvalidElementId : Category.Get(schedule.scheduleCategory).Id;

        /// <summary>
        /// Revit's field ids stay with their field, but here an id is the field's index in the
        /// list.
        /// </summary>
        public IList<ScheduleFieldId> GetFieldOrder() => schedule.fields.Select((f, i) => new ScheduleFieldId(i)).ToList();

        public ScheduleField GetField(ScheduleFieldId fieldId) => schedule.fields[fieldId.IntegerValue].Attach(schedule);

        public IList<SchedulableField> GetSchedulableFields()
        {
            // Revit lists the fields the category can schedule whether or not any such elements
            // exist. This stub gathers only the parameters of elements now in the schedule, so
            // with none it returns an empty list.
            var found = new List<SchedulableField>();
            foreach (Element element in schedule.Rows)
            {
                Add(found, element.Parameters, ScheduleFieldType.Instance);
                if (schedule.Document.GetElement(element.GetTypeId()) is ElementType type) Add(found, type.Parameters, ScheduleFieldType.ElementType);
            }
            return found;
        }

        private static void Add(List<SchedulableField> found, ParameterSet parameters, ScheduleFieldType fieldType)
        {
            foreach (Parameter p in parameters)
                if (!found.Any(f => f.FieldType == fieldType && f.name == p.name))
                    found.Add(new SchedulableField { name = p.name, builtIn = p.builtIn, FieldType = fieldType });
        }

        public ScheduleField AddField(SchedulableField schedulableField)
        {
            schedule.Document?.CheckModifiable();
            var field = new ScheduleField { name = schedulableField.name, builtIn = schedulableField.builtIn, fieldType = schedulableField.FieldType };
            schedule.fields.Add(field);
            return field.Attach(schedule);
        }
    }

    public partial class ScheduleFieldId
    {
        public ScheduleFieldId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
    }

    public enum ScheduleFieldType { Instance, ElementType }

    public enum SectionType { Header, Body }

    /// <summary>A field that could be added: a parameter of the scheduled elements or their types.</summary>
    public partial class SchedulableField
    {
        internal string name;
        internal BuiltInParameter? builtIn;

        public ScheduleFieldType FieldType { get; internal set; }
        public ElementId ParameterId => ParameterIdOf(name, builtIn);
        public string GetName(Document document) => name;

        /// <summary>A built-in parameter's number, else a number made from the parameter's name.</summary>
        internal static ElementId ParameterIdOf(string name, BuiltInParameter? builtIn)
        {
            if (builtIn.HasValue) return new ElementId(builtIn.Value);
            uint hash = 2166136261;
            foreach (char c in name ?? "") hash = (hash ^ c) * 16777619;
            return new ElementId(100000000L + hash % 100000000);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class ScheduleField
    {
        private ViewSchedule schedule;

        [JsonProperty("name")]
        internal string name;

        [JsonProperty("fieldType")]
        [JsonConverter(typeof(StringEnumConverter))]
        internal ScheduleFieldType fieldType;

        [JsonProperty("builtIn", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        internal BuiltInParameter? builtIn;

        [JsonProperty("hidden", DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal bool hidden;

        internal ScheduleField Attach(ViewSchedule schedule) { this.schedule = schedule; return this; }

        public ElementId ParameterId => SchedulableField.ParameterIdOf(name, builtIn);
        public string GetName() => name;

        public bool IsHidden
        {
            get => hidden;
            set { schedule?.Document?.CheckModifiable(); hidden = value; }
        }
    }

    public partial class TableData
    {
        private readonly ViewSchedule schedule;
        internal TableData(ViewSchedule schedule) { this.schedule = schedule; }

        public TableSectionData GetSectionData(SectionType sectionType)
            => sectionType == SectionType.Header ? new TableSectionData(1, 1)
               : new TableSectionData(schedule.Rows.Count + 1, schedule.Columns.Count);
    }

    public partial class TableSectionData
    {
        internal TableSectionData(int rows, int columns) { NumberOfRows = rows; NumberOfColumns = columns; }
        public int NumberOfRows { get; }
        public int NumberOfColumns { get; }
    }
}

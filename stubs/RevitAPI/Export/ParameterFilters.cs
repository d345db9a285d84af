// Stand-in for the host's (Revit's) API: filtering elements by a parameter's value (an element id
// rule), and the phase-created parameter: the parameter of that number holds the element's
// CreatedPhaseId.
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        /// <summary>The number the export's command gives the phase-created parameter.</summary>
        internal const BuiltInParameter PhaseCreatedParameter = (BuiltInParameter)(-1012100);

        /// <summary>A parameter the host computes from the element's own data.</summary>
        private Parameter ComputedParameter(BuiltInParameter parameterId)
            => parameterId == PhaseCreatedParameter && phaseCreated != null
               ? new Parameter { name = "Phase Created", storageType = StorageType.ElementId, value = phaseCreated.Value, builtIn = parameterId, readOnly = true, element = this }
               : null;
    }

    public abstract partial class FilterableValueProvider
    {
        internal abstract Parameter GetParameter(Element element);
    }

    public partial class ParameterValueProvider : FilterableValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }

        public ElementId Parameter { get; }

        internal override Parameter GetParameter(Element element) => element.get_Parameter((BuiltInParameter)Parameter.Value);
    }

    public abstract partial class FilterNumericRuleEvaluator
    {
        internal abstract bool Evaluate(long value, long ruleValue);
    }

    public partial class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(long value, long ruleValue) => value == ruleValue;
    }

    public abstract partial class FilterRule
    {
        internal abstract bool ElementPasses(Element element);
    }

    public partial class FilterElementIdRule : FilterRule
    {
        private readonly FilterableValueProvider valueProvider;
        private readonly FilterNumericRuleEvaluator evaluator;
        private readonly ElementId ruleValue;

        public FilterElementIdRule(FilterableValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
        {
            this.valueProvider = valueProvider;
            this.evaluator = evaluator;
            this.ruleValue = ruleValue;
        }

        internal override bool ElementPasses(Element element)
        {
            Parameter p = valueProvider.GetParameter(element);
            return p != null && p.StorageType == StorageType.ElementId && evaluator.Evaluate(p.AsElementId().Value, ruleValue.Value);
        }
    }

    public partial class ElementParameterFilter : ElementFilter
    {
        private readonly FilterRule rule;
        public ElementParameterFilter(FilterRule rule) : this(rule, false) { }
        public ElementParameterFilter(FilterRule rule, bool inverted) : base(inverted) { this.rule = rule; }
        protected internal override bool Matches(Element element) => rule.ElementPasses(element);
    }

    public partial class Category
    {
        /// <summary>The model files hold model elements: every category is a model category that
        /// takes bound parameters.</summary>
        public bool AllowsBoundParameters => true;
        public CategoryType CategoryType => CategoryType.Model;
    }

    public enum CategoryType { Model }
}

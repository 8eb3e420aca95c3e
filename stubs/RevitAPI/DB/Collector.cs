// Stand-in for Revit's API (RevitAPI.dll): the element collector and its filters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    // Each call narrows this same collector and returns it, as in Revit.
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        // Elements shown in the view: instances with a category, drawn in no other view and not in a secondary design option.
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            if (!(document.GetElement(viewId) is View))
            {
                throw new ArgumentException("The id is not a view of the document.", nameof(viewId));
            }
            // Only view ownership, category and design option are checked, unlike Revit, which
            // returns just the elements visible in the view. Elements hidden in the view or
            // outside its crop therefore still appear here.
            filters.Add(e => !(e is ElementType) && !(e is View) && e.CategoryValue != BuiltInCategory.INVALID
                && (e.OwnerViewIdValue == -1 || e.OwnerViewIdValue == viewId.Value)
                && (e.DesignOption == null || e.DesignOption.IsPrimary));
        }

        public FilteredElementCollector OfClass(Type type)
        {
            filters.Add(e => type.IsInstanceOfType(e));
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            filters.Add(e => e.CategoryValue == category);
            return this;
        }

        public FilteredElementCollector OfCategoryId(ElementId categoryId)
        {
            filters.Add(e => (long)e.CategoryValue == categoryId.Value);
            return this;
        }

        public FilteredElementCollector WhereElementIsElementType()
        {
            filters.Add(e => e is ElementType);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            filters.Add(e => !(e is ElementType));
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            filters.Add(filter.Passes);
            return this;
        }

        public FilteredElementCollector ContainedInDesignOption(ElementId designOptionId)
        {
            filters.Add(e => e.DesignOptionIdValue == designOptionId.Value);
            return this;
        }

        public IList<Element> ToElements() => this.ToList();

        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();

        public Element FirstElement() => this.FirstOrDefault();

        /// <summary>
        /// A collector with no filter yields every element of the document here, unlike Revit,
        /// which throws when elements are taken from a collector before any filter is applied.
        /// </summary>
        public IEnumerator<Element> GetEnumerator()
        {
            return document.Elements.Where(e => filters.All(f => f(e))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public abstract class ElementFilter : APIObject
    {
        internal abstract bool Passes(Element element);
    }

    public abstract class ElementQuickFilter : ElementFilter
    {
    }

    public abstract class ElementSlowFilter : ElementFilter
    {
    }

    public abstract class ElementLogicalFilter : ElementFilter
    {
    }

    public class ElementCategoryFilter : ElementQuickFilter
    {
        private readonly long categoryId;

        public ElementCategoryFilter(BuiltInCategory category)
        {
            categoryId = (long)category;
        }

        public ElementCategoryFilter(ElementId categoryId)
        {
            this.categoryId = categoryId.Value;
        }

        internal override bool Passes(Element element) => (long)element.CategoryValue == categoryId;
    }

    public class ElementClassFilter : ElementQuickFilter
    {
        private readonly Type type;

        public ElementClassFilter(Type type)
        {
            this.type = type;
        }

        internal override bool Passes(Element element) => type.IsInstanceOfType(element);
    }

    public class LogicalAndFilter : ElementLogicalFilter
    {
        private readonly List<ElementFilter> filters;

        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2)
        {
            filters = new List<ElementFilter> { filter1, filter2 };
        }

        internal override bool Passes(Element element) => filters.All(f => f.Passes(element));
    }

    public class FamilySymbolFilter : ElementQuickFilter
    {
        private readonly long familyId;

        public FamilySymbolFilter(ElementId familyId)
        {
            this.familyId = familyId.Value;
        }

        internal override bool Passes(Element element) => element is FamilySymbol symbol && symbol.FamilyIdValue == familyId;
    }

    public class BoundingBoxIntersectsFilter : ElementQuickFilter
    {
        private readonly Outline outline;

        public BoundingBoxIntersectsFilter(Outline outline)
        {
            this.outline = outline;
        }

        internal override bool Passes(Element element) => element.Box != null && outline.Intersects(element.Box);
    }

    public class ElementParameterFilter : ElementSlowFilter
    {
        private readonly FilterRule rule;

        public ElementParameterFilter(FilterRule rule)
        {
            this.rule = rule;
        }

        internal override bool Passes(Element element) => rule.Passes(element);
    }

    public abstract class FilterRule : APIObject
    {
        internal abstract bool Passes(Element element);
    }

    public abstract class FilterableValueProvider : APIObject
    {
        internal abstract Parameter Find(Element element);
    }

    public class ParameterValueProvider : FilterableValueProvider
    {
        public ParameterValueProvider(ElementId parameter)
        {
            Parameter = parameter;
        }

        public ElementId Parameter { get; }

        internal override Parameter Find(Element element) => element.ParameterList.FirstOrDefault(p => p.Id == Parameter);
    }

    public abstract class FilterStringRuleEvaluator : APIObject
    {
        internal abstract bool Evaluate(string value, string ruleString);
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleString) => string.Equals(value, ruleString, StringComparison.OrdinalIgnoreCase);
    }

    public class FilterStringRule : FilterRule
    {
        private readonly FilterableValueProvider provider;
        private readonly FilterStringRuleEvaluator evaluator;

        public FilterStringRule(FilterableValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString)
        {
            provider = valueProvider;
            this.evaluator = evaluator;
            RuleString = ruleString;
        }

        public string RuleString { get; }

        // An element without the parameter does not pass.
        internal override bool Passes(Element element)
        {
            Parameter parameter = provider.Find(element);
            if (parameter == null)
            {
                return false;
            }
            string value = parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString();
            return evaluator.Evaluate(value ?? "", RuleString);
        }
    }
}

// Stand-in for Revit's API (RevitAPI.dll): FilteredElementCollector, element filters, and the
// filter rules of parameter filters (ParameterFilterRuleFactory), evaluated on the stand-in's
// elements and their parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Collects the elements of a document that pass its filters.</summary>
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document mDoc;
        private readonly ElementId mViewId;
        private readonly HashSet<int> mSubset;
        private readonly List<ElementFilter> mFilters = new List<ElementFilter>();
        private readonly HashSet<int> mExcluded = new HashSet<int>();

        public FilteredElementCollector(Document document)
        {
            if (document == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            }
            mDoc = document;
        }

        /// <summary>Collects among the elements visible in a view (model elements not hidden by
        /// the view's filters).</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
            : this(document)
        {
            if (!(document.GetElement(viewId) is View))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a view of the document.", "viewId");
            }
            mViewId = viewId;
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
            : this(document)
        {
            if (elementIds == null || elementIds.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id collection is empty.", "elementIds");
            }
            mSubset = new HashSet<int>(elementIds.Select(i => i.IntegerValue));
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            if (filter == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("filter");
            }
            mFilters.Add(filter);
            return this;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            return WherePasses(new ElementClassFilter(type));
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            return WherePasses(new ElementCategoryFilter(category));
        }

        public FilteredElementCollector OfCategoryId(ElementId categoryId)
        {
            return WherePasses(new ElementCategoryFilter(categoryId));
        }

        public FilteredElementCollector WhereElementIsElementType()
        {
            return WherePasses(new ElementIsElementTypeFilter());
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            return WherePasses(new ElementIsElementTypeFilter(true));
        }

        public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude)
        {
            foreach (ElementId id in idsToExclude)
            {
                mExcluded.Add(id.IntegerValue);
            }
            return this;
        }

        private IEnumerable<Element> Run()
        {
            if (mFilters.Count == 0 && mViewId == null && mSubset == null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The collector does not have a filter applied. Extraction or iteration of elements is not permitted without a filter.");
            }
            View view = mViewId == null ? null : mDoc.GetElement(mViewId) as View;
            List<Element> result = new List<Element>();
            foreach (Element e in mDoc.mElements.Values.ToList())
            {
                if (mExcluded.Contains(e.mId) || (mSubset != null && !mSubset.Contains(e.mId)))
                {
                    continue;
                }
                if (view != null && !view.Shows(e))
                {
                    continue;
                }
                if (mFilters.All(f => f.PassesFilter(e)))
                {
                    result.Add(e);
                }
            }
            return result;
        }

        public IList<Element> ToElements()
        {
            return Run().ToList();
        }

        public ICollection<ElementId> ToElementIds()
        {
            return Run().Select(e => e.Id).ToList();
        }

        public Element FirstElement()
        {
            return Run().FirstOrDefault();
        }

        public ElementId FirstElementId()
        {
            Element e = FirstElement();
            return e == null ? ElementId.InvalidElementId : e.Id;
        }

        public int GetElementCount()
        {
            return Run().Count();
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return Run().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Base of element filters.</summary>
    public abstract class ElementFilter : IDisposable
    {
        internal bool mInverted;

        public bool Inverted
        {
            get { return mInverted; }
        }

        public bool PassesFilter(Element element)
        {
            if (element == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("element");
            }
            return Eval(element) != mInverted;
        }

        public bool PassesFilter(Document document, ElementId elementId)
        {
            Element e = document.GetElement(elementId);
            return e != null && PassesFilter(e);
        }

        internal abstract bool Eval(Element e);

        public void Dispose()
        {
        }
    }

    /// <summary>Filters that use only an element's basic data.</summary>
    public abstract class ElementQuickFilter : ElementFilter
    {
    }

    /// <summary>Filters that examine an element's parameters or geometry.</summary>
    public abstract class ElementSlowFilter : ElementFilter
    {
    }

    /// <summary>Passes the elements of a category.</summary>
    public class ElementCategoryFilter : ElementQuickFilter
    {
        private readonly int mCategory;

        public ElementCategoryFilter(BuiltInCategory category) : this(category, false)
        {
        }

        public ElementCategoryFilter(BuiltInCategory category, bool inverted)
        {
            mCategory = (int)category;
            mInverted = inverted;
        }

        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false)
        {
        }

        public ElementCategoryFilter(ElementId categoryId, bool inverted)
        {
            mCategory = categoryId.IntegerValue;
            mInverted = inverted;
        }

        public ElementId CategoryId
        {
            get { return new ElementId(mCategory); }
        }

        internal override bool Eval(Element e)
        {
            return (int)e.CategoryValue == mCategory;
        }
    }

    /// <summary>Passes the elements of any of several categories.</summary>
    public class ElementMulticategoryFilter : ElementQuickFilter
    {
        private readonly HashSet<int> mCategories;

        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false)
        {
        }

        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted)
        {
            mCategories = new HashSet<int>(categories.Select(c => (int)c));
            mInverted = inverted;
        }

        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false)
        {
        }

        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted)
        {
            mCategories = new HashSet<int>(categoryIds.Select(c => c.IntegerValue));
            mInverted = inverted;
        }

        internal override bool Eval(Element e)
        {
            return mCategories.Contains((int)e.CategoryValue);
        }
    }

    /// <summary>Passes the elements of a class (or of its subclasses).</summary>
    public class ElementClassFilter : ElementQuickFilter
    {
        private readonly Type mType;

        public ElementClassFilter(Type type) : this(type, false)
        {
        }

        public ElementClassFilter(Type type, bool inverted)
        {
            if (type == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("type");
            }
            if (!typeof(Element).IsAssignableFrom(type))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Input type(" + type.FullName + ") is not a recognized Revit API type", "type");
            }
            mType = type;
            mInverted = inverted;
        }

        internal override bool Eval(Element e)
        {
            return mType.IsInstanceOfType(e);
        }
    }

    /// <summary>Passes element types (or, inverted, the other elements).</summary>
    public class ElementIsElementTypeFilter : ElementQuickFilter
    {
        public ElementIsElementTypeFilter() : this(false)
        {
        }

        public ElementIsElementTypeFilter(bool inverted)
        {
            mInverted = inverted;
        }

        internal override bool Eval(Element e)
        {
            return e is ElementType;
        }
    }

    /// <summary>Passes the elements that satisfy all its rules.</summary>
    public class ElementParameterFilter : ElementSlowFilter
    {
        internal readonly List<FilterRule> mRules;

        public ElementParameterFilter(FilterRule rule) : this(new List<FilterRule> { rule }, false)
        {
        }

        public ElementParameterFilter(FilterRule rule, bool inverted) : this(new List<FilterRule> { rule }, inverted)
        {
        }

        public ElementParameterFilter(IList<FilterRule> rules) : this(rules, false)
        {
        }

        public ElementParameterFilter(IList<FilterRule> rules, bool inverted)
        {
            if (rules == null || rules.Count == 0 || rules.Any(r => r == null))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The rules are empty or contain null.", "rules");
            }
            mRules = rules.ToList();
            mInverted = inverted;
        }

        public IList<FilterRule> GetRules()
        {
            return mRules.ToList();
        }

        internal override bool Eval(Element e)
        {
            return mRules.All(r => r.Eval(e));
        }
    }

    /// <summary>Base of filters combining other filters.</summary>
    public abstract class ElementLogicalFilter : ElementFilter
    {
        internal readonly List<ElementFilter> mFilters;

        internal ElementLogicalFilter(IList<ElementFilter> filters)
        {
            if (filters == null || filters.Count == 0 || filters.Any(f => f == null))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The filters are empty or contain null.", "filters");
            }
            mFilters = filters.ToList();
        }

        public IList<ElementFilter> GetFilters()
        {
            return mFilters.ToList();
        }
    }

    /// <summary>Passes elements that pass all its filters.</summary>
    public class LogicalAndFilter : ElementLogicalFilter
    {
        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) : base(new List<ElementFilter> { filter1, filter2 })
        {
        }

        public LogicalAndFilter(IList<ElementFilter> filters) : base(filters)
        {
        }

        internal override bool Eval(Element e)
        {
            return mFilters.All(f => f.PassesFilter(e));
        }
    }

    /// <summary>Passes elements that pass any of its filters.</summary>
    public class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : base(new List<ElementFilter> { filter1, filter2 })
        {
        }

        public LogicalOrFilter(IList<ElementFilter> filters) : base(filters)
        {
        }

        internal override bool Eval(Element e)
        {
            return mFilters.Any(f => f.PassesFilter(e));
        }
    }

    /// <summary>Gives a rule the value of a parameter of an element.</summary>
    public class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameter)
        {
            Parameter = parameter;
        }

        public ElementId Parameter { get; set; }

        /// <summary>The element's parameter, else its type's.</summary>
        internal Parameter Find(Element e)
        {
            string key = e.mDoc.ParameterKeyOf(Parameter);
            if (key == null)
            {
                return null;
            }
            ParamDef def = e.FindDef(key);
            if (def != null)
            {
                return new Parameter(e, def);
            }
            Element type = e.mDoc.GetElement(e.GetTypeId());
            if (type != null && type != e)
            {
                def = type.FindDef(key);
                if (def != null)
                {
                    return new Parameter(type, def);
                }
            }
            return null;
        }
    }

    /// <summary>Base of the rules of parameter filters.</summary>
    public abstract class FilterRule : IDisposable
    {
        internal abstract bool Eval(Element e);

        internal abstract ElementId RuleParameter { get; }

        public ElementId GetRuleParameter()
        {
            return RuleParameter;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Rules comparing a parameter's value.</summary>
    public abstract class FilterValueRule : FilterRule
    {
        internal readonly ParameterValueProvider mProvider;

        internal FilterValueRule(ParameterValueProvider provider)
        {
            if (provider == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("valueProvider");
            }
            mProvider = provider;
        }

        internal override ElementId RuleParameter
        {
            get { return mProvider.Parameter; }
        }
    }

    /// <summary>Compares a text parameter.</summary>
    public class FilterStringRule : FilterValueRule
    {
        internal readonly FilterStringRuleEvaluator mEvaluator;
        private readonly string mValue;
        private readonly bool mCaseSensitive;

        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
            : base(valueProvider)
        {
            mEvaluator = evaluator;
            mValue = ruleString ?? "";
            mCaseSensitive = caseSensitive;
        }

        public string RuleString
        {
            get { return mValue; }
        }

        internal bool CaseSensitive
        {
            get { return mCaseSensitive; }
        }

        public FilterStringRuleEvaluator GetEvaluator()
        {
            return mEvaluator;
        }

        internal override bool Eval(Element e)
        {
            Parameter p = mProvider.Find(e);
            if (p == null || p.StorageType != StorageType.String)
            {
                return false;
            }
            return mEvaluator.Eval(p.AsString() ?? "", mValue, mCaseSensitive);
        }
    }

    /// <summary>Base of numeric rules (integer, double, element id).</summary>
    public abstract class FilterNumericValueRule : FilterValueRule
    {
        internal readonly FilterNumericRuleEvaluator mEvaluator;

        internal FilterNumericValueRule(ParameterValueProvider provider, FilterNumericRuleEvaluator evaluator)
            : base(provider)
        {
            mEvaluator = evaluator;
        }

        public FilterNumericRuleEvaluator GetEvaluator()
        {
            return mEvaluator;
        }
    }

    /// <summary>Compares an integer parameter.</summary>
    public class FilterIntegerRule : FilterNumericValueRule
    {
        private readonly int mValue;

        public FilterIntegerRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, int ruleValue)
            : base(valueProvider, evaluator)
        {
            mValue = ruleValue;
        }

        public int RuleValue
        {
            get { return mValue; }
        }

        internal override bool Eval(Element e)
        {
            Parameter p = mProvider.Find(e);
            if (p == null || p.StorageType != StorageType.Integer)
            {
                return false;
            }
            return mEvaluator.Eval(p.AsInteger().CompareTo(mValue));
        }
    }

    /// <summary>Compares a double parameter within a tolerance.</summary>
    public class FilterDoubleRule : FilterNumericValueRule
    {
        private readonly double mValue, mEpsilon;

        public FilterDoubleRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, double ruleValue, double epsilon)
            : base(valueProvider, evaluator)
        {
            mValue = ruleValue;
            mEpsilon = epsilon;
        }

        public double RuleValue
        {
            get { return mValue; }
        }

        public double Epsilon
        {
            get { return mEpsilon; }
        }

        internal override bool Eval(Element e)
        {
            Parameter p = mProvider.Find(e);
            if (p == null || p.StorageType != StorageType.Double)
            {
                return false;
            }
            double v = p.AsDouble();
            int cmp = Math.Abs(v - mValue) <= mEpsilon ? 0 : v.CompareTo(mValue);
            return mEvaluator.Eval(cmp);
        }
    }

    /// <summary>Compares an element id parameter.</summary>
    public class FilterElementIdRule : FilterNumericValueRule
    {
        private readonly ElementId mValue;

        public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
            : base(valueProvider, evaluator)
        {
            mValue = ruleValue ?? ElementId.InvalidElementId;
        }

        public ElementId RuleValue
        {
            get { return mValue; }
        }

        internal override bool Eval(Element e)
        {
            Parameter p = mProvider.Find(e);
            if (p == null || p.StorageType != StorageType.ElementId)
            {
                return false;
            }
            return mEvaluator.Eval(p.AsElementId().CompareTo(mValue));
        }
    }

    /// <summary>The opposite of a rule (for elements having the parameter).</summary>
    public class FilterInverseRule : FilterRule
    {
        private readonly FilterRule mInner;

        public FilterInverseRule(FilterRule innerRule)
        {
            if (innerRule == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("innerRule");
            }
            mInner = innerRule;
        }

        public FilterRule GetInnerRule()
        {
            return mInner;
        }

        internal override ElementId RuleParameter
        {
            get { return mInner.RuleParameter; }
        }

        internal override bool Eval(Element e)
        {
            FilterValueRule vr = mInner as FilterValueRule;
            if (vr != null && vr.mProvider.Find(e) == null)
            {
                return false;
            }
            return !mInner.Eval(e);
        }
    }

    /// <summary>Passes elements whose parameter has a value.</summary>
    public class HasValueFilterRule : FilterRule
    {
        private readonly ElementId mParameter;

        public HasValueFilterRule(ElementId parameter)
        {
            mParameter = parameter;
        }

        internal override ElementId RuleParameter
        {
            get { return mParameter; }
        }

        internal override bool Eval(Element e)
        {
            Parameter p = new ParameterValueProvider(mParameter).Find(e);
            return p != null && p.HasValue && !(p.StorageType == StorageType.String && string.IsNullOrEmpty(p.AsString()));
        }
    }

    /// <summary>Passes elements whose parameter has no value.</summary>
    public class HasNoValueFilterRule : FilterRule
    {
        private readonly ElementId mParameter;

        public HasNoValueFilterRule(ElementId parameter)
        {
            mParameter = parameter;
        }

        internal override ElementId RuleParameter
        {
            get { return mParameter; }
        }

        internal override bool Eval(Element e)
        {
            Parameter p = new ParameterValueProvider(mParameter).Find(e);
            return p != null && !new HasValueFilterRule(mParameter).Eval(e);
        }
    }

    /// <summary>Compares texts.</summary>
    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Eval(string value, string rule, bool caseSensitive);

        internal abstract string FileName { get; }

        internal static int Compare(string a, string b, bool caseSensitive)
        {
            return string.Compare(a, b, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Eval(string v, string r, bool cs) { return Compare(v, r, cs) == 0; }
        internal override string FileName { get { return "Equals"; } }
    }

    public class FilterStringGreater : FilterStringRuleEvaluator
    {
        internal override bool Eval(string v, string r, bool cs) { return Compare(v, r, cs) > 0; }
        internal override string FileName { get { return "Greater"; } }
    }

    public class FilterStringGreaterOrEqual : FilterStringRuleEvaluator
    {
        internal override bool Eval(string v, string r, bool cs) { return Compare(v, r, cs) >= 0; }
        internal override string FileName { get { return "GreaterOrEqual"; } }
    }

    public class FilterStringLess : FilterStringRuleEvaluator
    {
        internal override bool Eval(string v, string r, bool cs) { return Compare(v, r, cs) < 0; }
        internal override string FileName { get { return "Less"; } }
    }

    public class FilterStringLessOrEqual : FilterStringRuleEvaluator
    {
        internal override bool Eval(string v, string r, bool cs) { return Compare(v, r, cs) <= 0; }
        internal override string FileName { get { return "LessOrEqual"; } }
    }

    public class FilterStringContains : FilterStringRuleEvaluator
    {
        internal override bool Eval(string v, string r, bool cs) { return v.IndexOf(r, cs ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0; }
        internal override string FileName { get { return "Contains"; } }
    }

    public class FilterStringBeginsWith : FilterStringRuleEvaluator
    {
        internal override bool Eval(string v, string r, bool cs) { return v.StartsWith(r, cs ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase); }
        internal override string FileName { get { return "BeginsWith"; } }
    }

    public class FilterStringEndsWith : FilterStringRuleEvaluator
    {
        internal override bool Eval(string v, string r, bool cs) { return v.EndsWith(r, cs ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase); }
        internal override string FileName { get { return "EndsWith"; } }
    }

    /// <summary>Compares numbers (from the comparison of the value with the rule's value).</summary>
    public abstract class FilterNumericRuleEvaluator
    {
        internal abstract bool Eval(int comparison);

        internal abstract string FileName { get; }
    }

    public class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        internal override bool Eval(int c) { return c == 0; }
        internal override string FileName { get { return "Equals"; } }
    }

    public class FilterNumericGreater : FilterNumericRuleEvaluator
    {
        internal override bool Eval(int c) { return c > 0; }
        internal override string FileName { get { return "Greater"; } }
    }

    public class FilterNumericGreaterOrEqual : FilterNumericRuleEvaluator
    {
        internal override bool Eval(int c) { return c >= 0; }
        internal override string FileName { get { return "GreaterOrEqual"; } }
    }

    public class FilterNumericLess : FilterNumericRuleEvaluator
    {
        internal override bool Eval(int c) { return c < 0; }
        internal override string FileName { get { return "Less"; } }
    }

    public class FilterNumericLessOrEqual : FilterNumericRuleEvaluator
    {
        internal override bool Eval(int c) { return c <= 0; }
        internal override string FileName { get { return "LessOrEqual"; } }
    }

    /// <summary>Makes the rules of parameter filters.</summary>
    public static class ParameterFilterRuleFactory
    {
        private static ParameterValueProvider P(ElementId parameter)
        {
            if (parameter == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("parameter");
            }
            return new ParameterValueProvider(parameter);
        }

        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive) { return new FilterStringRule(P(parameter), new FilterStringEquals(), value, caseSensitive); }
        public static FilterRule CreateEqualsRule(ElementId parameter, int value) { return new FilterIntegerRule(P(parameter), new FilterNumericEquals(), value); }
        public static FilterRule CreateEqualsRule(ElementId parameter, double value, double epsilon) { return new FilterDoubleRule(P(parameter), new FilterNumericEquals(), value, epsilon); }
        public static FilterRule CreateEqualsRule(ElementId parameter, ElementId value) { return new FilterElementIdRule(P(parameter), new FilterNumericEquals(), value); }

        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value, bool caseSensitive) { return new FilterInverseRule(CreateEqualsRule(parameter, value, caseSensitive)); }
        public static FilterRule CreateNotEqualsRule(ElementId parameter, int value) { return new FilterInverseRule(CreateEqualsRule(parameter, value)); }
        public static FilterRule CreateNotEqualsRule(ElementId parameter, double value, double epsilon) { return new FilterInverseRule(CreateEqualsRule(parameter, value, epsilon)); }
        public static FilterRule CreateNotEqualsRule(ElementId parameter, ElementId value) { return new FilterInverseRule(CreateEqualsRule(parameter, value)); }

        public static FilterRule CreateGreaterRule(ElementId parameter, string value, bool caseSensitive) { return new FilterStringRule(P(parameter), new FilterStringGreater(), value, caseSensitive); }
        public static FilterRule CreateGreaterRule(ElementId parameter, int value) { return new FilterIntegerRule(P(parameter), new FilterNumericGreater(), value); }
        public static FilterRule CreateGreaterRule(ElementId parameter, double value, double epsilon) { return new FilterDoubleRule(P(parameter), new FilterNumericGreater(), value, epsilon); }
        public static FilterRule CreateGreaterRule(ElementId parameter, ElementId value) { return new FilterElementIdRule(P(parameter), new FilterNumericGreater(), value); }

        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, string value, bool caseSensitive) { return new FilterStringRule(P(parameter), new FilterStringGreaterOrEqual(), value, caseSensitive); }
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, int value) { return new FilterIntegerRule(P(parameter), new FilterNumericGreaterOrEqual(), value); }
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, double value, double epsilon) { return new FilterDoubleRule(P(parameter), new FilterNumericGreaterOrEqual(), value, epsilon); }
        public static FilterRule CreateGreaterOrEqualRule(ElementId parameter, ElementId value) { return new FilterElementIdRule(P(parameter), new FilterNumericGreaterOrEqual(), value); }

        public static FilterRule CreateLessRule(ElementId parameter, string value, bool caseSensitive) { return new FilterStringRule(P(parameter), new FilterStringLess(), value, caseSensitive); }
        public static FilterRule CreateLessRule(ElementId parameter, int value) { return new FilterIntegerRule(P(parameter), new FilterNumericLess(), value); }
        public static FilterRule CreateLessRule(ElementId parameter, double value, double epsilon) { return new FilterDoubleRule(P(parameter), new FilterNumericLess(), value, epsilon); }
        public static FilterRule CreateLessRule(ElementId parameter, ElementId value) { return new FilterElementIdRule(P(parameter), new FilterNumericLess(), value); }

        public static FilterRule CreateLessOrEqualRule(ElementId parameter, string value, bool caseSensitive) { return new FilterStringRule(P(parameter), new FilterStringLessOrEqual(), value, caseSensitive); }
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, int value) { return new FilterIntegerRule(P(parameter), new FilterNumericLessOrEqual(), value); }
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, double value, double epsilon) { return new FilterDoubleRule(P(parameter), new FilterNumericLessOrEqual(), value, epsilon); }
        public static FilterRule CreateLessOrEqualRule(ElementId parameter, ElementId value) { return new FilterElementIdRule(P(parameter), new FilterNumericLessOrEqual(), value); }

        public static FilterRule CreateContainsRule(ElementId parameter, string value, bool caseSensitive) { return new FilterStringRule(P(parameter), new FilterStringContains(), value, caseSensitive); }
        public static FilterRule CreateNotContainsRule(ElementId parameter, string value, bool caseSensitive) { return new FilterInverseRule(CreateContainsRule(parameter, value, caseSensitive)); }
        public static FilterRule CreateBeginsWithRule(ElementId parameter, string value, bool caseSensitive) { return new FilterStringRule(P(parameter), new FilterStringBeginsWith(), value, caseSensitive); }
        public static FilterRule CreateNotBeginsWithRule(ElementId parameter, string value, bool caseSensitive) { return new FilterInverseRule(CreateBeginsWithRule(parameter, value, caseSensitive)); }
        public static FilterRule CreateEndsWithRule(ElementId parameter, string value, bool caseSensitive) { return new FilterStringRule(P(parameter), new FilterStringEndsWith(), value, caseSensitive); }
        public static FilterRule CreateNotEndsWithRule(ElementId parameter, string value, bool caseSensitive) { return new FilterInverseRule(CreateEndsWithRule(parameter, value, caseSensitive)); }
        public static FilterRule CreateHasValueParameterRule(ElementId parameter) { return new HasValueFilterRule(parameter); }
        public static FilterRule CreateHasNoValueParameterRule(ElementId parameter) { return new HasNoValueFilterRule(parameter); }
    }
}

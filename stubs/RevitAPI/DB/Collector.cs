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
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document mDoc;
        private readonly List<Func<Element, bool>> mFilters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            mDoc = document;
        }

        private FilteredElementCollector Where(Func<Element, bool> filter)
        {
            mFilters.Add(filter);
            return this;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            return Where(type.IsInstanceOfType);
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            return Where(new ElementCategoryFilter(category).Passes);
        }

        public FilteredElementCollector WhereElementIsElementType()
        {
            return Where(e => e is ElementType);
        }

        public IList<Element> ToElements()
        {
            return this.ToList();
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return mDoc.mElements.Values.Where(e => mFilters.All(f => f(e))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Base of element filters.</summary>
    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element e);
    }

    /// <summary>Passes the elements of a category.</summary>
    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory mCategory;

        public ElementCategoryFilter(BuiltInCategory category)
        {
            mCategory = category;
        }

        internal override bool Passes(Element e)
        {
            return e.CategoryValue == mCategory;
        }
    }

    /// <summary>Passes the elements that satisfy all its rules.</summary>
    public class ElementParameterFilter : ElementFilter
    {
        internal readonly List<FilterRule> mRules;

        public ElementParameterFilter(FilterRule rule)
        {
            mRules = new List<FilterRule> { rule };
        }

        internal ElementParameterFilter(List<FilterRule> rules)
        {
            mRules = rules;
        }

        internal override bool Passes(Element e)
        {
            return mRules.All(r => r.Passes(e));
        }
    }

    /// <summary>A rule of a parameter filter: here, a parameter equal to a text (case sensitive or
    /// not) or to an integer.</summary>
    public class FilterRule
    {
        internal readonly ElementId mParameter;
        internal readonly object mValue;
        internal readonly bool mCaseSensitive;

        internal FilterRule(ElementId parameter, object value, bool caseSensitive)
        {
            mParameter = parameter;
            mValue = value;
            mCaseSensitive = caseSensitive;
        }

        /// <summary>Whether the element's parameter, else its type's, has the value.</summary>
        internal bool Passes(Element e)
        {
            ParamDef def = e.mDoc.ParameterDefOf(mParameter);
            Element owner = def == null ? null : new[] { e, e.mDoc.GetElement(e.GetTypeId()) }.FirstOrDefault(x => x != null && x.FindDef(def.Key) != null);
            if (owner == null)
            {
                return false;
            }
            Parameter p = new Parameter(owner, owner.FindDef(def.Key));
            string s = mValue as string;
            return s != null ? p.StorageType == StorageType.String && string.Equals(p.AsString() ?? "", s, mCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)
                : p.StorageType == StorageType.Integer && p.AsInteger() == (int)mValue;
        }
    }

    /// <summary>Makes the rules of parameter filters.</summary>
    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive)
        {
            return new FilterRule(parameter, value ?? "", caseSensitive);
        }

        public static FilterRule CreateEqualsRule(ElementId parameter, int value)
        {
            return new FilterRule(parameter, value, true);
        }
    }
}

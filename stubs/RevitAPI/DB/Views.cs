// Stand-in for Revit's API (RevitAPI.dll): views with their applied filters and graphic
// overrides, and parameter filter elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Graphic overrides of elements in a view.</summary>
    public class OverrideGraphicSettings
    {
        internal Color mProjectionLineColor = Color.InvalidColorValue;
        internal int mProjectionLineWeight = InvalidPenNumber;
        internal ElementId mProjectionLinePatternId = ElementId.InvalidElementId;
        internal Color mCutLineColor = Color.InvalidColorValue;
        internal int mCutLineWeight = InvalidPenNumber;
        internal ElementId mSurfaceForegroundPatternId = ElementId.InvalidElementId;
        internal Color mSurfaceForegroundPatternColor = Color.InvalidColorValue;
        internal bool mSurfaceForegroundPatternVisible = true;
        internal ElementId mSurfaceBackgroundPatternId = ElementId.InvalidElementId;
        internal Color mSurfaceBackgroundPatternColor = Color.InvalidColorValue;
        internal ElementId mCutForegroundPatternId = ElementId.InvalidElementId;
        internal Color mCutForegroundPatternColor = Color.InvalidColorValue;
        internal int mTransparency;
        internal bool mHalftone;
        internal ViewDetailLevel mDetailLevel = ViewDetailLevel.Undefined;

        /// <summary>The line weight of no override.</summary>
        public const int InvalidPenNumber = -1;

        public OverrideGraphicSettings()
        {
        }

        public OverrideGraphicSettings(OverrideGraphicSettings other)
        {
            mProjectionLineColor = other.mProjectionLineColor.Copy();
            mProjectionLineWeight = other.mProjectionLineWeight;
            mProjectionLinePatternId = other.mProjectionLinePatternId;
            mCutLineColor = other.mCutLineColor.Copy();
            mCutLineWeight = other.mCutLineWeight;
            mSurfaceForegroundPatternId = other.mSurfaceForegroundPatternId;
            mSurfaceForegroundPatternColor = other.mSurfaceForegroundPatternColor.Copy();
            mSurfaceForegroundPatternVisible = other.mSurfaceForegroundPatternVisible;
            mSurfaceBackgroundPatternId = other.mSurfaceBackgroundPatternId;
            mSurfaceBackgroundPatternColor = other.mSurfaceBackgroundPatternColor.Copy();
            mCutForegroundPatternId = other.mCutForegroundPatternId;
            mCutForegroundPatternColor = other.mCutForegroundPatternColor.Copy();
            mTransparency = other.mTransparency;
            mHalftone = other.mHalftone;
            mDetailLevel = other.mDetailLevel;
        }

        private static Color C(Color c)
        {
            if (c == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("color");
            }
            return c.Copy();
        }

        private static int Weight(int w)
        {
            if (w != InvalidPenNumber && (w < 1 || w > 16))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The line weight must be between 1 and 16.");
            }
            return w;
        }

        public OverrideGraphicSettings SetProjectionLineColor(Color color) { mProjectionLineColor = C(color); return this; }
        public OverrideGraphicSettings SetProjectionLineWeight(int weight) { mProjectionLineWeight = Weight(weight); return this; }
        public OverrideGraphicSettings SetProjectionLinePatternId(ElementId patternId) { mProjectionLinePatternId = patternId ?? ElementId.InvalidElementId; return this; }
        public OverrideGraphicSettings SetCutLineColor(Color color) { mCutLineColor = C(color); return this; }
        public OverrideGraphicSettings SetCutLineWeight(int weight) { mCutLineWeight = Weight(weight); return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId fillPatternId) { mSurfaceForegroundPatternId = fillPatternId ?? ElementId.InvalidElementId; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { mSurfaceForegroundPatternColor = C(color); return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternVisible(bool visible) { mSurfaceForegroundPatternVisible = visible; return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternId(ElementId fillPatternId) { mSurfaceBackgroundPatternId = fillPatternId ?? ElementId.InvalidElementId; return this; }
        public OverrideGraphicSettings SetSurfaceBackgroundPatternColor(Color color) { mSurfaceBackgroundPatternColor = C(color); return this; }
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId fillPatternId) { mCutForegroundPatternId = fillPatternId ?? ElementId.InvalidElementId; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) { mCutForegroundPatternColor = C(color); return this; }
        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            if (transparency < 0 || transparency > 100)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The transparency must be between 0 and 100.");
            }
            mTransparency = transparency;
            return this;
        }
        public OverrideGraphicSettings SetHalftone(bool halftone) { mHalftone = halftone; return this; }
        public OverrideGraphicSettings SetDetailLevel(ViewDetailLevel detailLevel) { mDetailLevel = detailLevel; return this; }

        // Revit 2019.0 names of the surface and cut patterns.
        public OverrideGraphicSettings SetProjectionFillPatternId(ElementId fillPatternId) { return SetSurfaceForegroundPatternId(fillPatternId); }
        public OverrideGraphicSettings SetProjectionFillColor(Color color) { return SetSurfaceForegroundPatternColor(color); }
        public OverrideGraphicSettings SetProjectionFillPatternVisible(bool visible) { return SetSurfaceForegroundPatternVisible(visible); }
        public OverrideGraphicSettings SetCutFillPatternId(ElementId fillPatternId) { return SetCutForegroundPatternId(fillPatternId); }
        public OverrideGraphicSettings SetCutFillColor(Color color) { return SetCutForegroundPatternColor(color); }

        public Color ProjectionLineColor { get { return mProjectionLineColor.Copy(); } }
        public int ProjectionLineWeight { get { return mProjectionLineWeight; } }
        public ElementId ProjectionLinePatternId { get { return mProjectionLinePatternId; } }
        public Color CutLineColor { get { return mCutLineColor.Copy(); } }
        public int CutLineWeight { get { return mCutLineWeight; } }
        public ElementId SurfaceForegroundPatternId { get { return mSurfaceForegroundPatternId; } }
        public Color SurfaceForegroundPatternColor { get { return mSurfaceForegroundPatternColor.Copy(); } }
        public bool IsSurfaceForegroundPatternVisible { get { return mSurfaceForegroundPatternVisible; } }
        public ElementId SurfaceBackgroundPatternId { get { return mSurfaceBackgroundPatternId; } }
        public Color SurfaceBackgroundPatternColor { get { return mSurfaceBackgroundPatternColor.Copy(); } }
        public ElementId CutForegroundPatternId { get { return mCutForegroundPatternId; } }
        public Color CutForegroundPatternColor { get { return mCutForegroundPatternColor.Copy(); } }
        public int Transparency { get { return mTransparency; } }
        public bool Halftone { get { return mHalftone; } }
        public ViewDetailLevel DetailLevel { get { return mDetailLevel; } }
        public ElementId ProjectionFillPatternId { get { return mSurfaceForegroundPatternId; } }
        public Color ProjectionFillColor { get { return SurfaceForegroundPatternColor; } }
        public ElementId CutFillPatternId { get { return mCutForegroundPatternId; } }
        public Color CutFillColor { get { return CutForegroundPatternColor; } }

        /// <summary>The overrides as the text of a view's Filter line (key=value; ...).</summary>
        internal string ToFileText(RecordWriter w)
        {
            List<string> parts = new List<string>();
            Action<string, Color> color = (k, c) => { if (c.IsValid) parts.Add(k + "=" + RecordWriter.ColorText(c)); };
            Action<string, ElementId> id = (k, i) => { if (i.IsValid) parts.Add(k + "=" + w.IdText(i)); };
            color("ProjectionLineColor", mProjectionLineColor);
            if (mProjectionLineWeight != InvalidPenNumber) parts.Add("ProjectionLineWeight=" + mProjectionLineWeight);
            id("ProjectionLinePatternId", mProjectionLinePatternId);
            color("CutLineColor", mCutLineColor);
            if (mCutLineWeight != InvalidPenNumber) parts.Add("CutLineWeight=" + mCutLineWeight);
            id("SurfaceForegroundPatternId", mSurfaceForegroundPatternId);
            color("SurfaceForegroundPatternColor", mSurfaceForegroundPatternColor);
            if (!mSurfaceForegroundPatternVisible) parts.Add("SurfaceForegroundPatternVisible=false");
            id("SurfaceBackgroundPatternId", mSurfaceBackgroundPatternId);
            color("SurfaceBackgroundPatternColor", mSurfaceBackgroundPatternColor);
            id("CutForegroundPatternId", mCutForegroundPatternId);
            color("CutForegroundPatternColor", mCutForegroundPatternColor);
            if (mTransparency != 0) parts.Add("SurfaceTransparency=" + mTransparency);
            if (mHalftone) parts.Add("Halftone=true");
            if (mDetailLevel != ViewDetailLevel.Undefined) parts.Add("DetailLevel=" + mDetailLevel);
            return string.Join("; ", parts);
        }

        internal static OverrideGraphicSettings FromFileText(string text, ReadCtx c)
        {
            OverrideGraphicSettings o = new OverrideGraphicSettings();
            foreach (string part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq <= 0)
                {
                    throw new FormatException("an override must be \"Key=Value\", got \"" + part.Trim() + "\"");
                }
                string k = part.Substring(0, eq).Trim(), v = part.Substring(eq + 1).Trim();
                switch (k)
                {
                    case "ProjectionLineColor": o.mProjectionLineColor = ReadCtx.ColorOf(v); break;
                    case "ProjectionLineWeight": o.mProjectionLineWeight = ReadCtx.Int(v); break;
                    case "ProjectionLinePatternId": o.mProjectionLinePatternId = c.Id(v); break;
                    case "CutLineColor": o.mCutLineColor = ReadCtx.ColorOf(v); break;
                    case "CutLineWeight": o.mCutLineWeight = ReadCtx.Int(v); break;
                    case "SurfaceForegroundPatternId": o.mSurfaceForegroundPatternId = c.Id(v); break;
                    case "SurfaceForegroundPatternColor": o.mSurfaceForegroundPatternColor = ReadCtx.ColorOf(v); break;
                    case "SurfaceForegroundPatternVisible": o.mSurfaceForegroundPatternVisible = ReadCtx.Bool(v); break;
                    case "SurfaceBackgroundPatternId": o.mSurfaceBackgroundPatternId = c.Id(v); break;
                    case "SurfaceBackgroundPatternColor": o.mSurfaceBackgroundPatternColor = ReadCtx.ColorOf(v); break;
                    case "CutForegroundPatternId": o.mCutForegroundPatternId = c.Id(v); break;
                    case "CutForegroundPatternColor": o.mCutForegroundPatternColor = ReadCtx.ColorOf(v); break;
                    case "SurfaceTransparency": o.mTransparency = ReadCtx.Int(v); break;
                    case "Halftone": o.mHalftone = ReadCtx.Bool(v); break;
                    case "DetailLevel": o.mDetailLevel = ReadCtx.EnumOf<ViewDetailLevel>(v); break;
                    default: throw new FormatException("unknown override \"" + k + "\"");
                }
            }
            return o;
        }
    }

    /// <summary>A view, with the filters applied to it and their overrides.</summary>
    public class View : Element
    {
        internal class FilterEntry
        {
            public int Id;
            public bool Visible = true;
            public OverrideGraphicSettings Overrides = new OverrideGraphicSettings();

            public FilterEntry Copy()
            {
                return new FilterEntry { Id = Id, Visible = Visible, Overrides = new OverrideGraphicSettings(Overrides) };
            }
        }

        internal ViewType mViewType = ViewType.ThreeD;
        internal ElementId mLevelId = ElementId.InvalidElementId;
        internal List<FilterEntry> mFilters = new List<FilterEntry>();
        internal bool mActiveInFile;

        internal View()
        {
            mCategory = BuiltInCategory.OST_Views;
        }

        public ViewType ViewType
        {
            get { return mViewType; }
        }

        public Level GenLevel
        {
            get { return mDoc.GetElement(mLevelId) as Level; }
        }

        public bool IsTemplate
        {
            get { return false; }
        }

        public bool CanBePrinted
        {
            get { return mViewType != ViewType.Schedule && mViewType != ViewType.Internal; }
        }

        public ElementId ViewTemplateId
        {
            get { return ElementId.InvalidElementId; }
        }

        private FilterEntry Entry(ElementId filterElementId)
        {
            return filterElementId == null ? null : mFilters.FirstOrDefault(f => f.Id == filterElementId.IntegerValue && mDoc.GetElement(filterElementId) is ParameterFilterElement);
        }

        private FilterEntry RequireEntry(ElementId filterElementId)
        {
            FilterEntry e = Entry(filterElementId);
            if (e == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The filter is not applied to the view.", "filterElementId");
            }
            return e;
        }

        private void ChangeFilters(Action change)
        {
            List<FilterEntry> old = mFilters.Select(f => f.Copy()).ToList();
            Modify(() => mFilters = old, null, false);
            change();
        }

        /// <summary>The filters applied to the view, in order.</summary>
        public ICollection<ElementId> GetFilters()
        {
            return mFilters.Where(f => mDoc.GetElement(new ElementId(f.Id)) is ParameterFilterElement).Select(f => new ElementId(f.Id)).ToList();
        }

        public bool IsFilterApplied(ElementId filterElementId)
        {
            return Entry(filterElementId) != null;
        }

        public void AddFilter(ElementId filterElementId)
        {
            if (!(mDoc.GetElement(filterElementId) is ParameterFilterElement))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a filter element of the document.", "filterElementId");
            }
            if (Entry(filterElementId) != null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The filter is already applied to the view.", "filterElementId");
            }
            ChangeFilters(() => mFilters.Add(new FilterEntry { Id = filterElementId.IntegerValue }));
        }

        public void RemoveFilter(ElementId filterElementId)
        {
            FilterEntry e = RequireEntry(filterElementId);
            ChangeFilters(() => mFilters.RemoveAll(f => f.Id == e.Id));
        }

        /// <summary>Sets the overrides of a filter (applying the filter when it is not yet).</summary>
        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            if (overrideGraphicSettings == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("overrideGraphicSettings");
            }
            if (!(mDoc.GetElement(filterElementId) is ParameterFilterElement))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a filter element of the document.", "filterElementId");
            }
            OverrideGraphicSettings copy = new OverrideGraphicSettings(overrideGraphicSettings);
            ChangeFilters(() =>
            {
                FilterEntry e = Entry(filterElementId);
                if (e == null)
                {
                    e = new FilterEntry { Id = filterElementId.IntegerValue };
                    mFilters.Add(e);
                }
                e.Overrides = copy;
            });
        }

        public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId)
        {
            return new OverrideGraphicSettings(RequireEntry(filterElementId).Overrides);
        }

        public void SetFilterVisibility(ElementId filterElementId, bool visibility)
        {
            if (!(mDoc.GetElement(filterElementId) is ParameterFilterElement))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id is not a filter element of the document.", "filterElementId");
            }
            ChangeFilters(() =>
            {
                FilterEntry e = Entry(filterElementId);
                if (e == null)
                {
                    e = new FilterEntry { Id = filterElementId.IntegerValue };
                    mFilters.Add(e);
                }
                e.Visible = visibility;
            });
        }

        public bool GetFilterVisibility(ElementId filterElementId)
        {
            return RequireEntry(filterElementId).Visible;
        }

        /// <summary>Whether the view shows the element (model elements not hidden by a filter).</summary>
        internal bool Shows(Element e)
        {
            if (e is ElementType || e.Category == null || e.Category.CategoryType != CategoryType.Model)
            {
                return false;
            }
            foreach (FilterEntry f in mFilters)
            {
                ParameterFilterElement pf = mDoc.GetElement(new ElementId(f.Id)) as ParameterFilterElement;
                if (pf != null && !f.Visible && pf.Matches(e))
                {
                    return false;
                }
            }
            return true;
        }

        internal override bool DependsOn(Element other)
        {
            return mLevelId.IsValid && other.mId == mLevelId.IntegerValue;
        }

        internal override string FileKind
        {
            get { return "View"; }
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            mViewType = ReadCtx.EnumOf<ViewType>(r.Req("ViewType"));
            string level = r.Get("Level");
            mLevelId = level == null ? ElementId.InvalidElementId : c.Id(level);
            string active = r.Get("Active");
            mActiveInFile = active != null && ReadCtx.Bool(active);
            mFilters = new List<FilterEntry>();
            foreach (string s in r.All("Filter"))
            {
                string[] parts = s.Split(new[] { '|' }, 3);
                if (parts.Length < 2)
                {
                    throw new FormatException("Filter must be \"<filter id> | <visible> [| <overrides>]\"");
                }
                ElementId id = c.Id(parts[0]);
                if (!id.IsValid)
                {
                    continue;
                }
                mFilters.Add(new FilterEntry
                {
                    Id = id.IntegerValue,
                    Visible = ReadCtx.Bool(parts[1]),
                    Overrides = parts.Length == 3 ? OverrideGraphicSettings.FromFileText(parts[2], c) : new OverrideGraphicSettings()
                });
            }
        }

        internal override void CheckReferences()
        {
            CheckRef<Level>(mLevelId, "Level", true);
            foreach (FilterEntry f in mFilters)
            {
                CheckRef<ParameterFilterElement>(new ElementId(f.Id), "Filter", false);
            }
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Add("ViewType", mViewType.ToString());
            if (mDoc.GetElement(mLevelId) is Level)
            {
                w.Id("Level", mLevelId);
            }
            if (mDoc.mActiveViewId.IntegerValue == mId)
            {
                w.Bool("Active", true);
            }
            foreach (FilterEntry f in mFilters)
            {
                if (mDoc.GetElement(new ElementId(f.Id)) is ParameterFilterElement)
                {
                    string overrides = f.Overrides.ToFileText(w);
                    w.Add("Filter", w.IdText(new ElementId(f.Id)) + " | " + (f.Visible ? "true" : "false") + (overrides.Length > 0 ? " | " + overrides : ""));
                }
            }
        }
    }

    /// <summary>A 3D view.</summary>
    public class View3D : View
    {
        internal View3D()
        {
        }
    }

    /// <summary>A plan view.</summary>
    public class ViewPlan : View
    {
        internal ViewPlan()
        {
        }
    }

    /// <summary>Base of filter elements.</summary>
    public class FilterElement : Element
    {
        internal FilterElement()
        {
        }
    }

    /// <summary>A view filter: categories and an element filter on parameters.</summary>
    public class ParameterFilterElement : FilterElement
    {
        internal HashSet<int> mCategories = new HashSet<int>();
        internal ElementFilter mFilter;

        internal ParameterFilterElement()
        {
        }

        public static bool IsNameUnique(Document aDocument, string name)
        {
            return !aDocument.mElements.Values.OfType<ParameterFilterElement>().Any(f => f.mName == name);
        }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories)
        {
            return Create(document, name, categories, (ElementFilter)null);
        }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, IList<FilterRule> rules)
        {
            return Create(document, name, categories, rules == null || rules.Count == 0 ? null : new ElementParameterFilter(rules));
        }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
        {
            if (document == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            }
            if (string.IsNullOrEmpty(name) || !IsNameUnique(document, name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + name + "\" is empty or already used by a filter.", "name");
            }
            ParameterFilterElement f = new ParameterFilterElement();
            f.mName = name;
            f.mCategories = CheckCategories(categories);
            f.mFilter = elementFilter;
            document.AddElement(f);
            return f;
        }

        private static HashSet<int> CheckCategories(ICollection<ElementId> categories)
        {
            if (categories == null || categories.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The categories are empty.", "categories");
            }
            foreach (ElementId c in categories)
            {
                Category cat = CategoryTable.Get((BuiltInCategory)c.IntegerValue);
                if (cat == null || cat.CategoryType != CategoryType.Model)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The category " + c + " cannot be used in a filter.", "categories");
                }
            }
            return new HashSet<int>(categories.Select(c => c.IntegerValue));
        }

        internal override bool NameIsUniquePerClass
        {
            get { return true; }
        }

        public ICollection<ElementId> GetCategories()
        {
            return mCategories.OrderBy(c => c).Select(c => new ElementId(c)).ToList();
        }

        public void SetCategories(ICollection<ElementId> categories)
        {
            HashSet<int> set = CheckCategories(categories);
            HashSet<int> old = mCategories;
            Modify(() => mCategories = old, null, false);
            mCategories = set;
        }

        public ElementFilter GetElementFilter()
        {
            return mFilter;
        }

        public bool SetElementFilter(ElementFilter elementFilter)
        {
            ElementFilter old = mFilter;
            Modify(() => mFilter = old, null, false);
            mFilter = elementFilter;
            return true;
        }

        public void ClearRules()
        {
            SetElementFilter(null);
        }

        public IList<FilterRule> GetRules()
        {
            return FlatRules() ?? new List<FilterRule>();
        }

        public bool SetRules(IList<FilterRule> rules)
        {
            return SetElementFilter(rules == null || rules.Count == 0 ? null : new ElementParameterFilter(rules));
        }

        /// <summary>Whether an element is of the filter's categories and passes its filter.</summary>
        internal bool Matches(Element e)
        {
            return mCategories.Contains((int)e.CategoryValue) && (mFilter == null || mFilter.PassesFilter(e));
        }

        /// <summary>The rules when the filter is a plain conjunction of rules (else null).</summary>
        private List<FilterRule> FlatRules()
        {
            if (mFilter == null)
            {
                return new List<FilterRule>();
            }
            List<ElementFilter> parts = mFilter is LogicalAndFilter && !mFilter.Inverted ? ((LogicalAndFilter)mFilter).mFilters : new List<ElementFilter> { mFilter };
            List<FilterRule> rules = new List<FilterRule>();
            foreach (ElementFilter f in parts)
            {
                ElementParameterFilter epf = f as ElementParameterFilter;
                if (epf == null || epf.Inverted)
                {
                    return null;
                }
                rules.AddRange(epf.mRules);
            }
            return rules;
        }

        internal override string FileKind
        {
            get { return "ParameterFilter"; }
        }

        internal override string CopyMatchKey
        {
            get { return "ParameterFilter:" + mName; }
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            mCategories = new HashSet<int>(r.Req("Categories").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => (int)CategoryTable.Parse(s)));
            List<FilterRule> rules = r.All("Rule").Select(s => ReadRule(s, c.Doc)).ToList();
            mFilter = rules.Count == 0 ? null : new ElementParameterFilter(rules);
        }

        private static FilterRule ReadRule(string text, Document doc)
        {
            string[] parts = text.Split('|').Select(t => t.Trim()).ToArray();
            if (parts.Length < 3 || parts.Length > 5)
            {
                throw new FormatException("Rule must be \"<parameter> | <evaluator> | <type> | <value> [| CaseSensitive]\"");
            }
            ParameterType type = UnitConv.ParseFileType(parts[2]);
            ElementId pid;
            BuiltInParameter bip;
            if (ParamDef.TryParseBip(parts[0], out bip))
            {
                pid = new ElementId(bip);
            }
            else
            {
                pid = doc.GetParameterElementId(ParamDef.User(parts[0], type, true, Guid.Empty));
            }
            string evaluator = parts[1];
            if (evaluator == "HasValue")
            {
                return new HasValueFilterRule(pid);
            }
            if (evaluator == "HasNoValue")
            {
                return new HasNoValueFilterRule(pid);
            }
            if (parts.Length < 4)
            {
                throw new FormatException("the rule has no value");
            }
            bool inverse = evaluator.StartsWith("Not", StringComparison.Ordinal);
            if (inverse)
            {
                evaluator = evaluator.Substring(3);
            }
            string value = parts[3];
            ParameterValueProvider p = new ParameterValueProvider(pid);
            FilterRule rule;
            StorageType storage = ParamDef.StorageOf(type);
            if (storage == StorageType.String)
            {
                FilterStringRuleEvaluator ev;
                switch (evaluator)
                {
                    case "Equals": ev = new FilterStringEquals(); break;
                    case "Greater": ev = new FilterStringGreater(); break;
                    case "GreaterOrEqual": ev = new FilterStringGreaterOrEqual(); break;
                    case "Less": ev = new FilterStringLess(); break;
                    case "LessOrEqual": ev = new FilterStringLessOrEqual(); break;
                    case "Contains": ev = new FilterStringContains(); break;
                    case "BeginsWith": ev = new FilterStringBeginsWith(); break;
                    case "EndsWith": ev = new FilterStringEndsWith(); break;
                    default: throw new FormatException("unknown text evaluator \"" + parts[1] + "\"");
                }
                bool cs = parts.Length < 5 || parts[4] != "CaseInsensitive";
                rule = new FilterStringRule(p, ev, value, cs);
            }
            else
            {
                FilterNumericRuleEvaluator ev;
                switch (evaluator)
                {
                    case "Equals": ev = new FilterNumericEquals(); break;
                    case "Greater": ev = new FilterNumericGreater(); break;
                    case "GreaterOrEqual": ev = new FilterNumericGreaterOrEqual(); break;
                    case "Less": ev = new FilterNumericLess(); break;
                    case "LessOrEqual": ev = new FilterNumericLessOrEqual(); break;
                    default: throw new FormatException("unknown numeric evaluator \"" + parts[1] + "\"");
                }
                if (storage == StorageType.Integer)
                {
                    rule = new FilterIntegerRule(p, ev, ReadCtx.Int(value));
                }
                else if (storage == StorageType.ElementId)
                {
                    int id = ReadCtx.Int(value);
                    rule = new FilterElementIdRule(p, ev, new ElementId(id));
                }
                else
                {
                    rule = new FilterDoubleRule(p, ev, UnitConv.FromFile(type, ReadCtx.Num(value)), 1e-6);
                }
            }
            return inverse ? new FilterInverseRule(rule) : rule;
        }

        private string WriteRule(FilterRule rule, RecordWriter w)
        {
            string prefix = "";
            FilterInverseRule inv = rule as FilterInverseRule;
            if (inv != null)
            {
                prefix = "Not";
                rule = inv.GetInnerRule();
            }
            string name = mDoc.ParameterKeyOf(rule.RuleParameter);
            if (name == null)
            {
                return null;
            }
            ParamDef def = mDoc.ParameterDefOf(rule.RuleParameter);
            if (rule is HasValueFilterRule || rule is HasNoValueFilterRule)
            {
                return prefix.Length > 0 ? null : name + " | " + (rule is HasValueFilterRule ? "HasValue" : "HasNoValue") + " | " + UnitConv.FileTypeName(def);
            }
            FilterStringRule sr = rule as FilterStringRule;
            if (sr != null)
            {
                return name + " | " + prefix + sr.mEvaluator.FileName + " | Text | " + sr.RuleString + " | " + (sr.CaseSensitive ? "CaseSensitive" : "CaseInsensitive");
            }
            FilterIntegerRule ir = rule as FilterIntegerRule;
            if (ir != null)
            {
                return name + " | " + prefix + ir.mEvaluator.FileName + " | " + (def != null && def.Type == ParameterType.YesNo ? "YesNo" : "Integer") + " | " + ir.RuleValue.ToString(CultureInfo.InvariantCulture);
            }
            FilterDoubleRule dr = rule as FilterDoubleRule;
            if (dr != null)
            {
                ParameterType t = def == null || def.Storage != StorageType.Double ? ParameterType.Number : def.Type;
                ParamDef typed = ParamDef.User(name, t, true, Guid.Empty);
                return name + " | " + prefix + dr.mEvaluator.FileName + " | " + UnitConv.FileTypeName(typed) + " | " + RecordWriter.F(UnitConv.ToFile(t, dr.RuleValue));
            }
            FilterElementIdRule er = rule as FilterElementIdRule;
            if (er != null)
            {
                return name + " | " + prefix + er.mEvaluator.FileName + " | ElementId | " + w.IdText(er.RuleValue);
            }
            return null;
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Add("Categories", string.Join(", ", mCategories.OrderBy(c => c).Select(c => CategoryTable.NameOf((BuiltInCategory)c))));
            // Filters other than a conjunction of parameter rules have no file form and are not written.
            List<FilterRule> rules = FlatRules() ?? new List<FilterRule>();
            foreach (FilterRule rule in rules)
            {
                string text = WriteRule(rule, w);
                if (text != null)
                {
                    w.Add("Rule", text);
                }
            }
        }
    }
}

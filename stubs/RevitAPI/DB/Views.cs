// Stand-in for Revit's API (RevitAPI.dll): views with their applied filters and graphic
// overrides, and parameter filter elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Graphic overrides of elements in a view.</summary>
    public class OverrideGraphicSettings
    {
        internal Color mProjectionLineColor = Color.InvalidColorValue;
        internal int mProjectionLineWeight = -1;
        internal ElementId mSurfaceForegroundPatternId = ElementId.InvalidElementId;
        internal Color mSurfaceForegroundPatternColor = Color.InvalidColorValue;

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            mProjectionLineColor = color;
            return this;
        }

        public OverrideGraphicSettings SetProjectionLineWeight(int weight)
        {
            mProjectionLineWeight = weight;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId fillPatternId)
        {
            mSurfaceForegroundPatternId = fillPatternId;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color)
        {
            mSurfaceForegroundPatternColor = color;
            return this;
        }

        /// <summary>The overrides as the text of a view's Filter line (key=value; ...).</summary>
        internal string ToFileText(RecordWriter w)
        {
            List<string> parts = new List<string>();
            if (mProjectionLineColor.IsValid)
            {
                parts.Add("ProjectionLineColor=" + RecordWriter.ColorText(mProjectionLineColor));
            }
            if (mProjectionLineWeight != -1)
            {
                parts.Add("ProjectionLineWeight=" + mProjectionLineWeight);
            }
            if (mSurfaceForegroundPatternId.IsValid)
            {
                parts.Add("SurfaceForegroundPatternId=" + w.IdText(mSurfaceForegroundPatternId));
            }
            if (mSurfaceForegroundPatternColor.IsValid)
            {
                parts.Add("SurfaceForegroundPatternColor=" + RecordWriter.ColorText(mSurfaceForegroundPatternColor));
            }
            return string.Join("; ", parts);
        }

        internal static OverrideGraphicSettings FromFileText(string text, ReadCtx c)
        {
            OverrideGraphicSettings o = new OverrideGraphicSettings();
            foreach (string part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = part.Split(new[] { '=' }, 2);
                string v = kv.Length == 2 ? kv[1].Trim() : "";
                switch (kv[0].Trim())
                {
                    case "ProjectionLineColor": o.mProjectionLineColor = ReadCtx.ColorOf(v); break;
                    case "ProjectionLineWeight": o.mProjectionLineWeight = ReadCtx.Int(v); break;
                    case "SurfaceForegroundPatternId": o.mSurfaceForegroundPatternId = c.Id(v); break;
                    case "SurfaceForegroundPatternColor": o.mSurfaceForegroundPatternColor = ReadCtx.ColorOf(v); break;
                    default: throw new FormatException("unknown override \"" + part.Trim() + "\"");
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
            public OverrideGraphicSettings Overrides;
        }

        internal ViewType mViewType;
        internal ElementId mLevelId;
        internal List<FilterEntry> mFilters = new List<FilterEntry>();
        internal bool mActiveInFile;

        internal View()
        {
            mCategory = BuiltInCategory.OST_Views;
        }

        public ViewType ViewType { get { return mViewType; } }

        /// <summary>The applied filters that still exist.</summary>
        private IEnumerable<FilterEntry> Entries
        {
            get { return mFilters.Where(f => mDoc.GetElement(new ElementId(f.Id)) is ParameterFilterElement); }
        }

        /// <summary>Changes the filter list inside the open transaction.</summary>
        private void ChangeFilters(List<FilterEntry> filters)
        {
            List<FilterEntry> old = mFilters;
            Modify(() => mFilters = old);
            mFilters = filters;
        }

        /// <summary>The filters applied to the view, in order.</summary>
        public ICollection<ElementId> GetFilters()
        {
            return Entries.Select(f => new ElementId(f.Id)).ToList();
        }

        public void RemoveFilter(ElementId filterElementId)
        {
            if (!Entries.Any(f => f.Id == filterElementId.IntegerValue))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The filter is not applied to the view.", "filterElementId");
            }
            ChangeFilters(mFilters.Where(f => f.Id != filterElementId.IntegerValue).ToList());
        }

        /// <summary>Sets the overrides of a filter (applying the filter when it is not yet).</summary>
        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            List<FilterEntry> filters = mFilters.Select(f => f.Id == filterElementId.IntegerValue ? new FilterEntry { Id = f.Id, Visible = f.Visible, Overrides = overrideGraphicSettings } : f).ToList();
            if (!filters.Any(f => f.Id == filterElementId.IntegerValue))
            {
                filters.Add(new FilterEntry { Id = filterElementId.IntegerValue, Overrides = overrideGraphicSettings });
            }
            ChangeFilters(filters);
        }

        internal override string FileKind { get { return "View"; } }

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
                mFilters.Add(new FilterEntry
                {
                    Id = c.Id(parts[0]).IntegerValue,
                    Visible = ReadCtx.Bool(parts[1]),
                    Overrides = OverrideGraphicSettings.FromFileText(parts.Length == 3 ? parts[2] : "", c)
                });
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
            foreach (FilterEntry f in Entries)
            {
                string overrides = f.Overrides.ToFileText(w);
                w.Add("Filter", w.IdText(new ElementId(f.Id)) + " | " + (f.Visible ? "true" : "false") + (overrides.Length > 0 ? " | " + overrides : ""));
            }
        }
    }

    /// <summary>A 3D view.</summary>
    public class View3D : View
    {
    }

    /// <summary>A plan view.</summary>
    public class ViewPlan : View
    {
    }

    /// <summary>A view filter: categories and an element filter on parameters.</summary>
    public class ParameterFilterElement : Element
    {
        internal HashSet<int> mCategories;
        internal ElementFilter mFilter;

        internal ParameterFilterElement()
        {
        }

        /// <summary>
        /// This stub accepts any name and any categories; Revit throws when the name is already
        /// used by another filter element or when a category cannot be used in a filter.
        /// </summary>
        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories)
        {
            ParameterFilterElement f = new ParameterFilterElement();
            f.mName = name;
            f.mCategories = new HashSet<int>(categories.Select(c => c.IntegerValue));
            document.AddElement(f);
            return f;
        }

        /// <summary>
        /// This stub accepts every element filter and always returns true; Revit first checks that
        /// the filter is acceptable for a parameter filter element and throws otherwise.
        /// </summary>
        public bool SetElementFilter(ElementFilter elementFilter)
        {
            ElementFilter old = mFilter;
            Modify(() => mFilter = old);
            mFilter = elementFilter;
            return true;
        }

        internal override string FileKind { get { return "ParameterFilter"; } }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            mCategories = new HashSet<int>(r.Req("Categories").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => (int)CategoryTable.Parse(s)));
            List<FilterRule> rules = r.All("Rule").Select(s => ReadRule(s, c.Doc)).ToList();
            mFilter = rules.Count == 0 ? null : new ElementParameterFilter(rules);
        }

        /// <summary>A rule "name | Equals | Text|Integer|YesNo | value [| CaseSensitive|CaseInsensitive]".</summary>
        private static FilterRule ReadRule(string text, Document doc)
        {
            string[] p = text.Split('|').Select(t => t.Trim()).ToArray();
            if (p.Length < 4 || p[1] != "Equals")
            {
                throw new FormatException("Rule must be \"<parameter> | Equals | <type> | <value> [| CaseSensitive]\"");
            }
            ParameterType type = UnitConv.ParseFileType(p[2]);
            BuiltInParameter bip;
            ElementId pid = ParamDef.TryParseBip(p[0], out bip) ? new ElementId(bip) : doc.GetParameterElementId(ParamDef.User(p[0], type, true, Guid.Empty));
            switch (ParamDef.StorageOf(type))
            {
                case StorageType.String: return new FilterRule(pid, p[3], p.Length < 5 || p[4] != "CaseInsensitive");
                case StorageType.Integer: return new FilterRule(pid, ReadCtx.Int(p[3]), true);
                default: throw new FormatException("a rule compares a text or an integer");
            }
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Add("Categories", string.Join(", ", mCategories.OrderBy(c => c).Select(CategoryTable.NameOf)));
            ElementParameterFilter epf = mFilter as ElementParameterFilter;
            foreach (FilterRule rule in epf == null ? new List<FilterRule>() : epf.mRules)
            {
                ParamDef def = mDoc.ParameterDefOf(rule.mParameter);
                if (def == null)
                {
                    continue;
                }
                string value = rule.mValue as string;
                w.Add("Rule", def.Key + " | Equals | " + (value != null ? "Text | " + value + " | " + (rule.mCaseSensitive ? "CaseSensitive" : "CaseInsensitive")
                    : (def.Type == ParameterType.YesNo ? "YesNo" : "Integer") + " | " + RecordWriter.F((int)rule.mValue)));
            }
        }
    }
}

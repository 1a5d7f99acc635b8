// Stand-in for Revit's API (RevitAPI.dll): Element, ElementType and locations, over the
// stand-in's in-memory document. Every change goes through the document, which refuses it
// outside a transaction and logs how to undo it.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    /// <summary>Base class of everything a document holds.</summary>
    public class Element
    {
        internal Document mDoc;
        internal int mId = -1;
        internal string mName = "";
        internal BuiltInCategory mCategory = BuiltInCategory.INVALID;
        /// <summary>Parameter values by key (built-in enum name or user name), internal units.</summary>
        internal Dictionary<string, object> mValues = new Dictionary<string, object>();
        /// <summary>Definitions known only to this element (Param lines without a family or
        /// binding definition).</summary>
        internal Dictionary<string, ParamDef> mOwnDefs = new Dictionary<string, ParamDef>();
        internal ElementId mAnalyticalId = ElementId.InvalidElementId;
        /// <summary>Physical elements that support this one (file key Supports).</summary>
        internal List<ElementId> mSupports = new List<ElementId>();

        internal Element()
        {
        }

        public Document Document { get { return mDoc; } }

        public ElementId Id { get { return new ElementId(mId); } }

        public virtual string Name { get { return mName; } }

        public Category Category
        {
            get { return CategoryValue == BuiltInCategory.INVALID ? null : new Category(CategoryValue); }
        }

        internal virtual BuiltInCategory CategoryValue { get { return mCategory; } }

        public virtual Location Location { get { return null; } }

        public virtual ElementId LevelId { get { return ElementId.InvalidElementId; } }

        public virtual ElementId GetTypeId()
        {
            return ElementId.InvalidElementId;
        }

        /// <summary>Every parameter the element has.</summary>
        public ParameterSet Parameters
        {
            get { return new ParameterSet(AllDefs().Select(d => new Parameter(this, d)).ToList()); }
        }

        /// <summary>The first parameter whose definition has this name.</summary>
        public Parameter LookupParameter(string name)
        {
            ParamDef def = AllDefs().FirstOrDefault(d => d.Name == name);
            return def == null ? null : new Parameter(this, def);
        }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            ParamDef def = FindDef(parameterId.ToString());
            return def == null ? null : new Parameter(this, def);
        }

        /// <summary>Definitions of all parameters, without duplicates: built-in ones, those of the
        /// family, those bound to the category, then the element's own.</summary>
        internal IEnumerable<ParamDef> AllDefs()
        {
            HashSet<string> seen = new HashSet<string>();
            bool isType = this is ElementType;
            IEnumerable<ParamDef> bound = mDoc.mBindings.mEntries.Where(en => en.Def.IsInstance != isType && en.Categories.Contains((int)CategoryValue)).Select(en => en.Def);
            return BuiltInDefs().Select(ParamDef.Get).Concat(FamilyDefs()).Concat(bound).Concat(mOwnDefs.Values).Where(d => seen.Add(d.Key));
        }

        internal virtual IEnumerable<BuiltInParameter> BuiltInDefs()
        {
            return Enumerable.Empty<BuiltInParameter>();
        }

        internal virtual IEnumerable<ParamDef> FamilyDefs()
        {
            return Enumerable.Empty<ParamDef>();
        }

        internal ParamDef FindDef(string key)
        {
            return AllDefs().FirstOrDefault(d => d.Key == key);
        }

        internal virtual object GetValue(string key)
        {
            object v;
            mValues.TryGetValue(key, out v);
            return v;
        }

        internal ElementId GetIdValue(string key)
        {
            return (GetValue(key) as ElementId) ?? ElementId.InvalidElementId;
        }

        internal double GetDoubleValue(string key, double fallback)
        {
            object v = GetValue(key);
            return v is double ? (double)v : fallback;
        }

        /// <summary>Stores a value inside the open transaction.</summary>
        internal void SetValue(string key, object value)
        {
            object old;
            bool had = mValues.TryGetValue(key, out old);
            Modify(() =>
            {
                if (had)
                {
                    mValues[key] = old;
                }
                else
                {
                    mValues.Remove(key);
                }
            });
            mValues[key] = value;
        }

        /// <summary>Checks that the document may be changed and logs the undo action and the
        /// change for updaters; the caller then makes the change.</summary>
        internal void Modify(Action undo)
        {
            if (mDoc != null)
            {
                mDoc.Modify(mId, undo);
            }
        }

        /// <summary>The element's geometry (stand-in solids built from its data).</summary>
        public GeometryElement get_Geometry(Options options)
        {
            IList<GeometryObject> objects = BuildGeometry();
            return objects == null ? null : new GeometryElement(objects);
        }

        internal virtual IList<GeometryObject> BuildGeometry()
        {
            return null;
        }

        /// <summary>The element's analytical model, or null when it has none.</summary>
        public AnalyticalModel GetAnalyticalModel()
        {
            return mDoc.GetElement(mAnalyticalId) as AnalyticalModel;
        }

        /// <summary>Makes the analytical model element of a structural element (after reading
        /// or copying it).</summary>
        internal virtual AnalyticalModel CreateAnalyticalModel()
        {
            return null;
        }

        public static ChangeType GetChangeTypeAny()
        {
            return new ChangeType(ChangeType.Kind.Any);
        }

        public static ChangeType GetChangeTypeElementAddition()
        {
            return new ChangeType(ChangeType.Kind.Addition);
        }

        public static ChangeType GetChangeTypeElementDeletion()
        {
            return new ChangeType(ChangeType.Kind.Deletion);
        }

        /// <summary>The Kind of the element in the stand-in file format (null: not written).</summary>
        internal virtual string FileKind { get { return null; } }

        /// <summary>Reads the element's keys (Param lines are read by the caller).</summary>
        internal virtual void Read(Record record, ReadCtx ctx)
        {
        }

        /// <summary>Writes the element's keys (Param lines are written by the caller).</summary>
        internal virtual void Write(RecordWriter writer)
        {
        }

        /// <summary>Parameter keys written as element keys rather than Param lines.</summary>
        internal virtual IEnumerable<string> MirroredKeys()
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>Reads the id of a key into a parameter value (InvalidElementId when absent).</summary>
        internal void ReadId(Record r, ReadCtx c, string key, string param)
        {
            string s = r.Get(key);
            mValues[param] = s == null ? ElementId.InvalidElementId : c.Id(s);
        }

        internal void ReadSupports(Record r, ReadCtx c)
        {
            string s = r.Get("Supports");
            mSupports = s == null ? new List<ElementId>() : s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c.Id).ToList();
        }

        internal void WriteSupports(RecordWriter w)
        {
            List<ElementId> valid = mSupports.Where(id => mDoc.GetElement(id) != null).ToList();
            if (valid.Count > 0)
            {
                // Not noted as references: copying an element does not copy its supports.
                w.Add("Supports", string.Join(", ", valid));
            }
        }

        /// <summary>Key by which a copied element is matched to an existing one of the destination
        /// (types, materials, levels...), or null when it is always copied.</summary>
        internal virtual string CopyMatchKey
        {
            get { return this is ElementType || this is Level || this is Material || this is PropertySetElement || this is Family || this is ParameterFilterElement ? FileKind + ":" + mName : null; }
        }
    }

    /// <summary>Base class of element types (floor types, wall types, family symbols).</summary>
    public class ElementType : Element
    {
        internal ElementType()
        {
        }

        public virtual string FamilyName { get { return ""; } }

        /// <summary>A copy of the type under a new name.</summary>
        public virtual ElementType Duplicate(string name)
        {
            ElementType copy = (ElementType)ElementCopier.CloneWithinDocument(this);
            copy.mName = name;
            mDoc.AddElement(copy);
            return copy;
        }

        internal override IEnumerable<BuiltInParameter> BuiltInDefs()
        {
            yield return BuiltInParameter.ALL_MODEL_TYPE_COMMENTS;
        }
    }

    /// <summary>Where an element is.</summary>
    public class Location
    {
    }

    /// <summary>A location along a curve (beams, walls).</summary>
    public class LocationCurve : Location
    {
        private readonly Curve mCurve;

        internal LocationCurve(Curve curve)
        {
            mCurve = curve;
        }

        public Curve Curve { get { return mCurve; } }
    }

    /// <summary>A location at a point (columns).</summary>
    public class LocationPoint : Location
    {
    }
}

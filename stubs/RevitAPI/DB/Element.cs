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
    public class Element : IDisposable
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
        internal bool mDeleted;

        internal Element()
        {
        }

        public Document Document
        {
            get { return mDoc; }
        }

        public ElementId Id
        {
            get { return new ElementId(mId); }
        }

        public bool IsValidObject
        {
            get { return !mDeleted && mDoc != null && mDoc.IsValidObject; }
        }

        /// <summary>The element's name; types, materials, levels, views and filters may be
        /// renamed (names of types are unique within their class).</summary>
        public virtual string Name
        {
            get { return mName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name cannot be empty.");
                }
                if (value == mName)
                {
                    return;
                }
                if (NameIsUniquePerClass && mDoc.mElements.Values.Any(e => e != this && e.GetType() == GetType() && e.Name == value && SameNameScope(e)))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + value + "\" is already in use.");
                }
                string old = mName;
                Modify(() => mName = old, "SYMBOL_NAME_PARAM", false);
                mName = value;
            }
        }

        internal virtual bool NameIsUniquePerClass
        {
            get { return false; }
        }

        internal virtual bool SameNameScope(Element other)
        {
            return true;
        }

        public Category Category
        {
            get
            {
                BuiltInCategory bic = CategoryValue;
                return (bic == BuiltInCategory.INVALID || mDoc == null) ? null : Category.GetCategory(mDoc, bic);
            }
        }

        internal virtual BuiltInCategory CategoryValue
        {
            get { return mCategory; }
        }

        public virtual Location Location
        {
            get { return null; }
        }

        public virtual ElementId LevelId
        {
            get { return ElementId.InvalidElementId; }
        }

        public virtual ElementId GetTypeId()
        {
            return ElementId.InvalidElementId;
        }

        public bool CanHaveTypeAssigned()
        {
            return !(this is ElementType) && GetTypeId().IsValid;
        }

        /// <summary>Changes the element's type (the type must suit the element).</summary>
        public virtual ElementId ChangeTypeId(ElementId typeId)
        {
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("This element cannot have a type assigned.");
        }

        public static ICollection<ElementId> ChangeTypeId(Document document, ICollection<ElementId> elementIds, ElementId typeId)
        {
            List<ElementId> result = new List<ElementId>();
            foreach (ElementId id in elementIds)
            {
                Element e = document.GetElement(id);
                if (e != null)
                {
                    result.Add(e.ChangeTypeId(typeId));
                }
            }
            return result;
        }

        #region Parameters
        /// <summary>Every parameter the element has.</summary>
        public ParameterSet Parameters
        {
            get { return new ParameterSet(AllDefs().Select(d => new Parameter(this, d)).ToList()); }
        }

        public IList<Parameter> GetOrderedParameters()
        {
            return AllDefs().Select(d => new Parameter(this, d)).ToList();
        }

        /// <summary>The first parameter whose definition has this name.</summary>
        public Parameter LookupParameter(string name)
        {
            ParamDef def = AllDefs().FirstOrDefault(d => d.Name == name);
            return def == null ? null : new Parameter(this, def);
        }

        public IList<Parameter> GetParameters(string name)
        {
            return AllDefs().Where(d => d.Name == name).Select(d => new Parameter(this, d)).ToList();
        }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            string key = ParamDef.KeyOf(parameterId);
            ParamDef def = AllDefs().FirstOrDefault(d => d.Key == key);
            return def == null ? null : new Parameter(this, def);
        }

        public Parameter get_Parameter(Guid guid)
        {
            ParamDef def = AllDefs().FirstOrDefault(d => d.Guid == guid && guid != Guid.Empty);
            return def == null ? null : new Parameter(this, def);
        }

        public Parameter get_Parameter(Definition definition)
        {
            if (definition == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("definition");
            }
            ParamDef def = AllDefs().FirstOrDefault(d => d.Key == definition.Def.Key);
            return def == null ? null : new Parameter(this, def);
        }

        /// <summary>Definitions of all parameters, without duplicates: built-in ones, those of the
        /// family, those bound to the category, then the element's own.</summary>
        internal IEnumerable<ParamDef> AllDefs()
        {
            HashSet<string> seen = new HashSet<string>();
            foreach (ParamDef d in BuiltInDefs().Concat(FamilyDefs()).Concat(BoundDefs()).Concat(mOwnDefs.Values))
            {
                if (seen.Add(d.Key))
                {
                    yield return d;
                }
            }
        }

        internal virtual IEnumerable<ParamDef> BuiltInDefs()
        {
            return Enumerable.Empty<ParamDef>();
        }

        internal virtual IEnumerable<ParamDef> FamilyDefs()
        {
            return Enumerable.Empty<ParamDef>();
        }

        internal IEnumerable<ParamDef> BoundDefs()
        {
            if (mDoc == null || CategoryValue == BuiltInCategory.INVALID)
            {
                return Enumerable.Empty<ParamDef>();
            }
            bool isType = this is ElementType;
            int cat = (int)CategoryValue;
            return mDoc.mBindings.mEntries.Where(en => en.Def.IsInstance != isType && en.Categories.Contains(cat)).Select(en => en.Def);
        }

        internal ParamDef FindDef(string key)
        {
            return AllDefs().FirstOrDefault(d => d.Key == key);
        }

        /// <summary>Values computed from the element's state rather than stored.</summary>
        internal virtual bool TryGetComputed(string key, out object value)
        {
            value = null;
            return false;
        }

        /// <summary>Sets a computed value; false when the key is not a computed one.</summary>
        internal virtual bool TrySetComputed(string key, object value)
        {
            return false;
        }

        /// <summary>Keys whose change moves or reshapes the element.</summary>
        internal virtual bool IsGeometryKey(string key)
        {
            return false;
        }

        internal object GetValue(string key)
        {
            object v;
            if (TryGetComputed(key, out v))
            {
                return v;
            }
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

        /// <summary>Stores a value inside the open transaction (logged for undo and updaters).</summary>
        internal void SetValue(string key, object value)
        {
            if (TrySetComputed(key, value))
            {
                return;
            }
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
            }, key, IsGeometryKey(key));
            mValues[key] = value;
        }
        #endregion

        /// <summary>Checks that the document may be changed, logs the undo action and notes the
        /// change for updaters; the caller then makes the change.</summary>
        internal void Modify(Action undo, string key, bool geometry)
        {
            if (mDoc == null)
            {
                return;
            }
            mDoc.CheckModifiable();
            mDoc.RecordUndo(undo);
            mDoc.NoteModified(mId, key, geometry);
        }

        #region Geometry and analytical model
        /// <summary>The element's geometry (stand-in solids built from its data).</summary>
        public GeometryElement get_Geometry(Options options)
        {
            if (options == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("options");
            }
            IList<GeometryObject> objects = BuildGeometry();
            return objects == null ? null : new GeometryElement(objects);
        }

        internal virtual IList<GeometryObject> BuildGeometry()
        {
            return null;
        }

        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            IList<GeometryObject> objects = BuildGeometry();
            if (objects == null || objects.Count == 0)
            {
                return null;
            }
            List<XYZ> points = new List<XYZ>();
            foreach (GeometryObject o in objects)
            {
                points.AddRange(o.BoundingPoints());
            }
            return points.Count == 0 ? null : BoundingBoxXYZ.Around(points);
        }

        internal ElementId mAnalyticalId = ElementId.InvalidElementId;

        /// <summary>The element's analytical model, or null when it has none.</summary>
        public AnalyticalModel GetAnalyticalModel()
        {
            return mDoc == null ? null : mDoc.GetElement(mAnalyticalId) as AnalyticalModel;
        }

        /// <summary>Makes the analytical model element of a structural element (after reading
        /// or copying it).</summary>
        internal virtual AnalyticalModel CreateAnalyticalModel()
        {
            return null;
        }

        /// <summary>Physical elements that support this one (file key Supports).</summary>
        internal List<ElementId> mSupports = new List<ElementId>();
        #endregion

        #region Change types (for updater triggers)
        public static ChangeType GetChangeTypeAny()
        {
            return ChangeType.Make(ChangeType.Kind.Any, null);
        }

        public static ChangeType GetChangeTypeElementAddition()
        {
            return ChangeType.Make(ChangeType.Kind.Addition, null);
        }

        public static ChangeType GetChangeTypeElementDeletion()
        {
            return ChangeType.Make(ChangeType.Kind.Deletion, null);
        }

        public static ChangeType GetChangeTypeGeometry()
        {
            return ChangeType.Make(ChangeType.Kind.Geometry, null);
        }

        public static ChangeType GetChangeTypeParameter(ElementId parameterId)
        {
            return ChangeType.Make(ChangeType.Kind.Parameter, parameterId);
        }

        public static ChangeType GetChangeTypeParameter(Parameter parameter)
        {
            return ChangeType.Make(ChangeType.Kind.Parameter, parameter.Id);
        }
        #endregion

        #region File and copy support
        /// <summary>The Kind of the element in the stand-in file format (null: not written).</summary>
        internal virtual string FileKind
        {
            get { return null; }
        }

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

        /// <summary>Checks, once a file is read, that the element's references are valid
        /// (throws FormatException).</summary>
        internal virtual void CheckReferences()
        {
        }

        internal void CheckRef<T>(ElementId id, string what, bool allowInvalid) where T : Element
        {
            if ((allowInvalid && !id.IsValid))
            {
                return;
            }
            if (!(mDoc.GetElement(id) is T))
            {
                throw new FormatException(what + " " + id + " is not a " + typeof(T).Name);
            }
        }

        internal void ReadSupports(Record r, ReadCtx c)
        {
            mSupports = new List<ElementId>();
            string s = r.Get("Supports");
            if (s != null)
            {
                foreach (string part in s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    mSupports.Add(c.Id(part));
                }
            }
        }

        internal void WriteSupports(RecordWriter w)
        {
            List<ElementId> valid = mSupports.Where(id => mDoc.GetElement(id) != null).ToList();
            if (valid.Count > 0)
            {
                // Not noted as references: copying an element does not copy its supports.
                w.Add("Supports", string.Join(", ", valid.Select(id => id.IntegerValue.ToString(System.Globalization.CultureInfo.InvariantCulture))));
            }
        }

        /// <summary>True when deleting the other element deletes this one.</summary>
        internal virtual bool DependsOn(Element other)
        {
            return false;
        }

        /// <summary>Key by which a copied element is matched to an existing one of the destination
        /// (types, materials, levels...), or null when it is always copied.</summary>
        internal virtual string CopyMatchKey
        {
            get { return null; }
        }
        #endregion

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return GetType().Name + " " + mId + " " + mName;
        }
    }

    /// <summary>Base class of element types (floor types, wall types, family symbols).</summary>
    public class ElementType : Element
    {
        internal ElementType()
        {
        }

        public virtual string FamilyName
        {
            get { return ""; }
        }

        internal override bool NameIsUniquePerClass
        {
            get { return true; }
        }

        public bool CanBeDeleted
        {
            get { return true; }
        }

        /// <summary>A copy of the type under a new (unique) name.</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name cannot be empty.");
            }
            if (mDoc.mElements.Values.Any(e => e.GetType() == GetType() && e.Name == name && SameNameScope(e)))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + name + "\" is already in use.");
            }
            ElementType copy = (ElementType)ElementCopier.CloneWithinDocument(this);
            copy.mName = name;
            mDoc.AddElement(copy);
            return copy;
        }

        internal override IEnumerable<ParamDef> BuiltInDefs()
        {
            yield return ParamDef.Get(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
            yield return ParamDef.Get(BuiltInParameter.ALL_MODEL_DESCRIPTION);
            yield return ParamDef.Get(BuiltInParameter.SYMBOL_NAME_PARAM);
            yield return ParamDef.Get(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
        }

        internal override bool TryGetComputed(string key, out object value)
        {
            if (key == "SYMBOL_NAME_PARAM")
            {
                value = Name;
                return true;
            }
            if (key == "SYMBOL_FAMILY_NAME_PARAM")
            {
                value = FamilyName;
                return true;
            }
            return base.TryGetComputed(key, out value);
        }
    }

    /// <summary>Where an element is.</summary>
    public class Location
    {
        internal Element mOwner;

        internal Location(Element owner)
        {
            mOwner = owner;
        }
    }

    /// <summary>A location along a curve (beams, walls).</summary>
    public class LocationCurve : Location
    {
        internal LocationCurve(Element owner) : base(owner)
        {
        }

        public Curve Curve
        {
            get { return ((ICurveLocated)mOwner).GetLocationCurve(); }
            set
            {
                if (value == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
                }
                ((ICurveLocated)mOwner).SetLocationCurve(value);
            }
        }
    }

    /// <summary>A location at a point (columns).</summary>
    public class LocationPoint : Location
    {
        internal LocationPoint(Element owner) : base(owner)
        {
        }

        public XYZ Point
        {
            get { return ((IPointLocated)mOwner).GetLocationPoint(); }
            set
            {
                if (value == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
                }
                ((IPointLocated)mOwner).SetLocationPoint(value);
            }
        }

        public double Rotation
        {
            get { return 0; }
        }
    }

    internal interface ICurveLocated
    {
        Curve GetLocationCurve();
        void SetLocationCurve(Curve curve);
    }

    internal interface IPointLocated
    {
        XYZ GetLocationPoint();
        void SetLocationPoint(XYZ point);
    }
}

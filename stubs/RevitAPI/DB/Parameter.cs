// Stand-in for Revit's API (RevitAPI.dll): parameters (values on elements), their definitions,
// parameter elements, categories and the document's category bindings of shared parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The stand-in's description of a parameter: built-in, family, shared or project.</summary>
    internal class ParamDef
    {
        public string Key;
        public string Name;
        public BuiltInParameter Bip = BuiltInParameter.INVALID;
        public ParameterType Type;
        public StorageType Storage;
        public Guid Guid = Guid.Empty;
        public bool ReadOnly;
        public bool IsInstance = true;
        public BuiltInParameterGroup Group = BuiltInParameterGroup.INVALID;
        private InternalDefinition mDefinition;

        public static string KeyOf(BuiltInParameter bip)
        {
            return bip.ToString();
        }

        public static StorageType StorageOf(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Text:
                case ParameterType.MultilineText:
                case ParameterType.URL:
                    return StorageType.String;
                case ParameterType.Integer:
                case ParameterType.YesNo:
                    return StorageType.Integer;
                case ParameterType.Invalid:
                case ParameterType.Material:
                case ParameterType.FamilyType:
                    return StorageType.ElementId;
                default:
                    return StorageType.Double;
            }
        }

        public static ParamDef User(string name, ParameterType type, bool isInstance, Guid guid)
        {
            ParamDef d = new ParamDef();
            d.Key = name;
            d.Name = name;
            d.Type = type;
            d.Storage = StorageOf(type);
            d.IsInstance = isInstance;
            d.Guid = guid;
            return d;
        }

        public ParamDef Clone()
        {
            ParamDef d = (ParamDef)MemberwiseClone();
            d.mDefinition = null;
            return d;
        }

        public InternalDefinition Definition
        {
            get
            {
                if (mDefinition == null)
                {
                    mDefinition = new InternalDefinition(this);
                }
                return mDefinition;
            }
        }

        private static readonly Dictionary<BuiltInParameter, ParamDef> sBuiltIns = new Dictionary<BuiltInParameter, ParamDef>();

        private static void Add(BuiltInParameter bip, string name, ParameterType type, StorageType storage, bool readOnly)
        {
            ParamDef d = new ParamDef();
            d.Key = KeyOf(bip);
            d.Name = name;
            d.Bip = bip;
            d.Type = type;
            d.Storage = storage;
            d.ReadOnly = readOnly;
            sBuiltIns[bip] = d;
        }

        static ParamDef()
        {
            Add(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, "Type Comments", ParameterType.Text, StorageType.String, false);
            Add(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, "Comments", ParameterType.Text, StorageType.String, false);
            Add(BuiltInParameter.ALL_MODEL_MARK, "Mark", ParameterType.Text, StorageType.String, false);
            Add(BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description", ParameterType.Text, StorageType.String, false);
            Add(BuiltInParameter.SYMBOL_NAME_PARAM, "Type Name", ParameterType.Text, StorageType.String, true);
            Add(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM, "Family Name", ParameterType.Text, StorageType.String, true);
            Add(BuiltInParameter.ELEM_TYPE_PARAM, "Type", ParameterType.Invalid, StorageType.ElementId, false);
            Add(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, "Family and Type", ParameterType.Invalid, StorageType.ElementId, false);
            Add(BuiltInParameter.ELEM_FAMILY_PARAM, "Family", ParameterType.Invalid, StorageType.ElementId, true);
            Add(BuiltInParameter.WALL_BASE_CONSTRAINT, "Base Constraint", ParameterType.Invalid, StorageType.ElementId, false);
            Add(BuiltInParameter.WALL_HEIGHT_TYPE, "Top Constraint", ParameterType.Invalid, StorageType.ElementId, false);
            Add(BuiltInParameter.WALL_USER_HEIGHT_PARAM, "Unconnected Height", ParameterType.Length, StorageType.Double, false);
            Add(BuiltInParameter.WALL_BASE_OFFSET, "Base Offset", ParameterType.Length, StorageType.Double, false);
            Add(BuiltInParameter.WALL_TOP_OFFSET, "Top Offset", ParameterType.Length, StorageType.Double, false);
            Add(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT, "Structural", ParameterType.YesNo, StorageType.Integer, false);
            Add(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, "Structural Material", ParameterType.Material, StorageType.ElementId, false);
            Add(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, "Base Level", ParameterType.Invalid, StorageType.ElementId, false);
            Add(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, "Top Level", ParameterType.Invalid, StorageType.ElementId, false);
            Add(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, "Reference Level", ParameterType.Invalid, StorageType.ElementId, true);
            Add(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, "Structural", ParameterType.YesNo, StorageType.Integer, false);
            Add(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, "Thickness", ParameterType.Length, StorageType.Double, true);
            Add(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, "Height Offset From Level", ParameterType.Length, StorageType.Double, false);
            Add(BuiltInParameter.LEVEL_PARAM, "Level", ParameterType.Invalid, StorageType.ElementId, false);
            Add(BuiltInParameter.LEVEL_ELEV, "Elevation", ParameterType.Length, StorageType.Double, false);
        }

        public static ParamDef Get(BuiltInParameter bip)
        {
            return sBuiltIns[bip];
        }

        /// <summary>A definition for a name met in a file: a built-in parameter when the name is a
        /// BuiltInParameter member, else a user parameter of the given type.</summary>
        public static ParamDef ForName(string name, ParameterType type)
        {
            BuiltInParameter bip;
            if (TryParseBip(name, out bip))
            {
                ParamDef known;
                if (sBuiltIns.TryGetValue(bip, out known))
                {
                    return known;
                }
                ParamDef d = new ParamDef();
                d.Key = KeyOf(bip);
                d.Name = name;
                d.Bip = bip;
                d.Type = type;
                d.Storage = StorageOf(type);
                return d;
            }
            return User(name, type, true, Guid.Empty);
        }

        public static bool TryParseBip(string name, out BuiltInParameter bip)
        {
            bip = BuiltInParameter.INVALID;
            return name.Length > 0 && char.IsUpper(name[0]) && name.ToUpperInvariant() == name && Enum.TryParse(name, false, out bip) && bip != BuiltInParameter.INVALID;
        }
    }

    /// <summary>A parameter of an element.</summary>
    public class Parameter
    {
        internal readonly Element mElem;
        internal readonly ParamDef mDef;

        internal Parameter(Element element, ParamDef def)
        {
            mElem = element;
            mDef = def;
        }

        public Definition Definition
        {
            get { return mDef.Definition; }
        }

        /// <summary>The built-in parameter's value, or the id of the parameter element.</summary>
        public ElementId Id
        {
            get
            {
                if (mDef.Bip != BuiltInParameter.INVALID)
                {
                    return new ElementId(mDef.Bip);
                }
                return mElem.mDoc.GetParameterElementId(mDef);
            }
        }

        public Element Element
        {
            get { return mElem; }
        }

        public StorageType StorageType
        {
            get { return mDef.Storage; }
        }

        public bool IsReadOnly
        {
            get { return mDef.ReadOnly; }
        }

        public bool UserModifiable
        {
            get { return !mDef.ReadOnly; }
        }

        public bool IsShared
        {
            get { return mDef.Guid != Guid.Empty; }
        }

        public Guid GUID
        {
            get
            {
                if (!IsShared)
                {
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is not a shared parameter.");
                }
                return mDef.Guid;
            }
        }

        public bool HasValue
        {
            get { return mElem.GetValue(mDef.Key) != null; }
        }

        private object Raw
        {
            get { return mElem.GetValue(mDef.Key); }
        }

        public double AsDouble()
        {
            object v = Raw;
            if (mDef.Storage == StorageType.Double)
            {
                return v is double ? (double)v : 0.0;
            }
            return 0.0;
        }

        public int AsInteger()
        {
            object v = Raw;
            if (mDef.Storage == StorageType.Integer)
            {
                return v is int ? (int)v : 0;
            }
            return 0;
        }

        public string AsString()
        {
            return mDef.Storage == StorageType.String ? Raw as string : null;
        }

        public ElementId AsElementId()
        {
            if (mDef.Storage == StorageType.ElementId)
            {
                return (Raw as ElementId) ?? ElementId.InvalidElementId;
            }
            return ElementId.InvalidElementId;
        }

        /// <summary>The value as the user sees it (document units for measurable values).</summary>
        public string AsValueString()
        {
            switch (mDef.Storage)
            {
                case StorageType.Double:
                    return UnitConv.Format(mElem.mDoc, mDef.Type, AsDouble());
                case StorageType.Integer:
                    if (mDef.Type == ParameterType.YesNo)
                    {
                        return AsInteger() != 0 ? "Yes" : "No";
                    }
                    return AsInteger().ToString(CultureInfo.CurrentCulture);
                case StorageType.String:
                    return AsString();
                case StorageType.ElementId:
                    {
                        Element e = mElem.mDoc.GetElement(AsElementId());
                        return e == null ? null : e.Name;
                    }
            }
            return null;
        }

        private bool CheckSet(StorageType storage)
        {
            if (!mElem.IsValidObject)
            {
                throw new Autodesk.Revit.Exceptions.InvalidObjectException("The referenced object is not valid, possibly because it has been deleted from the database, or its creation was undone.");
            }
            if (mDef.ReadOnly)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
            }
            mElem.mDoc.CheckModifiable();
            return mDef.Storage == storage;
        }

        public bool Set(double value)
        {
            if (!CheckSet(StorageType.Double) || double.IsNaN(value) || double.IsInfinity(value))
            {
                return false;
            }
            mElem.SetValue(mDef.Key, value);
            return true;
        }

        public bool Set(int value)
        {
            if (!CheckSet(StorageType.Integer))
            {
                return false;
            }
            if (mDef.Type == ParameterType.YesNo && value != 0 && value != 1)
            {
                return false;
            }
            mElem.SetValue(mDef.Key, value);
            return true;
        }

        public bool Set(string value)
        {
            if (!CheckSet(StorageType.String))
            {
                return false;
            }
            mElem.SetValue(mDef.Key, value ?? "");
            return true;
        }

        public bool Set(ElementId value)
        {
            if (!CheckSet(StorageType.ElementId) || value == null)
            {
                return false;
            }
            mElem.SetValue(mDef.Key, value);
            return true;
        }

        /// <summary>Sets a measurable value from text in the document's display units.</summary>
        public bool SetValueString(string text)
        {
            if (mDef.Storage != StorageType.Double && mDef.Storage != StorageType.Integer)
            {
                return false;
            }
            string t = (text ?? "").Trim();
            int cut = 0;
            while (cut < t.Length && ("0123456789.,-+eE".IndexOf(t[cut]) >= 0))
            {
                cut++;
            }
            double v;
            if (!double.TryParse(t.Substring(0, cut).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            {
                return false;
            }
            if (mDef.Storage == StorageType.Integer)
            {
                return Set((int)Math.Round(v));
            }
            return Set(UnitConv.FromDisplay(mElem.mDoc, mDef.Type, v));
        }
    }

    /// <summary>The name and data type of a parameter.</summary>
    public abstract class Definition
    {
        internal ParamDef Def;

        internal Definition(ParamDef def)
        {
            Def = def;
        }

        public string Name
        {
            get { return Def.Name; }
        }

        public ParameterType ParameterType
        {
            get { return Def.Type; }
        }

        public BuiltInParameterGroup ParameterGroup
        {
            get { return Def.Group; }
        }

        public UnitType UnitType
        {
            get { return UnitConv.UnitTypeOf(Def.Type); }
        }
    }

    /// <summary>The definition of a parameter in a document.</summary>
    public class InternalDefinition : Definition
    {
        internal InternalDefinition(ParamDef def) : base(def)
        {
        }

        public BuiltInParameter BuiltInParameter
        {
            get { return Def.Bip; }
        }

        public bool Visible
        {
            get { return true; }
        }
    }

    /// <summary>The definition of a shared parameter, read from a shared parameter file.</summary>
    public class ExternalDefinition : Definition
    {
        internal DefinitionGroup mGroup;
        internal string mDescription = "";
        internal bool mVisible = true;
        internal bool mUserModifiable = true;

        internal ExternalDefinition(ParamDef def, DefinitionGroup group) : base(def)
        {
            mGroup = group;
        }

        public Guid GUID
        {
            get { return Def.Guid; }
        }

        public DefinitionGroup OwnerGroup
        {
            get { return mGroup; }
        }

        public bool Visible
        {
            get { return mVisible; }
        }

        public string Description
        {
            get { return mDescription; }
        }

        public bool UserModifiable
        {
            get { return mUserModifiable; }
        }
    }

    /// <summary>The element standing for a (non built-in) parameter in a document.</summary>
    public class ParameterElement : Element
    {
        internal ParamDef mDef;

        internal ParameterElement(ParamDef def)
        {
            mDef = def;
            mName = def.Name;
        }

        public InternalDefinition GetDefinition()
        {
            return mDef.Definition;
        }
    }

    /// <summary>The element standing for a shared parameter in a document.</summary>
    public class SharedParameterElement : ParameterElement
    {
        internal SharedParameterElement(ParamDef def) : base(def)
        {
        }

        public Guid GuidValue
        {
            get { return mDef.Guid; }
        }

        public static SharedParameterElement Lookup(Document document, Guid guid)
        {
            return document.mElements.Values.OfType<SharedParameterElement>().FirstOrDefault(p => p.mDef.Guid == guid);
        }

        public static SharedParameterElement Create(Document document, ExternalDefinition definition)
        {
            SharedParameterElement existing = Lookup(document, definition.GUID);
            if (existing != null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A shared parameter with this GUID already exists in the document.");
            }
            return document.GetElement(document.GetParameterElementId(definition.Def)) as SharedParameterElement;
        }
    }

    /// <summary>A category of elements.</summary>
    public class Category
    {
        internal readonly BuiltInCategory mBic;
        private readonly string mName;
        private readonly CategoryType mType;

        internal Category(BuiltInCategory bic, string name, CategoryType type)
        {
            mBic = bic;
            mName = name;
            mType = type;
        }

        public ElementId Id
        {
            get { return new ElementId(mBic); }
        }

        public string Name
        {
            get { return mName; }
        }

        public CategoryType CategoryType
        {
            get { return mType; }
        }

        public bool AllowsBoundParameters
        {
            get { return mType == CategoryType.Model || mBic == BuiltInCategory.OST_Materials || mBic == BuiltInCategory.OST_Views; }
        }

        public Category Parent
        {
            get { return null; }
        }

        public bool IsTagCategory
        {
            get { return false; }
        }

        public static Category GetCategory(Document document, BuiltInCategory categoryId)
        {
            return CategoryTable.Get(categoryId);
        }

        public static Category GetCategory(Document document, ElementId categoryId)
        {
            return categoryId == null ? null : CategoryTable.Get((BuiltInCategory)categoryId.IntegerValue);
        }

        public override bool Equals(object obj)
        {
            Category c = obj as Category;
            return c != null && c.mBic == mBic;
        }

        public override int GetHashCode()
        {
            return (int)mBic;
        }
    }

    /// <summary>Names and kinds of the built-in categories.</summary>
    internal static class CategoryTable
    {
        private static readonly Dictionary<int, Category> sTable = new Dictionary<int, Category>();

        private static void Add(BuiltInCategory bic, string name, CategoryType type)
        {
            sTable[(int)bic] = new Category(bic, name, type);
        }

        static CategoryTable()
        {
            Add(BuiltInCategory.OST_Walls, "Walls", CategoryType.Model);
            Add(BuiltInCategory.OST_Windows, "Windows", CategoryType.Model);
            Add(BuiltInCategory.OST_Doors, "Doors", CategoryType.Model);
            Add(BuiltInCategory.OST_Floors, "Floors", CategoryType.Model);
            Add(BuiltInCategory.OST_Roofs, "Roofs", CategoryType.Model);
            Add(BuiltInCategory.OST_Ceilings, "Ceilings", CategoryType.Model);
            Add(BuiltInCategory.OST_Columns, "Columns", CategoryType.Model);
            Add(BuiltInCategory.OST_GenericModel, "Generic Models", CategoryType.Model);
            Add(BuiltInCategory.OST_Rooms, "Rooms", CategoryType.Model);
            Add(BuiltInCategory.OST_Levels, "Levels", CategoryType.Annotation);
            Add(BuiltInCategory.OST_Views, "Views", CategoryType.Internal);
            Add(BuiltInCategory.OST_Materials, "Materials", CategoryType.Internal);
            Add(BuiltInCategory.OST_StructuralFoundation, "Structural Foundations", CategoryType.Model);
            Add(BuiltInCategory.OST_StructuralFraming, "Structural Framing", CategoryType.Model);
            Add(BuiltInCategory.OST_StructuralColumns, "Structural Columns", CategoryType.Model);
            Add(BuiltInCategory.OST_Loads, "Structural Loads", CategoryType.Model);
            Add(BuiltInCategory.OST_PointLoads, "Point Loads", CategoryType.Model);
            Add(BuiltInCategory.OST_LineLoads, "Line Loads", CategoryType.Model);
            Add(BuiltInCategory.OST_AreaLoads, "Area Loads", CategoryType.Model);
            Add(BuiltInCategory.OST_BeamAnalytical, "Analytical Beams", CategoryType.AnalyticalModel);
            Add(BuiltInCategory.OST_BraceAnalytical, "Analytical Braces", CategoryType.AnalyticalModel);
            Add(BuiltInCategory.OST_ColumnAnalytical, "Analytical Columns", CategoryType.AnalyticalModel);
            Add(BuiltInCategory.OST_FloorAnalytical, "Analytical Floors", CategoryType.AnalyticalModel);
            Add(BuiltInCategory.OST_WallAnalytical, "Analytical Walls", CategoryType.AnalyticalModel);
        }

        public static Category Get(BuiltInCategory bic)
        {
            Category c;
            return sTable.TryGetValue((int)bic, out c) ? c : null;
        }

        public static IEnumerable<Category> All
        {
            get { return sTable.Values; }
        }

        /// <summary>The file name of a category (OST_AreaLoads rather than its alias).</summary>
        public static string NameOf(BuiltInCategory bic)
        {
            Category c = Get(bic);
            return c != null ? c.mBic.ToString() == "OST_AreaLoad" ? "OST_AreaLoads" : c.mBic.ToString() : bic.ToString();
        }

        public static BuiltInCategory Parse(string name)
        {
            BuiltInCategory bic;
            if (!Enum.TryParse(name.Trim(), false, out bic) || Get(bic) == null)
            {
                throw new FormatException("unknown category \"" + name + "\"");
            }
            return bic;
        }
    }

    /// <summary>All the categories of a document.</summary>
    public class Categories : IEnumerable
    {
        internal Categories()
        {
        }

        public Category get_Item(BuiltInCategory categoryId)
        {
            Category c = CategoryTable.Get(categoryId);
            if (c == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The category is not in the document.");
            }
            return c;
        }

        public Category get_Item(string name)
        {
            return CategoryTable.All.FirstOrDefault(c => c.Name == name);
        }

        public bool Contains(string name)
        {
            return get_Item(name) != null;
        }

        public int Size
        {
            get { return CategoryTable.All.Count(); }
        }

        public bool IsEmpty
        {
            get { return false; }
        }

        public IEnumerator GetEnumerator()
        {
            return CategoryTable.All.GetEnumerator();
        }
    }

    /// <summary>Document settings (categories).</summary>
    public class Settings
    {
        private readonly Categories mCategories = new Categories();

        internal Settings()
        {
        }

        public Categories Categories
        {
            get { return mCategories; }
        }
    }

    /// <summary>Base of the bindings of parameters to categories.</summary>
    public abstract class Binding
    {
    }

    /// <summary>A binding of a parameter to the elements of categories.</summary>
    public abstract class ElementBinding : Binding
    {
        private CategorySet mCategories;

        internal ElementBinding(CategorySet categories)
        {
            mCategories = categories ?? new CategorySet();
        }

        public CategorySet Categories
        {
            get { return mCategories; }
            set { mCategories = value ?? new CategorySet(); }
        }
    }

    /// <summary>Binds a parameter to the instances of categories.</summary>
    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(null)
        {
        }

        public InstanceBinding(CategorySet categories) : base(categories)
        {
        }
    }

    /// <summary>Binds a parameter to the types of categories.</summary>
    public class TypeBinding : ElementBinding
    {
        public TypeBinding() : base(null)
        {
        }

        public TypeBinding(CategorySet categories) : base(categories)
        {
        }
    }

    internal class BindingEntry
    {
        public ParamDef Def;
        public HashSet<int> Categories;

        public Binding MakeBinding()
        {
            CategorySet set = new CategorySet();
            foreach (int c in Categories)
            {
                Category cat = CategoryTable.Get((BuiltInCategory)c);
                if (cat != null)
                {
                    set.Insert(cat);
                }
            }
            return Def.IsInstance ? (Binding)new InstanceBinding(set) : new TypeBinding(set);
        }
    }

    /// <summary>Map from definitions to bindings.</summary>
    public abstract class DefinitionBindingMap : IEnumerable
    {
        internal readonly List<BindingEntry> mEntries = new List<BindingEntry>();

        public int Size
        {
            get { return mEntries.Count; }
        }

        public bool IsEmpty
        {
            get { return mEntries.Count == 0; }
        }

        public bool Contains(Definition key)
        {
            return key != null && Find(key) != null;
        }

        public Binding get_Item(Definition key)
        {
            BindingEntry e = key == null ? null : Find(key);
            return e == null ? null : e.MakeBinding();
        }

        internal BindingEntry Find(Definition key)
        {
            return mEntries.FirstOrDefault(e => (key.Def.Guid != Guid.Empty && e.Def.Guid == key.Def.Guid) || e.Def.Key == key.Def.Key);
        }

        public IEnumerator GetEnumerator()
        {
            return mEntries.Select(e => e.MakeBinding()).ToList().GetEnumerator();
        }

        public DefinitionBindingMapIterator ForwardIterator()
        {
            return new DefinitionBindingMapIterator(mEntries.ToList());
        }
    }

    /// <summary>Iterator over a binding map: Key is the definition, Current the binding.</summary>
    public class DefinitionBindingMapIterator : IEnumerator
    {
        private readonly List<BindingEntry> mEntries;
        private int mIndex = -1;

        internal DefinitionBindingMapIterator(List<BindingEntry> entries)
        {
            mEntries = entries;
        }

        public Definition Key
        {
            get { return mEntries[mIndex].Def.Definition; }
        }

        public object Current
        {
            get { return mEntries[mIndex].MakeBinding(); }
        }

        public bool MoveNext()
        {
            mIndex++;
            return mIndex < mEntries.Count;
        }

        public void Reset()
        {
            mIndex = -1;
        }
    }

    /// <summary>The document's bindings of shared and project parameters to categories.</summary>
    public class BindingMap : DefinitionBindingMap
    {
        private readonly Document mDoc;

        internal BindingMap(Document doc)
        {
            mDoc = doc;
        }

        public bool Insert(Definition key, Binding item)
        {
            return Insert(key, item, BuiltInParameterGroup.INVALID);
        }

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            BindingEntry entry = MakeEntry(key, item, parameterGroup);
            mDoc.CheckModifiable();
            if (Find(key) != null)
            {
                return false;
            }
            mEntries.Add(entry);
            mDoc.RecordUndo(() => mEntries.Remove(entry));
            mDoc.GetParameterElementId(entry.Def);
            return true;
        }

        public bool ReInsert(Definition key, Binding item)
        {
            BindingEntry old = key == null ? null : Find(key);
            return ReInsert(key, item, old != null ? old.Def.Group : BuiltInParameterGroup.INVALID);
        }

        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            BindingEntry entry = MakeEntry(key, item, parameterGroup);
            mDoc.CheckModifiable();
            BindingEntry old = Find(key);
            if (old == null)
            {
                mEntries.Add(entry);
                mDoc.RecordUndo(() => mEntries.Remove(entry));
            }
            else
            {
                int index = mEntries.IndexOf(old);
                if (old.Def.Guid != Guid.Empty && entry.Def.Guid == Guid.Empty)
                {
                    entry.Def.Guid = old.Def.Guid;
                }
                mEntries[index] = entry;
                mDoc.RecordUndo(() => mEntries[index] = old);
            }
            mDoc.GetParameterElementId(entry.Def);
            return true;
        }

        public bool Remove(Definition key)
        {
            BindingEntry old = key == null ? null : Find(key);
            if (old == null)
            {
                return false;
            }
            mDoc.CheckModifiable();
            int index = mEntries.IndexOf(old);
            mEntries.RemoveAt(index);
            mDoc.RecordUndo(() => mEntries.Insert(index, old));
            return true;
        }

        private static BindingEntry MakeEntry(Definition key, Binding item, BuiltInParameterGroup group)
        {
            if (key == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("key");
            }
            ElementBinding eb = item as ElementBinding;
            if (eb == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The binding must be an InstanceBinding or a TypeBinding.");
            }
            if (key.Def.Bip != BuiltInParameter.INVALID)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A built-in parameter cannot be bound.");
            }
            if (eb.Categories.IsEmpty)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The binding has no category.");
            }
            foreach (Category c in eb.Categories.Items)
            {
                if (!c.AllowsBoundParameters)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The category " + c.Name + " does not allow bound parameters.");
                }
            }
            BindingEntry entry = new BindingEntry();
            entry.Def = key.Def.Clone();
            entry.Def.IsInstance = item is InstanceBinding;
            entry.Def.Group = group;
            entry.Def.ReadOnly = false;
            entry.Categories = new HashSet<int>(eb.Categories.Items.Select(c => (int)c.mBic));
            return entry;
        }
    }
}

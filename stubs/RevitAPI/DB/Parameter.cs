// Stand-in for Revit's API (RevitAPI.dll): parameters (values on elements), their definitions,
// parameter elements, categories and the document's category bindings of shared parameters.
using System;
using System.Collections;
using System.Collections.Generic;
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
        public bool IsInstance = true;
        public BuiltInParameterGroup Group = BuiltInParameterGroup.INVALID;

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
            return new ParamDef { Key = name, Name = name, Type = type, Storage = StorageOf(type), IsInstance = isInstance, Guid = guid };
        }

        public ParamDef Clone()
        {
            return (ParamDef)MemberwiseClone();
        }

        private static readonly Dictionary<BuiltInParameter, ParamDef> sBuiltIns = new Dictionary<BuiltInParameter, ParamDef>();

        private static void Add(BuiltInParameter bip, string name, ParameterType type)
        {
            ParamDef d = User(name, type, true, Guid.Empty);
            d.Key = bip.ToString();
            d.Bip = bip;
            sBuiltIns[bip] = d;
        }

        static ParamDef()
        {
            Add(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, "Type Comments", ParameterType.Text);
            Add(BuiltInParameter.WALL_BASE_CONSTRAINT, "Base Constraint", ParameterType.Invalid);
            Add(BuiltInParameter.WALL_HEIGHT_TYPE, "Top Constraint", ParameterType.Invalid);
            Add(BuiltInParameter.WALL_USER_HEIGHT_PARAM, "Unconnected Height", ParameterType.Length);
            Add(BuiltInParameter.WALL_BASE_OFFSET, "Base Offset", ParameterType.Length);
            Add(BuiltInParameter.WALL_TOP_OFFSET, "Top Offset", ParameterType.Length);
            Add(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT, "Structural", ParameterType.YesNo);
            Add(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, "Structural Material", ParameterType.Material);
            Add(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, "Base Level", ParameterType.Invalid);
            Add(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, "Top Level", ParameterType.Invalid);
            Add(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, "Reference Level", ParameterType.Invalid);
            Add(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, "Structural", ParameterType.YesNo);
            Add(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, "Height Offset From Level", ParameterType.Length);
            Add(BuiltInParameter.LEVEL_PARAM, "Level", ParameterType.Invalid);
            Add(BuiltInParameter.LEVEL_ELEV, "Elevation", ParameterType.Length);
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
            if (!TryParseBip(name, out bip))
            {
                return User(name, type, true, Guid.Empty);
            }
            ParamDef d;
            if (!sBuiltIns.TryGetValue(bip, out d))
            {
                d = User(name, type, true, Guid.Empty);
                d.Bip = bip;
            }
            return d;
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

        public Definition Definition { get { return new InternalDefinition(mDef); } }

        /// <summary>The built-in parameter's value, or the id of the parameter element.</summary>
        public ElementId Id
        {
            get { return mDef.Bip != BuiltInParameter.INVALID ? new ElementId(mDef.Bip) : mElem.mDoc.GetParameterElementId(mDef); }
        }

        public StorageType StorageType { get { return mDef.Storage; } }

        private object Raw(StorageType storage)
        {
            return mDef.Storage == storage ? mElem.GetValue(mDef.Key) : null;
        }

        public double AsDouble()
        {
            object v = Raw(StorageType.Double);
            return v is double ? (double)v : 0.0;
        }

        public int AsInteger()
        {
            object v = Raw(StorageType.Integer);
            return v is int ? (int)v : 0;
        }

        public string AsString()
        {
            return Raw(StorageType.String) as string;
        }

        public ElementId AsElementId()
        {
            return (Raw(StorageType.ElementId) as ElementId) ?? ElementId.InvalidElementId;
        }

        /// <summary>Stores the value when the parameter has that storage type (else false).</summary>
        private bool Set(StorageType storage, object value)
        {
            mElem.mDoc.CheckModifiable();
            if (mDef.Storage != storage)
            {
                return false;
            }
            mElem.SetValue(mDef.Key, value);
            return true;
        }

        /// <summary>
        /// Only the double and int setters exist in this stub; Revit's Parameter also has
        /// Set(string) and Set(ElementId) overloads.
        /// </summary>
        public bool Set(double value)
        {
            return Set(StorageType.Double, value);
        }

        public bool Set(int value)
        {
            return Set(StorageType.Integer, value);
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

        /// <summary>
        /// Definition carries only a name in this stub; Revit's Definition also exposes the
        /// parameter's data type and parameter group.
        /// </summary>
        public string Name { get { return Def.Name; } }
    }

    /// <summary>The definition of a parameter in a document.</summary>
    public class InternalDefinition : Definition
    {
        internal InternalDefinition(ParamDef def) : base(def)
        {
        }
    }

    /// <summary>The definition of a shared parameter, read from a shared parameter file.</summary>
    public class ExternalDefinition : Definition
    {
        /// <summary>
        /// Revit's ExternalDefinition also exposes GUID, Description, Visible and OwnerGroup; this
        /// stub exposes none of them.
        /// </summary>
        internal ExternalDefinition(ParamDef def) : base(def)
        {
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
    }

    /// <summary>A category of elements.</summary>
    public class Category
    {
        internal readonly BuiltInCategory mBic;

        internal Category(BuiltInCategory bic)
        {
            mBic = bic;
        }

        /// <summary>
        /// Category here gives only an Id; Revit's Category also gives Name, Parent, SubCategories
        /// and more.
        /// </summary>
        public ElementId Id { get { return new ElementId(mBic); } }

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

    /// <summary>File names of the built-in categories.</summary>
    internal static class CategoryTable
    {
        /// <summary>The file name of a category (OST_AreaLoads rather than its alias).</summary>
        public static string NameOf(int bic)
        {
            return bic == (int)BuiltInCategory.OST_AreaLoads ? "OST_AreaLoads" : ((BuiltInCategory)bic).ToString();
        }

        public static BuiltInCategory Parse(string name)
        {
            return ReadCtx.EnumOf<BuiltInCategory>(name);
        }
    }

    /// <summary>All the categories of a document.</summary>
    public class Categories
    {
        internal Categories()
        {
        }

        public Category get_Item(BuiltInCategory categoryId)
        {
            return new Category(categoryId);
        }
    }

    /// <summary>Document settings (categories).</summary>
    public class Settings
    {
        private readonly Categories mCategories = new Categories();

        internal Settings()
        {
        }

        public Categories Categories { get { return mCategories; } }
    }

    /// <summary>Base of the bindings of parameters to categories.</summary>
    public abstract class Binding
    {
    }

    /// <summary>A binding of a parameter to the elements of categories.</summary>
    public abstract class ElementBinding : Binding
    {
        private readonly CategorySet mCategories;

        internal ElementBinding(CategorySet categories)
        {
            mCategories = categories;
        }

        public CategorySet Categories { get { return mCategories; } }
    }

    /// <summary>Binds a parameter to the instances of categories.</summary>
    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories)
        {
        }
    }

    /// <summary>Binds a parameter to the types of categories.</summary>
    public class TypeBinding : ElementBinding
    {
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
                set.Insert(new Category((BuiltInCategory)c));
            }
            return Def.IsInstance ? (Binding)new InstanceBinding(set) : new TypeBinding(set);
        }
    }

    /// <summary>Map from definitions to bindings.</summary>
    public abstract class DefinitionBindingMap : IEnumerable
    {
        internal readonly List<BindingEntry> mEntries = new List<BindingEntry>();

        public bool Contains(Definition key)
        {
            return Find(key) != null;
        }

        public Binding get_Item(Definition key)
        {
            BindingEntry e = Find(key);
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
    }

    /// <summary>The document's bindings of shared and project parameters to categories.</summary>
    public class BindingMap : DefinitionBindingMap
    {
        private readonly Document mDoc;

        internal BindingMap(Document doc)
        {
            mDoc = doc;
        }

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            mDoc.CheckModifiable();
            if (Find(key) != null)
            {
                return false;
            }
            return ReInsert(key, item, parameterGroup);
        }

        /// <summary>
        /// Unlike Insert, this stub's ReInsert does not call CheckModifiable, so it succeeds
        /// outside a transaction, whereas Revit throws when the document is modified outside one.
        /// </summary>
        public bool ReInsert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            BindingEntry entry = new BindingEntry();
            entry.Def = key.Def.Clone();
            entry.Def.IsInstance = item is InstanceBinding;
            entry.Def.Group = parameterGroup;
            entry.Categories = new HashSet<int>(((ElementBinding)item).Categories.Items.Select(c => (int)c.mBic));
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
    }
}

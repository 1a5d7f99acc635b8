// Stand-in for Revit's API (RevitAPI.dll): levels, materials, structural assets, fill patterns,
// floor and wall types with their compound structures, floors and walls; each reads and writes
// its record of the stand-in file format (DocumentFile.cs) and builds its stand-in geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    /// <summary>Geometry helpers of the stand-in elements.</summary>
    internal static class GeoUtil
    {
        /// <summary>A closed loop of lines through the points (repeated points dropped).</summary>
        public static CurveLoop Loop(IList<XYZ> points)
        {
            List<XYZ> pts = new List<XYZ>();
            foreach (XYZ p in points)
            {
                if (pts.Count == 0 || pts[pts.Count - 1].DistanceTo(p) > 1e-6)
                {
                    pts.Add(p);
                }
            }
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-6)
            {
                pts.RemoveAt(pts.Count - 1);
            }
            CurveLoop loop = new CurveLoop();
            for (int i = 0; i < pts.Count; i++)
            {
                loop.Append(Line.CreateBound(pts[i], pts[(i + 1) % pts.Count]));
            }
            return loop;
        }

        public static IList<GeometryObject> Extrude(IEnumerable<IList<XYZ>> loops, XYZ dir, double dist)
        {
            List<CurveLoop> profile = loops.Where(l => l.Count >= 3).Select(Loop).ToList();
            if (profile.Count == 0 || dist <= 0)
            {
                return new List<GeometryObject>();
            }
            return new List<GeometryObject> { GeometryCreationUtilities.CreateExtrusionGeometry(profile, dir, dist) };
        }

        /// <summary>The rectangle origin + u*[u0,u1] + v*[v0,v1].</summary>
        public static List<XYZ> Rect(XYZ origin, XYZ u, XYZ v, double u0, double u1, double v0, double v1)
        {
            return new List<XYZ>
            {
                origin + u * u0 + v * v0,
                origin + u * u1 + v * v0,
                origin + u * u1 + v * v1,
                origin + u * u0 + v * v1
            };
        }

        public static List<XYZ> AtZ(IEnumerable<XYZ> points, double z)
        {
            return points.Select(p => new XYZ(p.X, p.Y, z)).ToList();
        }

        public static List<List<XYZ>> ReadLoops(Record r, ReadCtx c, string key)
        {
            return r.All(key).Select(s => c.Pts(s)).ToList();
        }
    }

    /// <summary>A level.</summary>
    public class Level : Element
    {
        internal Level()
        {
            mCategory = BuiltInCategory.OST_Levels;
        }

        public double Elevation
        {
            get { return GetDoubleValue("LEVEL_ELEV", 0); }
            set { SetValue("LEVEL_ELEV", value); }
        }

        public double ProjectElevation
        {
            get { return Elevation; }
        }

        public static Level Create(Document document, double elevation)
        {
            Level l = new Level();
            int n = document.mElements.Values.OfType<Level>().Count() + 1;
            l.mName = "Level " + n;
            l.mValues["LEVEL_ELEV"] = elevation;
            document.AddElement(l);
            return l;
        }

        internal override bool NameIsUniquePerClass
        {
            get { return true; }
        }

        internal override IEnumerable<ParamDef> BuiltInDefs()
        {
            yield return ParamDef.Get(BuiltInParameter.LEVEL_ELEV);
        }

        internal override bool IsGeometryKey(string key)
        {
            return key == "LEVEL_ELEV";
        }

        internal override string FileKind
        {
            get { return "Level"; }
        }

        internal override string CopyMatchKey
        {
            get { return "Level:" + mName; }
        }

        internal override IEnumerable<string> MirroredKeys()
        {
            yield return "LEVEL_ELEV";
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            mValues["LEVEL_ELEV"] = c.Len(r.Req("Elevation"));
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Len("Elevation", Elevation);
        }
    }

    /// <summary>Kind of a structural asset.</summary>
    public enum StructuralAssetClass
    {
        Undefined = 0,
        Basic = 1,
        Generic = 2,
        Metal = 3,
        Concrete = 4,
        Wood = 5,
        Liquid = 6,
        Gas = 7,
        Plastic = 8
    }

    /// <summary>Structural properties of a material (here: its density).</summary>
    public class StructuralAsset
    {
        public StructuralAsset(string name, StructuralAssetClass structuralAssetClass)
        {
            Name = name;
            StructuralAssetClass = structuralAssetClass;
        }

        public string Name { get; set; }

        /// <summary>Density in internal units (kg/ft³).</summary>
        public double Density { get; set; }

        public StructuralAssetClass StructuralAssetClass { get; private set; }

        internal StructuralAsset Copy()
        {
            StructuralAsset a = new StructuralAsset(Name, StructuralAssetClass);
            a.Density = Density;
            return a;
        }
    }

    /// <summary>An element holding a structural asset.</summary>
    public class PropertySetElement : Element
    {
        internal StructuralAsset mAsset = new StructuralAsset("", StructuralAssetClass.Generic);

        internal PropertySetElement()
        {
        }

        public static PropertySetElement Create(Document document, StructuralAsset structuralAsset)
        {
            PropertySetElement p = new PropertySetElement();
            p.mAsset = structuralAsset.Copy();
            p.mName = structuralAsset.Name;
            document.AddElement(p);
            return p;
        }

        public StructuralAsset GetStructuralAsset()
        {
            return mAsset.Copy();
        }

        public void SetStructuralAsset(StructuralAsset structuralAsset)
        {
            StructuralAsset old = mAsset;
            Modify(() => mAsset = old, null, false);
            mAsset = structuralAsset.Copy();
        }

        internal override bool NameIsUniquePerClass
        {
            get { return true; }
        }

        internal override string FileKind
        {
            get { return "PropertySet"; }
        }

        internal override string CopyMatchKey
        {
            get { return "PropertySet:" + mName; }
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            mAsset = new StructuralAsset(mName, StructuralAssetClass.Generic);
            mAsset.Density = UnitConv.FromFile(ParameterType.MassDensity, ReadCtx.Num(r.Req("Density")));
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Add("Density", RecordWriter.F(UnitConv.ToFile(ParameterType.MassDensity, mAsset.Density)));
        }
    }

    /// <summary>A material.</summary>
    public class Material : Element
    {
        internal ElementId mAssetId = ElementId.InvalidElementId;
        internal Color mColor = new Color(128, 128, 128);
        internal int mTransparency;

        internal Material()
        {
            mCategory = BuiltInCategory.OST_Materials;
        }

        public static ElementId Create(Document document, string name)
        {
            if (document.mElements.Values.OfType<Material>().Any(x => x.mName == name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The material name \"" + name + "\" is already in use.");
            }
            Material m = new Material();
            m.mName = name;
            document.AddElement(m);
            return m.Id;
        }

        public Material Duplicate(string name)
        {
            if (mDoc.mElements.Values.OfType<Material>().Any(x => x.mName == name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The material name \"" + name + "\" is already in use.");
            }
            Material m = (Material)ElementCopier.CloneWithinDocument(this);
            m.mName = name;
            mDoc.AddElement(m);
            return m;
        }

        public ElementId StructuralAssetId
        {
            get { return mAssetId; }
            set
            {
                ElementId old = mAssetId;
                Modify(() => mAssetId = old, null, false);
                mAssetId = value ?? ElementId.InvalidElementId;
            }
        }

        public Color Color
        {
            get { return mColor.Copy(); }
            set
            {
                Color old = mColor;
                Modify(() => mColor = old, null, false);
                mColor = value.Copy();
            }
        }

        public int Transparency
        {
            get { return mTransparency; }
            set
            {
                int old = mTransparency;
                Modify(() => mTransparency = old, null, false);
                mTransparency = value;
            }
        }

        internal override bool NameIsUniquePerClass
        {
            get { return true; }
        }

        internal override string FileKind
        {
            get { return "Material"; }
        }

        internal override string CopyMatchKey
        {
            get { return "Material:" + mName; }
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            string asset = r.Get("StructuralAsset");
            mAssetId = asset == null ? ElementId.InvalidElementId : c.Id(asset);
            string color = r.Get("Color");
            if (color != null)
            {
                mColor = ReadCtx.ColorOf(color);
            }
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            if (mAssetId.IsValid && mDoc.GetElement(mAssetId) != null)
            {
                w.Id("StructuralAsset", mAssetId);
            }
            if (mColor.IsValid)
            {
                w.Add("Color", RecordWriter.ColorText(mColor));
            }
        }
    }

    /// <summary>A fill pattern.</summary>
    public class FillPattern
    {
        internal FillPattern(string name, FillPatternTarget target, bool solid)
        {
            Name = name;
            Target = target;
            IsSolidFill = solid;
        }

        public string Name { get; private set; }
        public FillPatternTarget Target { get; private set; }
        public bool IsSolidFill { get; private set; }
    }

    /// <summary>The element of a fill pattern.</summary>
    public class FillPatternElement : Element
    {
        internal FillPatternTarget mTarget = FillPatternTarget.Drafting;
        internal bool mSolid;

        internal FillPatternElement()
        {
        }

        public FillPattern GetFillPattern()
        {
            return new FillPattern(mName, mTarget, mSolid);
        }

        public static FillPatternElement GetFillPatternElementByName(Document doc, FillPatternTarget target, string name)
        {
            return doc.mElements.Values.OfType<FillPatternElement>().FirstOrDefault(f => f.mTarget == target && f.mName == name);
        }

        internal override string FileKind
        {
            get { return "FillPattern"; }
        }

        internal override string CopyMatchKey
        {
            get { return "FillPattern:" + mTarget + ":" + mName; }
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            string target = r.Get("Target");
            mTarget = target == null ? FillPatternTarget.Drafting : ReadCtx.EnumOf<FillPatternTarget>(target);
            string solid = r.Get("Solid");
            mSolid = solid != null && ReadCtx.Bool(solid);
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Add("Target", mTarget.ToString());
            w.Bool("Solid", mSolid);
        }
    }

    /// <summary>A layer of a compound structure.</summary>
    public class CompoundStructureLayer
    {
        public CompoundStructureLayer()
        {
            MaterialId = ElementId.InvalidElementId;
        }

        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId ?? ElementId.InvalidElementId;
        }

        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
        public int LayerId { get; internal set; }

        internal CompoundStructureLayer Copy()
        {
            CompoundStructureLayer l = new CompoundStructureLayer(Width, Function, MaterialId);
            l.LayerId = LayerId;
            return l;
        }
    }

    /// <summary>The layers of a floor or wall type.</summary>
    public class CompoundStructure
    {
        internal List<CompoundStructureLayer> mLayers = new List<CompoundStructureLayer>();
        internal int mStructuralIndex = -1;

        internal CompoundStructure()
        {
        }

        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers)
        {
            CompoundStructure cs = new CompoundStructure();
            cs.SetLayers(layers);
            return cs;
        }

        internal CompoundStructure Copy()
        {
            CompoundStructure cs = new CompoundStructure();
            cs.mLayers = mLayers.Select(l => l.Copy()).ToList();
            cs.mStructuralIndex = mStructuralIndex;
            return cs;
        }

        public int LayerCount
        {
            get { return mLayers.Count; }
        }

        public IList<CompoundStructureLayer> GetLayers()
        {
            return mLayers.Select(l => l.Copy()).ToList();
        }

        public void SetLayers(IList<CompoundStructureLayer> layers)
        {
            mLayers = layers.Select(l => l.Copy()).ToList();
            for (int i = 0; i < mLayers.Count; i++)
            {
                mLayers[i].LayerId = i;
            }
            mStructuralIndex = DefaultStructuralIndex(mLayers);
        }

        internal static int DefaultStructuralIndex(List<CompoundStructureLayer> layers)
        {
            int i = layers.FindIndex(l => l.Function == MaterialFunctionAssignment.Structure);
            return i >= 0 ? i : (layers.Count > 0 ? 0 : -1);
        }

        private CompoundStructureLayer Layer(int layerIdx)
        {
            if (layerIdx < 0 || layerIdx >= mLayers.Count)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The layer index " + layerIdx + " is out of range.");
            }
            return mLayers[layerIdx];
        }

        public double GetLayerWidth(int layerIdx)
        {
            return Layer(layerIdx).Width;
        }

        public void SetLayerWidth(int layerIdx, double width)
        {
            Layer(layerIdx).Width = width;
        }

        public MaterialFunctionAssignment GetLayerFunction(int layerIdx)
        {
            return Layer(layerIdx).Function;
        }

        public ElementId GetMaterialId(int layerIdx)
        {
            return Layer(layerIdx).MaterialId;
        }

        public void SetMaterialId(int layerIdx, ElementId materialId)
        {
            Layer(layerIdx).MaterialId = materialId;
        }

        /// <summary>Index of the layer whose material is the structural material (-1: none).</summary>
        public int StructuralMaterialIndex
        {
            get { return mStructuralIndex; }
            set
            {
                if (value < -1 || value >= mLayers.Count)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The layer index " + value + " is out of range.");
                }
                mStructuralIndex = value;
            }
        }

        public double GetWidth()
        {
            return mLayers.Sum(l => l.Width);
        }

        public bool IsVerticallyCompound
        {
            get { return false; }
        }
    }

    /// <summary>Types of host elements (floors, walls), with a compound structure.</summary>
    public class HostObjAttributes : ElementType
    {
        internal CompoundStructure mStructure = new CompoundStructure();

        internal HostObjAttributes()
        {
        }

        public CompoundStructure GetCompoundStructure()
        {
            return mStructure.Copy();
        }

        public void SetCompoundStructure(CompoundStructure structure)
        {
            if (structure == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("structure");
            }
            CompoundStructure old = mStructure;
            Modify(() => mStructure = old, null, true);
            mStructure = structure.Copy();
            foreach (Element e in mDoc.mElements.Values.Where(x => x.GetTypeId().IntegerValue == mId))
            {
                mDoc.NoteModified(e.mId, null, true);
            }
        }

        internal double Thickness
        {
            get { return mStructure.GetWidth(); }
        }
    }

    /// <summary>A floor type.</summary>
    public class FloorType : HostObjAttributes
    {
        internal FloorType()
        {
            mCategory = BuiltInCategory.OST_Floors;
        }

        public override string FamilyName
        {
            get { return "Floor"; }
        }

        public bool IsFoundationSlab
        {
            get { return false; }
        }

        internal override string FileKind
        {
            get { return "FloorType"; }
        }

        internal override string CopyMatchKey
        {
            get { return "FloorType:" + mName; }
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
            foreach (string s in r.All("Layer"))
            {
                string[] parts = s.Split('|');
                if (parts.Length != 3)
                {
                    throw new FormatException("Layer must be \"<Function> | <Material id> | <Width>\"");
                }
                layers.Add(new CompoundStructureLayer(c.Len(parts[2]), ReadCtx.EnumOf<MaterialFunctionAssignment>(parts[0]), c.Id(parts[1])));
            }
            mStructure = CompoundStructure.CreateSimpleCompoundStructure(layers);
            string index = r.Get("StructuralLayer");
            if (index != null)
            {
                int i = ReadCtx.Int(index);
                if (i < -1 || i >= layers.Count)
                {
                    throw new FormatException("StructuralLayer " + i + " is not a layer index");
                }
                mStructure.mStructuralIndex = i;
            }
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            foreach (CompoundStructureLayer l in mStructure.mLayers)
            {
                w.Add("Layer", l.Function + " | " + w.IdText(mDoc.GetElement(l.MaterialId) != null ? l.MaterialId : ElementId.InvalidElementId) + " | " + RecordWriter.F(UnitConv.ToFile(ParameterType.Length, l.Width)));
            }
            w.Add("StructuralLayer", mStructure.mStructuralIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Kind of a wall type.</summary>
    public enum WallKind
    {
        Unknown = -1,
        Basic = 0,
        Curtain = 1,
        Stacked = 2
    }

    /// <summary>A wall type (one layer of the given width).</summary>
    public class WallType : HostObjAttributes
    {
        internal WallType()
        {
            mCategory = BuiltInCategory.OST_Walls;
        }

        public override string FamilyName
        {
            get { return "Basic Wall"; }
        }

        public WallKind Kind
        {
            get { return WallKind.Basic; }
        }

        public double Width
        {
            get { return Thickness; }
        }

        internal override string FileKind
        {
            get { return "WallType"; }
        }

        internal override string CopyMatchKey
        {
            get { return "WallType:" + mName; }
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            string material = r.Get("Material");
            mStructure = CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>
            {
                new CompoundStructureLayer(c.Len(r.Req("Width")), MaterialFunctionAssignment.Structure, material == null ? ElementId.InvalidElementId : c.Id(material))
            });
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Len("Width", Width);
            int i = mStructure.mStructuralIndex;
            if (i >= 0 && mDoc.GetElement(mStructure.mLayers[i].MaterialId) != null)
            {
                w.Id("Material", mStructure.mLayers[i].MaterialId);
            }
        }
    }

    /// <summary>Base of floors and walls.</summary>
    public class HostObject : Element
    {
        internal ElementId mTypeId = ElementId.InvalidElementId;

        internal HostObject()
        {
        }

        public override ElementId GetTypeId()
        {
            return mTypeId;
        }

        internal override bool DependsOn(Element other)
        {
            return other.mId == mTypeId.IntegerValue || other.mId == LevelId.IntegerValue;
        }

        internal override bool TryGetComputed(string key, out object value)
        {
            if (key == "ELEM_TYPE_PARAM" || key == "ELEM_FAMILY_AND_TYPE_PARAM")
            {
                value = mTypeId;
                return true;
            }
            return base.TryGetComputed(key, out value);
        }

        internal override bool TrySetComputed(string key, object value)
        {
            if (key == "ELEM_TYPE_PARAM" || key == "ELEM_FAMILY_AND_TYPE_PARAM")
            {
                ChangeTypeId((ElementId)value);
                return true;
            }
            return base.TrySetComputed(key, value);
        }

        internal void SetTypeChecked<T>(ElementId typeId) where T : ElementType
        {
            if (!(mDoc.GetElement(typeId) is T))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type " + typeId + " is not a " + typeof(T).Name + " of this document.");
            }
            ElementId old = mTypeId;
            Modify(() => mTypeId = old, "ELEM_TYPE_PARAM", true);
            mTypeId = typeId;
        }

        internal override AnalyticalModel CreateAnalyticalModel()
        {
            return GetIntValue("STRUCTURAL") != 0 ? new AnalyticalModelSurface(this) : null;
        }

        internal virtual int GetIntValue(string what)
        {
            return 0;
        }
    }

    /// <summary>A floor: a boundary extruded downwards from the top face by the type's thickness.</summary>
    public class Floor : HostObject
    {
        internal List<List<XYZ>> mLoops = new List<List<XYZ>>();
        internal double mSpanAngle;

        internal Floor()
        {
            mCategory = BuiltInCategory.OST_Floors;
        }

        public FloorType FloorType
        {
            get { return mDoc.GetElement(mTypeId) as FloorType; }
            set
            {
                if (value == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
                }
                ChangeTypeId(value.Id);
            }
        }

        public override ElementId ChangeTypeId(ElementId typeId)
        {
            SetTypeChecked<FloorType>(typeId);
            return typeId;
        }

        /// <summary>Angle of the span direction from the X axis, radians.</summary>
        public double SpanDirectionAngle
        {
            get { return mSpanAngle; }
        }

        public override ElementId LevelId
        {
            get { return GetIdValue("LEVEL_PARAM"); }
        }

        internal double TopElevation
        {
            get
            {
                Level l = mDoc.GetElement(LevelId) as Level;
                return (l == null ? 0 : l.Elevation) + GetDoubleValue("FLOOR_HEIGHTABOVELEVEL_PARAM", 0);
            }
        }

        internal double Thickness
        {
            get
            {
                FloorType t = FloorType;
                double th = t == null ? 0 : t.Thickness;
                return th > 1e-6 ? th : UnitUtils.ConvertToInternalUnits(0.2, DisplayUnitType.DUT_METERS);
            }
        }

        /// <summary>The boundary loops at the top face's elevation.</summary>
        internal List<List<XYZ>> TopLoops()
        {
            double z = TopElevation;
            return mLoops.Select(l => GeoUtil.AtZ(l, z)).ToList();
        }

        internal override IList<GeometryObject> BuildGeometry()
        {
            return GeoUtil.Extrude(TopLoops().Cast<IList<XYZ>>(), new XYZ(0, 0, -1), Thickness);
        }

        internal override IEnumerable<ParamDef> BuiltInDefs()
        {
            yield return ParamDef.Get(BuiltInParameter.LEVEL_PARAM);
            yield return ParamDef.Get(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM);
            yield return ParamDef.Get(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL);
            yield return ParamDef.Get(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
            yield return ParamDef.Get(BuiltInParameter.ELEM_TYPE_PARAM);
            yield return ParamDef.Get(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
            yield return ParamDef.Get(BuiltInParameter.ALL_MODEL_MARK);
        }

        internal override bool TryGetComputed(string key, out object value)
        {
            if (key == "FLOOR_ATTR_THICKNESS_PARAM")
            {
                value = Thickness;
                return true;
            }
            return base.TryGetComputed(key, out value);
        }

        internal override bool IsGeometryKey(string key)
        {
            return key == "LEVEL_PARAM" || key == "FLOOR_HEIGHTABOVELEVEL_PARAM";
        }

        internal override int GetIntValue(string what)
        {
            object v = GetValue("FLOOR_PARAM_IS_STRUCTURAL");
            return v is int ? (int)v : 1;
        }

        internal override string FileKind
        {
            get { return "Floor"; }
        }

        internal override IEnumerable<string> MirroredKeys()
        {
            return new[] { "LEVEL_PARAM", "FLOOR_HEIGHTABOVELEVEL_PARAM", "FLOOR_PARAM_IS_STRUCTURAL" };
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mTypeId = c.Id(r.Req("Type"));
            mValues["LEVEL_PARAM"] = c.Id(r.Req("Level"));
            mLoops = GeoUtil.ReadLoops(r, c, "Boundary");
            if (mLoops.Count == 0 || mLoops.Any(l => l.Count < 3))
            {
                throw new FormatException("a floor needs a Boundary of at least 3 points");
            }
            string offset = r.Get("Offset");
            mValues["FLOOR_HEIGHTABOVELEVEL_PARAM"] = offset == null ? 0.0 : c.Len(offset);
            string span = r.Get("SpanDirection");
            mSpanAngle = span == null ? 0 : ReadCtx.Num(span) * Math.PI / 180.0;
            if (c.Xf != null)
            {
                XYZ d = c.Xf.OfVector(new XYZ(Math.Cos(mSpanAngle), Math.Sin(mSpanAngle), 0));
                mSpanAngle = Math.Atan2(d.Y, d.X);
            }
            string structural = r.Get("Structural");
            mValues["FLOOR_PARAM_IS_STRUCTURAL"] = structural == null || ReadCtx.Bool(structural) ? 1 : 0;
            ReadSupports(r, c);
        }

        internal override void CheckReferences()
        {
            CheckRef<FloorType>(mTypeId, "Type", false);
            CheckRef<Level>(LevelId, "Level", false);
        }

        internal override void Write(RecordWriter w)
        {
            w.Id("Type", mTypeId);
            w.Id("Level", LevelId);
            foreach (List<XYZ> loop in TopLoops())
            {
                w.Pts("Boundary", loop);
            }
            w.Len("Offset", GetDoubleValue("FLOOR_HEIGHTABOVELEVEL_PARAM", 0));
            w.Add("SpanDirection", RecordWriter.F(mSpanAngle * 180.0 / Math.PI));
            w.Bool("Structural", GetIntValue("STRUCTURAL") != 0);
            WriteSupports(w);
        }
    }

    /// <summary>A straight wall: its location line at the base, the type's width, a height.</summary>
    public class Wall : HostObject, ICurveLocated
    {
        internal XYZ mStart = XYZ.Zero, mEnd = new XYZ(1, 0, 0);

        internal Wall()
        {
            mCategory = BuiltInCategory.OST_Walls;
        }

        public WallType WallType
        {
            get { return mDoc.GetElement(mTypeId) as WallType; }
            set
            {
                if (value == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
                }
                ChangeTypeId(value.Id);
            }
        }

        public override ElementId ChangeTypeId(ElementId typeId)
        {
            SetTypeChecked<WallType>(typeId);
            return typeId;
        }

        public double Width
        {
            get
            {
                WallType t = WallType;
                return t == null ? 0 : t.Width;
            }
        }

        public bool Flipped
        {
            get { return false; }
        }

        public override ElementId LevelId
        {
            get { return GetIdValue("WALL_BASE_CONSTRAINT"); }
        }

        public override Location Location
        {
            get { return new LocationCurve(this); }
        }

        internal double BaseElevation
        {
            get
            {
                Level l = mDoc.GetElement(LevelId) as Level;
                return (l == null ? 0 : l.Elevation) + GetDoubleValue("WALL_BASE_OFFSET", 0);
            }
        }

        internal double Height
        {
            get
            {
                Level top = mDoc.GetElement(GetIdValue("WALL_HEIGHT_TYPE")) as Level;
                if (top != null)
                {
                    return top.Elevation + GetDoubleValue("WALL_TOP_OFFSET", 0) - BaseElevation;
                }
                return GetDoubleValue("WALL_USER_HEIGHT_PARAM", 0);
            }
        }

        Curve ICurveLocated.GetLocationCurve()
        {
            double z = BaseElevation;
            return Line.CreateBound(new XYZ(mStart.X, mStart.Y, z), new XYZ(mEnd.X, mEnd.Y, z));
        }

        void ICurveLocated.SetLocationCurve(Curve curve)
        {
            XYZ s = mStart, e = mEnd;
            Modify(() =>
            {
                mStart = s;
                mEnd = e;
            }, null, true);
            mStart = curve.GetEndPoint(0);
            mEnd = curve.GetEndPoint(1);
        }

        internal override IList<GeometryObject> BuildGeometry()
        {
            double z = BaseElevation;
            XYZ a = new XYZ(mStart.X, mStart.Y, z), b = new XYZ(mEnd.X, mEnd.Y, z);
            XYZ dir = (b - a).Normalize();
            XYZ side = new XYZ(-dir.Y, dir.X, 0);
            double w = Width > 1e-6 ? Width : UnitUtils.ConvertToInternalUnits(0.2, DisplayUnitType.DUT_METERS);
            List<XYZ> footprint = GeoUtil.Rect(a, dir, side, 0, a.DistanceTo(b), -w / 2, w / 2);
            return GeoUtil.Extrude(new[] { (IList<XYZ>)footprint }, new XYZ(0, 0, 1), Height);
        }

        internal override IEnumerable<ParamDef> BuiltInDefs()
        {
            yield return ParamDef.Get(BuiltInParameter.WALL_BASE_CONSTRAINT);
            yield return ParamDef.Get(BuiltInParameter.WALL_BASE_OFFSET);
            yield return ParamDef.Get(BuiltInParameter.WALL_HEIGHT_TYPE);
            yield return ParamDef.Get(BuiltInParameter.WALL_TOP_OFFSET);
            yield return ParamDef.Get(BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            yield return ParamDef.Get(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT);
            yield return ParamDef.Get(BuiltInParameter.ELEM_TYPE_PARAM);
            yield return ParamDef.Get(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
            yield return ParamDef.Get(BuiltInParameter.ALL_MODEL_MARK);
        }

        internal override bool IsGeometryKey(string key)
        {
            return key.StartsWith("WALL_", StringComparison.Ordinal) && key != "WALL_STRUCTURAL_SIGNIFICANT";
        }

        internal override int GetIntValue(string what)
        {
            object v = GetValue("WALL_STRUCTURAL_SIGNIFICANT");
            return v is int ? (int)v : 1;
        }

        internal override bool DependsOn(Element other)
        {
            return base.DependsOn(other) || other.mId == GetIdValue("WALL_HEIGHT_TYPE").IntegerValue;
        }

        internal override string FileKind
        {
            get { return "Wall"; }
        }

        internal override IEnumerable<string> MirroredKeys()
        {
            return new[] { "WALL_BASE_CONSTRAINT", "WALL_HEIGHT_TYPE", "WALL_USER_HEIGHT_PARAM", "WALL_STRUCTURAL_SIGNIFICANT" };
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mTypeId = c.Id(r.Req("Type"));
            mValues["WALL_BASE_CONSTRAINT"] = c.Id(r.Req("Level"));
            string top = r.Get("TopLevel");
            mValues["WALL_HEIGHT_TYPE"] = top == null ? ElementId.InvalidElementId : c.Id(top);
            mStart = c.Pt(r.Req("Start"));
            mEnd = c.Pt(r.Req("End"));
            if (new XYZ(mStart.X - mEnd.X, mStart.Y - mEnd.Y, 0).GetLength() < 1e-4)
            {
                throw new FormatException("the wall's Start and End are the same point");
            }
            string height = r.Get("Height");
            mValues["WALL_USER_HEIGHT_PARAM"] = height == null ? UnitUtils.ConvertToInternalUnits(3, DisplayUnitType.DUT_METERS) : c.Len(height);
            string structural = r.Get("Structural");
            mValues["WALL_STRUCTURAL_SIGNIFICANT"] = structural == null || ReadCtx.Bool(structural) ? 1 : 0;
            ReadSupports(r, c);
        }

        internal override void CheckReferences()
        {
            CheckRef<WallType>(mTypeId, "Type", false);
            CheckRef<Level>(LevelId, "Level", false);
            CheckRef<Level>(GetIdValue("WALL_HEIGHT_TYPE"), "TopLevel", true);
        }

        internal override void Write(RecordWriter w)
        {
            w.Id("Type", mTypeId);
            w.Id("Level", LevelId);
            w.Id("TopLevel", GetIdValue("WALL_HEIGHT_TYPE"));
            Curve c = ((ICurveLocated)this).GetLocationCurve();
            w.Pt("Start", c.GetEndPoint(0));
            w.Pt("End", c.GetEndPoint(1));
            w.Len("Height", GetDoubleValue("WALL_USER_HEIGHT_PARAM", 0));
            w.Bool("Structural", GetIntValue("STRUCTURAL") != 0);
            WriteSupports(w);
        }
    }
}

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
        /// <summary>The points without repeats (nor the closing repeat).</summary>
        public static List<XYZ> Clean(IList<XYZ> points)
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
            return pts;
        }

        /// <summary>A closed loop of lines through the points.</summary>
        public static CurveLoop Loop(IList<XYZ> points)
        {
            List<XYZ> pts = Clean(points);
            CurveLoop loop = new CurveLoop();
            for (int i = 0; i < pts.Count; i++)
            {
                loop.Append(Line.CreateBound(pts[i], pts[(i + 1) % pts.Count]));
            }
            return loop;
        }

        /// <summary>The solid of the loops (the outer one, then holes) swept along the direction.</summary>
        public static IList<GeometryObject> Extrude(XYZ dir, double dist, IEnumerable<List<XYZ>> loops)
        {
            List<List<XYZ>> profile = loops.Where(l => l.Count >= 3).Select(Clean).ToList();
            List<GeometryObject> result = new List<GeometryObject>();
            if (profile.Count > 0 && dist > 0)
            {
                result.Add(Solid.Extrude(profile, dir, dist));
            }
            return result;
        }

        /// <summary>The rectangle origin + u*[u0,u1] + v*[v0,v1].</summary>
        public static List<XYZ> Rect(XYZ origin, XYZ u, XYZ v, double u0, double u1, double v0, double v1)
        {
            return new List<XYZ> { origin + u * u0 + v * v0, origin + u * u1 + v * v0, origin + u * u1 + v * v1, origin + u * u0 + v * v1 };
        }

        public static List<List<XYZ>> ReadLoops(Record r, ReadCtx c, string key)
        {
            return r.All(key).Select(c.Pts).ToList();
        }

        /// <summary>The elevation of a level plus an offset parameter of the element.</summary>
        public static double Elevation(Element e, ElementId levelId, string offsetKey)
        {
            Level l = e.mDoc.GetElement(levelId) as Level;
            return (l == null ? 0 : l.Elevation) + e.GetDoubleValue(offsetKey, 0);
        }
    }

    /// <summary>A level.</summary>
    public class Level : Element
    {
        internal Level()
        {
            mCategory = BuiltInCategory.OST_Levels;
        }

        public double Elevation { get { return GetDoubleValue("LEVEL_ELEV", 0); } }

        internal override IEnumerable<BuiltInParameter> BuiltInDefs()
        {
            yield return BuiltInParameter.LEVEL_ELEV;
        }

        internal override string FileKind { get { return "Level"; } }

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

    /// <summary>Structural properties of a material (here: its density).</summary>
    public class StructuralAsset
    {
        internal StructuralAsset()
        {
        }

        /// <summary>Density in internal units (kg/ft³).</summary>
        public double Density { get; internal set; }
    }

    /// <summary>An element holding a structural asset.</summary>
    public class PropertySetElement : Element
    {
        internal double mDensity;

        internal PropertySetElement()
        {
        }

        public StructuralAsset GetStructuralAsset()
        {
            return new StructuralAsset { Density = mDensity };
        }

        internal override string FileKind { get { return "PropertySet"; } }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            mDensity = UnitConv.FromFile(ParameterType.MassDensity, ReadCtx.Num(r.Req("Density")));
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Add("Density", RecordWriter.F(UnitConv.ToFile(ParameterType.MassDensity, mDensity)));
        }
    }

    /// <summary>A material.</summary>
    public class Material : Element
    {
        internal ElementId mAssetId;
        internal Color mColor;

        internal Material()
        {
            mCategory = BuiltInCategory.OST_Materials;
        }

        public ElementId StructuralAssetId { get { return mAssetId; } }

        internal override string FileKind { get { return "Material"; } }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            string asset = r.Get("StructuralAsset");
            mAssetId = asset == null ? ElementId.InvalidElementId : c.Id(asset);
            string color = r.Get("Color");
            mColor = color == null ? new Color(128, 128, 128) : ReadCtx.ColorOf(color);
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            if (mDoc.GetElement(mAssetId) != null)
            {
                w.Id("StructuralAsset", mAssetId);
            }
            w.Add("Color", RecordWriter.ColorText(mColor));
        }
    }

    /// <summary>The element of a fill pattern.</summary>
    public class FillPatternElement : Element
    {
        internal FillPatternTarget mTarget;
        internal bool mSolid;

        internal FillPatternElement()
        {
        }

        internal override string FileKind { get { return "FillPattern"; } }

        internal override string CopyMatchKey { get { return "FillPattern:" + mTarget + ":" + mName; } }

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
    internal class CompoundStructureLayer
    {
        public double Width;
        public MaterialFunctionAssignment Function;
        public ElementId MaterialId;
    }

    /// <summary>The layers of a floor or wall type.</summary>
    public class CompoundStructure
    {
        internal List<CompoundStructureLayer> mLayers = new List<CompoundStructureLayer>();
        internal int mStructuralIndex = -1;

        internal CompoundStructure(List<CompoundStructureLayer> layers)
        {
            mLayers = layers;
            int i = layers.FindIndex(l => l.Function == MaterialFunctionAssignment.Structure);
            mStructuralIndex = i >= 0 ? i : (layers.Count > 0 ? 0 : -1);
        }

        public double GetLayerWidth(int layerIdx)
        {
            return mLayers[layerIdx].Width;
        }

        public ElementId GetMaterialId(int layerIdx)
        {
            return mLayers[layerIdx].MaterialId;
        }

        /// <summary>Index of the layer whose material is the structural material (-1: none).</summary>
        public int StructuralMaterialIndex { get { return mStructuralIndex; } }

        internal double Width { get { return mLayers.Sum(l => l.Width); } }
    }

    /// <summary>Types of host elements (floors, walls), with a compound structure.</summary>
    public class HostObjAttributes : ElementType
    {
        internal CompoundStructure mStructure;

        internal HostObjAttributes()
        {
        }

        /// <summary>The type's layers (read only here).</summary>
        public CompoundStructure GetCompoundStructure()
        {
            // Returns the type's own CompoundStructure object, so any change made to it applies to
            // the type at once; Revit instead hands out a copy, and edits take effect only after
            // SetCompoundStructure is called.
            return mStructure;
        }
    }

    /// <summary>A floor type.</summary>
    public class FloorType : HostObjAttributes
    {
        internal FloorType()
        {
            mCategory = BuiltInCategory.OST_Floors;
        }

        internal override string FileKind { get { return "FloorType"; } }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            mStructure = new CompoundStructure(r.All("Layer").Select(s =>
            {
                string[] p = DocumentFile.Split(s, 3, "Layer = <Function> | <Material id> | <Width>");
                return new CompoundStructureLayer { Width = c.Len(p[2]), Function = ReadCtx.EnumOf<MaterialFunctionAssignment>(p[0]), MaterialId = c.Id(p[1]) };
            }).ToList());
            string index = r.Get("StructuralLayer");
            if (index != null)
            {
                mStructure.mStructuralIndex = ReadCtx.Int(index);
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

    /// <summary>A wall type (one layer of the given width).</summary>
    public class WallType : HostObjAttributes
    {
        internal WallType()
        {
            mCategory = BuiltInCategory.OST_Walls;
        }

        internal override string FileKind { get { return "WallType"; } }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Req("Name");
            string material = r.Get("Material");
            mStructure = new CompoundStructure(new List<CompoundStructureLayer>
            {
                new CompoundStructureLayer { Width = c.Len(r.Req("Width")), Function = MaterialFunctionAssignment.Structure, MaterialId = material == null ? ElementId.InvalidElementId : c.Id(material) }
            });
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            w.Len("Width", mStructure.Width);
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
        internal ElementId mTypeId;

        internal HostObject()
        {
        }

        public override ElementId GetTypeId()
        {
            return mTypeId;
        }

        /// <summary>The parameter saying whether the element is structural.</summary>
        internal virtual string StructuralKey { get { return null; } }

        internal bool IsStructural
        {
            get
            {
                object v = GetValue(StructuralKey);
                return !(v is int) || (int)v != 0;
            }
        }

        internal override AnalyticalModel CreateAnalyticalModel()
        {
            return IsStructural ? new AnalyticalModelSurface(this) : null;
        }

        /// <summary>Reads the keys common to floors and walls: Type, Level, Structural, Supports.</summary>
        internal void ReadHost(Record r, ReadCtx c, string levelKey)
        {
            mTypeId = c.Id(r.Req("Type"));
            mValues[levelKey] = c.Id(r.Req("Level"));
            string structural = r.Get("Structural");
            mValues[StructuralKey] = structural == null || ReadCtx.Bool(structural) ? 1 : 0;
            ReadSupports(r, c);
        }
    }

    /// <summary>A floor: a boundary extruded downwards from the top face by the type's thickness.</summary>
    public class Floor : HostObject
    {
        internal List<List<XYZ>> mLoops;
        internal double mSpanAngle;

        internal Floor()
        {
            mCategory = BuiltInCategory.OST_Floors;
        }

        public FloorType FloorType { get { return mDoc.GetElement(mTypeId) as FloorType; } }

        /// <summary>Angle of the span direction from the X axis, radians.</summary>
        public double SpanDirectionAngle { get { return mSpanAngle; } }

        public override ElementId LevelId { get { return GetIdValue("LEVEL_PARAM"); } }

        internal override string StructuralKey { get { return "FLOOR_PARAM_IS_STRUCTURAL"; } }

        /// <summary>The boundary loops at the top face's elevation.</summary>
        internal List<List<XYZ>> TopLoops()
        {
            double z = GeoUtil.Elevation(this, LevelId, "FLOOR_HEIGHTABOVELEVEL_PARAM");
            return mLoops.Select(l => l.Select(p => new XYZ(p.X, p.Y, z)).ToList()).ToList();
        }

        internal override IList<GeometryObject> BuildGeometry()
        {
            FloorType t = FloorType;
            double th = t == null ? 0 : t.mStructure.Width;
            return GeoUtil.Extrude(new XYZ(0, 0, -1), th > 1e-6 ? th : UnitConv.M(0.2), TopLoops());
        }

        internal override IEnumerable<BuiltInParameter> BuiltInDefs()
        {
            return new[] { BuiltInParameter.LEVEL_PARAM, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL };
        }

        internal override string FileKind { get { return "Floor"; } }

        internal override IEnumerable<string> MirroredKeys()
        {
            return BuiltInDefs().Select(b => b.ToString());
        }

        internal override void Read(Record r, ReadCtx c)
        {
            ReadHost(r, c, "LEVEL_PARAM");
            mLoops = GeoUtil.ReadLoops(r, c, "Boundary");
            string offset = r.Get("Offset");
            mValues["FLOOR_HEIGHTABOVELEVEL_PARAM"] = offset == null ? 0.0 : c.Len(offset);
            string span = r.Get("SpanDirection");
            mSpanAngle = span == null ? 0 : ReadCtx.Num(span) * Math.PI / 180.0;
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
            w.Bool("Structural", IsStructural);
            WriteSupports(w);
        }
    }

    /// <summary>A straight wall: its location line at the base, the type's width, a height.</summary>
    public class Wall : HostObject
    {
        internal XYZ mStart, mEnd;

        internal Wall()
        {
            mCategory = BuiltInCategory.OST_Walls;
        }

        public WallType WallType { get { return mDoc.GetElement(mTypeId) as WallType; } }

        public override ElementId LevelId { get { return GetIdValue("WALL_BASE_CONSTRAINT"); } }

        internal override string StructuralKey { get { return "WALL_STRUCTURAL_SIGNIFICANT"; } }

        public override Location Location
        {
            get
            {
                double z = GeoUtil.Elevation(this, LevelId, "WALL_BASE_OFFSET");
                return new LocationCurve(Line.CreateBound(new XYZ(mStart.X, mStart.Y, z), new XYZ(mEnd.X, mEnd.Y, z)));
            }
        }

        internal Curve BaseLine { get { return ((LocationCurve)Location).Curve; } }

        internal double Height
        {
            get
            {
                ElementId top = GetIdValue("WALL_HEIGHT_TYPE");
                return mDoc.GetElement(top) is Level
                    ? GeoUtil.Elevation(this, top, "WALL_TOP_OFFSET") - GeoUtil.Elevation(this, LevelId, "WALL_BASE_OFFSET")
                    : GetDoubleValue("WALL_USER_HEIGHT_PARAM", 0);
            }
        }

        internal override IList<GeometryObject> BuildGeometry()
        {
            XYZ a = BaseLine.GetEndPoint(0), b = BaseLine.GetEndPoint(1);
            XYZ dir = (b - a).Normalize();
            WallType t = WallType;
            double w = t != null && t.mStructure.Width > 1e-6 ? t.mStructure.Width : UnitConv.M(0.2);
            return GeoUtil.Extrude(new XYZ(0, 0, 1), Height, new[] { GeoUtil.Rect(a, dir, new XYZ(-dir.Y, dir.X, 0), 0, a.DistanceTo(b), -w / 2, w / 2) });
        }

        internal override IEnumerable<BuiltInParameter> BuiltInDefs()
        {
            return new[]
            {
                BuiltInParameter.WALL_BASE_CONSTRAINT, BuiltInParameter.WALL_BASE_OFFSET, BuiltInParameter.WALL_HEIGHT_TYPE,
                BuiltInParameter.WALL_TOP_OFFSET, BuiltInParameter.WALL_USER_HEIGHT_PARAM, BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT
            };
        }

        internal override string FileKind { get { return "Wall"; } }

        internal override IEnumerable<string> MirroredKeys()
        {
            return new[] { "WALL_BASE_CONSTRAINT", "WALL_HEIGHT_TYPE", "WALL_USER_HEIGHT_PARAM", "WALL_STRUCTURAL_SIGNIFICANT" };
        }

        internal override void Read(Record r, ReadCtx c)
        {
            ReadHost(r, c, "WALL_BASE_CONSTRAINT");
            ReadId(r, c, "TopLevel", "WALL_HEIGHT_TYPE");
            mStart = c.Pt(r.Req("Start"));
            mEnd = c.Pt(r.Req("End"));
            string height = r.Get("Height");
            mValues["WALL_USER_HEIGHT_PARAM"] = height == null ? UnitConv.M(3) : c.Len(height);
        }

        internal override void Write(RecordWriter w)
        {
            w.Id("Type", mTypeId);
            w.Id("Level", LevelId);
            w.Id("TopLevel", GetIdValue("WALL_HEIGHT_TYPE"));
            w.Pt("Start", BaseLine.GetEndPoint(0));
            w.Pt("End", BaseLine.GetEndPoint(1));
            w.Len("Height", GetDoubleValue("WALL_USER_HEIGHT_PARAM", 0));
            w.Bool("Structural", IsStructural);
            WriteSupports(w);
        }
    }
}

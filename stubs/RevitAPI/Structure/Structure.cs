// Stand-in for Revit's API (RevitAPI.dll): Autodesk.Revit.DB.Structure — analytical models of
// beams, columns, floors and walls with their supports, area loads and structural settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Structural role of a family instance.</summary>
    public enum StructuralType
    {
        NonStructural = 0,
        Beam = 1,
        Brace = 2,
        Column = 3,
        Footing = 4,
        UnknownFraming = 5
    }

    /// <summary>How an analytical support touches the supported element.</summary>
    public enum AnalyticalSupportType
    {
        UnknownSupport = -1,
        PointSupport = 0,
        CurveSupport = 1,
        SurfaceSupport = 2
    }

    /// <summary>Which curves of an analytical model are asked for.</summary>
    public enum AnalyticalCurveType
    {
        RawCurves = 0,
        ActiveCurves = 1,
        ApproximatedCurves = 2,
        RigidLinkHead = 3,
        RigidLinkTail = 4
    }

    /// <summary>Which loops of an analytical surface are asked for.</summary>
    public enum AnalyticalLoopType
    {
        External = 0,
        Internal = 1,
        All = 2,
        Filtered = 3
    }

    /// <summary>The analytical model of a structural element (an element of its own).</summary>
    public abstract class AnalyticalModel : Element
    {
        internal readonly int mPhysicalId;

        internal AnalyticalModel(Element physical, BuiltInCategory category)
        {
            mPhysicalId = physical.mId;
            mCategory = category;
        }

        internal Element Physical
        {
            get { return mDoc.GetElement(new ElementId(mPhysicalId)); }
        }

        /// <summary>The physical element of this analytical model.</summary>
        public ElementId GetElementId()
        {
            return new ElementId(mPhysicalId);
        }

        public virtual bool IsSingleCurve()
        {
            return false;
        }

        public virtual bool IsSinglePoint()
        {
            return false;
        }

        public virtual Curve GetCurve()
        {
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The analytical model is not a single curve.");
        }

        public virtual IList<Curve> GetCurves(AnalyticalCurveType curveType)
        {
            return new List<Curve>();
        }

        public virtual XYZ GetPoint()
        {
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The analytical model is not a single point.");
        }

        /// <summary>The supports found for the element (from the physical elements that
        /// support it).</summary>
        public IList<AnalyticalModelSupport> GetAnalyticalModelSupports()
        {
            List<AnalyticalModelSupport> result = new List<AnalyticalModelSupport>();
            Element physical = Physical;
            if (physical == null)
            {
                return result;
            }
            foreach (ElementId id in physical.mSupports)
            {
                Element supporting = mDoc.GetElement(id);
                AnalyticalModel am = supporting == null ? null : supporting.GetAnalyticalModel();
                if (am != null)
                {
                    result.Add(AnalyticalModelSupport.Make(this, am));
                }
            }
            return result;
        }

        public bool IsElementFullySupported()
        {
            return GetAnalyticalModelSupports().Count > 0;
        }

        internal override bool DependsOn(Element other)
        {
            return other.mId == mPhysicalId;
        }

        /// <summary>Curves of the model (axis, or edges of the surface).</summary>
        internal abstract List<Curve> Curves();
    }

    /// <summary>Analytical model of a beam (its location line).</summary>
    public class AnalyticalModelStick : AnalyticalModel
    {
        internal AnalyticalModelStick(FamilyInstance physical)
            : base(physical, BuiltInCategory.OST_BeamAnalytical)
        {
        }

        internal AnalyticalModelStick(FamilyInstance physical, BuiltInCategory category)
            : base(physical, category)
        {
        }

        public override bool IsSingleCurve()
        {
            return true;
        }

        public override Curve GetCurve()
        {
            FamilyInstance fi = Physical as FamilyInstance;
            return fi == null ? null : fi.AxisLine;
        }

        public override IList<Curve> GetCurves(AnalyticalCurveType curveType)
        {
            return Curves();
        }

        internal override List<Curve> Curves()
        {
            Curve c = GetCurve();
            return c == null ? new List<Curve>() : new List<Curve> { c };
        }
    }

    /// <summary>Analytical model of a column (base to top).</summary>
    public class AnalyticalModelColumn : AnalyticalModelStick
    {
        internal AnalyticalModelColumn(FamilyInstance physical)
            : base(physical, BuiltInCategory.OST_ColumnAnalytical)
        {
        }
    }

    /// <summary>Analytical model of a floor (its boundary at the top face) or a wall (its
    /// vertical rectangle on the location line).</summary>
    public class AnalyticalModelSurface : AnalyticalModel
    {
        internal AnalyticalModelSurface(Element physical)
            : base(physical, physical is Wall ? BuiltInCategory.OST_WallAnalytical : BuiltInCategory.OST_FloorAnalytical)
        {
        }

        internal List<List<XYZ>> LoopPoints()
        {
            Element p = Physical;
            Floor f = p as Floor;
            if (f != null)
            {
                return f.TopLoops();
            }
            Wall w = p as Wall;
            if (w != null)
            {
                Curve c = w.Location is LocationCurve ? ((LocationCurve)w.Location).Curve : null;
                if (c != null)
                {
                    XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1), up = new XYZ(0, 0, w.Height);
                    return new List<List<XYZ>> { new List<XYZ> { a, b, b + up, a + up } };
                }
            }
            return new List<List<XYZ>>();
        }

        public IList<CurveLoop> GetLoops(AnalyticalLoopType loopType)
        {
            List<List<XYZ>> loops = LoopPoints();
            IEnumerable<List<XYZ>> chosen = loops;
            if (loopType == AnalyticalLoopType.External)
            {
                chosen = loops.Take(1);
            }
            else if (loopType == AnalyticalLoopType.Internal)
            {
                chosen = loops.Skip(1);
            }
            return chosen.Where(l => l.Count >= 3).Select(GeoUtil.Loop).ToList();
        }

        internal override List<Curve> Curves()
        {
            return GetLoops(AnalyticalLoopType.All).SelectMany(l => l).ToList();
        }

        public override IList<Curve> GetCurves(AnalyticalCurveType curveType)
        {
            return Curves();
        }
    }

    /// <summary>A support of an analytical model by another one.</summary>
    public class AnalyticalModelSupport
    {
        private readonly ElementId mSupporting;
        private readonly AnalyticalSupportType mType;
        private readonly XYZ mPoint;
        private readonly Curve mCurve;

        private AnalyticalModelSupport(ElementId supporting, AnalyticalSupportType type, XYZ point, Curve curve)
        {
            mSupporting = supporting;
            mType = type;
            mPoint = point;
            mCurve = curve;
        }

        /// <summary>A stick supported by a stick or a surface touches it at a point (the end of the
        /// supported member nearest the support); a surface is supported along the supporting
        /// member's axis, or along the supporting wall's top.</summary>
        internal static AnalyticalModelSupport Make(AnalyticalModel supported, AnalyticalModel supporting)
        {
            if (supported is AnalyticalModelStick)
            {
                Curve axis = supported.GetCurve();
                List<Curve> others = supporting.Curves();
                if (axis == null || others.Count == 0)
                {
                    return new AnalyticalModelSupport(supporting.Id, AnalyticalSupportType.UnknownSupport, null, null);
                }
                XYZ a = axis.GetEndPoint(0), b = axis.GetEndPoint(1);
                double da = others.Min(c => c.Distance(a)), db = others.Min(c => c.Distance(b));
                return new AnalyticalModelSupport(supporting.Id, AnalyticalSupportType.PointSupport, da <= db ? a : b, null);
            }
            Curve line = null;
            if (supporting is AnalyticalModelStick)
            {
                line = supporting.GetCurve();
            }
            else
            {
                Wall w = supporting.Physical as Wall;
                Curve c = w != null && w.Location is LocationCurve ? ((LocationCurve)w.Location).Curve : null;
                if (c != null)
                {
                    XYZ up = new XYZ(0, 0, w.Height);
                    line = Line.CreateBound(c.GetEndPoint(0) + up, c.GetEndPoint(1) + up);
                }
            }
            return new AnalyticalModelSupport(supporting.Id, line == null ? AnalyticalSupportType.UnknownSupport : AnalyticalSupportType.CurveSupport, null, line);
        }

        /// <summary>The analytical model element of the supporting element.</summary>
        public ElementId GetSupportingElement()
        {
            return mSupporting;
        }

        public AnalyticalSupportType GetSupportType()
        {
            return mType;
        }

        public XYZ GetPoint()
        {
            if (mType != AnalyticalSupportType.PointSupport)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The support is not a point support.");
            }
            return mPoint;
        }

        public Curve GetCurve()
        {
            if (mType != AnalyticalSupportType.CurveSupport)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The support is not a curve support.");
            }
            return mCurve;
        }
    }

    /// <summary>Base of structural loads.</summary>
    public class LoadBase : Element
    {
        internal ElementId mHostId = ElementId.InvalidElementId;

        internal LoadBase()
        {
        }

        public bool IsHosted
        {
            get { return mDoc.GetElement(mHostId) != null; }
        }

        /// <summary>The analytical model of the host element (null when not hosted).</summary>
        public AnalyticalModel HostElement
        {
            get
            {
                Element host = mDoc.GetElement(mHostId);
                return host == null ? null : host.GetAnalyticalModel();
            }
        }

        internal override bool DependsOn(Element other)
        {
            return other.mId == mHostId.IntegerValue;
        }
    }

    /// <summary>A surface load (force per area) over loops, hosted by a floor or not.</summary>
    public class AreaLoad : LoadBase
    {
        internal List<List<XYZ>> mLoops = new List<List<XYZ>>();
        internal XYZ mForce = XYZ.Zero;

        internal AreaLoad()
        {
            mCategory = BuiltInCategory.OST_AreaLoads;
        }

        /// <summary>The load's force per area, internal units.</summary>
        public XYZ ForceVector1
        {
            get { return mForce; }
            set
            {
                if (value == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
                }
                XYZ old = mForce;
                Modify(() => mForce = old, null, false);
                mForce = value;
            }
        }

        internal List<List<XYZ>> LoopPoints()
        {
            if (mLoops.Count > 0)
            {
                return mLoops;
            }
            Floor host = mDoc.GetElement(mHostId) as Floor;
            return host == null ? new List<List<XYZ>>() : host.TopLoops();
        }

        public IList<CurveLoop> GetLoops()
        {
            return LoopPoints().Where(l => l.Count >= 3).Select(GeoUtil.Loop).ToList();
        }

        public double Area
        {
            get
            {
                double total = 0;
                List<List<XYZ>> loops = LoopPoints();
                for (int i = 0; i < loops.Count; i++)
                {
                    List<XYZ> l = loops[i];
                    double a = 0;
                    for (int j = 0; j < l.Count; j++)
                    {
                        XYZ p = l[j], q = l[(j + 1) % l.Count];
                        a += p.X * q.Y - q.X * p.Y;
                    }
                    total += (i == 0 ? 1 : -1) * Math.Abs(a) / 2;
                }
                return total;
            }
        }

        internal override IList<GeometryObject> BuildGeometry()
        {
            return GetLoops().SelectMany(l => l).Cast<GeometryObject>().ToList();
        }

        internal override string FileKind
        {
            get { return "AreaLoad"; }
        }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Get("Name") ?? "";
            string host = r.Get("Host");
            mHostId = host == null ? ElementId.InvalidElementId : c.Id(host);
            mLoops = GeoUtil.ReadLoops(r, c, "Loop");
            if (mLoops.Any(l => l.Count < 3))
            {
                throw new FormatException("a Loop needs at least 3 points");
            }
            mForce = c.Vec(r.Req("Force"), ParameterType.AreaForce);
        }

        internal override void CheckReferences()
        {
            CheckRef<Floor>(mHostId, "Host", true);
            if (mLoops.Count == 0 && !mHostId.IsValid)
            {
                throw new FormatException("an area load needs a Loop or a Host");
            }
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            if (mDoc.GetElement(mHostId) != null)
            {
                w.Id("Host", mHostId);
            }
            foreach (List<XYZ> loop in mLoops)
            {
                w.Pts("Loop", loop);
            }
            w.Add("Force", RecordWriter.F(UnitConv.ToFile(ParameterType.AreaForce, mForce.X)) + " "
                + RecordWriter.F(UnitConv.ToFile(ParameterType.AreaForce, mForce.Y)) + " "
                + RecordWriter.F(UnitConv.ToFile(ParameterType.AreaForce, mForce.Z)));
        }
    }

    /// <summary>The document's structural settings.</summary>
    public class StructuralSettings : Element
    {
        internal StructuralSettings()
        {
        }

        public static StructuralSettings GetStructuralSettings(Document doc)
        {
            if (doc == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("doc");
            }
            StructuralSettings s = doc.mElements.Values.OfType<StructuralSettings>().FirstOrDefault();
            if (s == null)
            {
                s = new StructuralSettings();
                s.mName = "Structural Settings";
                doc.AddElementInternal(s, -1);
            }
            return s;
        }

        /// <summary>Whether Revit checks the supports of analytical members automatically.</summary>
        public bool AnalyticalModelAutoCheckMemberSupports
        {
            get { return mDoc.mAutoCheckSupports; }
            set
            {
                bool old = mDoc.mAutoCheckSupports;
                Modify(() => mDoc.mAutoCheckSupports = old, null, false);
                mDoc.mAutoCheckSupports = value;
            }
        }
    }
}

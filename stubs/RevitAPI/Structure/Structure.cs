// Stand-in for Revit's API (RevitAPI.dll): Autodesk.Revit.DB.Structure — analytical models of
// beams, columns, floors and walls with their supports, area loads and structural settings.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>Structural role of a family instance.</summary>
    public enum StructuralType
    {
        NonStructural = 0,
        Beam = 1,
        Column = 3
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

        internal Element Physical { get { return mDoc.GetElement(new ElementId(mPhysicalId)); } }

        /// <summary>The physical element of this analytical model.</summary>
        public ElementId GetElementId()
        {
            return new ElementId(mPhysicalId);
        }

        public virtual Curve GetCurve()
        {
            throw new Autodesk.Revit.Exceptions.InvalidOperationException("The analytical model is not a single curve.");
        }

        /// <summary>The supports of the element: the analytical models of the physical elements
        /// that support it (file key Supports).</summary>
        public IList<AnalyticalModelSupport> GetAnalyticalModelSupports()
        {
            return Physical.mSupports.Select(id => mDoc.GetElement(id)).Where(e => e != null && e.GetAnalyticalModel() != null)
                .Select(e => new AnalyticalModelSupport(e.mAnalyticalId)).ToList();
        }
    }

    /// <summary>Analytical model of a beam or a column (its axis).</summary>
    public class AnalyticalModelStick : AnalyticalModel
    {
        internal AnalyticalModelStick(FamilyInstance physical, BuiltInCategory category)
            : base(physical, category)
        {
        }

        public override Curve GetCurve()
        {
            return ((FamilyInstance)Physical).AxisLine;
        }
    }

    /// <summary>Analytical model of a floor or a wall.</summary>
    public class AnalyticalModelSurface : AnalyticalModel
    {
        internal AnalyticalModelSurface(Element physical)
            : base(physical, physical is Wall ? BuiltInCategory.OST_WallAnalytical : BuiltInCategory.OST_FloorAnalytical)
        {
        }
    }

    /// <summary>A support of an analytical model by another one.</summary>
    public class AnalyticalModelSupport
    {
        private readonly ElementId mSupporting;

        internal AnalyticalModelSupport(ElementId supporting)
        {
            mSupporting = supporting;
        }

        /// <summary>The analytical model element of the supporting element.</summary>
        public ElementId GetSupportingElement()
        {
            return mSupporting;
        }
    }

    /// <summary>Base of structural loads.</summary>
    public class LoadBase : Element
    {
        internal ElementId mHostId;

        internal LoadBase()
        {
        }

        public bool IsHosted { get { return mDoc.GetElement(mHostId) != null; } }

        /// <summary>The analytical model of the host element (null when not hosted).</summary>
        public AnalyticalModel HostElement
        {
            get
            {
                Element host = mDoc.GetElement(mHostId);
                return host == null ? null : host.GetAnalyticalModel();
            }
        }
    }

    /// <summary>A surface load (force per area) over loops, hosted by a floor or not.</summary>
    public class AreaLoad : LoadBase
    {
        internal List<List<XYZ>> mLoops;
        internal XYZ mForce;

        internal AreaLoad()
        {
            mCategory = BuiltInCategory.OST_AreaLoads;
        }

        /// <summary>The load's force per area, internal units.</summary>
        public XYZ ForceVector1 { get { return mForce; } }

        /// <summary>Its loops, else those of its host floor.</summary>
        public IList<CurveLoop> GetLoops()
        {
            Floor host = mDoc.GetElement(mHostId) as Floor;
            List<List<XYZ>> loops = mLoops.Count > 0 || host == null ? mLoops : host.TopLoops();
            return loops.Where(l => l.Count >= 3).Select(GeoUtil.Loop).ToList();
        }

        internal override IList<GeometryObject> BuildGeometry()
        {
            return GetLoops().SelectMany(l => l).Cast<GeometryObject>().ToList();
        }

        internal override string FileKind { get { return "AreaLoad"; } }

        internal override void Read(Record r, ReadCtx c)
        {
            mName = r.Get("Name") ?? "";
            string host = r.Get("Host");
            mHostId = host == null ? ElementId.InvalidElementId : c.Id(host);
            mLoops = GeoUtil.ReadLoops(r, c, "Loop");
            mForce = ReadCtx.Vec(r.Req("Force"), ParameterType.AreaForce);
        }

        internal override void Write(RecordWriter w)
        {
            w.Add("Name", mName);
            if (IsHosted)
            {
                w.Id("Host", mHostId);
            }
            foreach (List<XYZ> loop in mLoops)
            {
                w.Pts("Loop", loop);
            }
            w.Add("Force", RecordWriter.VecText(mForce, ParameterType.AreaForce));
        }
    }

    /// <summary>The document's structural settings.</summary>
    public class StructuralSettings : Element
    {
        public static StructuralSettings GetStructuralSettings(Document doc)
        {
            StructuralSettings s = doc.mElements.Values.OfType<StructuralSettings>().FirstOrDefault();
            if (s == null)
            {
                s = new StructuralSettings();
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
                Modify(() => mDoc.mAutoCheckSupports = old);
                mDoc.mAutoCheckSupports = value;
            }
        }
    }
}

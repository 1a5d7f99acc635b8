using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace MivoDor.Datas
{
    public class StructuralFloorInfo : StructuralElementInfo
    {
        private const double _eps = 1e-09;

        public const string sCPParameterName = "Charge Permanente";
        public const string sCEParameterName = "Charge d'Exploitation";

        public const string sTypeNameAlveole = "_MivoDor_Alveolé_37cm";
        public const string sTypeNameCollaborant = "_MivoDor_Collaborant_18 cm";
        public const string sTypeNamePreDalles = "_MivoDor_Predalles_22 cm";

        public StructuralFloorInfo(Floor inFloor)
            : base(inFloor)
        {
            RevitFloor = inFloor;
            AllLoads = new List<StructuralLoadInfo>();

            AllContours = GetFloorBoundaryPolygons(new List<Element> { RevitFloor }, RevitFloor.Document.Application.Create.NewGeometryOptions());

            // Only floors with a surface analytical model read or default their load parameters.
            // Other floors keep mCP and mCE at 0.
            if (RevitFloor.GetAnalyticalModel() is AnalyticalModelSurface)
            {
                mCP = -1;
                mCE = -1;
                foreach (Parameter p in RevitFloor.Parameters)
                {
                    if (p.Definition.Name == sCPParameterName)
                    {
                        mCP = p.AsDouble();
                    }
                    else if (p.Definition.Name == sCEParameterName)
                    {
                        mCE = p.AsDouble();
                    }
                }

                // Missing or non-positive parameters fall back to 100 daN/m² permanent and 250
                // daN/m² live load, stored in Revit internal units. Both start at -1, so a floor
                // without either parameter also gets the default.
                if (mCP <= 0) mCP = UnitUtils.ConvertToInternalUnits(100, DisplayUnitType.DUT_DECANEWTONS_PER_SQUARE_METER);
                if (mCE <= 0) mCE = UnitUtils.ConvertToInternalUnits(250, DisplayUnitType.DUT_DECANEWTONS_PER_SQUARE_METER);
            }

            var cs = RevitFloor.FloorType.GetCompoundStructure();
            if (cs != null)
            {
                Material m = RevitFloor.Document.GetElement(cs.GetMaterialId(cs.StructuralMaterialIndex)) as Material;
                if (m != null)
                {
                    var ps = RevitFloor.Document.GetElement(m.StructuralAssetId) as PropertySetElement;
                    if (ps != null && ps.GetStructuralAsset() != null)
                    {
                        // Self-weight is computed only when the structural layer has a material
                        // with a structural asset. Otherwise mCS stays 0.
                        double rho = UnitUtils.ConvertFromInternalUnits(ps.GetStructuralAsset().Density, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER);
                        // For the composite deck type name, the material density is replaced by a
                        // fixed value.
                        if (RevitFloor.FloorType.Name == sTypeNameCollaborant)
                        {
                            rho = 2111;
                        }
                        // Only the structural layer's width counts toward self-weight. Finish and
                        // other layers are ignored.
                        double thickness = UnitUtils.ConvertFromInternalUnits(cs.GetLayerWidth(cs.StructuralMaterialIndex), DisplayUnitType.DUT_METERS);

                        // Self-weight per unit area is density times structural layer thickness
                        // times g. For example, 2500 kg/m³ × 0.20 m = 500 kg/m², and × 9.80665
                        // that is about 4903 N/m², before conversion to internal units.
                        mCS = rho * thickness;
                        mCS *= 9.80665;
                        mCS = UnitUtils.ConvertToInternalUnits(mCS, DisplayUnitType.DUT_NEWTONS_PER_SQUARE_METER);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the lowest horizontal planar face of the solid, meaning its normal has no X or Y
        /// component within _eps. Each of that face's edge loops becomes one polygon. Returns false
        /// when the solid has no such face, and then nothing is added.
        /// </summary>
        private bool GetBoundary(List<List<XYZ>> polygons, Solid solid)
        {
            PlanarFace lowerFace = null;
            foreach (var o in solid.Faces)
            {
                PlanarFace face = o as PlanarFace;


                if (null != face
                  && System.Math.Abs(face.FaceNormal.X) < _eps
                  && System.Math.Abs(face.FaceNormal.Y) < _eps)
                {
                    // Comparing the face origins' Z picks the underside when a top and a bottom
                    // face are both horizontal.
                    if (null == lowerFace || face.Origin.Z < lowerFace.Origin.Z)
                    {
                        lowerFace = face;
                    }
                }
            }

            if (null != lowerFace)
            {
                foreach (EdgeArray loop in lowerFace.EdgeLoops)
                {
                    List<XYZ> poly = new List<XYZ>();

                    foreach (var o in loop)
                    {
                        // Edge curve tessellate start and endpoints but
                        // discretises the edges if required.

                        List<XYZ> pts = ((Edge)o).Tessellate().ToList();

                        // Adjacent edges share endpoints, so corner points appear twice in a row
                        // in the polygon.
                        poly.AddRange(pts);
                    }
                    polygons.Add(poly);
                }
            }
            return null != lowerFace;
        }

        /// <summary>
        /// A floor can yield several solids, and each solid can yield several loops, so one floor
        /// may produce more than one contour.
        /// </summary>
        private List<List<XYZ>> GetFloorBoundaryPolygons(List<Element> floors, Options opt)
        {
            List<List<XYZ>> polygons = new List<List<XYZ>>();

            foreach (Floor floor in floors)
            {
                foreach (var o in floor.get_Geometry(opt))
                {
                    Solid s = o as Solid;
                    if (s != null)
                    {
                        GetBoundary(polygons, s);
                    }
                }
            }

            return polygons;
        }

        public double mCP { get; set; }
        public double mCE { get; set; }
        public double mCS { get; set; }

        public Floor RevitFloor { get; set; }
        public List<List<XYZ>> AllContours { get; set; }
        public List<StructuralLoadInfo> AllLoads { get; set; }

        public double PermanentCoef { get; set; }
        public double ExploitationCoef { get; set; }
    }

    public class StructuralLoadInfo
    {
        public StructuralLoadInfo(AreaLoad al)
        {
            RevitAreaLoad = al;
            AllContours = new List<List<XYZ>>();
            foreach (CurveLoop cl in RevitAreaLoad.GetLoops())
            {
                List<XYZ> contour = new List<XYZ>();
                foreach (Curve inCurve in cl)
                {
                    // Both endpoints of every curve are stored, so each contour lists its shared
                    // corners twice. Consumers must treat it as pairs of segment endpoints.
                    contour.Add(inCurve.GetEndPoint(0));
                    contour.Add(inCurve.GetEndPoint(1));
                }
                AllContours.Add(contour);
            }
        }
        public List<List<XYZ>> AllContours { get; set; }

        public AreaLoad RevitAreaLoad;
        public void AddMeshToRenderer(MivoDorRenderer.Renderer inRenderer)
        {
            var geo = RevitAreaLoad.get_Geometry(RevitAreaLoad.Document.Application.Create.NewGeometryOptions());
            if (geo != null)
            {
                MivoDorRenderer.Mesh m = new MivoDorRenderer.Mesh();
                foreach (var o in geo)
                {
                    Line l = o as Line;
                    if (l != null)
                    {
                        XYZ start = l.Origin;
                        XYZ end = l.Origin + l.Direction * l.Length;

                        // The outline is lifted above the load's plane in proportion to the load
                        // magnitude, so larger loads are drawn higher.
                        double offset = System.Math.Abs(RevitAreaLoad.ForceVector1.Z);
                        offset /= 250.0;    //Pour passer des N/m² au mm

                        start = new XYZ(start.X, start.Y, start.Z + offset);
                        end = new XYZ(end.X, end.Y, end.Z + offset);
                        m.AddContourVertex(start.X, start.Y, start.Z);
                        m.AddContourVertex(end.X, end.Y, end.Z);

                        XYZ dir = l.Direction * l.Length;
                        double L = UnitUtils.ConvertToInternalUnits(1.0, DisplayUnitType.DUT_METERS);
                        // Vertical ticks are drawn every metre along the edge, starting at the
                        // edge origin. The final tick lands on the end point only when the length
                        // is a whole number of metres.
                        for (double i = 0; i <= dir.GetLength(); i += L)
                        {
                            start = l.Origin + (i) * l.Direction;
                            end = new XYZ(start.X, start.Y, start.Z + offset);
                            m.AddContourVertex(start.X, start.Y, start.Z);
                            m.AddContourVertex(end.X, end.Y, end.Z);

                            // Each tick gets two slanted strokes that start 0.1 m to either side
                            // of its foot, along the edge, and rise 0.1 internal units. Together
                            // they form an arrowhead pointing down at the edge.
                            XYZ arrow = l.Origin + (i - L / 10.0) * l.Direction;
                            end = new XYZ(arrow.X, arrow.Y, arrow.Z + 0.1);
                            m.AddContourVertex(start.X, start.Y, start.Z);
                            m.AddContourVertex(end.X, end.Y, end.Z);

                            arrow = l.Origin + (i + L / 10.0) * l.Direction;
                            end = new XYZ(arrow.X, arrow.Y, arrow.Z + 0.1);
                            m.AddContourVertex(start.X, start.Y, start.Z);
                            m.AddContourVertex(end.X, end.Y, end.Z);
                        }

                    }
                }
                // The mesh carries the area load's element id, so the viewer can map it back to
                // the Revit element.
                m.SetId(RevitAreaLoad.Id.IntegerValue);
                inRenderer.AddMesh(m);
            }
        }
    }

    public class StructuralProjectInfo
    {
        public StructuralProjectInfo(Document inDoc)
        {
            RevitDocument = inDoc;

            // An element id read from the first line of this file triggers a debugger break when
            // that element is linked. A parse or read failure is swallowed and leaves the id at
            // -1. The field is static, so a value read once persists for later instances.
            if (System.IO.File.Exists(@"C:\Users\user1\Documents\MivoDor\test.txt"))
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(@"C:\Users\user1\Documents\MivoDor\test.txt"))
                    {
                        string s = sr.ReadLine();
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            sElementId = System.Int32.Parse(s);
                        }
                        sr.Close();
                    }
                }
                catch { }
            }

            double perm = 1;
            double exp = 1;

            ServerCommunication.GetFloorLoadConstants(out exp, out perm);


            // Floors must be collected first. LinkAreaLoadsWithFloors looks up hosts in mFloors,
            // and MakeElementsLinks iterates every collected element.
            GetAllFloors(exp, perm);
            GetAllWalls();
            GetAllBeams();
            GetAllColumns();

            // Area loads must be attached to floors before MakeElementsLinks runs, because that
            // step copies each floor's AllLoads into beam FloorLoads.
            LinkAreaLoadsWithFloors();

            MakeElementsLinks();

            // A beam that is both father and child of the same element has that mutual link
            // removed on both lists. This breaks two-element cycles in the support graph, but only
            // from the beam's side.
            foreach (StructuralElementInfo sei in mAllStructuralElements)
            {
                if (sei is StructuralBeamInfo)
                {
                    // Iterating backwards keeps indices valid while RemoveAt shrinks the list.
                    for (int i = sei.AllSupportingFathers.Count - 1; i >= 0; --i)
                    {
                        if (sei.AllSupportedChilds.Find(x => x.RevitElement.Id == sei.AllSupportingFathers[i].RevitElement.Id) != null)
                        {
                            sei.AllSupportedChilds.Remove(sei.AllSupportedChilds.Find(x => x.RevitElement.Id == sei.AllSupportingFathers[i].RevitElement.Id));
                            sei.AllSupportingFathers.RemoveAt(i);
                        }
                    }
                }
            }

            // For each beam carried by this beam, the supported beam's end closer to this beam's
            // start point is recorded as a force handle. Points already present within _eps on
            // each axis are not added again.
            foreach (StructuralBeamInfo stf in mBeams)
            {
                foreach (StructuralElementInfo child in stf.AllSupportedChilds)
                {
                    if (child is StructuralBeamInfo)
                    {
                        StructuralBeamInfo l = child as StructuralBeamInfo;
                        XYZ p = l.StartPt;
                        XYZ diff = stf.StartPt - l.StartPt;
                        if ((stf.StartPt - l.EndPt).GetLength() < diff.GetLength())
                        {
                            p = l.EndPt;
                        }

                        bool found = false;
                        foreach (XYZ handle in stf.ForceHandles)
                        {
                            if (System.Math.Abs(handle.X - p.X) < _eps && System.Math.Abs(handle.Y - p.Y) < _eps && System.Math.Abs(handle.Z - p.Z) < _eps)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            stf.ForceHandles.Add(p);
                        }
                    }
                }
            }
        }

        private void LinkAreaLoadsWithFloors()
        {
            mLoads = new List<StructuralLoadInfo>();

            FilteredElementCollector fecarloads
              = new FilteredElementCollector(RevitDocument);

            fecarloads.OfCategory(BuiltInCategory.OST_AreaLoad);

            foreach (Autodesk.Revit.DB.Element elem in fecarloads)
            {
                if (elem is AreaLoad)
                {
                    AreaLoad al = elem as AreaLoad;
                    StructuralLoadInfo sli = new StructuralLoadInfo(al);
                    mLoads.Add(sli);

                    // Unhosted area loads are kept in mLoads for display but are attached to no
                    // floor.
                    if (al.IsHosted)
                    {
                        Element host = elem.Document.GetElement(al.HostElement.GetElementId());
                        if (host is Floor)
                        {
                            StructuralFloorInfo found = mFloors.Find(x => x.RevitFloor.Id == host.Id);
                            if (found != null)
                            {
                                found.AllLoads.Add(sli);
                            }
                        }
                    }
                }
            }
        }


        private void MakeElementsLinks()
        {
            // Linking is only attempted if at least one element has analytical supports. Otherwise
            // every element list entry is cleared and the user is asked to rerun the support
            // analysis. Callers must therefore handle an empty mAllStructuralElements.
            bool analyticalModelisOK = false;
            foreach (StructuralElementInfo sei in mAllStructuralElements)
            {
                if (sei.AnalyticalModel != null
                    && sei.AnalyticalModel.GetAnalyticalModelSupports().Count > 0)
                {
                    analyticalModelisOK = true;
                    break;
                }
            }

            if (!analyticalModelisOK)
            {
                System.Windows.Forms.MessageBox.Show("Le modèle analytique n'est pas à jour et MivoDor ne peut démarrer de calculs. Veuillez lancer manuellement une analyse des conditions d'appuie depuis l'onglet \"Analyse\" dans revit");
                mAllStructuralElements.Clear();
                return;
            }

            foreach (StructuralElementInfo sei in mAllStructuralElements)
            {
                if (sei.AnalyticalModel != null)
                {
                    IList<AnalyticalModelSupport> supports = sei.AnalyticalModel.GetAnalyticalModelSupports();

                    if (sElementId != -1 && sei.RevitElement.Id.IntegerValue == sElementId)
                    {
                        System.Diagnostics.Debugger.Break();
                    }

                    // Floors are linked to every wall whose base and top levels bracket the
                    // floor's level, with both bounds inclusive. This is purely by elevation, with
                    // no plan overlap test, and these links are not deduplicated.
                    if (sei is StructuralFloorInfo)
                    {
                        StructuralFloorInfo sfi = sei as StructuralFloorInfo;
                        Level l = sfi.RevitFloor.Document.GetElement(sfi.RevitFloor.LevelId) as Level;

                        foreach (StructuralWallInfo swi in mWalls)
                        {
                            Parameter attachBottom = swi.RevitWall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                            Parameter attachTop = swi.RevitWall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
                            if (attachBottom != null && attachTop != null)
                            {
                                Level bottom = sfi.RevitElement.Document.GetElement(attachBottom.AsElementId()) as Level;
                                Level top = sfi.RevitElement.Document.GetElement(attachTop.AsElementId()) as Level;
                                if (top != null && bottom != null)
                                { 
                                    if (l.Elevation >= bottom.Elevation
                                        && l.Elevation <= top.Elevation)
                                    {
                                        sei.AllSupportingFathers.Add(swi);
                                        swi.AllSupportedChilds.Add(sei);
                                    }
                                }
                            }
                        }
                    }

                    foreach (AnalyticalModelSupport ams in supports)
                    {
                        ElementId eiAMPere = ams.GetSupportingElement();
                        Element analyticalPere = RevitDocument.GetElement(eiAMPere);

                        if (analyticalPere is AnalyticalModel)
                        {
                            AnalyticalModel am = analyticalPere as AnalyticalModel;
                            if (am.GetElementId() != null)
                            {
                                StructuralElementInfo info = mAllStructuralElements.Find(x => x.RevitElement.Id == am.GetElementId());
                                if (info != null)
                                { 
                                    // These pairs are ignored even when Revit reports them as
                                    // supports. A column is never carried by a beam or floor, a
                                    // floor never by a column, and a wall never by a floor or
                                    // beam.
                                    if (sei is StructuralColumnInfo && info is StructuralBeamInfo)
                                    {
                                        continue;
                                    }
                                    if (sei is StructuralColumnInfo && info is StructuralFloorInfo)
                                    {
                                        continue;
                                    }
                                    if (sei is StructuralFloorInfo && info is StructuralColumnInfo)
                                    {
                                        continue;
                                    }
                                    if (sei is StructuralWallInfo && info is StructuralFloorInfo)
                                    {
                                        continue;
                                    }
                                    if (sei is StructuralWallInfo && info is StructuralBeamInfo)
                                    {
                                        continue;
                                    }
                                    // Links are added only once per pair, by element id, so
                                    // repeated supports do not duplicate children or fathers.
                                    if (info.AllSupportedChilds.Find(x => x.RevitElement.Id == sei.RevitElement.Id) == null)
                                    {
                                        info.AllSupportedChilds.Add(sei);
                                    }
                                    if (sei.AllSupportingFathers.Find(x => x.RevitElement.Id == info.RevitElement.Id) == null)
                                    {
                                        sei.AllSupportingFathers.Add(info);
                                    }

                                    // Each time a beam supports a floor, one FloorLoad with SLI
                                    // null carries the floor's own permanent, live and self-weight
                                    // values and coefficients. Then one FloorLoad per hosted area
                                    // load follows, carrying only the SLI.
                                    if (info is StructuralBeamInfo && sei is StructuralFloorInfo)
                                    {
                                        StructuralBeamInfo sbi = info as StructuralBeamInfo;
                                        StructuralFloorInfo sfi = sei as StructuralFloorInfo;

                                        StructuralBeamInfo.FloorLoad fl = new StructuralBeamInfo.FloorLoad();
                                        fl.FloorId = sfi.RevitFloor.Id.IntegerValue;
                                        fl.SLI = null;
                                        fl.FloorCP = sfi.mCP;
                                        fl.FloorCE = sfi.mCE;
                                        fl.FloorCS = sfi.mCS;
                                        fl.ExploitationCoef = sfi.ExploitationCoef;
                                        fl.PermanentCoef = sfi.PermanentCoef;
                                        sbi.FloorLoads.Add(fl);

                                        foreach (StructuralLoadInfo sli in sfi.AllLoads)
                                        {
                                            StructuralBeamInfo.FloorLoad fls = new StructuralBeamInfo.FloorLoad();
                                            fls.FloorId = sfi.RevitFloor.Id.IntegerValue;
                                            fls.SLI = sli;
                                            sbi.FloorLoads.Add(fls);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void GetAllFloors(double permanentCoef, double exploitationCoef)
        {
            mFloors = new List<StructuralFloorInfo>();
            // Each collector creates the shared list only if it is still null, so the call order
            // among them does not matter for the list itself.
            if (mAllStructuralElements == null) mAllStructuralElements = new List<StructuralElementInfo>();

            FilteredElementCollector fecfloors
              = new FilteredElementCollector(RevitDocument);
            fecfloors.OfCategory(BuiltInCategory.OST_Floors);

            foreach (Autodesk.Revit.DB.Element elem in fecfloors)
            {
                Floor foundFloor = elem as Floor;

                if (foundFloor != null)
                {
                    StructuralFloorInfo sfi = new StructuralFloorInfo(foundFloor);
                    sfi.PermanentCoef = permanentCoef;
                    sfi.ExploitationCoef = exploitationCoef;
                    mFloors.Add(sfi);
                    mAllStructuralElements.Add(sfi);
                }
            }
        }

        private void GetAllBeams()
        {
            mBeams = new List<StructuralBeamInfo>();
            if (mAllStructuralElements == null) mAllStructuralElements = new List<StructuralElementInfo>();

            FilteredElementCollector fecfloors
              = new FilteredElementCollector(RevitDocument);
            fecfloors.OfCategory(BuiltInCategory.OST_StructuralFraming);


            foreach (Autodesk.Revit.DB.Element elem in fecfloors)
            {
                FamilyInstance foundFamilyInstance = elem as FamilyInstance;

                if (foundFamilyInstance != null)
                {
                    StructuralBeamInfo foundBeam = new StructuralBeamInfo(foundFamilyInstance);
                    // On ne récupère que les poutres horizontales
                    if (System.Math.Abs(foundBeam.StartPt.Z - foundBeam.EndPt.Z) > 0.000001)
                    {
                        continue;
                    }

                    mBeams.Add(foundBeam);
                    mAllStructuralElements.Add(foundBeam);
                }
            }
        }

        private void GetAllColumns()
        {
            mColumns = new List<StructuralColumnInfo>();
            if (mAllStructuralElements == null) mAllStructuralElements = new List<StructuralElementInfo>();

            FilteredElementCollector fecfloors
              = new FilteredElementCollector(RevitDocument);
            fecfloors.OfCategory(BuiltInCategory.OST_StructuralColumns);

            foreach (Autodesk.Revit.DB.Element elem in fecfloors)
            {
                FamilyInstance fi = elem as FamilyInstance;

                if (fi != null)
                {
                    StructuralColumnInfo sci = new StructuralColumnInfo(fi);
                    // Columns without both end points are dropped, since the force-handle and
                    // linking logic relies on them.
                    if (sci.StartPt != null && sci.EndPt != null)
                    {
                        mColumns.Add(sci);
                        mAllStructuralElements.Add(sci);
                    }
                }
            }
        }

        private void GetAllWalls()
        {
            mWalls = new List<StructuralWallInfo>();
            if (mAllStructuralElements == null) mAllStructuralElements = new List<StructuralElementInfo>();

            FilteredElementCollector fecfloors
              = new FilteredElementCollector(RevitDocument);
            fecfloors.OfCategory(BuiltInCategory.OST_Walls);

            foreach (Autodesk.Revit.DB.Element elem in fecfloors)
            {
                Wall foundWall = elem as Wall;

                // Walls without an analytical model are skipped entirely. They can neither support
                // floors nor appear in any link.
                if (foundWall != null && foundWall.GetAnalyticalModel() != null)
                {
                    StructuralWallInfo swi = new StructuralWallInfo(foundWall);
                    mWalls.Add(swi);
                    mAllStructuralElements.Add(swi);
                }
            }
        }
        public Document RevitDocument;
        public List<StructuralElementInfo> mAllStructuralElements;
        public List<StructuralFloorInfo> mFloors;
        public List<StructuralBeamInfo> mBeams;
        public List<StructuralColumnInfo> mColumns;
        public List<StructuralWallInfo> mWalls;
        public List<StructuralLoadInfo> mLoads;

        private static int sElementId = -1;

        public const double _eps = 1.0e-9;

    }
}

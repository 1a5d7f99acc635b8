/*
 * Builds the analysis data for one Revit floor. The constructor gathers the floor's outline
 * polygons through GetFloorBoundaryPolygons and GetBoundary, which take the lowest horizontal face
 * of each solid. It reads the permanent and live area loads from parameters, with defaults, and
 * computes a self weight from the structural layer. AllLoads starts empty, and PermanentCoef and
 * ExploitationCoef are not set here, so other code fills them.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace MivoDor.Datas
{
    public class StructuralFloorInfo : StructuralElementInfo
    {
        /// <summary>
        /// Tolerance for treating a face normal's X and Y components as zero, which means the face
        /// is horizontal.
        /// </summary>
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

            // The floor's own document supplies the geometry options, so the contours are ready
            // before any load is read.
            AllContours = GetFloorBoundaryPolygons(new List<Element> { RevitFloor }, RevitFloor.Document.Application.Create.NewGeometryOptions());

            // The loads are read only for a surface analytical model; otherwise mCP and mCE keep
            // their default of 0.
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

                // A parameter that is missing, or is zero or below, leaves -1 or a non-positive
                // value, and this falls back to 100 daN/m² for permanent load and 250 daN/m² for
                // live load.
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
                        // Density is taken in kg/m³, so that density × thickness in metres × g
                        // gives N/m². For example, 2500 kg/m³ × 0.2 m = 500 kg/m², and × 9.80665 ≈
                        // 4903 N/m².
                        double rho = UnitUtils.ConvertFromInternalUnits(ps.GetStructuralAsset().Density, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER);
                        // For this floor type, the fixed density below replaces the one from the
                        // material's structural asset.
                        if (RevitFloor.FloorType.Name == sTypeNameCollaborant)
                        {
                            rho = 2111;
                        }
                        // Only the structural layer's width counts, not the full compound
                        // thickness.
                        double thickness = UnitUtils.ConvertFromInternalUnits(cs.GetLayerWidth(cs.StructuralMaterialIndex), DisplayUnitType.DUT_METERS);

                        mCS = rho * thickness;
                        mCS *= 9.80665;
                        mCS = UnitUtils.ConvertToInternalUnits(mCS, DisplayUnitType.DUT_NEWTONS_PER_SQUARE_METER);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the horizontal planar face with the lowest origin Z, then turns each of its edge
        /// loops into one point list. Edges are tessellated one after another, so a vertex shared
        /// by two edges appears twice in a row. Returns false, and adds nothing, when the solid has
        /// no horizontal planar face.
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

                        poly.AddRange(pts);
                    }
                    polygons.Add(poly);
                }
            }
            return null != lowerFace;
        }

        /// <summary>
        /// Every element is cast to Floor, so any other element type throws. Only solids directly
        /// in the geometry are read, and a geometry instance contributes nothing. The result of
        /// GetBoundary is ignored.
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
}

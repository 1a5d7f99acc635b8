/*
 * Holds one Revit area load as point contours, and draws it into the renderer as an outline raised
 * above the load plane. Along each edge, vertical ticks with small arrowheads are drawn at
 * one-metre spacing.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace MivoDor.Datas
{
    public class StructuralLoadInfo
    {
        public StructuralLoadInfo(AreaLoad al)
        {
            RevitAreaLoad = al;
            AllContours = new List<List<XYZ>>();
            // Each curve adds both of its endpoints, so corners shared by consecutive curves are
            // duplicated and arcs reduce to their chords.
            foreach (CurveLoop cl in RevitAreaLoad.GetLoops())
            {
                List<XYZ> contour = new List<XYZ>();
                foreach (Curve inCurve in cl)
                {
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
            // Only Line objects in the geometry are drawn. Every vertex pair added to the mesh is
            // one segment.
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

                        double offset = System.Math.Abs(RevitAreaLoad.ForceVector1.Z);
                        // The outline's height scales with the magnitude of the first force
                        // vector's Z component. For example, |Z| = 2500 gives an offset of 10
                        // internal units.
                        offset /= 250.0;    //Pour passer des N/m² au mm

                        start = new XYZ(start.X, start.Y, start.Z + offset);
                        end = new XYZ(end.X, end.Y, end.Z + offset);
                        m.AddContourVertex(start.X, start.Y, start.Z);
                        m.AddContourVertex(end.X, end.Y, end.Z);

                        XYZ dir = l.Direction * l.Length;
                        double L = UnitUtils.ConvertToInternalUnits(1.0, DisplayUnitType.DUT_METERS);
                        // Ticks start at i = 0 and step by one metre up to the line's length
                        // inclusive. A 2.5 m edge therefore gets ticks at 0, 1 and 2 m.
                        for (double i = 0; i <= dir.GetLength(); i += L)
                        {
                            start = l.Origin + (i) * l.Direction;
                            end = new XYZ(start.X, start.Y, start.Z + offset);
                            m.AddContourVertex(start.X, start.Y, start.Z);
                            m.AddContourVertex(end.X, end.Y, end.Z);

                            // The two arrowhead strokes run from the tick's foot on the line to
                            // points a tenth of a metre before and after it, raised 0.1 internal
                            // units.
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
                // The mesh carries the area load's element id and is added even when the geometry
                // holds no lines.
                m.SetId(RevitAreaLoad.Id.IntegerValue);
                inRenderer.AddMesh(m);
            }
        }
    }
}

/*
 * Spreads each floor's area onto the beams that carry it by scanning the floor in thin strips. The
 * floor outline and each area-load outline are projected into a flat frame whose X axis follows
 * the floor's span direction, and the supporting beams and walls are projected into the same
 * frame. Each strip is cut by the outline into inside spans. Each support that crosses a span
 * receives the part of the span reaching halfway to the neighbouring crossings, multiplied by the
 * strip height. The result is added to the beam's matching FloorLoad entry, and area with no
 * matching entry is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;

using MivoDor.Dialogs;

namespace MivoDor.Datas
{
    /// <summary>
    /// Holds no state apart from sDebugBeamId. All of the work is done by the static Calculate
    /// method.
    /// </summary>
    public class LoadsCalculator
    {
        private const double _offset = 0.1;
        /// <summary>
        /// Tolerance passed to every MathUtils comparison in the scan.
        /// </summary>
        public const double _eps = 1e-6;
        /// <summary>
        /// Set by the analysis command before Calculate runs. While it is null, DbgMsg returns an
        /// empty string.
        /// </summary>
        public static ElementId sDebugBeamId = null;
        private static string DbgMsg(string oldMsg, string newTxt)
        {
            if (sDebugBeamId != null)
            {
                return oldMsg + newTxt + "\r\n";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns nothing. Only floors in spi are processed, and the results are added to the Area
        /// of FloorLoad entries on their supporting beams.
        /// </summary>
        public static void Calculate(StructuralProjectInfo spi)
        {
            string DebugMessage = "";
            // hyp fonctionne si les poutres et les dalles sont des rectangles/parallélogrammes (si il y a des trous, il faut enlever les tests sur les X)
            foreach (StructuralElementInfo SEI in spi.mAllStructuralElements)
            {

                // => floor evaluation
                if ((SEI is StructuralFloorInfo))
                {
                    StructuralFloorInfo sfi = (SEI as StructuralFloorInfo);
                    // These two lists run in parallel. Index 0 holds the floor's own contours with
                    // a null load id. Each later index holds one area load's contours and its id,
                    // so contourIndex picks the id that matches each contour.
                    List<List<List<XYZ>>> LoadedAreaContours = new List<List<List<XYZ>>>();
                    List<ElementId> LoadedAreaLoadProceduresIds = new List<ElementId>();
                    LoadedAreaContours.Add(sfi.AllContours);
                    LoadedAreaLoadProceduresIds.Add(null);
                    foreach (StructuralLoadInfo sli in sfi.AllLoads)
                    {
                        LoadedAreaContours.Add(sli.AllContours);
                        LoadedAreaLoadProceduresIds.Add(sli.RevitAreaLoad.Id);
                    }

                    int contourIndex = 0;
                    foreach (List<List<XYZ>> llr in LoadedAreaContours)
                    {
                        ElementId loadId = LoadedAreaLoadProceduresIds[contourIndex++];
                        // OX follows SpanDirectionAngle in the XY plane, and OY = OZ × OX is the
                        // horizontal axis across the span. Scan lines have a constant OY, so they
                        // run along the span. Example: an angle of 0 gives OX = (1,0,0) and OY =
                        // (0,1,0).
                        XYZ OX = new XYZ(Math.Cos(sfi.RevitFloor.SpanDirectionAngle), Math.Sin(sfi.RevitFloor.SpanDirectionAngle), 0).Normalize();
                        XYZ OZ = new XYZ(0, 0, 1).Normalize();

                        XYZ OY = OZ.CrossProduct(OX);
                        OY = OY.Normalize();

                        // Rebuilding OX from OY and OZ keeps the three axes perpendicular to each
                        // other and of unit length.
                        OX = OY.CrossProduct(OZ);
                        OX = OX.Normalize();

                        BBox AreaBBox = new BBox();

                        List<List<XYZ>> FloorLoadedContour = new List<List<XYZ>>();
                        // set a plane system
                        foreach (List<XYZ> loadedRegion in llr)
                        {
                            List<XYZ> proj2Ddr = new List<XYZ>();
                            foreach (XYZ point in loadedRegion)
                            {
                                // Height is discarded: each point becomes (along span, across
                                // span, 0), so a sloped contour is treated as flat.
                                XYZ projected = new XYZ(point.DotProduct(OX), point.DotProduct(OY), 0);
                                AreaBBox.Enlarge(projected);
                                proj2Ddr.Add(projected);
                            }
                            FloorLoadedContour.Add(proj2Ddr);
                        }

                        // prepare beam & wall data
                        List<KeyValuePair<XYZ, XYZ>> StructElemsExtremities = new List<KeyValuePair<XYZ, XYZ>>();
                        // recuperation des extremités des poutres et murs porteurs
                        List<StructuralBeamInfo> RefBeamArray = new List<StructuralBeamInfo>();

                        // StructElemsExtremities and RefBeamArray share indices. A wall puts null
                        // into RefBeamArray, so it still splits spans, but the area it takes is
                        // not stored anywhere.
                        foreach (StructuralElementInfo sei in SEI.AllSupportingFathers)
                        {
                            if (sei is StructuralBeamInfo)
                            {
                                StructuralBeamInfo sbi = (sei as StructuralBeamInfo);
                                LocationCurve lc = sbi.RevitBeam.Location as LocationCurve;
                                // A beam with no curve location is left out entirely and plays no
                                // part in the split.
                                if (lc != null)
                                {
                                    // The Z value of 1 does not affect the projection, because OX
                                    // and OY both have a zero Z component.
                                    XYZ start = new XYZ(lc.Curve.GetEndPoint(0).X, lc.Curve.GetEndPoint(0).Y, 1);
                                    XYZ end = new XYZ(lc.Curve.GetEndPoint(1).X, lc.Curve.GetEndPoint(1).Y, 1);

                                    XYZ p0 = new XYZ(start.DotProduct(OX), start.DotProduct(OY), 0);
                                    XYZ p1 = new XYZ(end.DotProduct(OX), end.DotProduct(OY), 0);
                                    StructElemsExtremities.Add(new KeyValuePair<XYZ, XYZ>(p0, p1));
                                    RefBeamArray.Add(sbi);
                                }
                            }
                            else if(sei is StructuralWallInfo)
                            {
                                Curve lc = (((sei as StructuralWallInfo).RevitWall.Location as LocationCurve).Curve);
                                XYZ start = new XYZ(lc.GetEndPoint(0).X, lc.GetEndPoint(0).Y, 1);
                                XYZ end = new XYZ(lc.GetEndPoint(1).X, lc.GetEndPoint(1).Y, 1);

                                XYZ p0 = new XYZ(start.DotProduct(OX), start.DotProduct(OY), 0);
                                XYZ p1 = new XYZ(end.DotProduct(OX), end.DotProduct(OY), 0);
                                StructElemsExtremities.Add(new KeyValuePair<XYZ, XYZ>(p0, p1));
                                RefBeamArray.Add(null);
                            }
                        }

                        

                        // 5 cm converted to Revit internal units. It is used both as the step
                        // between scan lines and as the strip height multiplied into each area.
                        double AreaUnit = UnitUtils.ConvertToInternalUnits(5, DisplayUnitType.DUT_CENTIMETERS);
                        // Scans from the lowest to the highest projected Y, with the top edge
                        // included within _eps.
                        for (double y = AreaBBox.Min.Y; MathUtils.IsLowerOrEqual(y, AreaBBox.Max.Y, _eps); y += AreaUnit)
                        {
                            List<XYZ> interSects = new List<XYZ>();
                            // Every contour of the region, outer and inner, is cut, so a hole adds
                            // an extra pair of crossings.
                            for (int i = 0; i < FloorLoadedContour.Count; i++)
                            {
                                for (int j = 0; j < FloorLoadedContour[i].Count; j++)
                                {
                                    XYZ vector0 = FloorLoadedContour[i][j];
                                    // Indices wrap around so that the last vertex joins back to
                                    // the first. vector2, the vertex after the edge, shows how the
                                    // contour leaves the line.
                                    XYZ vector1 = FloorLoadedContour[i][(j + 1) % FloorLoadedContour[i].Count];
                                    XYZ vector2 = FloorLoadedContour[i][(j + 2) % FloorLoadedContour[i].Count];
                                    // skip a segment wholly on one side; one touching the line at
                                    // a vertex goes to the special cases below
                                    if (MathUtils.IsLower(vector0.Y, y, _eps) && MathUtils.IsLower(vector1.Y, y, _eps)
                                        || MathUtils.IsHigher(vector0.Y, y, _eps) && MathUtils.IsHigher(vector1.Y, y, _eps))
                                        continue;

                                    // cas spécial : point d'inflexion en envers
                                    if (MathUtils.IsEqual(vector0.Y, y, _eps))
                                    {
                                        if (!MathUtils.IsEqual(vector1.Y, y, _eps) || MathUtils.IsEqual(vector2.Y, y, _eps)) // on attend le prochain segment pour savoir
                                            continue;
                                        // Walks backwards over the vertices lying on the line to
                                        // find where the flat run begins and the Y of the vertex
                                        // before it, which shows the side the contour came from.
                                        double val = vector0.Y;
                                        XYZ runStart = vector0;
                                        for (int k = 1; k < FloorLoadedContour[i].Count; k++)
                                        {
                                            XYZ previous = FloorLoadedContour[i][(j + FloorLoadedContour[i].Count - k) % FloorLoadedContour[i].Count];
                                            val = previous.Y;
                                            if (!MathUtils.IsEqual(val, y, _eps))
                                                break;
                                            runStart = previous;
                                        }
                                        // Example with y = 0 and the contour (0,-1) → (2,0) →
                                        // (4,0) → (6,1): it arrives from below and leaves above,
                                        // giving one crossing at the run start (2,0). Leaving
                                        // below would be a touch and give no crossing. When the
                                        // contour arrives from above, the run end vector1 is used
                                        // instead.
                                        if (val < y)// le contour décendait
                                        {
                                            if (MathUtils.IsLower(vector2.Y, y, _eps))// est il encore en dessous ?
                                                continue;
                                            else
                                                interSects.Add(runStart);
                                        }
                                        else// le contour montait
                                        {
                                            if (MathUtils.IsHigher(vector2.Y, y, _eps))// est il encore au dessus ?
                                                continue;
                                            else
                                                interSects.Add(vector1);
                                        }
                                    }
                                    // cas special : point d'inflexion en point culminant (else: the
                                    // end of a flat run, handled above, counts only once)
                                    else if (MathUtils.IsEqual(vector1.Y, y, _eps))
                                    {
                                        if (MathUtils.IsLower(vector0.Y, y, _eps) && MathUtils.IsLower(vector2.Y, y, _eps)
                                            || MathUtils.IsHigher(vector0.Y, y, _eps) && MathUtils.IsHigher(vector2.Y, y, _eps)
                                            || MathUtils.IsEqual(vector2.Y, y, _eps)) // on attend le prochain segment pour savoir
                                            continue;
                                        interSects.Add(vector1);
                                    }
                                    else
                                    {

                                        // s is the fraction of the edge at which the line is
                                        // crossed. Example: vector0.Y = 0, vector1.Y = 4 and y = 1
                                        // give s = 0.25. The two Y values lie on opposite sides of
                                        // y here, so they cannot be equal.
                                        double s = (y - vector0.Y) / (vector1.Y - vector0.Y);
                                        interSects.Add(vector0 + (vector1 - vector0) * s);
                                    }
                                }
                            }
                            // Fewer than two crossings leave no inside span on this line.
                            if (interSects.Count == 0 || interSects.Count == 1)
                            {
                                // only 0 or 1 
                                continue;
                            }
                            // Once sorted by X, the crossings pair up as (0,1), (2,3) and so on,
                            // and each pair bounds a stretch that lies inside the region.
                            interSects.Sort(delegate(XYZ a, XYZ b) { return a.X.CompareTo(b.X); });

                            List<XYZ> interSects2 = new List<XYZ>();

                            for (int i = 0; i < StructElemsExtremities.Count; i++)
                            {
                                XYZ vector0 = StructElemsExtremities[i].Key;
                                XYZ vector1 = StructElemsExtremities[i].Value;
                                // test the segment normally (not at the extremeties)
                                if (MathUtils.IsLowerOrEqual(vector0.Y, y, _eps) && MathUtils.IsLowerOrEqual(vector1.Y, y, _eps)
                                    || MathUtils.IsHigherOrEqual(vector0.Y, y, _eps) && MathUtils.IsHigherOrEqual(vector1.Y, y, _eps))
                                    continue;

                                // Reaching this line means the support crosses the scan line
                                // strictly between its ends. A support that ends on the line, or
                                // that runs along the span, was skipped and gets no area from this
                                // line.
                                double s = (y - vector0.Y) / (vector1.Y - vector0.Y);
                                // The support's index i is kept in Y so that its entry in
                                // RefBeamArray can still be found after sorting by X.
                                interSects2.Add(new XYZ(vector0.X + (vector1.X - vector0.X) * s, i, 0));
                            }
                            // tester le signe du résultat, si il y a un changement de +|- vers -|+ : un poutre à été traversée, on doit l'ajouter à la description globale de la poutre
                            interSects2.Sort(delegate(XYZ a, XYZ b) { return a.X.CompareTo(b.X); });

                            // startSplitBeamPoint points at the left crossing of the current
                            // inside span. lastPointInBorder is where the next support's share
                            // begins, starting at the left edge of the first span.
                            int startSplitBeamPoint = 0;
                            double lastPointInBorder = interSects[startSplitBeamPoint].X;
                            for (int i = 0; i < interSects2.Count; i++)
                            {
                                double valCourantSeg = interSects2[i].X;

                                // A crossing that lies left of where the previous share ended, by
                                // more than _eps, is skipped.
                                if (MathUtils.IsLower(valCourantSeg - lastPointInBorder, 0.0, _eps) && !MathUtils.IsEqual(valCourantSeg, lastPointInBorder, _eps))
                                {
                                    continue;
                                }
                                // Steps to the next inside span while the support lies beyond the
                                // right edge of the current span. The new span's left edge becomes
                                // the start of the share.
                                while (MathUtils.IsHigher(valCourantSeg, interSects[startSplitBeamPoint + 1].X, _eps))
                                {
                                    startSplitBeamPoint += 2;
                                    if (startSplitBeamPoint + 1 >= interSects.Count)
                                        break;
                                    lastPointInBorder = interSects[startSplitBeamPoint].X;
                                }
                                // No span is left to the right, so none of the remaining sorted
                                // crossings can receive area on this line.
                                if (startSplitBeamPoint + 1 >= interSects.Count)
                                {
                                    break;
                                }
                                // The share ends at the span's right edge, or halfway to the next
                                // support if that support is within the span. Example: a span from
                                // 0 to 10 with beams at 2 and 8 gives the first beam 0 to 5 and
                                // the second 5 to 10, each multiplied by AreaUnit.
                                double currentX = interSects[startSplitBeamPoint + 1].X;
                                if (i < (interSects2.Count - 1))
                                    if (MathUtils.IsLowerOrEqual(interSects2[i + 1].X, currentX, _eps)) // il y a une poutre commune ?
                                        currentX = (valCourantSeg + interSects2[i + 1].X) * 0.5;
                                // Walls, which have null entries, get no recorded area, but
                                // lastPointInBorder still moves past their share below.
                                if (RefBeamArray[(int)interSects2[i].Y] != null)
                                {
                                    if (loadId != null)
                                    {
                                        // Area from an area-load contour goes to the beam's
                                        // FloorLoad that is tied to that load. If the beam has no
                                        // such entry, the area is dropped.
                                        StructuralBeamInfo.FloorLoad loadFoundCache = RefBeamArray[(int)interSects2[i].Y].FloorLoads.Find(delegate(StructuralBeamInfo.FloorLoad obj)
                                        { return obj.SLI != null && obj.SLI.RevitAreaLoad.Id == loadId; });
                                        if (loadFoundCache != null)
                                        {
                                            loadFoundCache.Area += AreaUnit * (currentX - lastPointInBorder);
                                        } 
                                    }
                                    else
                                    {
                                        // Area from the floor's own contour goes to the FloorLoad
                                        // whose FloorId equals this floor's integer id.
                                        StructuralBeamInfo.FloorLoad loadFoundCache = RefBeamArray[(int)interSects2[i].Y].FloorLoads.Find(delegate(StructuralBeamInfo.FloorLoad obj)
                                        { return obj.FloorId == sfi.RevitFloor.Id.IntegerValue; });
                                        if (loadFoundCache != null)
                                        {
                                            loadFoundCache.Area += AreaUnit * (currentX - lastPointInBorder);
                                        }
                                    }
                                    
                                }
                                // The next support's share starts where this one ended.
                                lastPointInBorder = currentX;
                            }
                        }
                    }
                }

            }
            if (!string.IsNullOrEmpty(DebugMessage))
            {
                MivoDorDebugMsg mess = new MivoDorDebugMsg();
                mess.richTextBox1.Text = DebugMessage;
                mess.ShowDialog();
            }
        }

        /// <summary>
        /// Bounding box of the projected points, aligned with the axes. Min starts at
        /// double.MaxValue and Max at double.MinValue, so the first Enlarge sets both to that
        /// point.
        /// </summary>
        private class BBox
        {
            public BBox()
            {
                Min = new XYZ(double.MaxValue, double.MaxValue, double.MaxValue);
                Max = new XYZ(double.MinValue, double.MinValue, double.MinValue);
            }

            public void Enlarge(XYZ pt)
            {
                double minx = Min.X;
                double miny = Min.Y;
                double minz = Min.Z;
                if (minx > pt.X) minx = pt.X;
                if (miny > pt.Y) miny = pt.Y;
                if (minz > pt.Z) minz = pt.Z;
                Min = new XYZ(minx, miny, minz);

                double maxx = Max.X;
                double maxy = Max.Y;
                double maxz = Max.Z;
                if (maxx < pt.X) maxx = pt.X;
                if (maxy < pt.Y) maxy = pt.Y;
                if (maxz < pt.Z) maxz = pt.Z;
                Max = new XYZ(maxx, maxy, maxz);

            }
            public XYZ Min;
            public XYZ Max;
        }
    }
}

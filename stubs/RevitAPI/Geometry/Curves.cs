// Stand-in for Revit's API (RevitAPI.dll): GeometryObject, Curve, Line and CurveLoop of
// Autodesk.Revit.DB. Only straight lines exist here; lengths are in internal units (decimal feet).
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>Base of every piece of geometry (curves, faces, edges, solids, meshes, instances).</summary>
    public abstract class GeometryObject
    {
    }

    /// <summary>A bounded curve in 3D.</summary>
    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
    }

    /// <summary>A straight bounded line.</summary>
    public class Line : Curve
    {
        private readonly XYZ mStart, mEnd;

        private Line(XYZ start, XYZ end)
        {
            mStart = start;
            mEnd = end;
        }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            return new Line(endpoint1, endpoint2);
        }

        /// <summary>The start point of the line.</summary>
        public XYZ Origin { get { return mStart; } }

        /// <summary>Unit vector from the start to the end.</summary>
        public XYZ Direction { get { return (mEnd - mStart).Normalize(); } }

        public double Length { get { return mStart.DistanceTo(mEnd); } }

        public override XYZ GetEndPoint(int index)
        {
            return index == 0 ? mStart : mEnd;
        }
    }

    /// <summary>A closed chain of curves, each starting where the previous one ends.</summary>
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> mCurves = new List<Curve>();

        internal void Append(Curve curve)
        {
            mCurves.Add(curve);
        }

        public IEnumerator<Curve> GetEnumerator()
        {
            return mCurves.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

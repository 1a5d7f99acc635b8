// Stand-in for Revit's API (RevitAPI.dll): GeometryObject, Curve, Line and CurveLoop of Autodesk.Revit.DB.
// Only straight lines exist here; lengths are in internal units (decimal feet).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Base of every piece of geometry (curves, faces, edges, solids, meshes, instances).
    /// </summary>
    public abstract class GeometryObject
    {
        /// <summary>Revit's tolerance for two vertices being the same point (feet).</summary>
        internal const double VertexTolerance = 0.0005233832795;

        /// <summary>A copy of this object moved by the transform (used by instances and GetTransformed).</summary>
        internal abstract GeometryObject TransformedBy(Transform transform);

        /// <summary>Every point that bounds this object (for bounding boxes).</summary>
        internal abstract IEnumerable<XYZ> BoundingPoints();
    }

    /// <summary>
    /// A bounded curve in 3D.
    /// </summary>
    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);

        public abstract double Length { get; }

        public double ApproximateLength
        {
            get { return Length; }
        }

        public abstract bool IsBound { get; }

        /// <summary>Points along the curve, from its start to its end, close enough to it for display.</summary>
        public abstract IList<XYZ> Tessellate();

        /// <summary>The point at a parameter: raw (0 to Length for a line) or normalized (0 to 1).</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);

        /// <summary>Shortest distance from the point to the curve.</summary>
        public abstract double Distance(XYZ point);

        public Curve CreateTransformed(Transform transform)
        {
            if (transform == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("transform");
            }
            return (Curve)TransformedBy(transform);
        }

        public abstract Curve CreateReversed();

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            return Tessellate();
        }
    }

    /// <summary>
    /// A straight bounded line; its parameter runs from 0 at the start to Length at the end.
    /// </summary>
    public class Line : Curve
    {
        /// <summary>Revit's Application.ShortCurveTolerance (feet).</summary>
        internal const double ShortCurveTolerance = 0.00256026455729167;

        private readonly XYZ mStart;
        private readonly XYZ mEnd;

        /// <summary>A line between two points, without the short-curve check (for edges).</summary>
        internal Line(XYZ start, XYZ end)
        {
            mStart = start;
            mEnd = end;
        }

        /// <summary>A line between two points; fails when they are closer than Revit's short curve tolerance.</summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("endpoint1");
            }
            if (endpoint2 == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("endpoint2");
            }
            if (endpoint1.DistanceTo(endpoint2) < ShortCurveTolerance)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
            }
            return new Line(endpoint1, endpoint2);
        }

        /// <summary>The start point of the line.</summary>
        public XYZ Origin
        {
            get { return mStart; }
        }

        /// <summary>Unit vector from the start to the end.</summary>
        public XYZ Direction
        {
            get { return (mEnd - mStart).Normalize(); }
        }

        public override XYZ GetEndPoint(int index)
        {
            if (index == 0)
            {
                return mStart;
            }
            if (index == 1)
            {
                return mEnd;
            }
            throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The index must be 0 or 1.");
        }

        public override double Length
        {
            get { return mStart.DistanceTo(mEnd); }
        }

        public override bool IsBound
        {
            get { return true; }
        }

        public override IList<XYZ> Tessellate()
        {
            return new List<XYZ> { mStart, mEnd };
        }

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double t = normalized ? parameter : parameter / Length;
            return mStart + (mEnd - mStart) * t;
        }

        public override double Distance(XYZ point)
        {
            XYZ d = mEnd - mStart;
            double t = (point - mStart).DotProduct(d) / d.DotProduct(d);
            t = Math.Max(0.0, Math.Min(1.0, t));
            return point.DistanceTo(mStart + d * t);
        }

        public override Curve CreateReversed()
        {
            return new Line(mEnd, mStart);
        }

        internal override GeometryObject TransformedBy(Transform transform)
        {
            return new Line(transform.OfPoint(mStart), transform.OfPoint(mEnd));
        }
    }

    /// <summary>
    /// A chain of curves, each starting where the previous one ends; closed when the last ends at the first's start.
    /// </summary>
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> mCurves = new List<Curve>();

        public CurveLoop()
        {
        }

        /// <summary>A loop from contiguous curves, in order.</summary>
        public static CurveLoop Create(IList<Curve> curves)
        {
            if (curves == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("curves");
            }
            CurveLoop loop = new CurveLoop();
            foreach (Curve c in curves)
            {
                loop.Append(c);
            }
            return loop;
        }

        /// <summary>A copy of the loop moved by the transform.</summary>
        public static CurveLoop CreateViaTransform(CurveLoop loop, Transform transform)
        {
            CurveLoop copy = new CurveLoop();
            foreach (Curve c in loop.mCurves)
            {
                copy.mCurves.Add(c.CreateTransformed(transform));
            }
            return copy;
        }

        /// <summary>Adds a curve that must start where the last curve ends.</summary>
        public void Append(Curve curve)
        {
            if (curve == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("curve");
            }
            if (!curve.IsBound)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is unbound.", "curve");
            }
            if (mCurves.Count > 0)
            {
                XYZ end = mCurves[mCurves.Count - 1].GetEndPoint(1);
                if (end.DistanceTo(curve.GetEndPoint(0)) > GeometryObject.VertexTolerance)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is not contiguous with the previous curve of the loop.", "curve");
                }
            }
            mCurves.Add(curve);
        }

        public int NumberOfCurves()
        {
            return mCurves.Count;
        }

        public bool IsOpen()
        {
            if (mCurves.Count == 0)
            {
                return true;
            }
            return mCurves[mCurves.Count - 1].GetEndPoint(1).DistanceTo(mCurves[0].GetEndPoint(0)) > GeometryObject.VertexTolerance;
        }

        public double GetExactLength()
        {
            double len = 0;
            foreach (Curve c in mCurves)
            {
                len += c.Length;
            }
            return len;
        }

        /// <summary>True when the loop turns counterclockwise seen from the tip of the normal.</summary>
        public bool IsCounterclockwise(XYZ normal)
        {
            return Polygons.NewellNormal(Polygons.LoopPoints(this)).DotProduct(normal) > 0;
        }

        /// <summary>Moves the loop in place.</summary>
        public void Transform(Transform transform)
        {
            for (int i = 0; i < mCurves.Count; i++)
            {
                mCurves[i] = mCurves[i].CreateTransformed(transform);
            }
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

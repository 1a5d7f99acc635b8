// Stand-in for Revit's API (RevitAPI.dll): XYZ and Transform of Autodesk.Revit.DB. Coordinates are
// in Revit internal units (decimal feet); the maths is the plain vector algebra Revit does.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>A point or a vector in 3D, immutable, compared by reference as in Revit.</summary>
    public class XYZ
    {
        private readonly double mX, mY, mZ;

        public XYZ(double x, double y, double z)
        {
            mX = x;
            mY = y;
            mZ = z;
        }

        public static XYZ Zero { get { return new XYZ(0, 0, 0); } }

        public double X { get { return mX; } }

        public double Y { get { return mY; } }

        public double Z { get { return mZ; } }

        public double GetLength()
        {
            return Math.Sqrt(DotProduct(this));
        }

        /// <summary>The vector scaled to length 1; a zero vector stays zero.</summary>
        public XYZ Normalize()
        {
            double len = GetLength();
            return len <= 0.0 ? Zero : new XYZ(mX / len, mY / len, mZ / len);
        }

        public double DotProduct(XYZ source)
        {
            return mX * source.mX + mY * source.mY + mZ * source.mZ;
        }

        public XYZ CrossProduct(XYZ source)
        {
            return new XYZ(mY * source.mZ - mZ * source.mY, mZ * source.mX - mX * source.mZ, mX * source.mY - mY * source.mX);
        }

        public double DistanceTo(XYZ source)
        {
            return (this - source).GetLength();
        }

        public XYZ Negate()
        {
            return this * -1;
        }

        public static XYZ operator +(XYZ left, XYZ right)
        {
            return new XYZ(left.mX + right.mX, left.mY + right.mY, left.mZ + right.mZ);
        }

        public static XYZ operator -(XYZ left, XYZ right)
        {
            return new XYZ(left.mX - right.mX, left.mY - right.mY, left.mZ - right.mZ);
        }

        public static XYZ operator *(XYZ left, double value)
        {
            return new XYZ(left.mX * value, left.mY * value, left.mZ * value);
        }

        public static XYZ operator *(double value, XYZ right)
        {
            return right * value;
        }
    }

    /// <summary>An affine transformation; the callers only pass the identity.</summary>
    public class Transform
    {
        private Transform()
        {
        }

        public static Transform Identity { get { return new Transform(); } }
    }
}

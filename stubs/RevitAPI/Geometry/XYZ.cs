// Stand-in for Revit's API (RevitAPI.dll): XYZ, Transform and BoundingBoxXYZ of Autodesk.Revit.DB.
// Coordinates are in Revit internal units (decimal feet); the maths is the plain vector algebra Revit does.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A point or a vector in 3D, immutable, compared by reference as in Revit.
    /// </summary>
    public class XYZ
    {
        private const double DefaultTolerance = 1.0e-9;

        private readonly double mX;
        private readonly double mY;
        private readonly double mZ;

        /// <summary>The origin (0, 0, 0).</summary>
        public XYZ()
        {
        }

        /// <summary>A point or vector from its three coordinates.</summary>
        public XYZ(double x, double y, double z)
        {
            mX = x;
            mY = y;
            mZ = z;
        }

        public static XYZ Zero { get { return new XYZ(0, 0, 0); } }
        public static XYZ BasisX { get { return new XYZ(1, 0, 0); } }
        public static XYZ BasisY { get { return new XYZ(0, 1, 0); } }
        public static XYZ BasisZ { get { return new XYZ(0, 0, 1); } }

        public double X { get { return mX; } }
        public double Y { get { return mY; } }
        public double Z { get { return mZ; } }

        /// <summary>Coordinate by index: 0 = X, 1 = Y, 2 = Z.</summary>
        public double this[int idx]
        {
            get
            {
                switch (idx)
                {
                    case 0: return mX;
                    case 1: return mY;
                    case 2: return mZ;
                    default: throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The index must be 0, 1 or 2.");
                }
            }
        }

        public double GetLength()
        {
            return Math.Sqrt(mX * mX + mY * mY + mZ * mZ);
        }

        public bool IsZeroLength()
        {
            return GetLength() <= DefaultTolerance;
        }

        public bool IsUnitLength()
        {
            return Math.Abs(GetLength() - 1.0) <= DefaultTolerance;
        }

        /// <summary>The vector scaled to length 1; a zero vector stays zero.</summary>
        public XYZ Normalize()
        {
            double len = GetLength();
            if (len <= 0.0)
            {
                return new XYZ(0, 0, 0);
            }
            return new XYZ(mX / len, mY / len, mZ / len);
        }

        public double DotProduct(XYZ source)
        {
            Check(source, "source");
            return mX * source.mX + mY * source.mY + mZ * source.mZ;
        }

        public XYZ CrossProduct(XYZ source)
        {
            Check(source, "source");
            return new XYZ(mY * source.mZ - mZ * source.mY,
                           mZ * source.mX - mX * source.mZ,
                           mX * source.mY - mY * source.mX);
        }

        /// <summary>this · (middle × right).</summary>
        public double TripleProduct(XYZ middleVector, XYZ rightVector)
        {
            return DotProduct(middleVector.CrossProduct(rightVector));
        }

        public double DistanceTo(XYZ source)
        {
            Check(source, "source");
            return Subtract(source).GetLength();
        }

        /// <summary>Angle between the two vectors, in radians, from 0 to π.</summary>
        public double AngleTo(XYZ source)
        {
            Check(source, "source");
            double l = GetLength() * source.GetLength();
            if (l <= 0.0)
            {
                return 0.0;
            }
            return Math.Atan2(CrossProduct(source).GetLength(), DotProduct(source));
        }

        public bool IsAlmostEqualTo(XYZ source)
        {
            return IsAlmostEqualTo(source, DefaultTolerance);
        }

        /// <summary>True when the two points lie within the tolerance of each other (relative for large values).</summary>
        public bool IsAlmostEqualTo(XYZ source, double tolerance)
        {
            Check(source, "source");
            double scale = Math.Max(1.0, Math.Max(GetLength(), source.GetLength()));
            return DistanceTo(source) <= tolerance * scale;
        }

        public XYZ Add(XYZ source)
        {
            Check(source, "source");
            return new XYZ(mX + source.mX, mY + source.mY, mZ + source.mZ);
        }

        public XYZ Subtract(XYZ source)
        {
            Check(source, "source");
            return new XYZ(mX - source.mX, mY - source.mY, mZ - source.mZ);
        }

        public XYZ Multiply(double value)
        {
            return new XYZ(mX * value, mY * value, mZ * value);
        }

        public XYZ Divide(double value)
        {
            if (value == 0.0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The value is zero.", "value");
            }
            return new XYZ(mX / value, mY / value, mZ / value);
        }

        public XYZ Negate()
        {
            return new XYZ(-mX, -mY, -mZ);
        }

        public static XYZ operator +(XYZ left, XYZ right)
        {
            return left.Add(right);
        }

        public static XYZ operator -(XYZ left, XYZ right)
        {
            return left.Subtract(right);
        }

        public static XYZ operator -(XYZ source)
        {
            return source.Negate();
        }

        public static XYZ operator *(XYZ left, double value)
        {
            return left.Multiply(value);
        }

        public static XYZ operator *(double value, XYZ right)
        {
            return right.Multiply(value);
        }

        public static XYZ operator /(XYZ left, double value)
        {
            return left.Divide(value);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", mX, mY, mZ);
        }

        private static void Check(XYZ v, string name)
        {
            if (v == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(name);
            }
        }
    }

    /// <summary>
    /// An affine transformation: origin plus three basis vectors (columns of the linear part).
    /// </summary>
    public class Transform
    {
        /// <summary>A copy of another transform.</summary>
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        private Transform(XYZ origin, XYZ bx, XYZ by, XYZ bz)
        {
            Origin = origin;
            BasisX = bx;
            BasisY = by;
            BasisZ = bz;
        }

        public static Transform Identity
        {
            get { return new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ); }
        }

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public bool IsIdentity
        {
            get
            {
                return Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX)
                    && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
            }
        }

        /// <summary>True when the basis is orthonormal.</summary>
        public bool IsConformal
        {
            get
            {
                const double tol = 1.0e-9;
                return BasisX.IsUnitLength() && BasisY.IsUnitLength() && BasisZ.IsUnitLength()
                    && Math.Abs(BasisX.DotProduct(BasisY)) < tol && Math.Abs(BasisY.DotProduct(BasisZ)) < tol
                    && Math.Abs(BasisZ.DotProduct(BasisX)) < tol;
            }
        }

        public double Determinant
        {
            get { return BasisX.TripleProduct(BasisY, BasisZ); }
        }

        public static Transform CreateTranslation(XYZ vector)
        {
            Transform t = Identity;
            t.Origin = vector;
            return t;
        }

        /// <summary>Rotation about an axis through the origin, angle in radians (right-hand rule).</summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            return CreateRotationAtPoint(axis, angle, XYZ.Zero);
        }

        /// <summary>Rotation about an axis through a point, angle in radians (right-hand rule).</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            if (k.IsZeroLength())
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The axis is a zero-length vector.", "axis");
            }
            Transform t = Identity;
            t.BasisX = Rotate(XYZ.BasisX, k, angle);
            t.BasisY = Rotate(XYZ.BasisY, k, angle);
            t.BasisZ = Rotate(XYZ.BasisZ, k, angle);
            // The fixed point stays in place: origin' = p - R p.
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        private static XYZ Rotate(XYZ v, XYZ k, double angle)
        {
            // Rodrigues' formula.
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            return v * c + k.CrossProduct(v) * s + k * (k.DotProduct(v) * (1 - c));
        }

        public XYZ OfPoint(XYZ point)
        {
            return Origin + OfVector(point);
        }

        public XYZ OfVector(XYZ vec)
        {
            return BasisX * vec.X + BasisY * vec.Y + BasisZ * vec.Z;
        }

        /// <summary>this ∘ right: applies right first, then this.</summary>
        public Transform Multiply(Transform right)
        {
            return new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));
        }

        public static Transform operator *(Transform left, Transform right)
        {
            return left.Multiply(right);
        }

        public Transform Inverse
        {
            get
            {
                double det = Determinant;
                if (Math.Abs(det) < 1.0e-15)
                {
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transform is not invertible.");
                }
                // Rows of the inverse of the 3x3 matrix [BasisX BasisY BasisZ] are the cross products / det.
                XYZ r0 = BasisY.CrossProduct(BasisZ) / det;
                XYZ r1 = BasisZ.CrossProduct(BasisX) / det;
                XYZ r2 = BasisX.CrossProduct(BasisY) / det;
                XYZ bx = new XYZ(r0.X, r1.X, r2.X);
                XYZ by = new XYZ(r0.Y, r1.Y, r2.Y);
                XYZ bz = new XYZ(r0.Z, r1.Z, r2.Z);
                Transform inv = new Transform(XYZ.Zero, bx, by, bz);
                inv.Origin = inv.OfVector(Origin).Negate();
                return inv;
            }
        }
    }

    /// <summary>
    /// An axis-aligned box (in the coordinates of its Transform) given by its Min and Max corners.
    /// </summary>
    public class BoundingBoxXYZ
    {
        public BoundingBoxXYZ()
        {
            Min = XYZ.Zero;
            Max = XYZ.Zero;
            Transform = Transform.Identity;
            Enabled = true;
        }

        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        public Transform Transform { get; set; }
        public bool Enabled { get; set; }

        /// <summary>The smallest box around the points, or null when there are none.</summary>
        internal static BoundingBoxXYZ Around(System.Collections.Generic.IEnumerable<XYZ> points)
        {
            double[] lo = { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] hi = { double.MinValue, double.MinValue, double.MinValue };
            bool any = false;
            foreach (XYZ p in points)
            {
                any = true;
                for (int i = 0; i < 3; i++)
                {
                    lo[i] = Math.Min(lo[i], p[i]);
                    hi[i] = Math.Max(hi[i], p[i]);
                }
            }
            if (!any)
            {
                return null;
            }
            BoundingBoxXYZ box = new BoundingBoxXYZ();
            box.Min = new XYZ(lo[0], lo[1], lo[2]);
            box.Max = new XYZ(hi[0], hi[1], hi[2]);
            return box;
        }
    }
}

// Stand-in for Revit's API (RevitAPI.dll): internal planar-polygon maths behind the stand-in's faces
// (areas, normals, and triangulation by ear clipping with holes bridged in).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Planar polygon helpers; a polygon is a closed list of points without the closing repeat.
    /// </summary>
    internal static class Polygons
    {
        /// <summary>Vector area of a closed polygon (Newell): its length is the area, its direction the normal of a counterclockwise turn.</summary>
        internal static XYZ NewellNormal(IList<XYZ> pts)
        {
            double x = 0, y = 0, z = 0;
            int n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                XYZ a = pts[i];
                XYZ b = pts[(i + 1) % n];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new XYZ(x / 2, y / 2, z / 2);
        }

        /// <summary>A unit vector perpendicular to the (unit) normal; with v = n × u, (u, v, n) is right-handed.</summary>
        internal static XYZ Perpendicular(XYZ n)
        {
            XYZ helper = Math.Abs(n.Z) < 0.9 ? new XYZ(0, 0, 1) : new XYZ(1, 0, 0);
            return helper.CrossProduct(n).Normalize();
        }

        /// <summary>The points in the plane's 2D coordinates (u, v), with v = n × u.</summary>
        internal static double[][] Project(IList<XYZ> pts, XYZ u, XYZ v)
        {
            double[][] r = new double[pts.Count][];
            for (int i = 0; i < pts.Count; i++)
            {
                r[i] = new[] { pts[i].DotProduct(u), pts[i].DotProduct(v) };
            }
            return r;
        }

        internal static double SignedArea(double[][] poly)
        {
            double a = 0;
            int n = poly.Length;
            for (int i = 0; i < n; i++)
            {
                double[] p = poly[i];
                double[] q = poly[(i + 1) % n];
                a += p[0] * q[1] - q[0] * p[1];
            }
            return a / 2;
        }

        /// <summary>
        /// Triangulates a planar region: loops[0] is the outer boundary, the others are holes in it.
        /// Returns triangles as index triples into the concatenation of the loops' points, each
        /// turning counterclockwise about the normal.
        /// </summary>
        internal static List<int[]> Triangulate(List<List<XYZ>> loops, XYZ normal)
        {
            XYZ n = normal.Normalize();
            XYZ u = Perpendicular(n);
            XYZ v = n.CrossProduct(u);

            List<double[]> pts = new List<double[]>();
            List<List<int>> rings = new List<List<int>>();
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (List<XYZ> loop in loops)
            {
                List<int> ring = new List<int>();
                foreach (double[] p in Project(loop, u, v))
                {
                    ring.Add(pts.Count);
                    pts.Add(p);
                    minX = Math.Min(minX, p[0]);
                    minY = Math.Min(minY, p[1]);
                    maxX = Math.Max(maxX, p[0]);
                    maxY = Math.Max(maxY, p[1]);
                }
                rings.Add(ring);
            }
            List<int[]> tris = new List<int[]>();
            if (rings.Count == 0 || rings[0].Count < 3)
            {
                return tris;
            }
            double size = Math.Max(maxX - minX, maxY - minY);
            double eps = Math.Max(size, 1.0) * 1.0e-10;

            // Outer counterclockwise, holes clockwise.
            for (int r = 0; r < rings.Count; r++)
            {
                double a = RingArea(pts, rings[r]);
                if ((r == 0 && a < 0) || (r > 0 && a > 0))
                {
                    rings[r].Reverse();
                }
            }

            List<int> poly = new List<int>(rings[0]);
            List<List<int>> holes = new List<List<int>>();
            for (int r = 1; r < rings.Count; r++)
            {
                if (rings[r].Count >= 3)
                {
                    holes.Add(rings[r]);
                }
            }
            holes.Sort((h1, h2) => MaxX(pts, h2).CompareTo(MaxX(pts, h1)));
            foreach (List<int> hole in holes)
            {
                poly = Bridge(pts, poly, hole, eps);
            }
            EarClip(pts, poly, tris, eps * eps);
            return tris;
        }

        private static double RingArea(List<double[]> pts, List<int> ring)
        {
            double[][] p = new double[ring.Count][];
            for (int i = 0; i < ring.Count; i++)
            {
                p[i] = pts[ring[i]];
            }
            return SignedArea(p);
        }

        private static double MaxX(List<double[]> pts, List<int> ring)
        {
            double m = double.MinValue;
            foreach (int i in ring)
            {
                m = Math.Max(m, pts[i][0]);
            }
            return m;
        }

        private static double Cross(double[] a, double[] b, double[] c)
        {
            return (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
        }

        private static bool Same(double[] a, double[] b, double eps)
        {
            return Math.Abs(a[0] - b[0]) <= eps && Math.Abs(a[1] - b[1]) <= eps;
        }

        /// <summary>Joins a hole to the polygon by a two-way cut from the hole's rightmost vertex to a visible polygon vertex.</summary>
        private static List<int> Bridge(List<double[]> pts, List<int> poly, List<int> hole, double eps)
        {
            int hm = 0;
            for (int i = 1; i < hole.Count; i++)
            {
                if (pts[hole[i]][0] > pts[hole[hm]][0])
                {
                    hm = i;
                }
            }
            double[] m = pts[hole[hm]];

            // Nearest polygon edge hit by the ray from m towards +x.
            int edge = -1;
            double bestX = double.MaxValue;
            int count = poly.Count;
            for (int i = 0; i < count; i++)
            {
                double[] a = pts[poly[i]];
                double[] b = pts[poly[(i + 1) % count]];
                if ((a[1] <= m[1] && b[1] >= m[1]) || (a[1] >= m[1] && b[1] <= m[1]))
                {
                    double x;
                    if (Math.Abs(b[1] - a[1]) <= eps)
                    {
                        x = Math.Min(a[0], b[0]);
                    }
                    else
                    {
                        x = a[0] + (m[1] - a[1]) * (b[0] - a[0]) / (b[1] - a[1]);
                    }
                    if (x >= m[0] - eps && x < bestX)
                    {
                        bestX = x;
                        edge = i;
                    }
                }
            }

            int target;
            if (edge < 0)
            {
                // Not expected for a hole inside the outer loop: take the nearest vertex.
                target = 0;
                double best = double.MaxValue;
                for (int i = 0; i < count; i++)
                {
                    double[] p = pts[poly[i]];
                    double d = (p[0] - m[0]) * (p[0] - m[0]) + (p[1] - m[1]) * (p[1] - m[1]);
                    if (d < best)
                    {
                        best = d;
                        target = i;
                    }
                }
            }
            else
            {
                int ia = edge;
                int ib = (edge + 1) % count;
                double[] hit = { bestX, m[1] };
                if (Same(hit, pts[poly[ia]], eps))
                {
                    target = ia;
                }
                else if (Same(hit, pts[poly[ib]], eps))
                {
                    target = ib;
                }
                else
                {
                    target = pts[poly[ib]][0] > pts[poly[ia]][0] ? ib : ia;
                }
                double[] p = pts[poly[target]];
                if (!Same(hit, p, eps))
                {
                    // A vertex inside the triangle (m, hit, p) may hide p: take the one closest in angle to the ray.
                    double[] t0 = m, t1 = hit, t2 = p;
                    if (Cross(t0, t1, t2) < 0)
                    {
                        t1 = p;
                        t2 = hit;
                    }
                    double bestCos = -2;
                    double bestDist = double.MaxValue;
                    for (int i = 0; i < count; i++)
                    {
                        double[] q = pts[poly[i]];
                        if (i == target || Same(q, p, eps))
                        {
                            continue;
                        }
                        if (Cross(t0, t1, q) > eps && Cross(t1, t2, q) > eps && Cross(t2, t0, q) > eps
                            && LocallyInside(pts, poly, i, m))
                        {
                            double dx = q[0] - m[0];
                            double dy = q[1] - m[1];
                            double dist = Math.Sqrt(dx * dx + dy * dy);
                            double cos = dx / dist;
                            if (cos > bestCos + 1.0e-12 || (Math.Abs(cos - bestCos) <= 1.0e-12 && dist < bestDist))
                            {
                                bestCos = cos;
                                bestDist = dist;
                                target = i;
                            }
                        }
                    }
                }
            }

            // A vertex met twice (end of an earlier bridge): take the copy whose corner opens towards m.
            double[] tp = pts[poly[target]];
            if (!LocallyInside(pts, poly, target, m))
            {
                for (int i = 0; i < count; i++)
                {
                    if (i != target && Same(pts[poly[i]], tp, eps) && LocallyInside(pts, poly, i, m))
                    {
                        target = i;
                        break;
                    }
                }
            }

            List<int> merged = new List<int>(count + hole.Count + 2);
            for (int i = 0; i <= target; i++)
            {
                merged.Add(poly[i]);
            }
            for (int k = 0; k <= hole.Count; k++)
            {
                merged.Add(hole[(hm + k) % hole.Count]);
            }
            for (int i = target; i < count; i++)
            {
                merged.Add(poly[i]);
            }
            return merged;
        }

        /// <summary>True when the direction from the polygon's vertex at position i towards m lies inside the polygon's corner there.</summary>
        private static bool LocallyInside(List<double[]> pts, List<int> poly, int i, double[] m)
        {
            int n = poly.Count;
            double[] prev = pts[poly[(i + n - 1) % n]];
            double[] a = pts[poly[i]];
            double[] next = pts[poly[(i + 1) % n]];
            if (Cross(prev, a, next) > 0)
            {
                return Cross(a, m, next) <= 0 && Cross(a, prev, m) <= 0;
            }
            return Cross(a, m, prev) > 0 || Cross(a, next, m) > 0;
        }

        /// <summary>Cuts ears off a counterclockwise simple polygon (possibly with bridge cuts) until nothing is left.</summary>
        private static void EarClip(List<double[]> pts, List<int> poly, List<int[]> tris, double areaEps)
        {
            List<int> ring = new List<int>(poly);
            double eps = Math.Sqrt(areaEps);
            while (ring.Count > 3)
            {
                int n = ring.Count;
                bool clipped = false;
                for (int i = 0; i < n && !clipped; i++)
                {
                    int ip = (i + n - 1) % n;
                    int inx = (i + 1) % n;
                    double[] a = pts[ring[ip]];
                    double[] b = pts[ring[i]];
                    double[] c = pts[ring[inx]];
                    double cr = Cross(a, b, c);
                    if (Math.Abs(cr) <= areaEps)
                    {
                        // Collinear vertex or zero-width spike: drop it, it bounds no area.
                        ring.RemoveAt(i);
                        clipped = true;
                        break;
                    }
                    if (cr < 0)
                    {
                        continue;
                    }
                    bool empty = true;
                    for (int j = 0; j < n && empty; j++)
                    {
                        if (j == ip || j == i || j == inx)
                        {
                            continue;
                        }
                        double[] q = pts[ring[j]];
                        if (Same(q, a, eps) || Same(q, b, eps) || Same(q, c, eps))
                        {
                            continue;
                        }
                        if (Cross(a, b, q) >= -areaEps && Cross(b, c, q) >= -areaEps && Cross(c, a, q) >= -areaEps)
                        {
                            empty = false;
                        }
                    }
                    if (empty)
                    {
                        tris.Add(new[] { ring[ip], ring[i], ring[inx] });
                        ring.RemoveAt(i);
                        clipped = true;
                    }
                }
                if (!clipped)
                {
                    // Self-touching input: cut the most convex vertex anyway so that the loop ends.
                    int best = 0;
                    double bestCr = double.MinValue;
                    for (int i = 0; i < n; i++)
                    {
                        double cr = Cross(pts[ring[(i + n - 1) % n]], pts[ring[i]], pts[ring[(i + 1) % n]]);
                        if (cr > bestCr)
                        {
                            bestCr = cr;
                            best = i;
                        }
                    }
                    if (bestCr > 0)
                    {
                        tris.Add(new[] { ring[(best + n - 1) % n], ring[best], ring[(best + 1) % n] });
                    }
                    ring.RemoveAt(best);
                }
            }
            if (ring.Count == 3 && Cross(pts[ring[0]], pts[ring[1]], pts[ring[2]]) > areaEps)
            {
                tris.Add(new[] { ring[0], ring[1], ring[2] });
            }
        }
    }
}

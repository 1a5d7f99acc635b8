// Stand-in for Revit's API (RevitAPI.dll): B-rep geometry of Autodesk.Revit.DB (Edge, Face, PlanarFace, Solid,
// their arrays, Mesh, GeometryElement, GeometryInstance, Options) and GeometryCreationUtilities.CreateExtrusionGeometry.
// Every solid here is a polyhedron with planar faces; a face keeps its boundary loops (outer first, counterclockwise
// about the outward normal, then holes, clockwise), and each edge of a face's loop runs along that loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A straight boundary edge of a face.
    /// </summary>
    public class Edge : GeometryObject
    {
        private readonly Line mCurve;

        internal Edge(XYZ start, XYZ end)
        {
            mCurve = new Line(start, end);
        }

        /// <summary>Start and end point of the edge.</summary>
        public IList<XYZ> Tessellate()
        {
            return mCurve.Tessellate();
        }

        public Curve AsCurve()
        {
            return mCurve;
        }

        public Curve AsCurveFollowingFace(Face faceForDir)
        {
            return mCurve;
        }

        /// <summary>The point at a normalized parameter (0 at the start, 1 at the end).</summary>
        public XYZ Evaluate(double param)
        {
            return mCurve.Evaluate(param, true);
        }

        public double ApproximateLength
        {
            get { return mCurve.Length; }
        }

        internal XYZ Start
        {
            get { return mCurve.GetEndPoint(0); }
        }

        internal XYZ End
        {
            get { return mCurve.GetEndPoint(1); }
        }

        internal override GeometryObject TransformedBy(Transform transform)
        {
            return new Edge(transform.OfPoint(Start), transform.OfPoint(End));
        }

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            return Tessellate();
        }
    }

    /// <summary>
    /// An ordered list of edges (one loop of a face, or all edges of a solid).
    /// </summary>
    public class EdgeArray : IEnumerable
    {
        private readonly List<Edge> mItems = new List<Edge>();

        public int Size { get { return mItems.Count; } }
        public bool IsEmpty { get { return mItems.Count == 0; } }

        public Edge get_Item(int index)
        {
            return mItems[index];
        }

        public void Append(Edge item)
        {
            mItems.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    /// <summary>
    /// The edge loops of a face.
    /// </summary>
    public class EdgeArrayArray : IEnumerable
    {
        private readonly List<EdgeArray> mItems = new List<EdgeArray>();

        public int Size { get { return mItems.Count; } }
        public bool IsEmpty { get { return mItems.Count == 0; } }

        public EdgeArray get_Item(int index)
        {
            return mItems[index];
        }

        public void Append(EdgeArray item)
        {
            mItems.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    /// <summary>
    /// The faces of a solid.
    /// </summary>
    public class FaceArray : IEnumerable
    {
        private readonly List<Face> mItems = new List<Face>();

        public int Size { get { return mItems.Count; } }
        public bool IsEmpty { get { return mItems.Count == 0; } }

        public Face get_Item(int index)
        {
            return mItems[index];
        }

        public void Append(Face item)
        {
            mItems.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    /// <summary>
    /// A bounded face; here always planar (see PlanarFace).
    /// </summary>
    public abstract class Face : GeometryObject
    {
        private readonly List<List<XYZ>> mLoops;
        private readonly XYZ mNormal;
        private readonly EdgeArrayArray mEdgeLoops = new EdgeArrayArray();

        /// <summary>loops: outer boundary first, then holes; normal: the outward unit normal.</summary>
        internal Face(IList<IList<XYZ>> loops, XYZ normal)
        {
            mNormal = normal.Normalize();
            mLoops = new List<List<XYZ>>();
            for (int i = 0; i < loops.Count; i++)
            {
                List<XYZ> loop = new List<XYZ>(loops[i]);
                // Outer loop counterclockwise about the normal, holes clockwise, as Revit orients them.
                bool ccw = Polygons.NewellNormal(loop).DotProduct(mNormal) > 0;
                if (ccw != (i == 0))
                {
                    loop.Reverse();
                }
                mLoops.Add(loop);
                EdgeArray ea = new EdgeArray();
                for (int k = 0; k < loop.Count; k++)
                {
                    ea.Append(new Edge(loop[k], loop[(k + 1) % loop.Count]));
                }
                mEdgeLoops.Append(ea);
            }
        }

        internal IList<List<XYZ>> Loops
        {
            get { return mLoops; }
        }

        internal XYZ Normal
        {
            get { return mNormal; }
        }

        /// <summary>Area of the face (outer loop less its holes), in square feet.</summary>
        public double Area
        {
            get
            {
                double a = 0;
                for (int i = 0; i < mLoops.Count; i++)
                {
                    double la = Math.Abs(Polygons.NewellNormal(mLoops[i]).DotProduct(mNormal));
                    a += i == 0 ? la : -la;
                }
                return a;
            }
        }

        /// <summary>Boundary loops: the outer one first, then the holes.</summary>
        public EdgeArrayArray EdgeLoops
        {
            get { return mEdgeLoops; }
        }

        /// <summary>Triangles covering the face, turning counterclockwise about its normal.</summary>
        public Mesh Triangulate()
        {
            List<XYZ> vertices = new List<XYZ>();
            foreach (List<XYZ> loop in mLoops)
            {
                vertices.AddRange(loop);
            }
            List<int[]> tris = Polygons.Triangulate(mLoops.Cast<IList<XYZ>>().ToList(), mNormal);
            return new Mesh(vertices, tris);
        }

        /// <summary>The level of detail does not matter for planar faces.</summary>
        public Mesh Triangulate(double levelOfDetail)
        {
            return Triangulate();
        }

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            return mLoops.Count > 0 ? mLoops[0] : new List<XYZ>();
        }
    }

    /// <summary>
    /// A planar face.
    /// </summary>
    public class PlanarFace : Face
    {
        private readonly XYZ mXVector;

        internal PlanarFace(IList<IList<XYZ>> loops, XYZ normal)
            : base(loops, normal)
        {
            List<XYZ> outer = Loops[0];
            XYZ x = outer.Count > 1 ? (outer[1] - outer[0]) : XYZ.Zero;
            x = (x - Normal * x.DotProduct(Normal)).Normalize();
            mXVector = x.IsZeroLength() ? Polygons.Perpendicular(Normal) : x;
        }

        /// <summary>Outward unit normal.</summary>
        public XYZ FaceNormal
        {
            get { return Normal; }
        }

        /// <summary>A point of the plane (the first vertex of the outer loop).</summary>
        public XYZ Origin
        {
            get { return Loops[0][0]; }
        }

        public XYZ XVector
        {
            get { return mXVector; }
        }

        /// <summary>FaceNormal × XVector.</summary>
        public XYZ YVector
        {
            get { return Normal.CrossProduct(mXVector); }
        }

        internal override GeometryObject TransformedBy(Transform transform)
        {
            List<IList<XYZ>> loops = new List<IList<XYZ>>();
            foreach (List<XYZ> loop in Loops)
            {
                loops.Add(loop.Select(transform.OfPoint).ToList());
            }
            // The outer loop's vector area maps by the cofactor matrix, det(T)·T^-T, which also carries
            // normals: the outward normal is that area vector, turned back when T mirrors.
            XYZ normal = Polygons.NewellNormal(loops[0]);
            if (transform.Determinant < 0)
            {
                normal = normal.Negate();
            }
            return new PlanarFace(loops, normal.Normalize());
        }
    }

    /// <summary>
    /// A closed polyhedral solid.
    /// </summary>
    public class Solid : GeometryObject
    {
        private readonly FaceArray mFaces = new FaceArray();
        private readonly EdgeArray mEdges = new EdgeArray();

        internal Solid(IEnumerable<Face> faces)
        {
            foreach (Face f in faces)
            {
                mFaces.Append(f);
                foreach (EdgeArray loop in f.EdgeLoops)
                {
                    foreach (Edge e in loop)
                    {
                        // Each edge bounds two faces; list it once.
                        bool known = false;
                        foreach (Edge k in mEdges)
                        {
                            if ((k.Start.IsAlmostEqualTo(e.End) && k.End.IsAlmostEqualTo(e.Start))
                                || (k.Start.IsAlmostEqualTo(e.Start) && k.End.IsAlmostEqualTo(e.End)))
                            {
                                known = true;
                                break;
                            }
                        }
                        if (!known)
                        {
                            mEdges.Append(e);
                        }
                    }
                }
            }
        }

        public FaceArray Faces
        {
            get { return mFaces; }
        }

        public EdgeArray Edges
        {
            get { return mEdges; }
        }

        /// <summary>Sum of the face areas.</summary>
        public double SurfaceArea
        {
            get
            {
                double a = 0;
                foreach (Face f in mFaces)
                {
                    a += f.Area;
                }
                return a;
            }
        }

        /// <summary>Enclosed volume (divergence theorem over the outward faces).</summary>
        public double Volume
        {
            get
            {
                double v = 0;
                foreach (Face f in mFaces)
                {
                    v += f.Loops[0][0].DotProduct(f.Normal) * f.Area / 3.0;
                }
                return v;
            }
        }

        /// <summary>Centre of mass of the solid, taken as uniformly dense.</summary>
        public XYZ ComputeCentroid()
        {
            // Sum over tetrahedra (origin, triangle) of signed volume times their centroids.
            double vol = 0, cx = 0, cy = 0, cz = 0;
            foreach (Face f in mFaces)
            {
                Mesh m = f.Triangulate();
                for (int i = 0; i < m.NumTriangles; i++)
                {
                    MeshTriangle t = m.get_Triangle(i);
                    XYZ a = t.get_Vertex(0);
                    XYZ b = t.get_Vertex(1);
                    XYZ c = t.get_Vertex(2);
                    double v = a.TripleProduct(b, c) / 6.0;
                    vol += v;
                    cx += v * (a.X + b.X + c.X) / 4.0;
                    cy += v * (a.Y + b.Y + c.Y) / 4.0;
                    cz += v * (a.Z + b.Z + c.Z) / 4.0;
                }
            }
            if (Math.Abs(vol) < 1.0e-15)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The solid has no volume.");
            }
            return new XYZ(cx / vol, cy / vol, cz / vol);
        }

        public BoundingBoxXYZ GetBoundingBox()
        {
            return BoundingBoxXYZ.Around(BoundingPoints());
        }

        internal override GeometryObject TransformedBy(Transform transform)
        {
            List<Face> faces = new List<Face>();
            foreach (Face f in mFaces)
            {
                faces.Add((Face)f.TransformedBy(transform));
            }
            return new Solid(faces);
        }

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            foreach (Face f in mFaces)
            {
                foreach (XYZ p in f.BoundingPoints())
                {
                    yield return p;
                }
            }
        }
    }

    /// <summary>
    /// A triangle of a Mesh.
    /// </summary>
    public class MeshTriangle
    {
        private readonly Mesh mMesh;
        private readonly int[] mIndices;

        internal MeshTriangle(Mesh mesh, int[] indices)
        {
            mMesh = mesh;
            mIndices = indices;
        }

        /// <summary>Index in the mesh's Vertices of corner 0, 1 or 2.</summary>
        public uint get_Index(int idx)
        {
            return (uint)mIndices[Corner(idx)];
        }

        /// <summary>Corner 0, 1 or 2.</summary>
        public XYZ get_Vertex(int idx)
        {
            return mMesh.Vertices[mIndices[Corner(idx)]];
        }

        private static int Corner(int idx)
        {
            if (idx < 0 || idx > 2)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The index must be 0, 1 or 2.");
            }
            return idx;
        }
    }

    /// <summary>
    /// A triangulated surface: shared vertices and triangles indexing them.
    /// </summary>
    public class Mesh : GeometryObject
    {
        private readonly List<XYZ> mVertices;
        private readonly List<int[]> mTriangles;

        internal Mesh(IList<XYZ> vertices, IList<int[]> triangles)
        {
            mVertices = new List<XYZ>(vertices);
            mTriangles = new List<int[]>(triangles);
        }

        public IList<XYZ> Vertices
        {
            get { return mVertices.AsReadOnly(); }
        }

        public int NumTriangles
        {
            get { return mTriangles.Count; }
        }

        public MeshTriangle get_Triangle(int idx)
        {
            if (idx < 0 || idx >= mTriangles.Count)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The index is out of range.");
            }
            return new MeshTriangle(this, mTriangles[idx]);
        }

        internal override GeometryObject TransformedBy(Transform transform)
        {
            List<int[]> tris = mTriangles;
            if (transform.Determinant < 0)
            {
                tris = mTriangles.Select(t => new[] { t[0], t[2], t[1] }).ToList();
            }
            return new Mesh(mVertices.Select(transform.OfPoint).ToList(), tris);
        }

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            return mVertices;
        }
    }

    /// <summary>
    /// The geometry of an element: a list of geometry objects (solids, curves, instances...).
    /// </summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> mObjects;

        internal GeometryElement(IList<GeometryObject> objects)
        {
            mObjects = objects == null ? new List<GeometryObject>() : new List<GeometryObject>(objects);
        }

        /// <summary>A copy of this geometry moved by the transform.</summary>
        public GeometryElement GetTransformed(Transform transform)
        {
            if (transform == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("transform");
            }
            return (GeometryElement)TransformedBy(transform);
        }

        /// <summary>Box around all the geometry, or null when there is none.</summary>
        public BoundingBoxXYZ GetBoundingBox()
        {
            return BoundingBoxXYZ.Around(BoundingPoints());
        }

        public IEnumerator<GeometryObject> GetEnumerator()
        {
            return mObjects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override GeometryObject TransformedBy(Transform transform)
        {
            return new GeometryElement(mObjects.Select(o => o.TransformedBy(transform)).ToList());
        }

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            return mObjects.SelectMany(o => o.BoundingPoints());
        }
    }

    /// <summary>
    /// A placed copy of a symbol's geometry (e.g. of a family instance), with its transform.
    /// </summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement mSymbolGeometry;
        private readonly Transform mTransform;

        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            mSymbolGeometry = symbolGeometry ?? new GeometryElement(null);
            mTransform = transform ?? Transform.Identity;
        }

        /// <summary>From the symbol's coordinates to the model's.</summary>
        public Transform Transform
        {
            get { return new Transform(mTransform); }
        }

        /// <summary>The geometry in the symbol's own coordinates.</summary>
        public GeometryElement GetSymbolGeometry()
        {
            return mSymbolGeometry;
        }

        /// <summary>The geometry in the symbol's coordinates moved by the given transform.</summary>
        public GeometryElement GetSymbolGeometry(Transform transform)
        {
            return mSymbolGeometry.GetTransformed(transform);
        }

        /// <summary>The geometry placed in the model.</summary>
        public GeometryElement GetInstanceGeometry()
        {
            return mSymbolGeometry.GetTransformed(mTransform);
        }

        /// <summary>The placed geometry moved further by the given transform.</summary>
        public GeometryElement GetInstanceGeometry(Transform transform)
        {
            return mSymbolGeometry.GetTransformed(transform.Multiply(mTransform));
        }

        internal override GeometryObject TransformedBy(Transform transform)
        {
            return new GeometryInstance(mSymbolGeometry, transform.Multiply(mTransform));
        }

        internal override IEnumerable<XYZ> BoundingPoints()
        {
            return GetInstanceGeometry().BoundingPoints();
        }
    }

    /// <summary>
    /// What element geometry to extract (Element.get_Geometry).
    /// </summary>
    public class Options
    {
        public Options()
        {
            DetailLevel = ViewDetailLevel.Undefined;
        }

        /// <summary>Detail level of the geometry (the stand-in's geometry is the same at every level).</summary>
        public ViewDetailLevel DetailLevel { get; set; }

        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }

        /// <summary>The view whose visibility applies, or null for the model geometry.</summary>
        public View View { get; set; }
    }

    /// <summary>
    /// Creation of solids.
    /// </summary>
    public static class GeometryCreationUtilities
    {
        /// <summary>
        /// Sweeps coplanar closed profile loops along a direction (not parallel to their plane) by a
        /// positive distance. Loops inside an odd number of other loops are holes. The solid has a
        /// bottom face on the profile plane, a top face and one planar side face per profile segment.
        /// </summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            if (profileLoops == null || profileLoops.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("There must be at least one profile loop.", "profileLoops");
            }
            if (extrusionDir == null || extrusionDir.IsZeroLength())
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The extrusion direction is a zero-length vector.", "extrusionDir");
            }
            if (!(extrusionDist > 0) || double.IsInfinity(extrusionDist))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The extrusion distance must be positive.");
            }

            List<List<XYZ>> loops = new List<List<XYZ>>();
            foreach (CurveLoop cl in profileLoops)
            {
                if (cl == null || cl.IsOpen())
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The profile loops must be closed.", "profileLoops");
                }
                List<XYZ> pts = Polygons.LoopPoints(cl);
                if (pts.Count < 3)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("A profile loop does not bound an area.", "profileLoops");
                }
                loops.Add(pts);
            }

            // The plane of the profile, from the loop of largest area, with its normal along the extrusion.
            XYZ normal = null;
            double bestArea = 0;
            foreach (List<XYZ> l in loops)
            {
                XYZ a = Polygons.NewellNormal(l);
                if (a.GetLength() > bestArea)
                {
                    bestArea = a.GetLength();
                    normal = a;
                }
            }
            if (normal == null || bestArea <= 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The profile loops do not bound an area.", "profileLoops");
            }
            XYZ d = extrusionDir.Normalize();
            XYZ n = normal.Normalize();
            if (n.DotProduct(d) < 0)
            {
                n = n.Negate();
            }
            if (n.DotProduct(d) < 1.0e-9)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The extrusion direction is parallel to the profile plane.", "extrusionDir");
            }
            XYZ origin = loops[0][0];
            foreach (List<XYZ> l in loops)
            {
                foreach (XYZ p in l)
                {
                    if (Math.Abs((p - origin).DotProduct(n)) > GeometryObject.VertexTolerance)
                    {
                        throw new Autodesk.Revit.Exceptions.ArgumentException("The profile loops are not coplanar.", "profileLoops");
                    }
                }
            }

            // Nesting: a loop inside an odd number of others is a hole of the innermost one that holds it.
            XYZ u = Polygons.Perpendicular(n);
            XYZ v = n.CrossProduct(u);
            List<double[][]> flat = loops.Select(l => Polygons.Project(l, u, v)).ToList();
            int count = loops.Count;
            int[] depth = new int[count];
            int[] parent = new int[count];
            for (int i = 0; i < count; i++)
            {
                parent[i] = -1;
                double[] probe = flat[i][0];
                for (int j = 0; j < count; j++)
                {
                    if (j != i && Polygons.Contains(flat[j], probe[0], probe[1]))
                    {
                        depth[i]++;
                    }
                }
            }
            for (int i = 0; i < count; i++)
            {
                if (depth[i] % 2 == 1)
                {
                    double[] probe = flat[i][0];
                    for (int j = 0; j < count; j++)
                    {
                        if (j != i && depth[j] == depth[i] - 1 && Polygons.Contains(flat[j], probe[0], probe[1]))
                        {
                            parent[i] = j;
                        }
                    }
                }
            }

            // Outer loops counterclockwise about n, holes clockwise: then e × n points out of the material.
            for (int i = 0; i < count; i++)
            {
                bool ccw = Polygons.SignedArea(flat[i]) > 0;
                if (ccw != (depth[i] % 2 == 0))
                {
                    loops[i].Reverse();
                }
            }

            XYZ offset = d * extrusionDist;
            List<Face> faces = new List<Face>();
            for (int i = 0; i < count; i++)
            {
                if (depth[i] % 2 == 1)
                {
                    continue;
                }
                List<IList<XYZ>> bottom = new List<IList<XYZ>>();
                List<IList<XYZ>> top = new List<IList<XYZ>>();
                bottom.Add(Enumerable.Reverse(loops[i]).ToList());
                top.Add(loops[i].Select(p => p + offset).ToList());
                for (int h = 0; h < count; h++)
                {
                    if (parent[h] == i)
                    {
                        bottom.Add(Enumerable.Reverse(loops[h]).ToList());
                        top.Add(loops[h].Select(p => p + offset).ToList());
                    }
                }
                faces.Add(new PlanarFace(bottom, n.Negate()));
                faces.Add(new PlanarFace(top, n));
            }
            foreach (List<XYZ> l in loops)
            {
                for (int k = 0; k < l.Count; k++)
                {
                    XYZ a = l[k];
                    XYZ b = l[(k + 1) % l.Count];
                    XYZ side = (b - a).CrossProduct(d).Normalize();
                    faces.Add(new PlanarFace(new List<IList<XYZ>> { new List<XYZ> { a, b, b + offset, a + offset } }, side));
                }
            }
            return new Solid(faces);
        }
    }
}

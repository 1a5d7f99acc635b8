// Stand-in for Revit's API (RevitAPI.dll): B-rep geometry of Autodesk.Revit.DB (Edge, Face,
// PlanarFace, Solid, their arrays, Mesh, GeometryElement, GeometryInstance, Options) and the
// extrusions that make the stand-in's solids. Every solid here is a polyhedron with planar faces;
// a face keeps its boundary loops (outer first, counterclockwise about the outward normal, then
// holes, clockwise), and each edge of a face's loop runs along that loop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A straight boundary edge of a face.</summary>
    public class Edge : GeometryObject
    {
        private readonly XYZ mStart, mEnd;

        internal Edge(XYZ start, XYZ end)
        {
            mStart = start;
            mEnd = end;
        }

        /// <summary>Start and end point of the edge.</summary>
        public IList<XYZ> Tessellate()
        {
            return new List<XYZ> { mStart, mEnd };
        }
    }

    /// <summary>An ordered list of edges (one loop of a face).</summary>
    public class EdgeArray : IEnumerable
    {
        internal readonly List<Edge> mItems = new List<Edge>();

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    /// <summary>The edge loops of a face.</summary>
    public class EdgeArrayArray : IEnumerable
    {
        internal readonly List<EdgeArray> mItems = new List<EdgeArray>();

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    /// <summary>The faces of a solid.</summary>
    public class FaceArray : IEnumerable
    {
        internal readonly List<Face> mItems = new List<Face>();

        public int Size { get { return mItems.Count; } }

        public IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }

    /// <summary>A bounded face; here always planar (see PlanarFace).</summary>
    public abstract class Face : GeometryObject
    {
        internal readonly List<List<XYZ>> mLoops = new List<List<XYZ>>();
        internal readonly XYZ mNormal;
        private readonly EdgeArrayArray mEdgeLoops = new EdgeArrayArray();

        /// <summary>loops: outer boundary first, then holes; normal: the outward normal.</summary>
        internal Face(IList<List<XYZ>> loops, XYZ normal)
        {
            mNormal = normal.Normalize();
            for (int i = 0; i < loops.Count; i++)
            {
                // Outer loop counterclockwise about the normal, holes clockwise, as Revit orients them.
                List<XYZ> loop = new List<XYZ>(loops[i]);
                if (Polygons.NewellNormal(loop).DotProduct(mNormal) > 0 != (i == 0))
                {
                    loop.Reverse();
                }
                mLoops.Add(loop);
                EdgeArray ea = new EdgeArray();
                ea.mItems.AddRange(loop.Select((p, k) => new Edge(p, loop[(k + 1) % loop.Count])));
                mEdgeLoops.mItems.Add(ea);
            }
        }

        /// <summary>Boundary loops: the outer one first, then the holes.</summary>
        public EdgeArrayArray EdgeLoops { get { return mEdgeLoops; } }

        /// <summary>Triangles covering the face, turning counterclockwise about its normal.</summary>
        public Mesh Triangulate()
        {
            return new Mesh(mLoops.SelectMany(l => l).ToList(), Polygons.Triangulate(mLoops, mNormal));
        }
    }

    /// <summary>A planar face.</summary>
    public class PlanarFace : Face
    {
        internal PlanarFace(IList<List<XYZ>> loops, XYZ normal)
            : base(loops, normal)
        {
        }

        /// <summary>Outward unit normal.</summary>
        public XYZ FaceNormal { get { return mNormal; } }

        /// <summary>A point of the plane (the first vertex of the outer loop).</summary>
        public XYZ Origin { get { return mLoops[0][0]; } }
    }

    /// <summary>A closed polyhedral solid.</summary>
    public class Solid : GeometryObject
    {
        private readonly FaceArray mFaces = new FaceArray();

        internal Solid(IEnumerable<Face> faces)
        {
            mFaces.mItems.AddRange(faces);
        }

        public FaceArray Faces { get { return mFaces; } }

        /// <summary>The profile (outer loop, then holes, all in one plane) swept along a direction
        /// by a positive distance: a bottom face on the profile plane, a top face and one side
        /// face per profile segment.</summary>
        internal static Solid Extrude(List<List<XYZ>> loops, XYZ direction, double distance)
        {
            XYZ d = direction.Normalize();
            XYZ n = Polygons.NewellNormal(loops[0]).Normalize();
            if (n.DotProduct(d) < 0)
            {
                n = n.Negate();
            }
            // Outer loop counterclockwise about n, holes clockwise: then e × d points out of the material.
            loops = loops.Select((l, i) => Polygons.NewellNormal(l).DotProduct(n) > 0 == (i == 0) ? l : Enumerable.Reverse(l).ToList()).ToList();
            XYZ offset = d * distance;
            List<Face> faces = new List<Face>
            {
                new PlanarFace(loops.Select(l => Enumerable.Reverse(l).ToList()).ToList(), n.Negate()),
                new PlanarFace(loops.Select(l => l.Select(p => p + offset).ToList()).ToList(), n)
            };
            foreach (List<XYZ> l in loops)
            {
                for (int k = 0; k < l.Count; k++)
                {
                    XYZ a = l[k], b = l[(k + 1) % l.Count];
                    faces.Add(new PlanarFace(new List<List<XYZ>> { new List<XYZ> { a, b, b + offset, a + offset } }, (b - a).CrossProduct(d).Normalize()));
                }
            }
            return new Solid(faces);
        }
    }

    /// <summary>A triangle of a Mesh.</summary>
    public class MeshTriangle
    {
        private readonly int[] mIndices;

        internal MeshTriangle(int[] indices)
        {
            mIndices = indices;
        }

        /// <summary>Index in the mesh's Vertices of corner 0, 1 or 2.</summary>
        public uint get_Index(int idx)
        {
            return (uint)mIndices[idx];
        }
    }

    /// <summary>A triangulated surface: shared vertices and triangles indexing them.</summary>
    public class Mesh : GeometryObject
    {
        private readonly List<XYZ> mVertices;
        private readonly List<int[]> mTriangles;

        internal Mesh(List<XYZ> vertices, List<int[]> triangles)
        {
            mVertices = vertices;
            mTriangles = triangles;
        }

        public IList<XYZ> Vertices { get { return mVertices.AsReadOnly(); } }

        public int NumTriangles { get { return mTriangles.Count; } }

        public MeshTriangle get_Triangle(int idx)
        {
            return new MeshTriangle(mTriangles[idx]);
        }
    }

    /// <summary>The geometry of an element: a list of geometry objects (solids, curves, instances...).</summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> mObjects;

        internal GeometryElement(IList<GeometryObject> objects)
        {
            mObjects = new List<GeometryObject>(objects);
        }

        public IEnumerator<GeometryObject> GetEnumerator()
        {
            return mObjects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A placed copy of a symbol's geometry. The stand-in's elements give their geometry
    /// directly, in model coordinates, so none is ever made.</summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement mGeometry;

        private GeometryInstance(GeometryElement geometry)
        {
            mGeometry = geometry;
        }

        /// <summary>The geometry placed in the model.</summary>
        public GeometryElement GetInstanceGeometry()
        {
            return mGeometry;
        }
    }

    /// <summary>What element geometry to extract (Element.get_Geometry); the stand-in's geometry is
    /// the same for every option.</summary>
    public class Options
    {
    }
}

// Stand-in for the Mesh class of the add-in's 3D renderer (MivoDorRenderer.dll): a triangle mesh
// with contour lines, a colour and an id, plus the display state the renderer keeps for it.
using System;
using System.Collections.Generic;

namespace MivoDorRenderer
{
    /// <summary>
    /// A mesh handed to the renderer: vertices, triangles over them, contour vertices (taken in
    /// pairs as line segments), a global colour with alpha, and the id the renderer knows it by.
    /// </summary>
    public class Mesh
    {
        internal readonly List<double[]> Vertices = new List<double[]>();
        internal readonly List<uint[]> Triangles = new List<uint[]>();
        internal readonly List<double[]> ContourVertices = new List<double[]>();

        internal double R = 0.8, G = 0.8, B = 0.8, Alpha = 1.0;
        internal bool Displayed = true;
        internal bool Pickable = true;
        internal bool Selected;
        internal double SelR, SelG, SelB, SelWidth;

        /// <summary>The id given by SetId; -1 until then.</summary>
        internal int Id { get; private set; } = -1;

        /// <summary>Adds a vertex; triangles refer to vertices by their index in adding order.</summary>
        public void AddVertex(double x, double y, double z)
        {
            Vertices.Add(new[] { x, y, z });
        }

        /// <summary>Adds a triangle over three vertex indexes.</summary>
        public void AddTriangle(uint a, uint b, uint c)
        {
            Triangles.Add(new[] { a, b, c });
        }

        /// <summary>Adds a contour vertex; each two consecutive ones make a line segment.</summary>
        public void AddContourVertex(double x, double y, double z)
        {
            ContourVertices.Add(new[] { x, y, z });
        }

        /// <summary>Sets the colour (components 0..1) and its alpha (1 is opaque).</summary>
        public void SetGlobalColor(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            Alpha = a;
        }

        /// <summary>Sets the id used by the renderer's calls and by ObjectClicked.</summary>
        public void SetId(int id)
        {
            Id = id;
        }

        /// <summary>Removes the geometry (vertices, triangles, contours); colour, id and state stay.</summary>
        public void Clear()
        {
            Vertices.Clear();
            Triangles.Clear();
            ContourVertices.Clear();
        }

        /// <summary>All points of the mesh (vertices then contour vertices).</summary>
        internal IEnumerable<double[]> AllPoints()
        {
            foreach (double[] v in Vertices)
            {
                yield return v;
            }
            foreach (double[] v in ContourVertices)
            {
                yield return v;
            }
        }

        /// <summary>Valid triangles (indexes in range) as vertex triples.</summary>
        internal IEnumerable<double[][]> ValidTriangles()
        {
            int n = Vertices.Count;
            foreach (uint[] t in Triangles)
            {
                if (t[0] < n && t[1] < n && t[2] < n)
                {
                    yield return new[] { Vertices[(int)t[0]], Vertices[(int)t[1]], Vertices[(int)t[2]] };
                }
            }
        }
    }
}

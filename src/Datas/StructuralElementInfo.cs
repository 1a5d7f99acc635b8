/*
 * Base class for the structural graph built from Revit elements: each node wraps an element and
 * its analytical model and lists the elements it supports and those supporting it.
 * CreateFromElement picks the subtype from the element's kind. GetTotalWeight adds up floor loads
 * and the weight of supported elements, with a per-instance cache, using the static surfacic
 * weight methods to turn a floor load into a force. The mesh methods triangulate the element's
 * solids into a renderer mesh, coloured by subtype and tagged with the element id.
 */
using System;
using System.Collections.Generic;
using MivoDorRenderer;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using Mesh = MivoDorRenderer.Mesh;

namespace MivoDor.Datas
{
    public class StructuralElementInfo
    {
        public Element RevitElement;
        public AnalyticalModel AnalyticalModel;
        /// <summary>
        /// A list whose Add, Remove and RemoveAt hide the base methods and only forward to them;
        /// calls made through a List&lt;T&gt; reference skip these versions.
        /// </summary>
        public class MyList<T> : List<T>
        {
            StructuralElementInfo mSEI;

            public MyList(StructuralElementInfo sei)
                : base()
            {
                mSEI = sei;
            }
            public new void Add(T obj)
            {
                base.Add(obj);
            }
            public new void Remove(T obj)
            {
                base.Remove(obj);
            }
            public new void RemoveAt(int index)
            {
                base.RemoveAt(index);
            }
        }
        public MyList<StructuralElementInfo> AllSupportedChilds;
        public MyList<StructuralElementInfo> AllSupportingFathers;

        /// <summary>
        /// Cache for GetTotalWeight: the last result and the applyFloorCoeff value it was computed
        /// with.
        /// </summary>
        bool WeightCalculated = false;
        bool WeightWithFloorCoeff;
        double TotalWeight;
        public StructuralElementInfo(Element inElement)
        {
            RevitElement = inElement;
            AnalyticalModel = inElement.GetAnalyticalModel();
            AllSupportedChilds = new MyList<StructuralElementInfo>(this);
            AllSupportingFathers = new MyList<StructuralElementInfo>(this);
        }
        /// <summary>
        /// With an SLI, the weight is the area times the absolute vertical part of its first force
        /// vector. Otherwise the absolute coefficients are summed and multiplied by the area: area
        /// 2, CP 3, CE 1, CS 0.5 with coefficients 1.35 and 1.5 give 2 × (4.05 + 1.5 + 0.675) =
        /// 12.45, or 2 × 4.5 = 9 when applyFloorCoeff is false.
        /// </summary>
        static public double ComputeSurfacicWeigth(StructuralBeamInfo.FloorLoad fl, bool applyFloorCoeff = true)
        {
            double surfaceW = 0;

            double area = fl.Area;
            if (fl.SLI != null)
            {
                surfaceW = area * Math.Abs(fl.SLI.RevitAreaLoad.ForceVector1.Z);
            }
            else
            {
                double CP = fl.FloorCP * fl.PermanentCoef;
                double CE = fl.FloorCE * fl.ExploitationCoef;

                double CS = fl.FloorCS * fl.PermanentCoef;

                if (!applyFloorCoeff)
                {
                    CP = fl.FloorCP;
                    CE = fl.FloorCE;
                    CS = fl.FloorCS;
                }

                surfaceW += area * (Math.Abs(CP) + Math.Abs(CE) + Math.Abs(CS));
            }
            return surfaceW;
        }

        /// <summary>
        /// Follows the same rule as ComputeSurfacicWeigth with the area fixed at 1, giving the load
        /// per unit area; the example there yields 6.225.
        /// </summary>
        public static double ComputeSurfacicWeigthPerM2(StructuralBeamInfo.FloorLoad fl, bool applyFloorCoeff = true)
        {
            double surfaceW = 0;

            double area = 1;
            if (fl.SLI != null)
            {
                surfaceW = area * Math.Abs(fl.SLI.RevitAreaLoad.ForceVector1.Z);
            }
            else
            {
                double CP = fl.FloorCP * fl.PermanentCoef;
                double CE = fl.FloorCE * fl.ExploitationCoef;

                double CS = fl.FloorCS * fl.PermanentCoef;

                if (!applyFloorCoeff)
                {
                    CP = fl.FloorCP;
                    CE = fl.FloorCE;
                    CS = fl.FloorCS;
                }

                surfaceW += area * (Math.Abs(CP) + Math.Abs(CE) + Math.Abs(CS));
            }
            return surfaceW;
        }
        /// <summary>
        /// Adds this element's floor loads (beams only), half the total of each supported beam and
        /// the full total of each supported column; supported walls and floors add nothing. For
        /// example, floor loads of 10, one supported beam at 6 and one column at 4 give 10 + 3 + 4
        /// = 17.
        /// </summary>
        public double GetTotalWeight(bool forceCalcul = false, bool applyFloorCoeff = true)
        {
            // The cached value is reused only when it was computed with the same applyFloorCoeff.
            // forceCalcul skips the cache and is passed down, so every supported element below is
            // recomputed too.
            if (WeightCalculated && !forceCalcul && WeightWithFloorCoeff == applyFloorCoeff)
            {
                return TotalWeight;
            }

            double WeightSum = 0;

            // For beams, we accumulate metal load (beam total weigth) with floor load
            if (this is StructuralBeamInfo)
            {
                StructuralBeamInfo sbi = this as StructuralBeamInfo;
                foreach (StructuralBeamInfo.FloorLoad fl in sbi.FloorLoads)
                {
                    WeightSum += ComputeSurfacicWeigth(fl, applyFloorCoeff);
                }
            }
            foreach (StructuralElementInfo sei in AllSupportedChilds)
            {
                if (sei is StructuralBeamInfo)
                {
                    WeightSum += sei.GetTotalWeight(forceCalcul, applyFloorCoeff) / 2;
                }
                else if (sei is StructuralColumnInfo)
                {
                    WeightSum += sei.GetTotalWeight(forceCalcul, applyFloorCoeff);
                }
            }

            WeightCalculated = true;
            WeightWithFloorCoeff = applyFloorCoeff;
            TotalWeight = WeightSum;

            return WeightSum;
        }
        /// <summary>
        /// Framing and column family instances become beams and columns, and floors and walls get
        /// their own types; anything else, including family instances of other categories, gives
        /// null.
        /// </summary>
        static public StructuralElementInfo CreateFromElement(Element e)
        {
            if (e is FamilyInstance)
            {
                FamilyInstance fi = e as FamilyInstance;

                if (fi.Symbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
                {
                    return new StructuralBeamInfo(fi);
                }
                else if (fi.Symbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns)
                {
                    return new StructuralColumnInfo(fi);
                }
            }

            else if (e is Floor)
            {
                return new StructuralFloorInfo(e as Floor);
            }
            else if (e is Wall)
            {
                return new StructuralWallInfo(e as Wall);
            }
            return null;
        }
        public virtual void InvalidateInitialised()
        {

        }
        public virtual double GetLinearWeight(bool forceCalcul = false, bool applyFloorCoeff = true)
        {
            return 0;
        }
        /// <summary>
        /// Builds a new mesh from the element's current geometry and adds it to the renderer; for
        /// floors and walls it then calls SetMeshExcludeFromPicking and Display with false for the
        /// element id.
        /// </summary>
        public void AddMeshToRenderer(Renderer inRenderer)
        {
            GeometryElement geomElement = RevitElement.get_Geometry(RevitElement.Document.Application.Create.NewGeometryOptions());

            Mesh ibMesh = new Mesh();
            InitialiseMesh(geomElement, ibMesh, inRenderer);
            inRenderer.AddMesh(ibMesh);

            if (this is StructuralFloorInfo || this is StructuralWallInfo)
            {
                inRenderer.SetMeshExcludeFromPicking(RevitElement.Id.IntegerValue, false);
                inRenderer.Display(RevitElement.Id.IntegerValue, false);
            }
        }

        /// <summary>
        /// Rebuilds only a mesh the renderer already holds under this element's id, and does
        /// nothing otherwise; the mesh is cleared first so vertex numbering restarts at 0.
        /// </summary>
        public void UpdateMesh(Renderer inRenderer)
        {
            Mesh ibMesh = inRenderer.GetMesh(RevitElement.Id.IntegerValue);
            if (ibMesh != null)
            {
                ibMesh.Clear();
                GeometryElement geomElement = RevitElement.get_Geometry(RevitElement.Document.Application.Create.NewGeometryOptions());
                InitialiseMesh(geomElement, ibMesh, inRenderer);
                inRenderer.UpdateMesh(ibMesh);
            }
        }
        /// <summary>
        /// Appends the triangulated faces of every solid to ibMesh and recurses into geometry
        /// instances, using curVertexSize as the running vertex count so triangle indices stay
        /// mesh-wide; it returns the count after this call.
        /// </summary>
        int InitialiseMeshRec(GeometryElement geo, Mesh ibMesh, Renderer inRenderer, int curVertexSize = 0)
        {
            foreach (GeometryObject geomObj in geo)
            {
                // We read the Solid object
                Autodesk.Revit.DB.Solid revitSolid = geomObj as Autodesk.Revit.DB.Solid;

                if (revitSolid != null && 0 < revitSolid.Faces.Size)
                {
                    // Tracking the relationship between Vertex indexes of the Face and the computed Mesh
                    Dictionary<int, int> vertexRelationship = new Dictionary<int, int>();

                    // We read the triangulation for each face
                    foreach (Autodesk.Revit.DB.Face face in revitSolid.Faces)
                    {
                        Autodesk.Revit.DB.Mesh faceMesh = face.Triangulate();

                        int nbTriangles = faceMesh.NumTriangles;
                        System.Collections.Generic.IList<XYZ> vertexes = faceMesh.Vertices;
                        int nbVertexes = vertexes.Count;

                        // Adding the vertexes
                        int oldIndex = 0;
                        // Face vertices are appended without merging shared ones, and
                        // vertexRelationship maps each face-local index to its mesh index: a first
                        // face of 4 vertices takes 0 to 3, and a second face of 3 takes 4 to 6.
                        // The map is reused across faces, and each face overwrites the entries it
                        // uses.
                        foreach (XYZ v in vertexes)
                        {
                            ibMesh.AddVertex(v.X, v.Y, v.Z);

                            vertexRelationship[oldIndex] = curVertexSize;
                            oldIndex++;
                            curVertexSize++;
                        }

                        // Adding the triangles
                        for (oldIndex = 0; oldIndex < nbTriangles; oldIndex++)
                        {
                            // Triangle corners are face-local indices, translated to mesh indices
                            // through the map filled just above.
                            Autodesk.Revit.DB.MeshTriangle triangle = faceMesh.get_Triangle(oldIndex);
                            uint[] tvertexes = new uint[3];

                            for (int i = 0; i < 3; i++)
                            {
                                uint oldVertexIndex = (uint)triangle.get_Index(i);
                                uint newVertexIndex = (uint)vertexRelationship[(int)oldVertexIndex];
                                tvertexes[i] = newVertexIndex;
                            }

                            ibMesh.AddTriangle(tvertexes[0], tvertexes[1], tvertexes[2]);
                        }

                        // Edge loops are tessellated into contour vertices, which are kept apart
                        // from triangle vertices and not counted in curVertexSize.
                        foreach (EdgeArray ea in face.EdgeLoops)
                        {
                            foreach (Edge e in ea)
                            {
                                IList<XYZ> Vertices = e.Tessellate();
                                foreach (XYZ v in Vertices)
                                {
                                    ibMesh.AddContourVertex(v.X, v.Y, v.Z);
                                }
                            }
                        }
                    }

                    // Colour and id depend only on the element, so repeating them for each
                    // non-empty solid sets the same values again.
                    if (this is StructuralBeamInfo)
                    {
                        ibMesh.SetGlobalColor(0.6, 0.6, 0.6, 1);
                    }
                    else if (this is StructuralColumnInfo)
                    {
                        ibMesh.SetGlobalColor(0.8, 0.8, 0.8, 1);
                    }
                    else if (this is StructuralFloorInfo)
                    {
                        ibMesh.SetGlobalColor(0.74, 0.62, 0.49, 0.7);
                    }
                    else if (this is StructuralWallInfo)
                    {
                        ibMesh.SetGlobalColor(0.31, 0.880, 0.95, 0.7);
                    }

                    ibMesh.SetId(RevitElement.Id.IntegerValue);
                }
                else if (geomObj is Autodesk.Revit.DB.GeometryInstance)
                {
                    Autodesk.Revit.DB.GeometryInstance iGeoInstance = geomObj as Autodesk.Revit.DB.GeometryInstance;
                    if (null != iGeoInstance)
                    {
                        GeometryElement iGeomElement = iGeoInstance.GetInstanceGeometry();
                        // The running count goes through the recursion, so vertices of nested
                        // instances continue after those already added.
                        curVertexSize = InitialiseMeshRec(iGeomElement, ibMesh, inRenderer, curVertexSize);
                    }
                }
            }
            return curVertexSize;
        }

        void InitialiseMesh(GeometryElement geo, Mesh ibMesh, Renderer inRenderer)
        {
            InitialiseMeshRec(geo, ibMesh, inRenderer, 0);
        }
    }
}

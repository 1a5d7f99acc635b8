/*
 * Builds an in-memory structural graph of a Revit document. It collects floors, walls, horizontal
 * beams, columns and area loads into typed info objects, and then links supporters to supported
 * elements. The constructor drives everything in a fixed order: it gathers the elements, attaches
 * area loads to their host floors, and builds the support links from the analytical model. It then
 * drops two-way links on beams and records child-beam attachment points as force handles on each
 * supporting beam. All of the shared state lives in the public lists, which each collector fills
 * and the later steps read.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace MivoDor.Datas
{
    /// <summary>
    /// Holds every collected structural element both in one combined list and in per-kind lists, so
    /// a single element object is reachable from two lists.
    /// </summary>
    public class StructuralProjectInfo
    {
        /// <summary>
        /// Reads an optional debug element id, collects elements, links them, then cleans beam
        /// links; later steps depend on the lists that earlier steps fill.
        /// </summary>
        public StructuralProjectInfo(Document inDoc)
        {
            RevitDocument = inDoc;

            // The first line of the file, if non-blank, becomes the element id to stop on in
            // MakeElementsLinks. A missing file leaves the static value unchanged, and a
            // non-numeric line throws inside Parse, which the empty catch discards.
            if (System.IO.File.Exists(@"C:\Users\user1\Documents\MivoDor\test.txt"))
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(@"C:\Users\user1\Documents\MivoDor\test.txt"))
                    {
                        string s = sr.ReadLine();
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            sElementId = System.Int32.Parse(s);
                        }
                        sr.Close();
                    }
                }
                catch { }
            }

            double perm = 1;
            double exp = 1;

            // The permanent and exploitation coefficients come from ServerCommunication and are
            // copied onto every floor in GetAllFloors.
            ServerCommunication.GetFloorLoadConstants(out perm, out exp);


            // Floors must be collected before LinkAreaLoadsWithFloors, which looks hosts up in
            // mFloors. Walls must be collected before MakeElementsLinks, which compares floor
            // levels with wall levels.
            GetAllFloors(perm, exp);
            GetAllWalls();
            GetAllBeams();
            GetAllColumns();

            LinkAreaLoadsWithFloors();

            MakeElementsLinks();

            // For a beam that lists the same element as both father and child, the link is removed
            // from both of that beam's lists. The other element's lists are not touched.
            foreach (StructuralElementInfo sei in mAllStructuralElements)
            {
                if (sei is StructuralBeamInfo)
                {
                    // Iterating backwards keeps RemoveAt from shifting the entries that have not
                    // been visited yet.
                    for (int i = sei.AllSupportingFathers.Count - 1; i >= 0; --i)
                    {
                        if (sei.AllSupportedChilds.Find(x => x.RevitElement.Id == sei.AllSupportingFathers[i].RevitElement.Id) != null)
                        {
                            sei.AllSupportedChilds.Remove(sei.AllSupportedChilds.Find(x => x.RevitElement.Id == sei.AllSupportingFathers[i].RevitElement.Id));
                            sei.AllSupportingFathers.RemoveAt(i);
                        }
                    }
                }
            }

            // For each child beam, the endpoint closer to the parent's StartPt becomes a force
            // handle. Example: parent start (0,0,0) and child (5,1,0)–(5,3,0) give distances 5.10
            // and 5.83, so the child's start is used.
            foreach (StructuralBeamInfo beam in mBeams)
            {
                foreach (StructuralElementInfo child in beam.AllSupportedChilds)
                {
                    if (child is StructuralBeamInfo)
                    {
                        StructuralBeamInfo childBeam = child as StructuralBeamInfo;
                        XYZ p = childBeam.StartPt;
                        XYZ diff = beam.StartPt - childBeam.StartPt;
                        if ((beam.StartPt - childBeam.EndPt).GetLength() < diff.GetLength())
                        {
                            p = childBeam.EndPt;
                        }

                        bool found = false;
                        // A point counts as already present when all three coordinates are within
                        // _eps of an existing handle, so repeated attachment points are stored
                        // once.
                        foreach (XYZ handle in beam.ForceHandles)
                        {
                            if (System.Math.Abs(handle.X - p.X) < _eps && System.Math.Abs(handle.Y - p.Y) < _eps && System.Math.Abs(handle.Z - p.Z) < _eps)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            beam.ForceHandles.Add(p);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps every area load in a StructuralLoadInfo kept in mLoads. Loads hosted on a
        /// collected floor are also appended to that floor's AllLoads, while unhosted loads stay
        /// only in mLoads.
        /// </summary>
        private void LinkAreaLoadsWithFloors()
        {
            mLoads = new List<StructuralLoadInfo>();

            FilteredElementCollector fecarloads
              = new FilteredElementCollector(RevitDocument);

            fecarloads.OfCategory(BuiltInCategory.OST_AreaLoad);

            foreach (Autodesk.Revit.DB.Element elem in fecarloads)
            {
                if (elem is AreaLoad)
                {
                    AreaLoad al = elem as AreaLoad;
                    StructuralLoadInfo sli = new StructuralLoadInfo(al);
                    mLoads.Add(sli);

                    if (al.IsHosted)
                    {
                        // The host is resolved through the document, and the load is linked only
                        // when that host is a Floor present in mFloors.
                        Element host = elem.Document.GetElement(al.HostElement.GetElementId());
                        if (host is Floor)
                        {
                            StructuralFloorInfo found = mFloors.Find(x => x.RevitFloor.Id == host.Id);
                            if (found != null)
                            {
                                found.AllLoads.Add(sli);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds father/child support links, first from floor-level versus wall-level overlap and
        /// then from Revit analytical supports, with certain type pairs excluded. Beams supporting
        /// floors also receive floor load entries.
        /// </summary>
        private void MakeElementsLinks()
        {
            // If no element has an analytical model with at least one support, the model is
            // treated as not analysed.
            bool analyticalModelisOK = false;
            foreach (StructuralElementInfo sei in mAllStructuralElements)
            {
                if (sei.AnalyticalModel != null
                    && sei.AnalyticalModel.GetAnalyticalModelSupports().Count > 0)
                {
                    analyticalModelisOK = true;
                    break;
                }
            }

            if (!analyticalModelisOK)
            {
                // The user sees the message, the combined list is emptied and no links are built.
                // The per-kind lists keep their elements, so the constructor's later beam loops
                // still run over mBeams.
                System.Windows.Forms.MessageBox.Show("Le modèle analytique n'est pas à jour et MivoDor ne peut démarrer de calculs. Veuillez lancer manuellement une analyse des conditions d'appuie depuis l'onglet \"Analyse\" dans revit");
                mAllStructuralElements.Clear();
                return;
            }

            foreach (StructuralElementInfo sei in mAllStructuralElements)
            {
                if (sei.AnalyticalModel != null)
                {
                    IList<AnalyticalModelSupport> supports = sei.AnalyticalModel.GetAnalyticalModelSupports();

                    // When the element id read in the constructor matches, execution breaks into
                    // the debugger before this element is linked.
                    if (sElementId != -1 && sei.RevitElement.Id.IntegerValue == sElementId)
                    {
                        System.Diagnostics.Debugger.Break();
                    }

                    if (sei is StructuralFloorInfo)
                    {
                        StructuralFloorInfo sfi = sei as StructuralFloorInfo;
                        Level l = sfi.RevitFloor.Document.GetElement(sfi.RevitFloor.LevelId) as Level;

                        // A wall supports a floor when the floor's level elevation lies between
                        // the wall's base level and top level, inclusive. Example: a floor at 3.0
                        // with a wall based at 0.0 and topped at 3.0 is linked. Walls whose base
                        // or top does not resolve to a Level are skipped.
                        foreach (StructuralWallInfo swi in mWalls)
                        {
                            Parameter attachBottom = swi.RevitWall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                            Parameter attachTop = swi.RevitWall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
                            if (attachBottom != null && attachTop != null)
                            {
                                Level bottom = sfi.RevitElement.Document.GetElement(attachBottom.AsElementId()) as Level;
                                Level top = sfi.RevitElement.Document.GetElement(attachTop.AsElementId()) as Level;
                                if (top != null && bottom != null)
                                { 
                                    if (l.Elevation >= bottom.Elevation
                                        && l.Elevation <= top.Elevation)
                                    {
                                        sei.AllSupportingFathers.Add(swi);
                                        swi.AllSupportedChilds.Add(sei);
                                    }
                                }
                            }
                        }
                    }

                    foreach (AnalyticalModelSupport ams in supports)
                    {
                        // The supporting id refers to an analytical model element, and its
                        // physical element id is what matches RevitElement.Id in the combined
                        // list.
                        ElementId eiAMPere = ams.GetSupportingElement();
                        Element analyticalPere = RevitDocument.GetElement(eiAMPere);

                        if (analyticalPere is AnalyticalModel)
                        {
                            AnalyticalModel am = analyticalPere as AnalyticalModel;
                            if (am.GetElementId() != null)
                            {
                                StructuralElementInfo info = mAllStructuralElements.Find(x => x.RevitElement.Id == am.GetElementId());
                                if (info != null)
                                { 
                                    // These pairs are never linked: a column on a beam or floor, a
                                    // floor on a column, and a wall on a floor or beam.
                                    if (sei is StructuralColumnInfo && info is StructuralBeamInfo)
                                    {
                                        continue;
                                    }
                                    if (sei is StructuralColumnInfo && info is StructuralFloorInfo)
                                    {
                                        continue;
                                    }
                                    if (sei is StructuralFloorInfo && info is StructuralColumnInfo)
                                    {
                                        continue;
                                    }
                                    if (sei is StructuralWallInfo && info is StructuralFloorInfo)
                                    {
                                        continue;
                                    }
                                    if (sei is StructuralWallInfo && info is StructuralBeamInfo)
                                    {
                                        continue;
                                    }
                                    // The Find checks keep each link unique in both directions,
                                    // including links already added by the wall-level pass.
                                    if (info.AllSupportedChilds.Find(x => x.RevitElement.Id == sei.RevitElement.Id) == null)
                                    {
                                        info.AllSupportedChilds.Add(sei);
                                    }
                                    if (sei.AllSupportingFathers.Find(x => x.RevitElement.Id == info.RevitElement.Id) == null)
                                    {
                                        sei.AllSupportingFathers.Add(info);
                                    }

                                    // A beam carrying a floor gets one entry with a null SLI that
                                    // holds the floor's coefficients, then one entry per area load
                                    // on that floor that carries only the floor id and the load.
                                    if (info is StructuralBeamInfo && sei is StructuralFloorInfo)
                                    {
                                        StructuralBeamInfo sbi = info as StructuralBeamInfo;
                                        StructuralFloorInfo sfi = sei as StructuralFloorInfo;

                                        StructuralBeamInfo.FloorLoad fl = new StructuralBeamInfo.FloorLoad();
                                        fl.FloorId = sfi.RevitFloor.Id.IntegerValue;
                                        fl.SLI = null;
                                        fl.FloorCP = sfi.mCP;
                                        fl.FloorCE = sfi.mCE;
                                        fl.FloorCS = sfi.mCS;
                                        fl.ExploitationCoef = sfi.ExploitationCoef;
                                        fl.PermanentCoef = sfi.PermanentCoef;
                                        sbi.FloorLoads.Add(fl);

                                        foreach (StructuralLoadInfo sli in sfi.AllLoads)
                                        {
                                            StructuralBeamInfo.FloorLoad fls = new StructuralBeamInfo.FloorLoad();
                                            fls.FloorId = sfi.RevitFloor.Id.IntegerValue;
                                            fls.SLI = sli;
                                            sbi.FloorLoads.Add(fls);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps every Floor in the floors category with the shared coefficients. Each collector
        /// creates the combined list if it is still null, so the call order among collectors does
        /// not matter for that.
        /// </summary>
        private void GetAllFloors(double permanentCoef, double exploitationCoef)
        {
            mFloors = new List<StructuralFloorInfo>();
            if (mAllStructuralElements == null) mAllStructuralElements = new List<StructuralElementInfo>();

            FilteredElementCollector fecfloors
              = new FilteredElementCollector(RevitDocument);
            fecfloors.OfCategory(BuiltInCategory.OST_Floors);

            foreach (Autodesk.Revit.DB.Element elem in fecfloors)
            {
                Floor foundFloor = elem as Floor;

                if (foundFloor != null)
                {
                    StructuralFloorInfo sfi = new StructuralFloorInfo(foundFloor);
                    sfi.PermanentCoef = permanentCoef;
                    sfi.ExploitationCoef = exploitationCoef;
                    mFloors.Add(sfi);
                    mAllStructuralElements.Add(sfi);
                }
            }
        }

        /// <summary>
        /// Collects only structural framing whose ends differ in Z by at most 1e-6. Example: ends
        /// at Z 10.0 and 10.5 are skipped as sloped.
        /// </summary>
        private void GetAllBeams()
        {
            mBeams = new List<StructuralBeamInfo>();
            if (mAllStructuralElements == null) mAllStructuralElements = new List<StructuralElementInfo>();

            FilteredElementCollector fecbeams
              = new FilteredElementCollector(RevitDocument);
            fecbeams.OfCategory(BuiltInCategory.OST_StructuralFraming);


            foreach (Autodesk.Revit.DB.Element elem in fecbeams)
            {
                FamilyInstance foundFamilyInstance = elem as FamilyInstance;

                if (foundFamilyInstance != null)
                {
                    StructuralBeamInfo foundBeam = new StructuralBeamInfo(foundFamilyInstance);
                    // On ne récupère que les poutres horizontales
                    if (System.Math.Abs(foundBeam.StartPt.Z - foundBeam.EndPt.Z) > 0.000001)
                    {
                        continue;
                    }

                    mBeams.Add(foundBeam);
                    mAllStructuralElements.Add(foundBeam);
                }
            }
        }

        /// <summary>
        /// Collects only columns whose wrapper produced both a start and an end point.
        /// </summary>
        private void GetAllColumns()
        {
            mColumns = new List<StructuralColumnInfo>();
            if (mAllStructuralElements == null) mAllStructuralElements = new List<StructuralElementInfo>();

            FilteredElementCollector feccolumns
              = new FilteredElementCollector(RevitDocument);
            feccolumns.OfCategory(BuiltInCategory.OST_StructuralColumns);

            foreach (Autodesk.Revit.DB.Element elem in feccolumns)
            {
                FamilyInstance fi = elem as FamilyInstance;

                if (fi != null)
                {
                    StructuralColumnInfo sci = new StructuralColumnInfo(fi);
                    if (sci.StartPt != null && sci.EndPt != null)
                    {
                        mColumns.Add(sci);
                        mAllStructuralElements.Add(sci);
                    }
                }
            }
        }

        /// <summary>
        /// Collects only walls that have an analytical model, so non-structural walls never enter
        /// the graph.
        /// </summary>
        private void GetAllWalls()
        {
            mWalls = new List<StructuralWallInfo>();
            if (mAllStructuralElements == null) mAllStructuralElements = new List<StructuralElementInfo>();

            FilteredElementCollector fecwalls
              = new FilteredElementCollector(RevitDocument);
            fecwalls.OfCategory(BuiltInCategory.OST_Walls);

            foreach (Autodesk.Revit.DB.Element elem in fecwalls)
            {
                Wall foundWall = elem as Wall;

                if (foundWall != null && foundWall.GetAnalyticalModel() != null)
                {
                    StructuralWallInfo swi = new StructuralWallInfo(foundWall);
                    mWalls.Add(swi);
                    mAllStructuralElements.Add(swi);
                }
            }
        }
        public Document RevitDocument;
        public List<StructuralElementInfo> mAllStructuralElements;
        /// <summary>
        /// Each per-kind list holds the same objects that also appear in mAllStructuralElements.
        /// </summary>
        public List<StructuralFloorInfo> mFloors;
        public List<StructuralBeamInfo> mBeams;
        public List<StructuralColumnInfo> mColumns;
        public List<StructuralWallInfo> mWalls;
        /// <summary>
        /// Holds every area load in the document, hosted or not.
        /// </summary>
        public List<StructuralLoadInfo> mLoads;

        /// <summary>
        /// A value of -1 means no debug break. Because the field is static, a value read by one
        /// instance persists into later instances when the file is absent.
        /// </summary>
        private static int sElementId = -1;

        /// <summary>
        /// This is the per-coordinate tolerance used when deduplicating force handles. It is much
        /// tighter than the 1e-6 Z tolerance used for horizontal beams.
        /// </summary>
        public const double _eps = 1.0e-9;

    }
}

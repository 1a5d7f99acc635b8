using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Autodesk.Revit.DB;

using MivoDor.Dialogs;

namespace MivoDor.Datas
{
    /// <summary>
    /// The prescription service's answer: groups of beams and columns (affectations) that share
    /// the same proposed sections, and the application of a section to the model.
    /// </summary>
    public class BeamAffectations
    {
        /// <summary>
        /// One group of beams or columns and the section(s) the service proposes for them.
        /// </summary>
        public class Affectation
        {
            /// <summary>
            /// One proposed section: family, calibre, steel grade, and for a cellular beam (CB) the
            /// diameter of its openings and their spacing.
            /// </summary>
            public class AlternateSolution
            {
                #region Propriétés
                /// <summary>
                /// True when the service sized the element as a column.
                /// </summary>
                public bool IsVertical { get; set; }
                /// <summary>
                /// The service's family: IPE, HEA, HEB or CB.
                /// </summary>
                public string Family { get; set; }
                /// <summary>
                /// The section's size, e.g. "200" for an IPE 200; the depth (mm) for a CB.
                /// </summary>
                public string Calibre { get; set; }
                /// <summary>
                /// 275, 355 or 460.
                /// </summary>
                public string SteelGrade { get; set; }
                /// <summary>
                /// CB only: diameter of the openings, mm.
                /// </summary>
                public string Diametre { get; set; }
                /// <summary>
                /// CB only: distance between two openings, mm.
                /// </summary>
                public string Spacing { get; set; }

                /// <summary>
                /// The text that names the solution in the lists, e.g. "IPE 200 S275", or
                /// "CB 400 S355 (Ø 250 mm, entraxe 310 mm)".
                /// </summary>
                public string Name
                {
                    get
                    {
                        string name = Family + " " + Calibre + " S" + SteelGrade;
                        if (IsCB && (!string.IsNullOrEmpty(Diametre) || !string.IsNullOrEmpty(Spacing)))
                        {
                            name += " (Ø " + Diametre + " mm, entraxe " + Spacing + " mm)";
                        }
                        return name;
                    }
                }

                internal bool IsCB
                {
                    get
                    {
                        return Family == FamilyManager.sMivoDorFamilyCB;
                    }
                }
                #endregion

                #region Méthodes publiques
                /// <summary>
                /// In a transaction of its own, gives each beam or column of the ids the type that
                /// the solution names (loaded beforehand by FamilyManager.LoadAllMissingFamilies),
                /// its steel grade, for a CB beam the diameter and spacing of its openings, and
                /// marks it as configured (IsInitialised); then updates its mesh in the renderer.
                /// An element whose type cannot be found is left unchanged.
                /// </summary>
                public void ApplySolution(Document doc, List<int> ids, StructuralProjectInfo spi, MivoDorRenderer.Renderer renderer)
                {
                    List<StructuralElementInfo> changedElements = new List<StructuralElementInfo>();

                    using (Transaction trans = new Transaction(doc, "MivoDor Application de la solution " + Name))
                    {
                        try
                        {
                            trans.Start();

                            foreach (int id in ids)
                            {
                                FamilyInstance instance = doc.GetElement(new ElementId(id)) as FamilyInstance;
                                if (instance == null)
                                {
                                    continue;
                                }

                                // The kind of the element decides between the beam and the column
                                // families: the alternates of an answer do not carry IsVertical.
                                bool isColumn = FamilyManager.IsColumn(instance);
                                string familyName = GetRevitFamilyName(isColumn);
                                string typeName = GetRevitTypeName(isColumn, !isColumn && FamilyManager.IsConnected(instance));
                                if (familyName == null || typeName == null)
                                {
                                    continue;
                                }

                                FamilySymbol symbol = FamilyManager.FindFamilySymbol(doc, familyName, typeName);
                                if (symbol == null && IsCB)
                                {
                                    symbol = CreateCBSymbol(doc, Calibre);
                                }
                                if (symbol == null)
                                {
                                    continue;
                                }

                                if (!symbol.IsActive)
                                {
                                    symbol.Activate();
                                }
                                if (instance.Symbol == null || instance.Symbol.Id.IntegerValue != symbol.Id.IntegerValue)
                                {
                                    instance.ChangeTypeId(symbol.Id);
                                }

                                StructuralStickInfo stickInfo = null;
                                if (spi != null)
                                {
                                    stickInfo = spi.mAllStructuralElements.Find(x => x.RevitElement.Id.IntegerValue == id) as StructuralStickInfo;
                                }
                                if (stickInfo == null)
                                {
                                    stickInfo = StructuralElementInfo.CreateFromElement(instance) as StructuralStickInfo;
                                }
                                if (stickInfo == null)
                                {
                                    continue;
                                }

                                if (!string.IsNullOrEmpty(SteelGrade))
                                {
                                    stickInfo.SteelGrade = SteelGrade;
                                }

                                if (IsCB && !isColumn)
                                {
                                    // Read again from the beam, now of the CB family, so that its
                                    // opening parameters are found.
                                    StructuralBeamInfo cbInfo = new StructuralBeamInfo(instance);
                                    if (!string.IsNullOrEmpty(Diametre))
                                    {
                                        cbInfo.Diameter = ToCurrentCultureNumber(Diametre);
                                    }
                                    if (!string.IsNullOrEmpty(Spacing))
                                    {
                                        cbInfo.Spacing = ToCurrentCultureNumber(Spacing);
                                    }
                                }

                                // The flag's parameter is bound to the element's category first if
                                // needed, so that the flag is written on this element.
                                if (ParametersMgr.FindParameter(doc, StructuralStickInfo.sInitialisedParameterName, instance) == null)
                                {
                                    ParametersMgr.CreateParameter(doc, isColumn ? BuiltInCategory.OST_StructuralColumns : BuiltInCategory.OST_StructuralFraming,
                                        StructuralStickInfo.sInitialisedParameterName, true);
                                }
                                stickInfo.IsInitialised = true;

                                changedElements.Add(stickInfo);
                            }

                            trans.Commit();
                        }
                        catch
                        {
                            trans.RollBack();
                            throw;
                        }
                    }

                    if (renderer != null)
                    {
                        foreach (StructuralElementInfo sei in changedElements)
                        {
                            sei.UpdateMesh(renderer);
                        }
                    }
                }
                #endregion

                #region Méthodes internes
                /// <summary>
                /// The Revit family of the solution for a beam or a column; null when there is
                /// none (a CB column, an unknown family).
                /// </summary>
                internal string GetRevitFamilyName(bool isColumn)
                {
                    switch (Family)
                    {
                        case FamilyManager.sMivoDorFamilyIPE:
                            return isColumn ? FamilyManager.sFamilyNameColumnIPE : FamilyManager.sFamilyNameIPE;
                        case FamilyManager.sMivoDorFamilyHEA:
                            return isColumn ? FamilyManager.sFamilyNameColumnHEA : FamilyManager.sFamilyNameHEA;
                        case FamilyManager.sMivoDorFamilyHEB:
                            return isColumn ? FamilyManager.sFamilyNameColumnHEB : FamilyManager.sFamilyNameHEB;
                        case FamilyManager.sMivoDorFamilyCB:
                            return isColumn ? null : StructuralBeamInfo.sFamilyNameCB;
                        default:
                            return null;
                    }
                }

                /// <summary>
                /// The Revit type of the solution, the calibre in place of 000: "IPE200_MivoDor",
                /// "IPE200_MivoDor_Connectée" for a connected beam, "PoutreCB400_MivoDor_Connectée"
                /// for a CB beam; null when there is none.
                /// </summary>
                internal string GetRevitTypeName(bool isColumn, bool isConnected)
                {
                    if (string.IsNullOrEmpty(Calibre))
                    {
                        return null;
                    }

                    string typeName000 = null;
                    switch (Family)
                    {
                        case FamilyManager.sMivoDorFamilyIPE:
                            typeName000 = isConnected ? StructuralBeamInfo.sTypeNameIPE000Connected : StructuralStickInfo.sTypeNameIPE000;
                            break;
                        case FamilyManager.sMivoDorFamilyHEA:
                            typeName000 = isConnected ? StructuralBeamInfo.sTypeNameHEA000Connected : StructuralStickInfo.sTypeNameHEA000;
                            break;
                        case FamilyManager.sMivoDorFamilyHEB:
                            typeName000 = isConnected ? StructuralBeamInfo.sTypeNameHEB000Connected : StructuralStickInfo.sTypeNameHEB000;
                            break;
                        case FamilyManager.sMivoDorFamilyCB:
                            typeName000 = isColumn ? null : StructuralBeamInfo.sTypeNamePoutreCB;
                            break;
                    }
                    if (typeName000 == null)
                    {
                        return null;
                    }
                    return ReplaceCalibre(typeName000, Calibre);
                }

                internal bool IsEqual(AlternateSolution other)
                {
                    return other != null
                        && IsVertical == other.IsVertical
                        && Family == other.Family
                        && Calibre == other.Calibre
                        && SteelGrade == other.SteelGrade
                        && Diametre == other.Diametre
                        && Spacing == other.Spacing;
                }
                #endregion
            }

            #region Propriétés
            /// <summary>
            /// Revit ids of the beams or columns of the group.
            /// </summary>
            public List<int> Ids { get; set; }
            /// <summary>
            /// The proposed sections: one, or the alternates when the requested family cannot.
            /// </summary>
            public List<AlternateSolution> Solutions { get; set; }
            /// <summary>
            /// The service's message when the requested family cannot carry the load; else empty.
            /// </summary>
            public string Error { get; set; }
            /// <summary>
            /// Index in Solutions of the chosen solution, -1 until one is chosen.
            /// </summary>
            public int CurrentSolutionIndex { get; set; }

            /// <summary>
            /// The solution to apply: the only one, or the chosen one; null when none is chosen.
            /// </summary>
            internal AlternateSolution ChosenSolution
            {
                get
                {
                    if (Solutions.Count == 1)
                    {
                        return Solutions[0];
                    }
                    if (CurrentSolutionIndex >= 0 && CurrentSolutionIndex < Solutions.Count)
                    {
                        return Solutions[CurrentSolutionIndex];
                    }
                    return null;
                }
            }
            #endregion

            #region Constructeurs
            public Affectation()
            {
                Ids = new List<int>();
                Solutions = new List<AlternateSolution>();
                Error = "";
                CurrentSolutionIndex = -1;
            }
            #endregion

            #region Méthodes publiques
            /// <summary>
            /// True when both have the same answer (error and solutions), whatever their ids: the
            /// elements of such affectations are then grouped in one.
            /// </summary>
            public bool IsEqual(Affectation other)
            {
                if (other == null || other.Solutions.Count != Solutions.Count)
                {
                    return false;
                }
                if ((Error ?? "") != (other.Error ?? ""))
                {
                    return false;
                }
                for (int i = 0; i < Solutions.Count; ++i)
                {
                    if (!Solutions[i].IsEqual(other.Solutions[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            #endregion
        }

        #region Propriétés
        public List<Affectation> Affectations { get; set; }
        #endregion

        #region Constructeurs
        public BeamAffectations()
        {
            Affectations = new List<Affectation>();
        }
        #endregion

        #region Méthodes publiques
        /// <summary>
        /// Applies every affectation that has one solution or a chosen one, each in a
        /// transaction of its own, reporting each step to the progress window (second half of the
        /// bar; the first half is the families' loading). An affectation that fails is reported
        /// and the others are still applied.
        /// </summary>
        public void ApplyAffectations(Document doc, StructuralProjectInfo spi, MivoDorRenderer.Renderer renderer, ProgressStatusUI progress)
        {
            int count = Affectations.Count;
            for (int i = 0; i < count; ++i)
            {
                Affectation affect = Affectations[i];
                Affectation.AlternateSolution solution = affect.ChosenSolution;
                int percent = 50 + (50 * i) / Math.Max(count, 1);

                if (solution == null)
                {
                    if (progress != null)
                    {
                        progress.UpdateStatus("Solution " + (i + 1).ToString() + " / " + count.ToString() + " : aucune solution choisie", percent);
                    }
                    continue;
                }

                if (progress != null)
                {
                    progress.UpdateStatus("Solution " + (i + 1).ToString() + " / " + count.ToString() + " : " + solution.Name
                        + " (" + affect.Ids.Count.ToString() + " éléments)", percent);
                }

                try
                {
                    ManageCBFamilyAffectation(doc, Affectations, progress, i);
                    solution.ApplySolution(doc, affect.Ids, spi, renderer);
                }
                catch (Exception ex)
                {
                    if (progress != null)
                    {
                        progress.UpdateStatus("Solution " + (i + 1).ToString() + " non appliquée : " + ex.Message, percent);
                    }
                }
            }

            if (progress != null)
            {
                progress.UpdateStatus("Solutions appliquées", 100);
            }
        }

        /// <summary>
        /// Makes sure that the CB type of the depth that the chosen solution of a CB affectation
        /// gives exists: one missing is made, in a transaction of its own, by duplicating a type of
        /// the "Poutre CB" family and setting its depth (Tombant). All the affectations are
        /// handled when index is -1, else only the one at index. progress may be null.
        /// </summary>
        public static void ManageCBFamilyAffectation(Document doc, List<Affectation> affectations, ProgressStatusUI progress, int index)
        {
            List<Affectation> handled = affectations;
            if (index >= 0)
            {
                handled = new List<Affectation>();
                if (index < affectations.Count)
                {
                    handled.Add(affectations[index]);
                }
            }

            List<string> missingCalibres = new List<string>();
            foreach (Affectation affect in handled)
            {
                Affectation.AlternateSolution solution = affect.ChosenSolution;
                if (solution == null || !solution.IsCB || string.IsNullOrEmpty(solution.Calibre))
                {
                    continue;
                }
                string typeName = solution.GetRevitTypeName(false, true);
                if (FamilyManager.FindFamilySymbol(doc, StructuralBeamInfo.sFamilyNameCB, typeName) == null && !missingCalibres.Contains(solution.Calibre))
                {
                    missingCalibres.Add(solution.Calibre);
                }
            }

            if (missingCalibres.Count == 0)
            {
                return;
            }

            using (Transaction trans = new Transaction(doc, "MivoDor Types de poutres CB"))
            {
                try
                {
                    trans.Start();
                    foreach (string calibre in missingCalibres)
                    {
                        if (progress != null)
                        {
                            int percent = index >= 0 ? 50 + (50 * index) / Math.Max(affectations.Count, 1) : 50;
                            progress.UpdateStatus("Création du type de poutre CB " + calibre, percent);
                        }
                        CreateCBSymbol(doc, calibre);
                    }
                    trans.Commit();
                }
                catch
                {
                    trans.RollBack();
                    throw;
                }
            }
        }
        #endregion

        #region Méthodes privées
        /// <summary>
        /// Makes the CB type of that depth from a type of the "Poutre CB" family (the base type
        /// PoutreCB000 when there); null when the model has no CB type. Needs an open transaction.
        /// </summary>
        private static FamilySymbol CreateCBSymbol(Document doc, string calibre)
        {
            string typeName = ReplaceCalibre(StructuralBeamInfo.sTypeNamePoutreCB, calibre);
            FamilySymbol symbol = FamilyManager.FindFamilySymbol(doc, StructuralBeamInfo.sFamilyNameCB, typeName);
            if (symbol != null)
            {
                return symbol;
            }

            FamilySymbol baseSymbol = FamilyManager.FindFamilySymbol(doc, StructuralBeamInfo.sFamilyNameCB, StructuralBeamInfo.sTypeNamePoutreCB);
            if (baseSymbol == null)
            {
                foreach (Element elem in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)))
                {
                    FamilySymbol cbSymbol = elem as FamilySymbol;
                    if (cbSymbol != null && cbSymbol.FamilyName == StructuralBeamInfo.sFamilyNameCB)
                    {
                        baseSymbol = cbSymbol;
                        break;
                    }
                }
            }
            if (baseSymbol == null)
            {
                return null;
            }

            symbol = baseSymbol.Duplicate(typeName) as FamilySymbol;
            if (symbol != null)
            {
                double depth;
                Parameter depthParam = symbol.LookupParameter(StructuralBeamInfo.sCBCalibreParameterName);
                if (depthParam != null && double.TryParse(calibre.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out depth))
                {
                    depthParam.Set(UnitUtils.ConvertToInternalUnits(depth, DisplayUnitType.DUT_MILLIMETERS));
                }
            }
            return symbol;
        }

        /// <summary>
        /// "IPE000_MivoDor" with "200" gives "IPE200_MivoDor".
        /// </summary>
        private static string ReplaceCalibre(string typeName000, string calibre)
        {
            int pos = typeName000.IndexOf("000", StringComparison.Ordinal);
            return typeName000.Substring(0, pos) + calibre.Trim() + typeName000.Substring(pos + 3);
        }

        /// <summary>
        /// The service writes its numbers with a decimal point; StructuralBeamInfo reads them in
        /// the current culture.
        /// </summary>
        private static string ToCurrentCultureNumber(string value)
        {
            double number;
            if (double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number.ToString(CultureInfo.CurrentCulture);
            }
            return value;
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;

using MivoDor.Dialogs;

namespace MivoDor.Datas
{
    /// <summary>
    /// Links the Revit families of the MivoDor beams and columns with the families of the
    /// prescription service, and loads from the MivoDor family files the types that a solution
    /// needs and the model lacks.
    /// </summary>
    public static class FamilyManager
    {
        #region Constantes
        internal const string sFamilyNameIPE = "IPE";
        internal const string sFamilyNameHEA = "HE-A";
        internal const string sFamilyNameHEB = "HE-B";
        internal const string sFamilyNameColumnIPE = "Poteau IPE";
        internal const string sFamilyNameColumnHEA = "Poteau HE-A";
        internal const string sFamilyNameColumnHEB = "Poteau HE-B";

        internal const string sMivoDorFamilyIPE = "IPE";
        internal const string sMivoDorFamilyHEA = "HEA";
        internal const string sMivoDorFamilyHEB = "HEB";
        internal const string sMivoDorFamilyCB = "CB";
        #endregion

        #region Méthodes publiques
        /// <summary>
        /// The service's family for a Revit family name: "IPE" and "Poteau IPE" give "IPE",
        /// "HE-A" and "Poteau HE-A" give "HEA", "HE-B" and "Poteau HE-B" give "HEB", "Poutre CB"
        /// gives "CB"; any other name is returned unchanged.
        /// </summary>
        public static string RevitFamilyNameToMivoDor(string revitFamilyName)
        {
            switch (revitFamilyName)
            {
                case sFamilyNameIPE:
                case sFamilyNameColumnIPE:
                    return sMivoDorFamilyIPE;
                case sFamilyNameHEA:
                case sFamilyNameColumnHEA:
                    return sMivoDorFamilyHEA;
                case sFamilyNameHEB:
                case sFamilyNameColumnHEB:
                    return sMivoDorFamilyHEB;
                case StructuralBeamInfo.sFamilyNameCB:
                    return sMivoDorFamilyCB;
                default:
                    return revitFamilyName;
            }
        }

        /// <summary>
        /// The families of the document that have types of the category, each once.
        /// </summary>
        public static IEnumerable<Family> GetFamiliesOfCategory(Document doc, BuiltInCategory category)
        {
            List<Family> families = new List<Family>();
            HashSet<int> familyIds = new HashSet<int>();
            foreach (Element elem in new FilteredElementCollector(doc).OfCategory(category).WhereElementIsElementType())
            {
                FamilySymbol symbol = elem as FamilySymbol;
                if (symbol != null && symbol.Family != null && familyIds.Add(symbol.Family.Id.IntegerValue))
                {
                    families.Add(symbol.Family);
                }
            }
            return families;
        }

        /// <summary>
        /// Loads the types that the solution needs for the affectation's beams and columns and
        /// that the model lacks, in a transaction of its own.
        /// </summary>
        public static void LoadAllMissingFamilies(Document doc, BeamAffectations.Affectation affectation, BeamAffectations.Affectation.AlternateSolution solution)
        {
            List<KeyValuePair<string, string>> neededTypes = new List<KeyValuePair<string, string>>();
            AddNeededTypes(doc, affectation.Ids, solution, neededTypes);
            LoadMissingTypes(doc, neededTypes, null);
        }

        /// <summary>
        /// Loads, for every affectation that has one solution or a chosen one, the types that it
        /// needs and the model lacks, in one transaction, reporting each family to the progress
        /// window (first half of the bar).
        /// </summary>
        public static void LoadAllMissingFamilies(Document doc, BeamAffectations affectations, ProgressStatusUI progress)
        {
            if (progress != null)
            {
                progress.UpdateStatus("Recherche des familles MivoDor manquantes", 0);
            }

            List<KeyValuePair<string, string>> neededTypes = new List<KeyValuePair<string, string>>();
            foreach (BeamAffectations.Affectation affect in affectations.Affectations)
            {
                BeamAffectations.Affectation.AlternateSolution solution = affect.ChosenSolution;
                if (solution != null)
                {
                    AddNeededTypes(doc, affect.Ids, solution, neededTypes);
                }
            }
            LoadMissingTypes(doc, neededTypes, progress);
        }
        #endregion

        #region Méthodes internes
        /// <summary>
        /// The type of that name in the family of that name, or null.
        /// </summary>
        internal static FamilySymbol FindFamilySymbol(Document doc, string familyName, string typeName)
        {
            foreach (Element elem in new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)))
            {
                FamilySymbol symbol = elem as FamilySymbol;
                if (symbol != null && symbol.FamilyName == familyName && symbol.Name == typeName)
                {
                    return symbol;
                }
            }
            return null;
        }

        /// <summary>
        /// True for a structural column, false for a beam.
        /// </summary>
        internal static bool IsColumn(FamilyInstance instance)
        {
            return instance.Symbol != null && instance.Symbol.Category != null
                && instance.Symbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns;
        }

        /// <summary>
        /// Same rule as StructuralBeamInfo.IsConnected: the MivoDorConnected parameter holds 1.
        /// </summary>
        internal static bool IsConnected(FamilyInstance instance)
        {
            Parameter param = ParametersMgr.FindParameter(instance.Document, StructuralBeamInfo.sConnectedParameterName, instance);
            return param != null && param.AsInteger() == 1;
        }

        /// <summary>
        /// The MivoDor family file of a Revit family: Documents/MivoDor/Familles_MivoDor/2019/&lt;famille&gt;.rfa.
        /// </summary>
        internal static string FamilyFilePath(string familyName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MivoDor", "Familles_MivoDor", "2019", familyName + ".rfa");
        }
        #endregion

        #region Méthodes privées
        /// <summary>
        /// Adds the (family, type) pairs that the solution gives to the elements of the ids, each
        /// once. For a CB beam the base CB type is added too: a depth that the family file lacks is
        /// then made from it (BeamAffectations.ManageCBFamilyAffectation).
        /// </summary>
        private static void AddNeededTypes(Document doc, List<int> ids, BeamAffectations.Affectation.AlternateSolution solution, List<KeyValuePair<string, string>> neededTypes)
        {
            foreach (int id in ids)
            {
                FamilyInstance instance = doc.GetElement(new ElementId(id)) as FamilyInstance;
                if (instance == null)
                {
                    continue;
                }

                bool isColumn = IsColumn(instance);
                string familyName = solution.GetRevitFamilyName(isColumn);
                string typeName = solution.GetRevitTypeName(isColumn, !isColumn && IsConnected(instance));
                if (familyName == null || typeName == null)
                {
                    continue;
                }

                KeyValuePair<string, string> needed = new KeyValuePair<string, string>(familyName, typeName);
                if (!neededTypes.Contains(needed))
                {
                    neededTypes.Add(needed);
                }
                if (familyName == StructuralBeamInfo.sFamilyNameCB)
                {
                    KeyValuePair<string, string> baseCB = new KeyValuePair<string, string>(familyName, StructuralBeamInfo.sTypeNamePoutreCB);
                    if (!neededTypes.Contains(baseCB))
                    {
                        neededTypes.Add(baseCB);
                    }
                }
            }
        }

        /// <summary>
        /// Loads from the family files every listed type that the document lacks. A missing file,
        /// or a type the file does not hold, is skipped. The transaction is opened only when
        /// something is to be loaded.
        /// </summary>
        private static void LoadMissingTypes(Document doc, List<KeyValuePair<string, string>> neededTypes, ProgressStatusUI progress)
        {
            List<KeyValuePair<string, string>> missingTypes = neededTypes.Where(x => FindFamilySymbol(doc, x.Key, x.Value) == null).ToList();
            if (missingTypes.Count == 0)
            {
                if (progress != null)
                {
                    progress.UpdateStatus("Toutes les familles MivoDor sont présentes", 50);
                }
                return;
            }

            using (Transaction trans = new Transaction(doc, "MivoDor Chargement des familles"))
            {
                try
                {
                    trans.Start();

                    int index = 0;
                    foreach (KeyValuePair<string, string> missing in missingTypes)
                    {
                        if (progress != null)
                        {
                            progress.UpdateStatus("Chargement du type " + missing.Value + " (" + missing.Key + ")", 50 * index / missingTypes.Count);
                        }
                        ++index;

                        string path = FamilyFilePath(missing.Key);
                        if (!File.Exists(path))
                        {
                            continue;
                        }

                        // An earlier load of the same family may have brought it in the meantime.
                        if (FindFamilySymbol(doc, missing.Key, missing.Value) != null)
                        {
                            continue;
                        }

                        // A type that cannot be loaded leaves its elements unchanged when the
                        // solution is applied; the other types are still loaded.
                        try
                        {
                            FamilySymbol symbol = null;
                            doc.LoadFamilySymbol(path, missing.Value, new FamilyLoadOptions(), out symbol);
                        }
                        catch (Exception ex)
                        {
                            if (progress != null)
                            {
                                progress.UpdateStatus("Échec du chargement du type " + missing.Value + " : " + ex.Message, 50 * index / missingTypes.Count);
                            }
                        }
                    }

                    trans.Commit();
                }
                catch
                {
                    // Nothing is loaded when the transaction itself fails.
                    trans.RollBack();
                }
            }

            if (progress != null)
            {
                progress.UpdateStatus("Familles MivoDor chargées", 50);
            }
        }
        #endregion
    }
}

/*
 * Imports standard floor types, steel profile families and steel materials into the active Revit
 * project, taking them from a template and a family folder under the user's Documents folder, and
 * then makes the imported types the project defaults. Execute shows a progress window modally, and
 * all the work runs in Progress_ContentRendered, which fires once the window has drawn and closes
 * the window when it finishes. ShowDialog therefore returns only after the import is over. The two
 * methods share CommandData, which is set before the window opens, and mErrorMessage, which the
 * handler sets on failure and Execute turns into a failed result. The handler first edits framing
 * families to add a parameter, then copies types from the template and loads families inside one
 * project transaction.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using MivoDor.Commands;
using MivoDor.Datas;
using FamilyManager = MivoDor.Datas.FamilyManager;
using MivoDor.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace MivoDor.Commands
{
    /// <summary>
    /// The command opens its own transactions, one per family edit plus one for the import (and
    /// one on the template), so Revit must not wrap it in one.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class ImportMivoDorDatas : IExternalCommand, IExternalCommandAvailability
    {

        #region PRIVATE VARIABLES
        /// <summary>
        /// Held so that the ContentRendered handler, which only receives the window, can reach the
        /// application and the active document.
        /// </summary>
        private ExternalCommandData CommandData;
        /// <summary>
        /// Stays null on success; the handler sets it to the missing-template message or to the
        /// exception text, and Execute reads it after the dialog returns.
        /// </summary>
        private string mErrorMessage;
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Method for revit external command
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Must be stored before ShowDialog, because the handler that uses it runs during that
            // call.
            CommandData = commandData;

            // Horizontal center of the primary screen's working area, e.g. Left 0 and Right 1920
            // give 0 + 1920/2 = 960; the next line computes the vertical center the same way.
            int iCenterX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left + (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left) / 2;
            int iCenterY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top + (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top) / 2;
            // Places the window's top-left corner 150 pixels left of and above that center.
            int iLeft = iCenterX - 150, iTop = iCenterY - 150;

            ProgressStatusUI progress = new ProgressStatusUI(iLeft, iTop);
            // Subscribed before ShowDialog so the work starts once the window is drawn; ShowDialog
            // then blocks Execute until the handler closes the window.
            progress.ContentRendered += new EventHandler(Progress_ContentRendered);
            progress.ShowDialog();

            // A missing template or a rolled back import closes the window and fails the command.
            if (mErrorMessage != null)
            {
                message = mErrorMessage;
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Methode when mainwindow is renderer
        /// </summary>
        private void Progress_ContentRendered(object sender, EventArgs ev)
        {
            // The sender is the progress window itself; each step passes a status text and a
            // number that rises 0, 10, 20 up to 95.
            ProgressStatusUI progress = sender as ProgressStatusUI;

            // Ouverture du fichier de gabarit pour importer les types de données
            progress.UpdateStatus("Ouverture du gabarit MivoDor", 0);
            // Personal is the user's Documents folder; the template and the family folder both sit
            // under its MivoDor subfolder.
            string sMyDocumentPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string sTemplatePath = System.IO.Path.Combine(sMyDocumentPath, "MivoDor", "MivoDor_Gabarit_2019.rte");
            // The template is opened as a background document, and only if the file exists;
            // otherwise DocTemplate stays null and the else branch reports the path.
            Document DocTemplate = File.Exists(sTemplatePath) ? CommandData.Application.ActiveUIDocument.Document.Application.OpenDocumentFile(sTemplatePath) : null;
            if (DocTemplate != null)
            {
                progress.UpdateStatus("Création des paramètres MivoDor d'ossature", 10);
                // Framing families lacking the parameter are edited and reloaded one by one,
                // before the import transaction opens, because EditFamily cannot run while a
                // transaction is open on the project.
                // The elements are listed first: a reload changes the project's element table, which
                // stops a collector being iterated.
                foreach (Element elem in new FilteredElementCollector(CommandData.Application.ActiveUIDocument.Document).
                    OfCategory(BuiltInCategory.OST_StructuralFraming).ToElements())
                {
                    // The category collector also returns framing family types, so only placed
                    // instances pass this test.
                    if (elem is FamilyInstance)
                    {
                        FamilyInstance instance = elem as FamilyInstance;
                        // The lookup is per instance, so a family with several placed instances
                        // may be checked again after it was reloaded. An in-place family cannot be
                        // edited and is left as it is.
                        if (ParametersMgr.FindParameter(instance.Document, "MivoDorConnected", instance) == null && instance.Symbol.Family.IsEditable)
                        {
                            // EditFamily returns a separate family document; nothing done to it
                            // reaches the project until LoadFamily runs.
                            Document famDoc = CommandData.Application.ActiveUIDocument.Document.EditFamily(instance.Symbol.Family);
                            using (Transaction transEditFamily = new Transaction(famDoc, "MivoDor Add Connected Parameter"))
                            {
                                try
                                {
                                    transEditFamily.Start();
                                    ParametersMgr.CreateFamilyParameter(famDoc, BuiltInParameterGroup.INVALID, "MivoDorConnected", false);
                                    transEditFamily.Commit();
                                    // Reloading replaces the family in the project with
                                    // FamilyLoadOptions deciding overwrite behaviour; Revit loads a
                                    // family document only once its transaction is committed.
                                    famDoc.LoadFamily(CommandData.Application.ActiveUIDocument.Document, new FamilyLoadOptions());
                                }
                                catch
                                {
                                    // A failed edit skips only this family, and the loop moves on
                                    // to the next instance.
                                    transEditFamily.RollBack();
                                    continue;
                                }
                                finally
                                {
                                    // Runs on success and on failure alike and closes the family
                                    // document without saving the .rfa file; after a successful
                                    // reload the project already holds the edited family.
                                    famDoc.Close(false);
                                }
                            }
                        }
                    }
                }

                // The load values are set on the template's floor types before they are copied, so
                // the template has a transaction of its own, rolled back when it ends.
                using (Transaction transTemplate = new Transaction(DocTemplate, "MivoDor Floor Loads"))
                using (Transaction trans = new Transaction(CommandData.Application.ActiveUIDocument.Document, "MivoDor Import Datas"))
                {
                    try
                    {
                        // From here on, every change to the project belongs to trans, so one
                        // rollback undoes the whole import.
                        trans.Start();
                        transTemplate.Start();
                        // Ids of template elements to copy in a single CopyElements call: the
                        // chosen floor types that are missing from the project, and the three
                        // steel materials.
                        List<ElementId> collected = new List<ElementId>();

                        // Recuperation type de sol
                        progress.UpdateStatus("Import des planchers MivoDor", 20);
                        // Walks every element of the floor category in the template, instances and
                        // types alike; the FloorType test keeps only the types.
                        foreach (Element elemfloor in new FilteredElementCollector(DocTemplate).OfCategory(BuiltInCategory.OST_Floors))
                        {
                            if (elemfloor is FloorType)
                            {
                                FloorType floorType = elemfloor as FloorType;
                                // Only these three floor types are handled, and the names must
                                // match exactly, spaces and accents included.
                                if (floorType.Name == "_MivoDor_Alveolé_37cm" || floorType.Name == "_MivoDor_Collaborant_18 cm" || floorType.Name == "_MivoDor_Predalles_22 cm")
                                {
                                    // Recuperation si type de plancher existe
                                    bool bExist = false;
                                    // Project floor types are compared by name; a type already
                                    // present is not copied, so the project keeps its own version.
                                    foreach (Element elementType in new FilteredElementCollector(CommandData.Application.ActiveUIDocument.Document).OfCategory(BuiltInCategory.OST_Floors).WhereElementIsElementType())
                                    {
                                        if ((elementType as FloorType).Name == floorType.Name)
                                        {
                                            bExist = true;
                                            break;
                                        }
                                    }

                                    // The Contains check stops an id from being added twice.
                                    if (bExist == false && collected.Contains(floorType.Id) == false)
                                    {
                                        collected.Add(floorType.Id);
                                    }

                                    // Creation de paramètre de charges d'exploitation
                                    Parameter exploitationParameter = null;
                                    Parameter permanentParameter = null;
                                    // Looks up the two load parameters on the template floor type
                                    // by exact definition name; if a name occurs more than once,
                                    // the last match wins.
                                    foreach (Parameter param in floorType.Parameters)
                                    {
                                        if (param.Definition.Name == "Charge d'Exploitation")
                                            exploitationParameter = param;
                                        if (param.Definition.Name == "Charge Permanente")
                                            permanentParameter = param;
                                    }

                                    // When the type lacks a parameter, ParametersMgr creates one
                                    // on the project's floor category and its return value is used
                                    // instead; this call runs inside trans.
                                    if (exploitationParameter == null)
                                    {
                                        exploitationParameter = ParametersMgr.CreateParameter(CommandData.Application.ActiveUIDocument.Document,
                                            BuiltInCategory.OST_Floors, "Charge d'Exploitation", true);
                                    }
                                    if (permanentParameter == null)
                                    {
                                        permanentParameter = ParametersMgr.CreateParameter(CommandData.Application.ActiveUIDocument.Document,
                                            BuiltInCategory.OST_Floors, "Charge Permanente", true);
                                    }

                                    // A null result from both the lookup and the creation leaves
                                    // that load unset.
                                    if (exploitationParameter != null)
                                    {
                                        // 250 daN/m² is converted to Revit's internal units before
                                        // Set; the permanent load below gets 100 daN/m² the same
                                        // way.
                                        exploitationParameter.Set(UnitUtils.ConvertToInternalUnits(250.0, DisplayUnitType.DUT_DECANEWTONS_PER_SQUARE_METER));
                                    }
                                    if (permanentParameter != null)
                                    {
                                        permanentParameter.Set(UnitUtils.ConvertToInternalUnits(100.0, DisplayUnitType.DUT_DECANEWTONS_PER_SQUARE_METER));
                                    }
                                }
                            }
                        }

                        // Initialisation des types de profilés à importer
                        string sPath = System.IO.Path.Combine(System.IO.Path.Combine(sMyDocumentPath, "MivoDor", "Familles_MivoDor"), "2019");
                        // Families are read from Documents\MivoDor\Familles_MivoDor\2019; any
                        // family file that is missing is skipped without an error.
                        string sIPEPath = System.IO.Path.Combine(sPath, "IPE.rfa");

                        // Chargement type profilé i
                        ElementId sIpeFamilyType = null;
                        ElementId sIpePoteauFamilyType = null;
                        progress.UpdateStatus("Import des ossatures IPE MivoDor", 30);
                        {
                            if (File.Exists(sIPEPath))
                            {
                                FamilySymbol symbolIPE = null;
                                // Loads one named type from the family file, with
                                // FamilyLoadOptions handling a family already in the project; the
                                // beam type's id is kept only when the out value is not null, so
                                // it can become the framing default.
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sIPEPath, "IPE000_MivoDor",
                                    new FamilyLoadOptions(), out symbolIPE);
                                if (symbolIPE != null)
                                {
                                    sIpeFamilyType = symbolIPE.Id;
                                }

                                // The connected variant is loaded from the same file, but its
                                // symbol is not kept.
                                symbolIPE = null;
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sIPEPath, "IPE000_MivoDor_Connectée",
                                    new FamilyLoadOptions(), out symbolIPE);
                            }
                        }

                        // Chargement type profilé HEA
                        string sHEAPath = System.IO.Path.Combine(sPath, "HE-A.rfa");

                        progress.UpdateStatus("Import des ossatures HE-A MivoDor", 40);
                        {
                            if (File.Exists(sHEAPath))
                            {
                                FamilySymbol symbol = null;
                                // Both the plain and the connected HE-A types are loaded, and
                                // neither id is kept.
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sHEAPath, "HEA000_MivoDor",
                                    new FamilyLoadOptions(), out symbol);
                                symbol = null;
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sHEAPath, "HEA000_MivoDor_Connectée",
                                    new FamilyLoadOptions(), out symbol);
                            }
                        }

                        // Chargement type profilé HEB
                        string sHEBPath = System.IO.Path.Combine(sPath, "HE-B.rfa");
                        progress.UpdateStatus("Import des ossatures HE-B MivoDor", 50);
                        {
                            if (File.Exists(sHEBPath))
                            {
                                FamilySymbol symbol = null;
                                // HE-B follows the same pattern as HE-A.
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sHEBPath, "HEB000_MivoDor",
                                    new FamilyLoadOptions(), out symbol);
                                symbol = null;
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sHEBPath, "HEB000_MivoDor_Connectée",
                                    new FamilyLoadOptions(), out symbol);
                            }
                        }

                        // Chargement type profilé CB
                        string sCBPath = Path.Combine(sPath, "Poutre CB.rfa");
                        progress.UpdateStatus("Import des ossatures CB MivoDor", 60);
                        {
                            if (File.Exists(sCBPath))
                            {
                                FamilySymbol symbol = null;

                                // Only the connected CB type is loaded from this family.
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sCBPath, "PoutreCB000_MivoDor_Connectée",
                                    new FamilyLoadOptions(), out symbol);
                            }
                        }

                        // Chargement poteau i
                        progress.UpdateStatus("Import des poteaux IPE MivoDor", 70);
                        {
                            string sPoteauIPEPath = System.IO.Path.Combine(sPath, "Poteau IPE.rfa");
                            if (File.Exists(sPoteauIPEPath))
                            {
                                FamilySymbol symbol = null;
                                // The column type has the same type name as the IPE beam type but
                                // comes from a different family file; its id becomes the column
                                // default.
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sPoteauIPEPath, "IPE000_MivoDor",
                                    new FamilyLoadOptions(), out symbol);
                                if (symbol != null)
                                {
                                    sIpePoteauFamilyType = symbol.Id;
                                }

                            }
                        }

                        // Chargement poteau HEA
                        progress.UpdateStatus("Import des poteaux HE-A MivoDor", 80);
                        {
                            string sPoteauHEAPath = System.IO.Path.Combine(sPath, "Poteau HE-A.rfa");
                            if (File.Exists(sPoteauHEAPath))
                            {
                                FamilySymbol symbol = null;
                                // The HE-A and HE-B column types are loaded but not used as
                                // defaults.
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sPoteauHEAPath, "HEA000_MivoDor",
                                    new FamilyLoadOptions(), out symbol);
                            }
                        }

                        // Chargement poteau HEB
                        progress.UpdateStatus("Import des poteaux HE-B MivoDor", 90);
                        {
                            string sPoteauHEBPath = System.IO.Path.Combine(sPath, "Poteau HE-B.rfa");
                            if (File.Exists(sPoteauHEBPath))
                            {
                                FamilySymbol symbol = null;
                                CommandData.Application.ActiveUIDocument.Document.LoadFamilySymbol(sPoteauHEBPath, "HEB000_MivoDor",
                                    new FamilyLoadOptions(), out symbol);
                            }
                        }

                        // Recuperation des matériaux
                        progress.UpdateStatus("Import des matériaux MivoDor", 95);
                        foreach (Element elemmat in new FilteredElementCollector(DocTemplate).OfCategory(BuiltInCategory.OST_Materials))
                        {
                            if (elemmat is Material)
                            {
                                Material mat = elemmat as Material;
                                // Only these three steel grade materials, matched by exact name,
                                // are queued for copying alongside the floor types.
                                if (mat.Name == "Acier de construction S275" || mat.Name == "Acier de construction S355" ||
                                    mat.Name == "Acier de construction S460")
                                {
                                    if (collected.Contains(mat.Id) == false)
                                    {
                                        collected.Add(mat.Id);
                                    }
                                }
                            }
                        }

                        CopyPasteOptions options = new CopyPasteOptions();
                        // When a copied element brings a type whose name already exists in the
                        // project, this handler makes the copy use the project's type rather than
                        // create a duplicate.
                        options.SetDuplicateTypeNamesHandler(new MivoDorDuplicateNameHandler());

                        // The identity transform fits because floor types and materials have no
                        // placement; the returned ids refer to the new elements in the project.
                        ICollection<ElementId> newElementIds = ElementTransformUtils.CopyElements(DocTemplate, collected,
                            CommandData.Application.ActiveUIDocument.Document, Transform.Identity, options);

                        ElementId floortypeId = null;
                        // The first FloorType among the copied ids becomes the project's default
                        // floor type; if every chosen floor type already existed, none is copied
                        // and the default stays as it was.
                        foreach (ElementId elem in newElementIds)
                        {
                            Element element = CommandData.Application.ActiveUIDocument.Document.GetElement(elem);
                            if (element is FloorType && floortypeId == null)
                            {
                                floortypeId = element.Id;
                            }
                        }

                        if (floortypeId != null)
                            CommandData.Application.ActiveUIDocument.Document.SetDefaultElementTypeId(ElementTypeGroup.FloorType, floortypeId);

                        // Category ids that SetDefaultFamilyTypeId takes to name framing and
                        // columns.
                        ElementId PoutreCategorie = new ElementId(BuiltInCategory.OST_StructuralFraming);
                        ElementId PoteauCategorie = new ElementId(BuiltInCategory.OST_StructuralColumns);

                        // Defaults are set only for the IPE beam and IPE column types whose ids
                        // were captured above.
                        if (sIpeFamilyType != null)
                        {
                            CommandData.Application.ActiveUIDocument.Document.SetDefaultFamilyTypeId(PoutreCategorie, sIpeFamilyType);
                        }
                        if (sIpePoteauFamilyType != null)
                        {
                            CommandData.Application.ActiveUIDocument.Document.SetDefaultFamilyTypeId(PoteauCategorie, sIpePoteauFamilyType);
                        }

                        // Turns on automatic member-support checks for the project's analytical
                        // model, inside the same transaction.
                        StructuralSettings setting = StructuralSettings.GetStructuralSettings(CommandData.Application.ActiveUIDocument.Document);
                        setting.AnalyticalModelAutoCheckMemberSupports = true;

                        // The dialog is closed before commit; on an exception the catch closes it.
                        progress.Close();

                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any failure undoes all project changes in this transaction, including
                        // parameter creation and family loads, and is reported by Execute.
                        trans.RollBack();
                        // Revit shows this text to the user when Execute returns Failed.
                        mErrorMessage = ex.Message;
                        progress.Close();
                    }
                }

                // Runs after the using block has disposed both transactions, so the template
                // closes unsaved and its load values are discarded.
                DocTemplate.Close(false);
            }
            else
            {
                // The message includes the full path that was checked; closing the window lets
                // ShowDialog return.
                mErrorMessage = "Le gabarit MivoDor est introuvable : " + sTemplatePath;
                progress.Close();
            }
        }

        /// <summary>
        /// Method for revit external command availability
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The command is enabled only while a document is open in the UI, because the import
            // writes to the active document.
            if (applicationData.ActiveUIDocument != null)
                return true;
            return false;
        }
        #endregion

        /// <summary>
        /// Used for the CopyElements call; answering UseDestinationTypes to every conflict keeps
        /// the project's existing types.
        /// </summary>
        private class MivoDorDuplicateNameHandler : IDuplicateTypeNamesHandler
        {
            public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
            {
                return DuplicateTypeAction.UseDestinationTypes;
            }
        }
    }
}

/*
 * Wraps a structural framing family instance and keeps two values on it. One is an initialised
 * flag held as 1 or 0 in an instance parameter, which is found or created through ParametersMgr.
 * The other is a steel grade held as the instance's structural material. The grade is read from
 * the last three characters of the material name. It is written by finding the material named for
 * that grade in the document, or by copying it in from a template file under the user's Documents
 * folder. Setting either property changes the model, so an open transaction is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using MivoDor.Dialogs;
using Autodesk.Revit.UI;

namespace MivoDor.Datas
{
    public class StructuralStickInfo : StructuralElementInfo
    {
        public const string sInitialisedParameterName = "MivoDorInitialised";
        /// <summary>
        /// Reads false when the parameter does not exist or holds any value other than 1.
        /// </summary>
        public bool IsInitialised
        {
            get
            {
                return mInitialisedParameter != null && mInitialisedParameter.AsInteger() == 1;
            }
            set
            {
                // The parameter is looked up again and is created only if it is still missing,
                // using SelfCategory.
                if (mInitialisedParameter == null)
                {
                    mInitialisedParameter = ParametersMgr.FindParameter(RevitFamilyInstance.Document, sInitialisedParameterName, RevitFamilyInstance);
                    if (mInitialisedParameter == null)
                    {
                        mInitialisedParameter = ParametersMgr.CreateParameter(RevitFamilyInstance.Document, SelfCategory, sInitialisedParameterName, true);
                    }
                }
                mInitialisedParameter.Set(value ? 1 : 0);
            }
        }


        public const string sTypeNameIPE000 = "IPE000_MivoDor";
        public const string sTypeNameHEA000 = "HEA000_MivoDor";
        public const string sTypeNameHEB000 = "HEB000_MivoDor";

        public const string sMaterialNameS275 = "Acier de construction S275";
        public const string sMaterialNameS355 = "Acier de construction S355";
        public const string sMaterialNameS460 = "Acier de construction S460";

        protected BuiltInCategory SelfCategory;
        FamilyInstance RevitFamilyInstance;
        /// <summary>
        /// Resets the flag only when the parameter already exists, so invalidating never adds a
        /// parameter to the model.
        /// </summary>
        public override void InvalidateInitialised()
        {
            if (mInitialisedParameter != null)
            {
                IsInitialised = false;
            }
        }

        #region Constructors
        public StructuralStickInfo(FamilyInstance fi) : base(fi)
        {
            // Framing is the category used if the initialised parameter has to be created.
            SelfCategory = BuiltInCategory.OST_StructuralFraming;
            RevitFamilyInstance = fi;
            // Stays null when the instance has no such parameter, and IsInitialised then reads
            // false.
            mInitialisedParameter = ParametersMgr.FindParameter(fi.Document, sInitialisedParameterName, RevitFamilyInstance);
        }
        #endregion

        #region membres
        protected Parameter mInitialisedParameter;
        #endregion


        public string SteelGrade
        {
            get
            {
                #region recupération nuance acier
                Material TheRevitMaterial = RevitFamilyInstance.Document.GetElement(RevitFamilyInstance.StructuralMaterialId) as Material;
                if (TheRevitMaterial != null && TheRevitMaterial.Name.Length >= 3)
                {
                    // Example: a material name ending in S355 gives "355". A name shorter than
                    // three characters, ending in other digits, or ending in letters gives the
                    // default "275".
                    string HistoricSteelGrade = TheRevitMaterial.Name.Substring(TheRevitMaterial.Name.Length - 3);
                    int grade;
                    if (int.TryParse(HistoricSteelGrade, out grade))
                    {
                        switch (grade)
                        {
                            case 275:
                            case 355:
                            case 460:
                                return HistoricSteelGrade;
                        }
                    }
                }
                #endregion
                return "275";
            }
            set
            {
                #region recupération nuance acier
                // The grade is appended to the prefix shared by the sMaterialName constants, so
                // "460" looks for sMaterialNameS460.
                string mivoDorMaterialName = "Acier de construction S" + value;
                // The first material in the document whose name matches exactly is used.
                Material mivoDorMaterial = new FilteredElementCollector(RevitFamilyInstance.Document).OfClass(typeof(Material)).Where(x => { return x.Name == mivoDorMaterialName; }).FirstOrDefault() as Material;

                if (mivoDorMaterial == null)
                {
                    // If the template file is absent, nothing is copied.
                    string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MivoDor", "MivoDor_Gabarit_2019.rte");
                    Document NewMaterialDoc = System.IO.File.Exists(path) ? RevitFamilyInstance.Document.Application.OpenDocumentFile(path) : null;
                    if (NewMaterialDoc != null)
                    {
                        Material typeMaterial = new FilteredElementCollector(NewMaterialDoc).OfClass(typeof(Material)).Where(x => { return x.Name == mivoDorMaterialName; }).FirstOrDefault() as Material;
                        if (typeMaterial != null)
                        {
                            // Copies the material into the instance's document with an identity
                            // transform and takes the first new id.
                            ICollection<ElementId> NewMaterialIds = ElementTransformUtils.CopyElements(NewMaterialDoc, new List<ElementId>() { typeMaterial.Id }, RevitFamilyInstance.Document, Transform.Identity, new CopyPasteOptions());
                            mivoDorMaterial = RevitFamilyInstance.Document.GetElement(NewMaterialIds.ElementAt(0)) as Material;
                        }
                        // The template is closed without saving, whether or not the material was
                        // found in it.
                        NewMaterialDoc.Close(false);
                    }
                }
                // If no material was found or copied, the instance keeps its current material.
                if (mivoDorMaterial != null)
                {
                    RevitFamilyInstance.StructuralMaterialId = mivoDorMaterial.Id;
                }
                #endregion
            }
        }
    }
}

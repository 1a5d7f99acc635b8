/*
 * Toggles a green highlight in the active Revit view for structural framing and structural columns
 * whose MivoDorInitialised parameter equals 1. Execute picks a direction by checking only whether
 * the beam filter is on the view, and the column filter follows that choice. Each direction runs
 * in one transaction that finds or creates the named filters, then sets or removes their view
 * overrides. It also passes true after removal and false after adding to the application's toggle.
 * Any exception shows a message box and rolls the transaction back.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MivoDor.Datas;
using System;
using System.Windows.Forms;
using View = Autodesk.Revit.DB.View;

namespace MivoDor.Commands
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so AddFilter and RemoveFilter
    /// each start and commit their own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ViewFilterInitialisedOssature : ViewFilterBase, IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Execute looks for this name alone, so its presence on the view decides the whole toggle.
        /// </summary>
        public const string sFilterBeamName = "MivoDor_InitialisedOssature_Filter";
        public const string sFilterColumnName = "MivoDor_InitialisedColumn_Filter";

        #region COMMAND
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            View view = commandData.Application.ActiveUIDocument.ActiveView;
            if (view != null)
            {
                // A view that holds only the column filter counts as inactive, so AddFilter runs
                // and reapplies the overrides for both filters.
                if(IsFilterActive(view, sFilterBeamName)) 
                    RemoveFilter(view);
                else 
                    AddFilter(view);
            }            
            // Succeeded is returned even when the view is null or the chosen method caught an
            // error, because errors are shown in a message box and not through message.
            return Result.Succeeded;
        }

        /// <summary>
        /// The command is offered whenever a document is open in the UI, whatever categories are
        /// selected.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null)
                return true;
            else
                return false;
        }
        #endregion

        #region FILTER        
        private void RemoveFilter(View view)
        {
            using (Transaction transaction = new Transaction(view.Document, "MivoDor Remove Initialised Ossature Filter"))
            {
                try
                {
                    transaction.Start();
                    #region BEAM
                    ParameterFilterElement filter = GetFilter(view.Document, sFilterBeamName);
                    // The beam filter is on the view, as Execute checked; a column filter deleted
                    // from the project has left the view with it and is skipped below.
                    if (filter == null)
                        throw new Exception("filter does not exist");
                    if (IsFilterActive(view, sFilterBeamName))
                        view.RemoveFilter(filter.Id);
                    #endregion
                    #region COLUMN
                    filter = GetFilter(view.Document, sFilterColumnName);
                    if (filter != null && IsFilterActive(view, sFilterColumnName))
                        view.RemoveFilter(filter.Id);
                    #endregion

                    MivoDorApplication.App.ToggleInitialisedOssatureFilter(true);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error while removing MivoDor Initialised Ossature Filter : " + e.Message);
                    transaction.RollBack();
                }
            }
        }

        private void AddFilter(View view)
        {
            using(Transaction transaction = new Transaction(view.Document, "MivoDor Add Initialised Ossature Filter"))
            {                
                try
                {
                    transaction.Start();
                    #region BEAM
                    ParameterFilterElement filter = GetFilter(view.Document, sFilterBeamName);
                    // A filter found by name is reused, so every view shares one filter element
                    // and creation happens only the first time in a document.
                    if (filter == null)
                        filter = CreateFilter(view.Document, BuiltInCategory.OST_StructuralFraming, sFilterBeamName);

                    if (filter == null)
                        throw new Exception("Error while creating MivoDor Initialised Ossature Filter");

                    // A new OverrideGraphicSettings carries no overrides, so only the two colours
                    // set below change: pure green (0, 255, 0) for the surface foreground pattern
                    // and for projection lines.
                    OverrideGraphicSettings overrides = new OverrideGraphicSettings();

                    overrides.SetSurfaceForegroundPatternColor(new Color(0, 255, 0));
                    overrides.SetProjectionLineColor(new Color(0, 255, 0));
                    // If the filter is not yet applied to the view, this call adds it as well, so
                    // no separate add is needed.
                    view.SetFilterOverrides(filter.Id, overrides);
                    #endregion

                    #region COLUMN
                    filter = GetFilter(view.Document, sFilterColumnName);
                    if (filter == null)
                        filter = CreateFilter(view.Document, BuiltInCategory.OST_StructuralColumns,sFilterColumnName);

                    if (filter == null)
                        throw new Exception("Error while creating MivoDor Initialised Ossature Filter");
                    // A fresh object keeps the column overrides from inheriting anything set on
                    // the beam object.
                    overrides = new OverrideGraphicSettings();

                    overrides.SetSurfaceForegroundPatternColor(new Color(0, 255, 0));
                    overrides.SetProjectionLineColor(new Color(0, 255, 0));
                    view.SetFilterOverrides(filter.Id, overrides);
                    #endregion

                    MivoDorApplication.App.ToggleInitialisedOssatureFilter(false);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error while adding MivoDor Initialised Ossature Filter : " + e.Message);
                    transaction.RollBack();
                }
            }
        }

        private static ParameterFilterElement GetFilter(Document doc, string filterName)
        {
            return ViewFilterBase.FindFilter(doc, filterName);
        }

        private ParameterFilterElement CreateFilter(Document doc, BuiltInCategory cat, string filterName)
        {
            // Both categories use the same parameter name, which is looked up first and created
            // only when missing.
            Parameter param = ParametersMgr.FindFirstParameter(doc, cat, "MivoDorInitialised");
            if (param == null)
                param = ParametersMgr.CreateParameter(doc, cat, "MivoDorInitialised", true);
            // The equality rule with value 1 matches only elements whose flag is set, so unflagged
            // framing and columns keep their normal look.
            return CreateFilterWithEqualRule(doc, filterName, cat, param, 1);
        }

        /// <summary>
        /// This returns false when the document has no filter of that name, and only then skips the
        /// base overload's check against the view.
        /// </summary>
        public static bool IsFilterActive(View view, string filterName)
        {
            ParameterFilterElement filter = GetFilter(view.Document, filterName);
            return filter != null && IsFilterActive(view, filter);
        }
        #endregion
    }
}

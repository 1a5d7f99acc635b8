/*
 * Toggles a view filter on the active view that marks framing whose type comments equal a fixed
 * text. Execute asks IsFilterActive whether the named filter exists and is applied to the view. If
 * it is, RemoveFilter detaches it; otherwise AddFilter finds or creates the filter and sets
 * graphic overrides for it. Each branch runs in its own transaction and then calls the
 * application's ToggleConnectedOssatureFilter, with false after adding and true after removing.
 * Failures show a message box and roll back, while the command still reports success.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MivoDor.Datas;
using View = Autodesk.Revit.DB.View;

namespace MivoDor.Commands
{
    /// <summary>
    /// Manual mode, because RemoveFilter and AddFilter each open their own transaction.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class ViewFilterConnectedOssature:ViewFilterBase,IExternalCommand, IExternalCommandAvailability
    {
        #region PUBLIC METHODS

        /// <summary>
        /// Method for revit external command
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            // Create filter for view
            View view = commandData.Application.ActiveUIDocument.ActiveView;

            // With no active view nothing happens, and the command still succeeds.
            if (view != null)
            {
                if (IsFilterActive(view) == true)
                {
                    RemoveFilter(view);
                }
                else
                {
                    AddFilter(view);
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Method for revit external command availability
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument != null)
                return true;
            return false;
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Méthod to RemoveFilter
        /// </summary>
        private void RemoveFilter(View view)
        {
            using (Transaction transaction = new Transaction(view.Document, "MivoDor Remove Connected Ossature Filter"))
            {
                try
                {
                    transaction.Start();

                    // Looked up again inside the transaction; a missing filter raises an exception
                    // that ends in the message box below.
                    ParameterFilterElement filter = GetFilter(view.Document);
                    if (filter == null)
                    {
                        throw new Exception("Filter does not exist");
                    }

                    // Re-checked, so a filter that exists but is not on this view is left alone,
                    // and only the toggle call and the commit run.
                    if (IsFilterActive(view) == true)
                    {
                        view.RemoveFilter(filter.Id);
                    }

                    // Active le bouton de filtre de ossature conncté
                    MivoDorApplication.App.ToggleConnectedOssatureFilter(true);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Shows the error and rolls back; Execute still returns Succeeded.
                    System.Windows.Forms.MessageBox.Show("Error while adding MivoDor Connected Ossature Filter : " + e.Message, "");
                    transaction.RollBack();
                    return;
                }
            }
        }

        /// <summary>
        /// Method AddFilter
        /// </summary>
        private void AddFilter(View view)
        {
            using (Transaction transaction = new Transaction(view.Document, "MivoDor Add Connected Ossature Filter"))
            {
                try
                {
                    transaction.Start();

                    // An existing filter with this name is reused, so repeated toggles do not
                    // create duplicates in the document.
                    ParameterFilterElement filter = GetFilter(view.Document);
                    if (filter == null)
                    {
                        // Create filter
                        filter = CreateFilter(view.Document);
                    }

                    if (filter == null)
                    {
                        throw new Exception("Cannot create filter");
                    }

                    // Override filter for view
                    OverrideGraphicSettings overrideGraphic = new OverrideGraphicSettings();

                    // Find pattern transparent
                    FilteredElementCollector colpattern = new FilteredElementCollector(view.Document).OfClass(typeof(FillPatternElement));
                    // Picks the first fill pattern whose lower-cased name contains "triangle";
                    // without one, the third pattern in collector order is used, and if there are
                    // fewer than three patterns ElementAt throws and the catch handles it.
                    Element patternTransparent = colpattern.Where(x => x.Name.ToLower().Contains("triangle")).FirstOrDefault();

                    overrideGraphic.SetSurfaceForegroundPatternId((patternTransparent != null) ? patternTransparent.Id : colpattern.ElementAt(2).Id);
                    // Projection lines of matching elements get line weight 2; the next call,
                    // which sets these overrides, is the only step here that attaches the filter
                    // to the view.
                    overrideGraphic.SetProjectionLineWeight(2);

                    // Affect override to view
                    view.SetFilterOverrides(filter.Id, overrideGraphic);

                    // Active le bouton de filtre de ossature conncté
                    MivoDorApplication.App.ToggleConnectedOssatureFilter(false);

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("Error while adding MivoDor Connected Ossature Filter : " + e.Message, "");
                    transaction.RollBack();
                    return;
                }
            }
        }

        /// <summary>
        /// Method to Create Filter
        /// </summary>
        private ParameterFilterElement CreateFilter(Document doc)
        {
            // Get element parameter
            Parameter parameter = ParametersMgr.FindFirstParameter(doc, BuiltInCategory.OST_StructuralFraming, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

            // Create filter
            return CreateFilterWithEqualRule(doc, sFilterName, BuiltInCategory.OST_StructuralFraming, parameter, "ConnectedMivoDor");
        }

        /// <summary>
        /// Get filter
        /// </summary>
        private static ParameterFilterElement GetFilter(Document doc)
        {
            // Every lookup goes through the constant name, so a filter the user has renamed is no
            // longer found, and AddFilter would then create a new one.
            return FindFilter(doc, sFilterName);
        }


        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Méthod to IsFilterActive
        /// </summary>
        public static bool IsFilterActive(View view)
        {
            // Returns false when the document has no filter with that name, so Execute takes the
            // add branch; otherwise the base overload checks the view's applied filters.
            ParameterFilterElement filter = GetFilter(view.Document);
            if (filter == null)
            {
                return false;
            }

            return ViewFilterBase.IsFilterActive(view, filter);
        }
        #endregion


        #region Constant
        /// <summary>
        /// Used both to find the filter and to create it.
        /// </summary>
        public const string sFilterName = "MivoDor_ConnectedOssature_Filter";
        #endregion
    }
}

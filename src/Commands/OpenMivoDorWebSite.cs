/*
 * Hands a web address string to the shell, which opens it with the registered handler, and reports
 * success; no document is read or changed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Diagnostics;

namespace MivoDor.Commands
{
  [TransactionAttribute(TransactionMode.Manual)]
  public class OpenMivoDorWebSite:IExternalCommand, IExternalCommandAvailability
    {
        #region PUBLIC METHODS
        /// <summary>
        /// Method for revit external command
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start("www.mivodor.example/");
            return Result.Succeeded;
        }

        /// <summary>
        /// Method for revit external command availability
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Available at all times, including when no project is open.
            return true;
        }

        #endregion
    }
}

/*
 * Opens a video channel page with the shell's default handler, normally the web browser, and
 * reports success without touching any document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System.Diagnostics;

namespace MivoDor.Commands
{
  [TransactionAttribute(TransactionMode.Manual)]
  public class OpenMivoDorVideo:IExternalCommand, IExternalCommandAvailability
    {
        #region PUBLIC METHODS
        /// <summary>
        /// Method for revit external command
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start("https://www.youtube.com/channel/YOUR_CHANNEL_ID/videos");
            return Result.Succeeded;
        }

        /// <summary>
        /// Method for revit external command availability
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Available even when no project is open, since it needs no document.
            return true;
        }

        #endregion
    }
}

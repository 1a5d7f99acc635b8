/*
 * Runs the floor load calculation on the active Revit document and then shows the results dialog.
 * It first resets LoadsCalculator.sDebugBeamId and, if a local text file exists, sets it from that
 * file's first line. It then builds a StructuralProjectInfo and passes it to
 * LoadsCalculator.Calculate. Finally it replaces the shared updater, which stays blocked from
 * listening while the modal dialog is open.
 */
using System.Windows.Forms;
using System.IO;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using MivoDor.Datas;

namespace MivoDor.Commands
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so any change made during
    /// Execute or in the dialogs must open its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AnalyseStructure : IExternalCommand, IExternalCommandAvailability
    {
        #region IExternalCommand members
        public Result Execute(ExternalCommandData commandData,
          ref string message, ElementSet elements)
        {
            // va chercher 
            LoadsCalculator.sDebugBeamId = null;
            if (File.Exists( @"C:\Users\devuser\Documents\MivoDor\PrivateMode.txt"))
            {
                StreamReader file = new StreamReader(@"C:\Users\devuser\Documents\MivoDor\PrivateMode.txt");
                string readLine = file.ReadLine();
                file.Close();
                int outValue = 0;
                if (int.TryParse(readLine, out outValue))
                {
                    LoadsCalculator.sDebugBeamId = new ElementId(outValue);
                }
            }
            StructuralProjectInfo spi = new StructuralProjectInfo(commandData.Application.ActiveUIDocument.Document);
            // With nothing to analyse, the command still returns Succeeded, so Revit reports no
            // error.
            if (spi.mAllStructuralElements.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("Aucune donnée à analyser");
                return Result.Succeeded;
            }
            LoadsCalculator.Calculate(spi);

            // Only one updater is kept at a time: the previous one is disconnected before a new
            // one is bound to the current document.
            if (MivoDorApplication.sUpdater != null)
            {
                MivoDorApplication.sUpdater.Disconnect();
            }
            MivoDorApplication.sUpdater = new MivoDor.Datas.MivoDorUpdater(commandData.Application.ActiveUIDocument.Document);
            // The flag stays set for as long as the modal dialog is open and is cleared once
            // ShowDialog returns.
            MivoDorApplication.sUpdater.mBlockListening = true;
            if (MivoDorApplication.App.UseDialogV3)
            {
                MivoDor.Dialogs.MivoDorDialog3 dlg = new MivoDor.Dialogs.MivoDorDialog3(spi);
                dlg.ShowDialog();
            }
            else
            {
                MivoDor.Dialogs.MivoDorDialog2 dlg = new MivoDor.Dialogs.MivoDorDialog2(spi);
                dlg.ShowDialog();
            }
            MivoDorApplication.sUpdater.mBlockListening = false;
            return Result.Succeeded;
        }
        #endregion // IExternalCommand members
        #region IExternalCommandAvailability Members
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return applicationData.ActiveUIDocument != null;
        }
        #endregion // IExternalCommandAvailability Members

    }
}

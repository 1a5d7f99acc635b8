using MivoDor.Datas;

namespace MivoDor.Dialogs
{
    /// <summary>
    /// What the selection and affectation frames need from the analysis dialog that shows them:
    /// the analysed project, its 3D view and its Revit document, and a way to refresh the
    /// affectation list and the view. Each dialog provides its own implementation.
    /// </summary>
    public abstract class MivoDorDialogBase
    {
        #region Membres
        public StructuralProjectInfo mSPI;
        public MivoDorRenderer.Renderer mRenderer;
        public Autodesk.Revit.DB.Document mRevitDoc;
        #endregion

        #region Méthodes
        /// <summary>
        /// Rebuilds the dialog's list of affectations, so that their states show the model's.
        /// </summary>
        public abstract void UpdateAffectationList();

        /// <summary>
        /// Redraws the dialog's 3D view at once.
        /// </summary>
        public abstract void RefreshRdr();
        #endregion
    }
}

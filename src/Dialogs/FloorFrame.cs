/*
 * A user control that shows one floor's id, type, and permanent, exploitation and self loads. It
 * also lists the floor's additional area loads in a list view. Selecting an entry highlights that
 * area load in the owning dialog's renderer.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MivoDor.Datas;

namespace MivoDor.Dialogs
{
    public partial class FloorFrame : UserControl
    {
        private StructuralFloorInfo mSFI;
        private MivoDorDialogBase mDialog;

        public FloorFrame(MivoDorDialogBase dialog, StructuralFloorInfo sfi)
        {
            mSFI = sfi;
            mDialog = dialog;

            InitializeComponent();
        }

        private void FloorFrame_Load(object sender, EventArgs e)
        {
            label_floor_id.Text = string.Format("({0}) Floor : {1}", mSFI.RevitFloor.Id.ToString(), mSFI.RevitFloor.FloorType.Name);
            label_floor_permanent_load.Text = "Charge permanente : " + UITools.UserSurfacicWeightValue(mSFI.RevitElement.Document, mSFI.mCP);
            label_floor_exploitationload.Text = "Charge d'exploitation : " + UITools.UserSurfacicWeightValue(mSFI.RevitElement.Document, mSFI.mCE);
            label_floor_selfload.Text = "Charge propre : " + UITools.UserSurfacicWeightValue(mSFI.RevitElement.Document, mSFI.mCS);

            // Items are added in AllLoads order, so a list index maps directly back to AllLoads in
            // the selection handler.
            foreach (var al in mSFI.AllLoads)
            {
                // Each entry shows the Z component of the load's first force vector, formatted as
                // a surfacic weight.
                listView_arealoads.Items.Add(al.RevitAreaLoad.Name + " : " + UITools.UserSurfacicWeightValue(al.RevitAreaLoad.Document, al.RevitAreaLoad.ForceVector1.Z));
            }
        }

        private void listView_arealoads_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when the selection is cleared, leaving no index to
            // read.
            if (listView_arealoads.SelectedIndices.Count == 0)
                return;
            int i = listView_arealoads.SelectedIndices[0];
            if (i >= 0)
            {
                mDialog.mRenderer.Select(mSFI.AllLoads[i].RevitAreaLoad.Id.IntegerValue, true, 1, 0, 0, 1, false);
                mDialog.RefreshRdr();
            }
        }
    }
}

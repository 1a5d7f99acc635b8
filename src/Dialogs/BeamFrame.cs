/*
 * A user control that shows one structural beam's summary: id, family, current type, length,
 * analytical point count, and total and linear load. The labels are filled on Load from the
 * StructuralBeamInfo passed to the constructor. The check box highlights or clears the beam's
 * supported elements in the owning dialog's renderer. One button opens a modal detail window. A
 * second button, shown only in private mode, lists the floor loads the beam carries.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using MivoDor.Datas;

namespace MivoDor.Dialogs
{
    public partial class BeamFrame : UserControl
    {
        /// <summary>
        /// Both fields are set before InitializeComponent and are only read afterwards by the Load
        /// and event handlers.
        /// </summary>
        private StructuralBeamInfo mSBI;
        private MivoDorDialogBase mDialog;

        public BeamFrame(MivoDorDialogBase dialog, StructuralBeamInfo sbi)
        {
            mSBI = sbi;
            mDialog = dialog;

            InitializeComponent();
        }

        private void BeamFrame_Load(object sender, EventArgs e)
        {
            label_beam_id.Text = string.Format("({0}) Ossature {1}", mSBI.RevitBeam.Id.ToString(), mSBI.RevitBeam.Symbol.FamilyName);
            label_beam_type.Text = string.Format("Type Actuel : {0}", mSBI.RevitBeam.Symbol.Name);
            // Length is the straight distance between StartPt and EndPt, formatted through UITools
            // with the beam's own document. For example, (0,0,0) to (3,4,0) gives 5 before
            // formatting.
            label_beam_lenght.Text = string.Format("Longueur : {0}", UITools.UserLengthValue(mSBI.RevitBeam.Document, (mSBI.EndPt - mSBI.StartPt).GetLength()));
            label_beam_nbranchors.Text = string.Format("Nombre de points analytiques : {0}", mSBI.ForceHandles.Count.ToString());
            // The two weight calls pass different flag pairs, (true,false) here and (true,true)
            // below, so changing one does not change the other.
            label_beam_total_weight.Text = UITools.UserWeightValue(mSBI.RevitBeam.Document, mSBI.GetTotalWeight(true,false));
            label_beam_linear_load.Text = UITools.UserLinearWeightValue(mSBI.RevitBeam.Document, mSBI.GetLinearWeight(true,true));

            // The debug button's visibility is fixed at load time, so a later change to
            // PrivateMode is not reflected until the control is recreated.
            button_debug.Visible = MivoDorApplication.App.PrivateMode;
        }

        private void button_beam_viewweightdetails_Click(object sender, EventArgs e)
        {
            // The using block disposes the detail window once ShowDialog returns.
            using (BeamDetail bd = new BeamDetail(mSBI))
            {
                bd.ShowDialog();
            }
        }

        private void checkBox_highlitechilds_CheckedChanged(object sender, EventArgs e)
        {
            // Every supported child receives the same Checked state, so unchecking reverses the
            // highlight. The renderer is refreshed once, after the loop, rather than for each
            // child.
            foreach(var child in mSBI.AllSupportedChilds)
            {
                mDialog.mRenderer.Select(child.RevitElement.Id.IntegerValue, checkBox_highlitechilds.Checked, 0, 0, 1, 2, false);
            }
            mDialog.RefreshRdr();
        }

        private void button_debug_Click(object sender, EventArgs e)
        {
            string msg = "";

            foreach(var fl in mSBI.FloorLoads)
            {
                // Floors are matched by integer element id. A floor load with no matching floor in
                // the dialog's list is skipped silently, which can leave the message empty.
                var sfi = mDialog.mSPI.mFloors.Find(x => x.RevitElement.Id.IntegerValue == fl.FloorId);
                if(sfi != null)
                {
                    msg += "Plancher " + sfi.RevitFloor.Id.IntegerValue + " (" + sfi.RevitFloor.FloorType.Name + "): \n";
                    msg += "  Charge Permanente : " + UITools.UserSurfacicWeightValue(sfi.RevitElement.Document, sfi.mCP);
                    msg += "  Charge d'Exploitation : " + UITools.UserSurfacicWeightValue(sfi.RevitElement.Document, sfi.mCE);
                    msg += "  Poids Propre : " + UITools.UserSurfacicWeightValue(sfi.RevitElement.Document, sfi.mCS);
                    msg += "\n";
                    msg += "  Surface supportée par la poutre : ";
                    // The stored area is in Revit internal units and is converted to square metres
                    // for display.
                    msg += UnitUtils.ConvertFromInternalUnits(fl.Area, DisplayUnitType.DUT_SQUARE_METERS).ToString();
                    msg += " m²\n";

                    double sw = StructuralElementInfo.ComputeSurfacicWeigth(fl, true);

                    msg += "  Charge de plancher supportée par la poutre : " + UITools.UserSurfacicWeightValue(sfi.RevitElement.Document, sw);
                    msg += "\n";

                    // The same floor load is computed again with the flag false; the text labels
                    // this result as excluding the correction factor.
                    sw = StructuralElementInfo.ComputeSurfacicWeigth(fl, false);

                    msg += "  Charge de plancher supportée par la poutre, sans le facteur de correction : " + UITools.UserSurfacicWeightValue(sfi.RevitElement.Document, sw);

                }
            }

            MessageBox.Show(msg);
        }
    }
}

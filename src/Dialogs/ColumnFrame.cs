/*
 * A user control that shows one structural column's id, family, current type, length, and total
 * and linear load, filled on Load from the StructuralColumnInfo given at construction. Its check
 * box highlights or clears all elements the column supports in the owning dialog's renderer.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MivoDor.Datas;

namespace MivoDor.Dialogs
{
    public partial class ColumnFrame : UserControl
    {
        private StructuralColumnInfo mSCI;
        private MivoDorDialogBase mDialog;

        public ColumnFrame(MivoDorDialogBase dialog, StructuralColumnInfo sci)
        {
            mSCI = sci;
            mDialog = dialog;

            InitializeComponent();
        }

        private void ColumnFrame_Load(object sender, EventArgs e)
        {
            label_column_id.Text = string.Format("({0}) Poteau {1}", mSCI.RevitColumn.Id.ToString(), mSCI.RevitColumn.Symbol.FamilyName);
            label_column_type.Text = string.Format("Type Actuel : {0}", mSCI.RevitColumn.Symbol.Name);
            // Length is the distance between the column's StartPt and EndPt, formatted with the
            // column's document.
            label_column_lenght.Text = string.Format("Longueur : {0}", UITools.UserLengthValue(mSCI.RevitColumn.Document, (mSCI.EndPt - mSCI.StartPt).GetLength()));
            label_column_total_weight.Text = UITools.UserWeightValue(mSCI.RevitColumn.Document, mSCI.GetTotalWeight(true, false));
            label_column_linear_load.Text = UITools.UserLinearWeightValue(mSCI.RevitColumn.Document, mSCI.GetLinearWeight(true, true));
        }

        private void checkBox_highlitechilds_CheckedChanged(object sender, EventArgs e)
        {
            // Every supported element receives the current Checked state, and then the renderer is
            // refreshed once.
            foreach (var child in mSCI.AllSupportedChilds)
            {
                mDialog.mRenderer.Select(child.RevitElement.Id.IntegerValue, checkBox_highlitechilds.Checked, 0, 0, 1, 2, false);
            }
            mDialog.RefreshRdr();
        }
    }
}

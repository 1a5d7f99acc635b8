/*
 * Shows one beam affectation inside the owning dialog: how many beams it covers, its error text if
 * any, and one line per alternate solution. It lets the user apply one solution to those beams. On
 * load it builds the solution lines, and adds radio buttons only when there is a choice to make.
 * Checking a radio button stores the selected index on the affectation and enables the apply
 * button. Applying loads missing families, reassigns the beams and applies the solution, then has
 * the dialog rebuild its list and redraw.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


using MivoDor.Datas;
using FamilyManager = MivoDor.Datas.FamilyManager;

namespace MivoDor.Dialogs
{
    public class AffectationFrame : UserControl
    {
        private MivoDorDialogBase mDialog;
        private BeamAffectations.Affectation mAffectation;
        /// <summary>
        /// Radio buttons in the same order as the affectation's solutions, so a button's position
        /// here is its solution's index; empty when there is only one solution.
        /// </summary>
        private List<RadioButton> mSolutionsRB;

        private StructuralProjectInfo mSPI;

        private IContainer components;
        private Label label_affect_solution;
        private Label label_NbrBeams;
        private Label label_nbr_beams_value;
        private Label label_Solutions;
        private FlowLayoutPanel flowLayoutPanel_solutions;
        private Button button_applysolution;
        private Label label_error;


        public AffectationFrame(MivoDorDialogBase dialog, BeamAffectations.Affectation affect, StructuralProjectInfo spi)
        {
            mSolutionsRB = new List<RadioButton>();

            mDialog = dialog;
            mSPI = spi;
            mAffectation = affect;
            InitializeComponent();
        }
        private void AffectationFrame_Load(object sender, EventArgs e)
        {
            label_nbr_beams_value.Text = mAffectation.Ids.Count.ToString();

            flowLayoutPanel_solutions.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel_solutions.AutoSize = true;

            // A single solution needs no choice and can be applied at once; with several, the
            // button stays disabled until a radio button is checked.
            if (mAffectation.Solutions.Count == 1)
            {
                button_applysolution.Enabled = true;
            }
            else
            {
                button_applysolution.Enabled = false;
            }

            // The error label shows the affectation's message, or is hidden when there is none.
            if( !String.IsNullOrEmpty(mAffectation.Error))
            {
                label_error.Text = mAffectation.Error;
            }
            else
            {
                label_error.Visible = false;
            }

            AdvancedRadioButtonGroup g = new AdvancedRadioButtonGroup();

            List<Family> families = FamilyManager.GetFamiliesOfCategory(mDialog.mRevitDoc, BuiltInCategory.OST_StructuralFraming).ToList();

            int iIndice = 0;
            foreach (BeamAffectations.Affectation.AlternateSolution solution in mAffectation.Solutions)
            {
                FlowLayoutPanel lineSolution = new FlowLayoutPanel();
                lineSolution.FlowDirection = FlowDirection.LeftToRight;    
                lineSolution.AutoSize = true;

                // Radio buttons are only created when there are several solutions; a lone solution
                // gets just its label.
                if ( mAffectation.Solutions.Count > 1 )
                {

                    AdvancedRadioButton rb = new AdvancedRadioButton(lineSolution, g);

                    rb.Name = "RB_" + iIndice.ToString();
                    rb.AutoSize = true;
                    rb.Margin = new Padding(3, 0, 0, 0);
                    rb.Padding = new Padding(0, 0, 0, 0);
                    rb.CheckedChanged += Rb_CheckedChanged;

                    lineSolution.Controls.Add(rb);

                    mSolutionsRB.Add(rb);
                }

                Label labelSolution = new Label();
                labelSolution.Name = "LabelSolution_" + iIndice.ToString();
                labelSolution.AutoSize = true;
                labelSolution.Margin = new Padding(3, 0, 0, 0);
                labelSolution.Padding = new Padding(0, 0, 0, 0);
                // Family and calibre are joined with no separator, then the steel grade follows.
                labelSolution.Text = "Famille " + solution.Family + solution.Calibre + ", Acier S" + solution.SteelGrade;

                lineSolution.Controls.Add(labelSolution);

                flowLayoutPanel_solutions.Controls.Add(lineSolution);

                ++iIndice;
            }
        }

        /// <summary>
        /// Fires both for the button being unchecked and the one being checked. The index is the
        /// position of the first checked button: with the third checked it stops at 2, and with
        /// none checked it ends at the list's count.
        /// </summary>
        private void Rb_CheckedChanged(object sender, EventArgs e)
        {
            button_applysolution.Enabled = true;

            int iIndiceSelection = 0;
            foreach( var s in mSolutionsRB)
            {
                if( s.Checked)
                {
                    break;
                }

                ++iIndiceSelection;
            }
            mAffectation.CurrentSolutionIndex = iIndiceSelection;
        }


        private void button_applysolution_Click(object sender, EventArgs e)
        {

            BeamAffectations.Affectation.AlternateSolution IndicedSolution = null;

            // With one solution no radio button exists, so the loop below keeps this choice; with
            // several, the checked button's position picks the solution.
            if (mAffectation.Solutions.Count == 1)
            {
                
                IndicedSolution = mAffectation.Solutions[0];
            }

            int iIndiceSelection = 0;
            foreach (var s in mSolutionsRB)
            {
                if (s.Checked)
                {
                    IndicedSolution = mAffectation.Solutions[iIndiceSelection];
                    break;
                }

                ++iIndiceSelection;
            }

            // Nothing happens without a selection. The model changes run first, and only then does
            // the dialog refresh its list and view.
            if( IndicedSolution != null)
            {
                FamilyManager.LoadAllMissingFamilies(mDialog.mRevitDoc, mAffectation, IndicedSolution);

                BeamAffectations.ManageCBFamilyAffectation(mDialog.mRevitDoc, new List < BeamAffectations.Affectation >{ mAffectation }, null, -1);

                IndicedSolution.ApplySolution(mDialog.mRevitDoc, mAffectation.Ids, mSPI, mDialog.mRenderer);

                mDialog.UpdateAffectationList();

                mDialog.RefreshRdr();
            } 
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label_affect_solution = new System.Windows.Forms.Label();
            this.label_NbrBeams = new System.Windows.Forms.Label();
            this.label_nbr_beams_value = new System.Windows.Forms.Label();
            this.label_Solutions = new System.Windows.Forms.Label();
            this.flowLayoutPanel_solutions = new System.Windows.Forms.FlowLayoutPanel();
            this.button_applysolution = new System.Windows.Forms.Button();
            this.label_error = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_affect_solution
            // 
            this.label_affect_solution.AutoSize = true;
            this.label_affect_solution.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_affect_solution.Location = new System.Drawing.Point(3, 0);
            this.label_affect_solution.Name = "label_affect_solution";
            this.label_affect_solution.Size = new System.Drawing.Size(146, 13);
            this.label_affect_solution.TabIndex = 0;
            this.label_affect_solution.Text = "Configuration de poutres";
            // 
            // label_NbrBeams
            // 
            this.label_NbrBeams.AutoSize = true;
            this.label_NbrBeams.Location = new System.Drawing.Point(3, 23);
            this.label_NbrBeams.Name = "label_NbrBeams";
            this.label_NbrBeams.Size = new System.Drawing.Size(162, 13);
            this.label_NbrBeams.TabIndex = 1;
            this.label_NbrBeams.Text = "Nombre de poutres concernées :";
            // 
            // label_nbr_beams_value
            // 
            this.label_nbr_beams_value.AutoSize = true;
            this.label_nbr_beams_value.Location = new System.Drawing.Point(171, 23);
            this.label_nbr_beams_value.Name = "label_nbr_beams_value";
            this.label_nbr_beams_value.Size = new System.Drawing.Size(35, 13);
            this.label_nbr_beams_value.TabIndex = 2;
            this.label_nbr_beams_value.Text = "label1";
            // 
            // label_Solutions
            // 
            this.label_Solutions.AutoSize = true;
            this.label_Solutions.Location = new System.Drawing.Point(3, 41);
            this.label_Solutions.Name = "label_Solutions";
            this.label_Solutions.Size = new System.Drawing.Size(120, 13);
            this.label_Solutions.TabIndex = 3;
            this.label_Solutions.Text = "Solution(s) proposée(s) :";
            // 
            // flowLayoutPanel_solutions
            // 
            this.flowLayoutPanel_solutions.Location = new System.Drawing.Point(129, 39);
            this.flowLayoutPanel_solutions.Name = "flowLayoutPanel_solutions";
            this.flowLayoutPanel_solutions.Size = new System.Drawing.Size(316, 71);
            this.flowLayoutPanel_solutions.TabIndex = 4;
            // 
            // button_applysolution
            // 
            this.button_applysolution.Enabled = false;
            this.button_applysolution.Location = new System.Drawing.Point(495, 172);
            this.button_applysolution.Name = "button_applysolution";
            this.button_applysolution.Size = new System.Drawing.Size(135, 23);
            this.button_applysolution.TabIndex = 5;
            this.button_applysolution.Text = "Appliquer la solution";
            this.button_applysolution.UseVisualStyleBackColor = true;
            this.button_applysolution.Click += new System.EventHandler(this.button_applysolution_Click);
            // 
            // label_error
            // 
            this.label_error.AutoSize = true;
            this.label_error.ForeColor = System.Drawing.Color.Red;
            this.label_error.Location = new System.Drawing.Point(3, 126);
            this.label_error.Name = "label_error";
            this.label_error.Size = new System.Drawing.Size(56, 13);
            this.label_error.TabIndex = 6;
            this.label_error.Text = "label_error";
            // 
            // AffectationFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label_error);
            this.Controls.Add(this.button_applysolution);
            this.Controls.Add(this.flowLayoutPanel_solutions);
            this.Controls.Add(this.label_Solutions);
            this.Controls.Add(this.label_nbr_beams_value);
            this.Controls.Add(this.label_NbrBeams);
            this.Controls.Add(this.label_affect_solution);
            this.Name = "AffectationFrame";
            this.Size = new System.Drawing.Size(644, 211);
            this.Load += new System.EventHandler(this.AffectationFrame_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}

/*
 * Lets the user choose, separately for beams, columns and floors, whether to replace elements and
 * which family name to use. The Load handler fills each drop-down with fixed names and selects the
 * first one. The OK button sets DialogResult.OK and closes the form. The caller then reads the
 * three getters, which return an empty string for any unchecked box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MivoDor.Dialogs
{
    public class ImportMivoDorDlg : Form
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button button_ok;
        private System.Windows.Forms.CheckBox checkBox_replace_beam;
        private System.Windows.Forms.ComboBox comboBox_replace_beam;
        private System.Windows.Forms.CheckBox checkBox_replace_columns;
        private System.Windows.Forms.ComboBox comboBox_replace_columns;
        private System.Windows.Forms.CheckBox checkBox_replace_floors;
        private System.Windows.Forms.ComboBox comboBox_replace_floors;

        public ImportMivoDorDlg()
        {
            InitializeComponent();
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            // Setting DialogResult before Close lets a caller that checks it tell an OK click
            // apart from other ways of closing.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// The combo is a DropDownList given index 0 on Load, so after Load a checked box always
        /// yields one of the listed names; before Load, SelectedItem is null and so is the result.
        /// </summary>
        public string GetNewBeamFamily()
        {
            if (this.checkBox_replace_beam.Checked)
            {
                return this.comboBox_replace_beam.SelectedItem as string;
            }

            return "";
        }

        /// <summary>
        /// Same rule as the beam getter, using the column check box and list.
        /// </summary>
        public string GetNewColumnFamily()
        {
            if (this.checkBox_replace_columns.Checked)
            {
                return this.comboBox_replace_columns.SelectedItem as string;
            }

            return "";
        }

        /// <summary>
        /// Same rule as the beam getter, using the floor check box and list.
        /// </summary>
        public string GetNewFloorFamily()
        {
            if (this.checkBox_replace_floors.Checked)
            {
                return this.comboBox_replace_floors.SelectedItem as string;
            }

            return "";
        }

        private void ImportMivoDorDlg_Load(object sender, EventArgs e)
        {
            this.checkBox_replace_beam.Checked = false;

            this.comboBox_replace_beam.Items.Add("IPE000_MivoDor");
            this.comboBox_replace_beam.Items.Add("IPE000_MivoDor_Connectée");
            this.comboBox_replace_beam.Items.Add("HEA000_MivoDor");
            this.comboBox_replace_beam.Items.Add("HEA000_MivoDor_Connectée");
            this.comboBox_replace_beam.Items.Add("HEB000_MivoDor");
            this.comboBox_replace_beam.Items.Add("HEB000_MivoDor_Connectée");
            this.comboBox_replace_beam.Items.Add("Poutre CB");

            // Index 0 must be set after the items are added; on an empty list this assignment
            // would throw.
            this.comboBox_replace_beam.SelectedIndex = 0;

            this.checkBox_replace_columns.Checked = false;

            this.comboBox_replace_columns.Items.Add("IPE000_MivoDor");
            this.comboBox_replace_columns.Items.Add("HEA000_MivoDor");
            this.comboBox_replace_columns.Items.Add("HEB000_MivoDor");

            this.comboBox_replace_columns.SelectedIndex = 0;

            this.checkBox_replace_floors.Checked = false;

            this.comboBox_replace_floors.Items.Add("_MivoDor_Alveolé_37cm");
            this.comboBox_replace_floors.Items.Add("_MivoDor_Collaborant_18 cm");
            this.comboBox_replace_floors.Items.Add("_MivoDor_Predalles_22 cm");

            this.comboBox_replace_floors.SelectedIndex = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Anchoring OK bottom-right keeps it in the corner when the form is resized.
        /// </summary>
        private void InitializeComponent()
        {
            this.button_ok = new System.Windows.Forms.Button();
            this.checkBox_replace_beam = new System.Windows.Forms.CheckBox();
            this.comboBox_replace_beam = new System.Windows.Forms.ComboBox();
            this.checkBox_replace_columns = new System.Windows.Forms.CheckBox();
            this.comboBox_replace_columns = new System.Windows.Forms.ComboBox();
            this.checkBox_replace_floors = new System.Windows.Forms.CheckBox();
            this.comboBox_replace_floors = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // button_ok
            // 
            this.button_ok.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.button_ok.Location = new System.Drawing.Point(422, 97);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(75, 23);
            this.button_ok.TabIndex = 1;
            this.button_ok.Text = "OK";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // checkBox_replace_beam
            // 
            this.checkBox_replace_beam.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.checkBox_replace_beam.Location = new System.Drawing.Point(12, 12);
            this.checkBox_replace_beam.Name = "checkBox_replace_beam";
            this.checkBox_replace_beam.Size = new System.Drawing.Size(177, 21);
            this.checkBox_replace_beam.TabIndex = 6;
            this.checkBox_replace_beam.Text = "Remplacer les ossatures";
            this.checkBox_replace_beam.UseVisualStyleBackColor = true;
            // 
            // comboBox_replace_beam
            // 
            this.comboBox_replace_beam.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBox_replace_beam.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_replace_beam.FormattingEnabled = true;
            this.comboBox_replace_beam.Location = new System.Drawing.Point(207, 12);
            this.comboBox_replace_beam.Name = "comboBox_replace_beam";
            this.comboBox_replace_beam.Size = new System.Drawing.Size(290, 21);
            this.comboBox_replace_beam.TabIndex = 7;
            // 
            // checkBox_replace_columns
            // 
            this.checkBox_replace_columns.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.checkBox_replace_columns.Location = new System.Drawing.Point(12, 39);
            this.checkBox_replace_columns.Name = "checkBox_replace_columns";
            this.checkBox_replace_columns.Size = new System.Drawing.Size(156, 17);
            this.checkBox_replace_columns.TabIndex = 8;
            this.checkBox_replace_columns.Text = "Remplacer les poteaux";
            this.checkBox_replace_columns.UseVisualStyleBackColor = true;
            // 
            // comboBox_replace_columns
            // 
            this.comboBox_replace_columns.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBox_replace_columns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_replace_columns.FormattingEnabled = true;
            this.comboBox_replace_columns.Location = new System.Drawing.Point(207, 39);
            this.comboBox_replace_columns.Name = "comboBox_replace_columns";
            this.comboBox_replace_columns.Size = new System.Drawing.Size(290, 21);
            this.comboBox_replace_columns.TabIndex = 9;
            // 
            // checkBox_replace_floors
            // 
            this.checkBox_replace_floors.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.checkBox_replace_floors.Location = new System.Drawing.Point(12, 66);
            this.checkBox_replace_floors.Name = "checkBox_replace_floors";
            this.checkBox_replace_floors.Size = new System.Drawing.Size(156, 17);
            this.checkBox_replace_floors.TabIndex = 10;
            this.checkBox_replace_floors.Text = "Remplacer les planchers";
            this.checkBox_replace_floors.UseVisualStyleBackColor = true;
            // 
            // comboBox_replace_floors
            // 
            this.comboBox_replace_floors.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.comboBox_replace_floors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_replace_floors.FormattingEnabled = true;
            this.comboBox_replace_floors.Location = new System.Drawing.Point(207, 66);
            this.comboBox_replace_floors.Name = "comboBox_replace_floors";
            this.comboBox_replace_floors.Size = new System.Drawing.Size(290, 21);
            this.comboBox_replace_floors.TabIndex = 11;
            // 
            // ImportMivoDorDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(509, 132);
            this.Controls.Add(this.checkBox_replace_beam);
            this.Controls.Add(this.comboBox_replace_beam);
            this.Controls.Add(this.checkBox_replace_columns);
            this.Controls.Add(this.comboBox_replace_columns);
            this.Controls.Add(this.checkBox_replace_floors);
            this.Controls.Add(this.comboBox_replace_floors);
            this.Controls.Add(this.button_ok);
            this.MinimumSize = new System.Drawing.Size(466, 171);
            this.Name = "ImportMivoDorDlg";
            this.Text = "Remplacer les éléments dans le projet";
            this.Load += new System.EventHandler(this.ImportMivoDorDlg_Load);
            this.ResumeLayout(false);

        }
    }
}

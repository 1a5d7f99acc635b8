namespace MivoDor.Dialogs
{
    partial class MivoDorDialog3
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel_renderer = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage_loads = new System.Windows.Forms.TabPage();
            this.groupBox_controls = new System.Windows.Forms.GroupBox();
            this.radioButton_linearload = new System.Windows.Forms.RadioButton();
            this.radioButton_absoluteload = new System.Windows.Forms.RadioButton();
            this.label_walltransparency = new System.Windows.Forms.Label();
            this.trackBar_walltransparency = new System.Windows.Forms.TrackBar();
            this.checkBox_displaywalls = new System.Windows.Forms.CheckBox();
            this.label_floortransparency = new System.Windows.Forms.Label();
            this.trackBar_floortransparency = new System.Windows.Forms.TrackBar();
            this.checkBox_displayfloors = new System.Windows.Forms.CheckBox();
            this.label_charge_max = new System.Windows.Forms.Label();
            this.label_charge_min = new System.Windows.Forms.Label();
            this.checkBox_displaycharges = new System.Windows.Forms.CheckBox();
            this.tabPage_affectations = new System.Windows.Forms.TabPage();
            this.button_applyaffectations = new System.Windows.Forms.Button();
            this.listView_affectations = new System.Windows.Forms.ListView();
            this.flowLayoutPanel_selection = new System.Windows.Forms.FlowLayoutPanel();
            this.dataGridView_solutions = new System.Windows.Forms.DataGridView();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label_display_loads = new System.Windows.Forms.Label();
            this.comboBox_display_loads_type = new System.Windows.Forms.ComboBox();
            this.label_loads_min = new System.Windows.Forms.Label();
            this.label_loads_max = new System.Windows.Forms.Label();
            this.checkBox_display_beam = new System.Windows.Forms.CheckBox();
            this.checkBox_display_wall = new System.Windows.Forms.CheckBox();
            this.checkBox_display_column = new System.Windows.Forms.CheckBox();
            this.checkBox_display_floor = new System.Windows.Forms.CheckBox();
            this.pictureBox_BeamLoads = new System.Windows.Forms.PictureBox();
            this.pictureBox_charges = new System.Windows.Forms.PictureBox();
            this.tabControl1.SuspendLayout();
            this.tabPage_loads.SuspendLayout();
            this.groupBox_controls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_walltransparency)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_floortransparency)).BeginInit();
            this.tabPage_affectations.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_solutions)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_BeamLoads)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_charges)).BeginInit();
            this.SuspendLayout();
            // 
            // panel_renderer
            // 
            this.panel_renderer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_renderer.Location = new System.Drawing.Point(275, 158);
            this.panel_renderer.Name = "panel_renderer";
            this.panel_renderer.Size = new System.Drawing.Size(807, 193);
            this.panel_renderer.TabIndex = 2;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage_loads);
            this.tabControl1.Controls.Add(this.tabPage_affectations);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(563, 95);
            this.tabControl1.TabIndex = 3;
            // 
            // tabPage_loads
            // 
            this.tabPage_loads.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_loads.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.tabPage_loads.Controls.Add(this.groupBox_controls);
            this.tabPage_loads.Location = new System.Drawing.Point(4, 22);
            this.tabPage_loads.Name = "tabPage_loads";
            this.tabPage_loads.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_loads.Size = new System.Drawing.Size(555, 69);
            this.tabPage_loads.TabIndex = 0;
            this.tabPage_loads.Text = "Charges";
            // 
            // groupBox_controls
            // 
            this.groupBox_controls.Controls.Add(this.radioButton_linearload);
            this.groupBox_controls.Controls.Add(this.radioButton_absoluteload);
            this.groupBox_controls.Controls.Add(this.label_walltransparency);
            this.groupBox_controls.Controls.Add(this.trackBar_walltransparency);
            this.groupBox_controls.Controls.Add(this.checkBox_displaywalls);
            this.groupBox_controls.Controls.Add(this.label_floortransparency);
            this.groupBox_controls.Controls.Add(this.trackBar_floortransparency);
            this.groupBox_controls.Controls.Add(this.checkBox_displayfloors);
            this.groupBox_controls.Controls.Add(this.label_charge_max);
            this.groupBox_controls.Controls.Add(this.label_charge_min);
            this.groupBox_controls.Controls.Add(this.pictureBox_charges);
            this.groupBox_controls.Controls.Add(this.checkBox_displaycharges);
            this.groupBox_controls.Location = new System.Drawing.Point(6, 6);
            this.groupBox_controls.Name = "groupBox_controls";
            this.groupBox_controls.Size = new System.Drawing.Size(504, 131);
            this.groupBox_controls.TabIndex = 2;
            this.groupBox_controls.TabStop = false;
            this.groupBox_controls.Text = "Contrôles";
            // 
            // radioButton_linearload
            // 
            this.radioButton_linearload.AutoSize = true;
            this.radioButton_linearload.Enabled = false;
            this.radioButton_linearload.Location = new System.Drawing.Point(327, 19);
            this.radioButton_linearload.Name = "radioButton_linearload";
            this.radioButton_linearload.Size = new System.Drawing.Size(67, 17);
            this.radioButton_linearload.TabIndex = 11;
            this.radioButton_linearload.Text = "Linéaires";
            this.radioButton_linearload.UseVisualStyleBackColor = true;
            this.radioButton_linearload.CheckedChanged += new System.EventHandler(this.radioButton_linearload_CheckedChanged);
            // 
            // radioButton_absoluteload
            // 
            this.radioButton_absoluteload.AutoSize = true;
            this.radioButton_absoluteload.Checked = true;
            this.radioButton_absoluteload.Enabled = false;
            this.radioButton_absoluteload.Location = new System.Drawing.Point(253, 19);
            this.radioButton_absoluteload.Name = "radioButton_absoluteload";
            this.radioButton_absoluteload.Size = new System.Drawing.Size(68, 17);
            this.radioButton_absoluteload.TabIndex = 10;
            this.radioButton_absoluteload.TabStop = true;
            this.radioButton_absoluteload.Text = "Absolues";
            this.radioButton_absoluteload.UseVisualStyleBackColor = true;
            this.radioButton_absoluteload.CheckedChanged += new System.EventHandler(this.radioButton_absoluteload_CheckedChanged);
            // 
            // label_walltransparency
            // 
            this.label_walltransparency.AutoSize = true;
            this.label_walltransparency.Location = new System.Drawing.Point(172, 89);
            this.label_walltransparency.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label_walltransparency.Name = "label_walltransparency";
            this.label_walltransparency.Size = new System.Drawing.Size(79, 13);
            this.label_walltransparency.TabIndex = 9;
            this.label_walltransparency.Text = "Transparence :";
            // 
            // trackBar_walltransparency
            // 
            this.trackBar_walltransparency.Location = new System.Drawing.Point(253, 89);
            this.trackBar_walltransparency.Margin = new System.Windows.Forms.Padding(2);
            this.trackBar_walltransparency.Name = "trackBar_walltransparency";
            this.trackBar_walltransparency.Size = new System.Drawing.Size(174, 45);
            this.trackBar_walltransparency.TabIndex = 8;
            this.trackBar_walltransparency.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar_walltransparency.Scroll += new System.EventHandler(this.trackBar_walltransparency_Scroll);
            // 
            // checkBox_displaywalls
            // 
            this.checkBox_displaywalls.AutoSize = true;
            this.checkBox_displaywalls.Location = new System.Drawing.Point(6, 88);
            this.checkBox_displaywalls.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox_displaywalls.Name = "checkBox_displaywalls";
            this.checkBox_displaywalls.Size = new System.Drawing.Size(103, 17);
            this.checkBox_displaywalls.TabIndex = 7;
            this.checkBox_displaywalls.Text = "Afficher les murs";
            this.checkBox_displaywalls.UseVisualStyleBackColor = true;
            this.checkBox_displaywalls.CheckedChanged += new System.EventHandler(this.checkBox_displaywalls_CheckedChanged);
            // 
            // label_floortransparency
            // 
            this.label_floortransparency.AutoSize = true;
            this.label_floortransparency.Location = new System.Drawing.Point(172, 59);
            this.label_floortransparency.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label_floortransparency.Name = "label_floortransparency";
            this.label_floortransparency.Size = new System.Drawing.Size(79, 13);
            this.label_floortransparency.TabIndex = 6;
            this.label_floortransparency.Text = "Transparence :";
            // 
            // trackBar_floortransparency
            // 
            this.trackBar_floortransparency.Location = new System.Drawing.Point(253, 59);
            this.trackBar_floortransparency.Margin = new System.Windows.Forms.Padding(2);
            this.trackBar_floortransparency.Name = "trackBar_floortransparency";
            this.trackBar_floortransparency.Size = new System.Drawing.Size(174, 45);
            this.trackBar_floortransparency.TabIndex = 5;
            this.trackBar_floortransparency.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar_floortransparency.Scroll += new System.EventHandler(this.trackBar_floortransparency_Scroll);
            // 
            // checkBox_displayfloors
            // 
            this.checkBox_displayfloors.AutoSize = true;
            this.checkBox_displayfloors.Location = new System.Drawing.Point(6, 58);
            this.checkBox_displayfloors.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox_displayfloors.Name = "checkBox_displayfloors";
            this.checkBox_displayfloors.Size = new System.Drawing.Size(127, 17);
            this.checkBox_displayfloors.TabIndex = 4;
            this.checkBox_displayfloors.Text = "Afficher les planchers";
            this.checkBox_displayfloors.UseVisualStyleBackColor = true;
            this.checkBox_displayfloors.CheckedChanged += new System.EventHandler(this.checkBox_displayfloors_CheckedChanged);
            // 
            // label_charge_max
            // 
            this.label_charge_max.AutoSize = true;
            this.label_charge_max.Location = new System.Drawing.Point(392, 42);
            this.label_charge_max.Name = "label_charge_max";
            this.label_charge_max.Size = new System.Drawing.Size(35, 13);
            this.label_charge_max.TabIndex = 3;
            this.label_charge_max.Text = "label2";
            // 
            // label_charge_min
            // 
            this.label_charge_min.AutoSize = true;
            this.label_charge_min.Location = new System.Drawing.Point(47, 42);
            this.label_charge_min.Name = "label_charge_min";
            this.label_charge_min.Size = new System.Drawing.Size(35, 13);
            this.label_charge_min.TabIndex = 2;
            this.label_charge_min.Text = "label1";
            // 
            // checkBox_displaycharges
            // 
            this.checkBox_displaycharges.AutoSize = true;
            this.checkBox_displaycharges.Location = new System.Drawing.Point(6, 19);
            this.checkBox_displaycharges.Name = "checkBox_displaycharges";
            this.checkBox_displaycharges.Size = new System.Drawing.Size(200, 17);
            this.checkBox_displaycharges.TabIndex = 0;
            this.checkBox_displaycharges.Text = "Afficher les charges sur les ossatures";
            this.checkBox_displaycharges.UseVisualStyleBackColor = true;
            this.checkBox_displaycharges.CheckedChanged += new System.EventHandler(this.checkBox_displaycharges_CheckedChanged);
            // 
            // tabPage_affectations
            // 
            this.tabPage_affectations.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_affectations.Controls.Add(this.button_applyaffectations);
            this.tabPage_affectations.Controls.Add(this.listView_affectations);
            this.tabPage_affectations.Location = new System.Drawing.Point(4, 22);
            this.tabPage_affectations.Name = "tabPage_affectations";
            this.tabPage_affectations.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_affectations.Size = new System.Drawing.Size(555, 69);
            this.tabPage_affectations.TabIndex = 1;
            this.tabPage_affectations.Text = "Prescripteur";
            // 
            // button_applyaffectations
            // 
            this.button_applyaffectations.Location = new System.Drawing.Point(352, 8);
            this.button_applyaffectations.Margin = new System.Windows.Forms.Padding(2);
            this.button_applyaffectations.Name = "button_applyaffectations";
            this.button_applyaffectations.Size = new System.Drawing.Size(198, 24);
            this.button_applyaffectations.TabIndex = 3;
            this.button_applyaffectations.Text = "Remplacer toutes les ossatures";
            this.button_applyaffectations.UseVisualStyleBackColor = true;
            this.button_applyaffectations.Click += new System.EventHandler(this.button_applyaffectations_Click);
            // 
            // listView_affectations
            // 
            this.listView_affectations.Location = new System.Drawing.Point(5, 8);
            this.listView_affectations.Margin = new System.Windows.Forms.Padding(2);
            this.listView_affectations.Name = "listView_affectations";
            this.listView_affectations.Size = new System.Drawing.Size(343, 132);
            this.listView_affectations.TabIndex = 1;
            this.listView_affectations.UseCompatibleStateImageBehavior = false;
            // 
            // flowLayoutPanel_selection
            // 
            this.flowLayoutPanel_selection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel_selection.Location = new System.Drawing.Point(581, 34);
            this.flowLayoutPanel_selection.Name = "flowLayoutPanel_selection";
            this.flowLayoutPanel_selection.Size = new System.Drawing.Size(501, 73);
            this.flowLayoutPanel_selection.TabIndex = 4;
            // 
            // dataGridView_solutions
            // 
            this.dataGridView_solutions.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_solutions.Location = new System.Drawing.Point(12, 369);
            this.dataGridView_solutions.Name = "dataGridView_solutions";
            this.dataGridView_solutions.Size = new System.Drawing.Size(1070, 379);
            this.dataGridView_solutions.TabIndex = 5;
            this.dataGridView_solutions.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_solutions_CellContentClick);
            this.dataGridView_solutions.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_solutions_CellValueChanged);
            this.dataGridView_solutions.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView_solutions_CurrentCellDirtyStateChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.checkBox_display_beam);
            this.flowLayoutPanel1.Controls.Add(this.checkBox_display_wall);
            this.flowLayoutPanel1.Controls.Add(this.checkBox_display_column);
            this.flowLayoutPanel1.Controls.Add(this.checkBox_display_floor);
            this.flowLayoutPanel1.Controls.Add(this.label_display_loads);
            this.flowLayoutPanel1.Controls.Add(this.comboBox_display_loads_type);
            this.flowLayoutPanel1.Controls.Add(this.label_loads_min);
            this.flowLayoutPanel1.Controls.Add(this.pictureBox_BeamLoads);
            this.flowLayoutPanel1.Controls.Add(this.label_loads_max);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(12, 120);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(1070, 32);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // label_display_loads
            // 
            this.label_display_loads.AutoSize = true;
            this.label_display_loads.Location = new System.Drawing.Point(144, 8);
            this.label_display_loads.Margin = new System.Windows.Forms.Padding(24, 8, 3, 12);
            this.label_display_loads.Name = "label_display_loads";
            this.label_display_loads.Size = new System.Drawing.Size(200, 13);
            this.label_display_loads.TabIndex = 4;
            this.label_display_loads.Text = "Affichage des charges sur les ossatures :";
            // 
            // comboBox_display_loads_type
            // 
            this.comboBox_display_loads_type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_display_loads_type.FormattingEnabled = true;
            this.comboBox_display_loads_type.Items.AddRange(new object[] {
            "Non",
            "Absolues",
            "Linéaires"});
            this.comboBox_display_loads_type.Location = new System.Drawing.Point(350, 3);
            this.comboBox_display_loads_type.Name = "comboBox_display_loads_type";
            this.comboBox_display_loads_type.Size = new System.Drawing.Size(121, 21);
            this.comboBox_display_loads_type.TabIndex = 5;
            this.comboBox_display_loads_type.SelectedIndexChanged += new System.EventHandler(this.comboBox_display_loads_type_SelectedIndexChanged);
            // 
            // label_loads_min
            // 
            this.label_loads_min.AutoSize = true;
            this.label_loads_min.Location = new System.Drawing.Point(486, 8);
            this.label_loads_min.Margin = new System.Windows.Forms.Padding(12, 8, 3, 0);
            this.label_loads_min.Name = "label_loads_min";
            this.label_loads_min.Size = new System.Drawing.Size(35, 13);
            this.label_loads_min.TabIndex = 6;
            this.label_loads_min.Text = "label1";
            // 
            // label_loads_max
            // 
            this.label_loads_max.AutoSize = true;
            this.label_loads_max.Location = new System.Drawing.Point(934, 8);
            this.label_loads_max.Margin = new System.Windows.Forms.Padding(12, 8, 3, 0);
            this.label_loads_max.Name = "label_loads_max";
            this.label_loads_max.Size = new System.Drawing.Size(35, 13);
            this.label_loads_max.TabIndex = 8;
            this.label_loads_max.Text = "label1";
            // 
            // checkBox_display_beam
            // 
            this.checkBox_display_beam.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox_display_beam.BackgroundImage = global::MivoDor.Properties.Resources.poutre_display;
            this.checkBox_display_beam.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.checkBox_display_beam.Checked = true;
            this.checkBox_display_beam.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_display_beam.Location = new System.Drawing.Point(3, 3);
            this.checkBox_display_beam.Name = "checkBox_display_beam";
            this.checkBox_display_beam.Size = new System.Drawing.Size(24, 24);
            this.checkBox_display_beam.TabIndex = 9;
            this.checkBox_display_beam.UseVisualStyleBackColor = true;
            this.checkBox_display_beam.CheckedChanged += new System.EventHandler(this.checkBox_display_CheckedChanged);
            // 
            // checkBox_display_wall
            // 
            this.checkBox_display_wall.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox_display_wall.BackgroundImage = global::MivoDor.Properties.Resources.wall_display;
            this.checkBox_display_wall.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.checkBox_display_wall.Checked = true;
            this.checkBox_display_wall.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_display_wall.Location = new System.Drawing.Point(33, 3);
            this.checkBox_display_wall.Name = "checkBox_display_wall";
            this.checkBox_display_wall.Size = new System.Drawing.Size(24, 24);
            this.checkBox_display_wall.TabIndex = 10;
            this.checkBox_display_wall.UseVisualStyleBackColor = true;
            this.checkBox_display_wall.CheckedChanged += new System.EventHandler(this.checkBox_display_CheckedChanged);
            // 
            // checkBox_display_column
            // 
            this.checkBox_display_column.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox_display_column.BackgroundImage = global::MivoDor.Properties.Resources.column_display;
            this.checkBox_display_column.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.checkBox_display_column.Checked = true;
            this.checkBox_display_column.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_display_column.Location = new System.Drawing.Point(63, 3);
            this.checkBox_display_column.Name = "checkBox_display_column";
            this.checkBox_display_column.Size = new System.Drawing.Size(24, 24);
            this.checkBox_display_column.TabIndex = 11;
            this.checkBox_display_column.UseVisualStyleBackColor = true;
            this.checkBox_display_column.CheckedChanged += new System.EventHandler(this.checkBox_display_CheckedChanged);
            // 
            // checkBox_display_floor
            // 
            this.checkBox_display_floor.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox_display_floor.BackgroundImage = global::MivoDor.Properties.Resources.floor_display;
            this.checkBox_display_floor.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.checkBox_display_floor.Checked = true;
            this.checkBox_display_floor.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_display_floor.Location = new System.Drawing.Point(93, 3);
            this.checkBox_display_floor.Name = "checkBox_display_floor";
            this.checkBox_display_floor.Size = new System.Drawing.Size(24, 24);
            this.checkBox_display_floor.TabIndex = 12;
            this.checkBox_display_floor.UseVisualStyleBackColor = true;
            this.checkBox_display_floor.CheckedChanged += new System.EventHandler(this.checkBox_display_CheckedChanged);
            // 
            // pictureBox_BeamLoads
            // 
            this.pictureBox_BeamLoads.BackgroundImage = global::MivoDor.Properties.Resources.charges_disable;
            this.pictureBox_BeamLoads.Location = new System.Drawing.Point(527, 8);
            this.pictureBox_BeamLoads.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
            this.pictureBox_BeamLoads.Name = "pictureBox_BeamLoads";
            this.pictureBox_BeamLoads.Size = new System.Drawing.Size(392, 11);
            this.pictureBox_BeamLoads.TabIndex = 7;
            this.pictureBox_BeamLoads.TabStop = false;
            // 
            // pictureBox_charges
            // 
            this.pictureBox_charges.Image = global::MivoDor.Properties.Resources.charges_disable;
            this.pictureBox_charges.Location = new System.Drawing.Point(88, 42);
            this.pictureBox_charges.Name = "pictureBox_charges";
            this.pictureBox_charges.Size = new System.Drawing.Size(298, 12);
            this.pictureBox_charges.TabIndex = 1;
            this.pictureBox_charges.TabStop = false;
            // 
            // MivoDorDialog3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1094, 760);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.dataGridView_solutions);
            this.Controls.Add(this.flowLayoutPanel_selection);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel_renderer);
            this.MaximumSize = new System.Drawing.Size(1110, 799);
            this.MinimumSize = new System.Drawing.Size(1110, 799);
            this.Name = "MivoDorDialog3";
            this.Text = "MivoDor ";
            this.Load += new System.EventHandler(this.MivoDorDialog3_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage_loads.ResumeLayout(false);
            this.groupBox_controls.ResumeLayout(false);
            this.groupBox_controls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_walltransparency)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_floortransparency)).EndInit();
            this.tabPage_affectations.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_solutions)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_BeamLoads)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_charges)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel_renderer;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage_loads;
        private System.Windows.Forms.GroupBox groupBox_controls;
        private System.Windows.Forms.Label label_walltransparency;
        private System.Windows.Forms.TrackBar trackBar_walltransparency;
        private System.Windows.Forms.CheckBox checkBox_displaywalls;
        private System.Windows.Forms.Label label_floortransparency;
        private System.Windows.Forms.TrackBar trackBar_floortransparency;
        private System.Windows.Forms.CheckBox checkBox_displayfloors;
        private System.Windows.Forms.Label label_charge_max;
        private System.Windows.Forms.Label label_charge_min;
        private System.Windows.Forms.PictureBox pictureBox_charges;
        private System.Windows.Forms.CheckBox checkBox_displaycharges;
        private System.Windows.Forms.TabPage tabPage_affectations;
        private System.Windows.Forms.ListView listView_affectations;
        private System.Windows.Forms.Button button_applyaffectations;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_selection;
        private System.Windows.Forms.RadioButton radioButton_absoluteload;
        private System.Windows.Forms.RadioButton radioButton_linearload;
        private System.Windows.Forms.DataGridView dataGridView_solutions;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label_display_loads;
        private System.Windows.Forms.ComboBox comboBox_display_loads_type;
        private System.Windows.Forms.Label label_loads_min;
        private System.Windows.Forms.PictureBox pictureBox_BeamLoads;
        private System.Windows.Forms.Label label_loads_max;
        private System.Windows.Forms.CheckBox checkBox_display_beam;
        private System.Windows.Forms.CheckBox checkBox_display_wall;
        private System.Windows.Forms.CheckBox checkBox_display_column;
        private System.Windows.Forms.CheckBox checkBox_display_floor;
    }
}

namespace MivoDor.Dialogs
{
    partial class BeamFrame
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label_beam_id = new System.Windows.Forms.Label();
            this.label_beam_type = new System.Windows.Forms.Label();
            this.label_beam_lenght = new System.Windows.Forms.Label();
            this.label_beam_nbranchors = new System.Windows.Forms.Label();
            this.label_load = new System.Windows.Forms.Label();
            this.label_beam_total_weight = new System.Windows.Forms.Label();
            this.label_linear_load = new System.Windows.Forms.Label();
            this.label_beam_linear_load = new System.Windows.Forms.Label();
            this.checkBox_highlitechilds = new System.Windows.Forms.CheckBox();
            this.button_debug = new System.Windows.Forms.Button();
            this.button_beam_viewweightdetails = new System.Windows.Forms.Button();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.label_beam_id);
            this.flowLayoutPanel1.Controls.Add(this.label_beam_type);
            this.flowLayoutPanel1.Controls.Add(this.label_beam_lenght);
            this.flowLayoutPanel1.Controls.Add(this.label_beam_nbranchors);
            this.flowLayoutPanel1.Controls.Add(this.label_load);
            this.flowLayoutPanel1.Controls.Add(this.label_beam_total_weight);
            this.flowLayoutPanel1.Controls.Add(this.label_linear_load);
            this.flowLayoutPanel1.Controls.Add(this.label_beam_linear_load);
            this.flowLayoutPanel1.Controls.Add(this.checkBox_highlitechilds);
            this.flowLayoutPanel1.Controls.Add(this.button_beam_viewweightdetails);
            this.flowLayoutPanel1.Controls.Add(this.button_debug);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(416, 149);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // label_beam_id
            // 
            this.label_beam_id.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label_beam_id, true);
            this.label_beam_id.Location = new System.Drawing.Point(3, 0);
            this.label_beam_id.Name = "label_beam_id";
            this.label_beam_id.Size = new System.Drawing.Size(75, 13);
            this.label_beam_id.TabIndex = 0;
            this.label_beam_id.Text = "label_beam_id";
            // 
            // label_beam_type
            // 
            this.label_beam_type.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label_beam_type, true);
            this.label_beam_type.Location = new System.Drawing.Point(3, 13);
            this.label_beam_type.Name = "label_beam_type";
            this.label_beam_type.Size = new System.Drawing.Size(87, 13);
            this.label_beam_type.TabIndex = 1;
            this.label_beam_type.Text = "label_beam_type";
            // 
            // label_beam_lenght
            // 
            this.label_beam_lenght.AutoSize = true;
            this.label_beam_lenght.Location = new System.Drawing.Point(3, 26);
            this.label_beam_lenght.Name = "label_beam_lenght";
            this.label_beam_lenght.Size = new System.Drawing.Size(96, 13);
            this.label_beam_lenght.TabIndex = 2;
            this.label_beam_lenght.Text = "label_beam_lenght";
            // 
            // label_beam_nbranchors
            // 
            this.label_beam_nbranchors.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label_beam_nbranchors, true);
            this.label_beam_nbranchors.Location = new System.Drawing.Point(105, 26);
            this.label_beam_nbranchors.Name = "label_beam_nbranchors";
            this.label_beam_nbranchors.Size = new System.Drawing.Size(120, 13);
            this.label_beam_nbranchors.TabIndex = 3;
            this.label_beam_nbranchors.Text = "label_beam_nbranchors";
            // 
            // label_load
            // 
            this.label_load.AutoSize = true;
            this.label_load.Location = new System.Drawing.Point(3, 39);
            this.label_load.Name = "label_load";
            this.label_load.Size = new System.Drawing.Size(47, 13);
            this.label_load.TabIndex = 6;
            this.label_load.Text = "Charge :";
            // 
            // label_beam_total_weight
            // 
            this.label_beam_total_weight.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label_beam_total_weight, true);
            this.label_beam_total_weight.Location = new System.Drawing.Point(56, 39);
            this.label_beam_total_weight.Name = "label_beam_total_weight";
            this.label_beam_total_weight.Size = new System.Drawing.Size(124, 13);
            this.label_beam_total_weight.TabIndex = 4;
            this.label_beam_total_weight.Text = "label_beam_total_weight";
            // 
            // label_linear_load
            // 
            this.label_linear_load.AutoSize = true;
            this.label_linear_load.Location = new System.Drawing.Point(3, 52);
            this.label_linear_load.Name = "label_linear_load";
            this.label_linear_load.Size = new System.Drawing.Size(87, 13);
            this.label_linear_load.TabIndex = 7;
            this.label_linear_load.Text = "Charge Linéaire :";
            // 
            // label_beam_linear_load
            // 
            this.label_beam_linear_load.AutoSize = true;
            this.label_beam_linear_load.Location = new System.Drawing.Point(96, 52);
            this.label_beam_linear_load.Name = "label_beam_linear_load";
            this.label_beam_linear_load.Size = new System.Drawing.Size(118, 13);
            this.label_beam_linear_load.TabIndex = 8;
            this.label_beam_linear_load.Text = "label_beam_linear_load";
            // 
            // checkBox_highlitechilds
            // 
            this.checkBox_highlitechilds.AutoSize = true;
            this.checkBox_highlitechilds.Location = new System.Drawing.Point(2, 67);
            this.checkBox_highlitechilds.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox_highlitechilds.Name = "checkBox_highlitechilds";
            this.checkBox_highlitechilds.Size = new System.Drawing.Size(322, 17);
            this.checkBox_highlitechilds.TabIndex = 5;
            this.checkBox_highlitechilds.Text = "Mettre en surbrillance les éléments soutenus par cette ossature";
            this.checkBox_highlitechilds.UseVisualStyleBackColor = true;
            this.checkBox_highlitechilds.CheckedChanged += new System.EventHandler(this.checkBox_highlitechilds_CheckedChanged);
            // 
            // button_debug
            // 
            this.button_debug.Location = new System.Drawing.Point(329, 68);
            this.button_debug.Name = "button_debug";
            this.button_debug.Size = new System.Drawing.Size(75, 23);
            this.button_debug.TabIndex = 9;
            this.button_debug.Text = "Developper...";
            this.button_debug.UseVisualStyleBackColor = true;
            this.button_debug.Click += new System.EventHandler(this.button_debug_Click);
            // 
            // button_beam_viewweightdetails
            // 
            this.button_beam_viewweightdetails.Location = new System.Drawing.Point(3, 89);
            this.button_beam_viewweightdetails.Name = "button_beam_viewweightdetails";
            this.button_beam_viewweightdetails.Size = new System.Drawing.Size(240, 23);
            this.button_beam_viewweightdetails.TabIndex = 10;
            this.button_beam_viewweightdetails.Text = "Voir le détail des éléments supportés...";
            this.button_beam_viewweightdetails.UseVisualStyleBackColor = true;
            this.button_beam_viewweightdetails.Click += new System.EventHandler(this.button_beam_viewweightdetails_Click);
            // 
            // BeamFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "BeamFrame";
            this.Size = new System.Drawing.Size(422, 155);
            this.Load += new System.EventHandler(this.BeamFrame_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label_beam_id;
        private System.Windows.Forms.Label label_beam_type;
        private System.Windows.Forms.Label label_beam_lenght;
        private System.Windows.Forms.Label label_beam_nbranchors;
        private System.Windows.Forms.Label label_beam_total_weight;
        private System.Windows.Forms.CheckBox checkBox_highlitechilds;
        private System.Windows.Forms.Label label_load;
        private System.Windows.Forms.Label label_linear_load;
        private System.Windows.Forms.Label label_beam_linear_load;
        private System.Windows.Forms.Button button_debug;
        private System.Windows.Forms.Button button_beam_viewweightdetails;
    }
}

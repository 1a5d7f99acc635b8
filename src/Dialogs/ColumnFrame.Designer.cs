namespace MivoDor.Dialogs
{
    partial class ColumnFrame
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
            this.label_column_id = new System.Windows.Forms.Label();
            this.label_column_type = new System.Windows.Forms.Label();
            this.label_column_lenght = new System.Windows.Forms.Label();
            this.label_load = new System.Windows.Forms.Label();
            this.label_column_total_weight = new System.Windows.Forms.Label();
            this.label_linear_load = new System.Windows.Forms.Label();
            this.label_column_linear_load = new System.Windows.Forms.Label();
            this.checkBox_highlitechilds = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.label_column_id);
            this.flowLayoutPanel1.Controls.Add(this.label_column_type);
            this.flowLayoutPanel1.Controls.Add(this.label_column_lenght);
            this.flowLayoutPanel1.Controls.Add(this.label_load);
            this.flowLayoutPanel1.Controls.Add(this.label_column_total_weight);
            this.flowLayoutPanel1.Controls.Add(this.label_linear_load);
            this.flowLayoutPanel1.Controls.Add(this.label_column_linear_load);
            this.flowLayoutPanel1.Controls.Add(this.checkBox_highlitechilds);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(335, 115);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // label_column_id
            // 
            this.label_column_id.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label_column_id, true);
            this.label_column_id.Location = new System.Drawing.Point(3, 0);
            this.label_column_id.Name = "label_column_id";
            this.label_column_id.Size = new System.Drawing.Size(83, 13);
            this.label_column_id.TabIndex = 0;
            this.label_column_id.Text = "label_column_id";
            // 
            // label_column_type
            // 
            this.label_column_type.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label_column_type, true);
            this.label_column_type.Location = new System.Drawing.Point(3, 13);
            this.label_column_type.Name = "label_column_type";
            this.label_column_type.Size = new System.Drawing.Size(95, 13);
            this.label_column_type.TabIndex = 1;
            this.label_column_type.Text = "label_column_type";
            // 
            // label_column_lenght
            // 
            this.label_column_lenght.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label_column_lenght, true);
            this.label_column_lenght.Location = new System.Drawing.Point(3, 26);
            this.label_column_lenght.Name = "label_column_lenght";
            this.label_column_lenght.Size = new System.Drawing.Size(104, 13);
            this.label_column_lenght.TabIndex = 2;
            this.label_column_lenght.Text = "label_column_lenght";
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
            // label_column_total_weight
            // 
            this.label_column_total_weight.AutoSize = true;
            this.flowLayoutPanel1.SetFlowBreak(this.label_column_total_weight, true);
            this.label_column_total_weight.Location = new System.Drawing.Point(56, 39);
            this.label_column_total_weight.Name = "label_column_total_weight";
            this.label_column_total_weight.Size = new System.Drawing.Size(132, 13);
            this.label_column_total_weight.TabIndex = 4;
            this.label_column_total_weight.Text = "label_column_total_weight";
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
            // label_column_linear_load
            // 
            this.label_column_linear_load.AutoSize = true;
            this.label_column_linear_load.Location = new System.Drawing.Point(96, 52);
            this.label_column_linear_load.Name = "label_column_linear_load";
            this.label_column_linear_load.Size = new System.Drawing.Size(126, 13);
            this.label_column_linear_load.TabIndex = 8;
            this.label_column_linear_load.Text = "label_column_linear_load";
            // 
            // checkBox_highlitechilds
            // 
            this.checkBox_highlitechilds.AutoSize = true;
            this.checkBox_highlitechilds.Location = new System.Drawing.Point(2, 67);
            this.checkBox_highlitechilds.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox_highlitechilds.Name = "checkBox_highlitechilds";
            this.checkBox_highlitechilds.Size = new System.Drawing.Size(303, 17);
            this.checkBox_highlitechilds.TabIndex = 5;
            this.checkBox_highlitechilds.Text = "Mettre en surbrillance les éléments soutenus par ce poteau";
            this.checkBox_highlitechilds.UseVisualStyleBackColor = true;
            this.checkBox_highlitechilds.CheckedChanged += new System.EventHandler(this.checkBox_highlitechilds_CheckedChanged);
            // 
            // ColumnFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "ColumnFrame";
            this.Size = new System.Drawing.Size(345, 125);
            this.Load += new System.EventHandler(this.ColumnFrame_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label_column_id;
        private System.Windows.Forms.Label label_column_type;
        private System.Windows.Forms.Label label_column_lenght;
        private System.Windows.Forms.Label label_load;
        private System.Windows.Forms.Label label_column_total_weight;
        private System.Windows.Forms.Label label_linear_load;
        private System.Windows.Forms.Label label_column_linear_load;
        private System.Windows.Forms.CheckBox checkBox_highlitechilds;
    }
}

namespace MivoDor.Dialogs
{
    partial class FloorFrame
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
            this.label_floor_id = new System.Windows.Forms.Label();
            this.label_floor_permanent_load = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.listView_arealoads = new System.Windows.Forms.ListView();
            this.label_floor_exploitationload = new System.Windows.Forms.Label();
            this.label_floor_selfload = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_floor_id
            // 
            this.label_floor_id.AutoSize = true;
            this.label_floor_id.Location = new System.Drawing.Point(3, 0);
            this.label_floor_id.Name = "label_floor_id";
            this.label_floor_id.Size = new System.Drawing.Size(69, 13);
            this.label_floor_id.TabIndex = 2;
            this.label_floor_id.Text = "label_floor_id";
            // 
            // label_floor_permanent_load
            // 
            this.label_floor_permanent_load.AutoSize = true;
            this.label_floor_permanent_load.Location = new System.Drawing.Point(3, 16);
            this.label_floor_permanent_load.Name = "label_floor_permanent_load";
            this.label_floor_permanent_load.Size = new System.Drawing.Size(137, 13);
            this.label_floor_permanent_load.TabIndex = 5;
            this.label_floor_permanent_load.Text = "label_floor_permanent_load";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(262, 0);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Charges surfaciques additionnelles :";
            // 
            // listView_arealoads
            // 
            this.listView_arealoads.Location = new System.Drawing.Point(264, 16);
            this.listView_arealoads.Margin = new System.Windows.Forms.Padding(2);
            this.listView_arealoads.Name = "listView_arealoads";
            this.listView_arealoads.Size = new System.Drawing.Size(218, 80);
            this.listView_arealoads.TabIndex = 7;
            this.listView_arealoads.UseCompatibleStateImageBehavior = false;
            this.listView_arealoads.View = System.Windows.Forms.View.List;
            this.listView_arealoads.SelectedIndexChanged += new System.EventHandler(this.listView_arealoads_SelectedIndexChanged);
            // 
            // label_floor_exploitationload
            // 
            this.label_floor_exploitationload.AutoSize = true;
            this.label_floor_exploitationload.Location = new System.Drawing.Point(3, 33);
            this.label_floor_exploitationload.Name = "label_floor_exploitationload";
            this.label_floor_exploitationload.Size = new System.Drawing.Size(134, 13);
            this.label_floor_exploitationload.TabIndex = 8;
            this.label_floor_exploitationload.Text = "label_floor_exploitationload";
            // 
            // label_floor_selfload
            // 
            this.label_floor_selfload.AutoSize = true;
            this.label_floor_selfload.Location = new System.Drawing.Point(3, 50);
            this.label_floor_selfload.Name = "label_floor_selfload";
            this.label_floor_selfload.Size = new System.Drawing.Size(97, 13);
            this.label_floor_selfload.TabIndex = 9;
            this.label_floor_selfload.Text = "label_floor_selfload";
            // 
            // FloorFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label_floor_selfload);
            this.Controls.Add(this.label_floor_exploitationload);
            this.Controls.Add(this.listView_arealoads);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label_floor_permanent_load);
            this.Controls.Add(this.label_floor_id);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FloorFrame";
            this.Size = new System.Drawing.Size(484, 102);
            this.Load += new System.EventHandler(this.FloorFrame_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label_floor_id;
        private System.Windows.Forms.Label label_floor_permanent_load;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listView_arealoads;
        private System.Windows.Forms.Label label_floor_exploitationload;
        private System.Windows.Forms.Label label_floor_selfload;
    }
}

using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MivoDor.Dialogs
{
    /// <summary>
    /// Small progress window: a status text and a progress bar, placed at the given screen
    /// position. The caller subscribes to ContentRendered, calls ShowDialog, and does its work in
    /// that handler, reporting each step through UpdateStatus; JobCompleted (or Close) ends it.
    /// </summary>
    public class ProgressStatusUI : Form
    {
        #region Membres
        /// <summary>
        /// True while UpdateStatus lets the window process its messages. A click on the close box
        /// at that moment would pull the window from under the running work, so it is refused.
        /// </summary>
        private bool mProcessingEvents = false;
        #endregion

        #region Evénements
        /// <summary>
        /// Raised once, when the window is first shown and drawn (Shown comes only once).
        /// </summary>
        public event EventHandler ContentRendered;
        #endregion

        #region Constructeurs
        /// <summary>
        /// The window's top left corner is put at (left, top), in screen coordinates.
        /// </summary>
        public ProgressStatusUI(int left, int top)
        {
            InitializeComponent();

            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(left, top);
        }
        #endregion

        #region Méthodes publiques
        /// <summary>
        /// Shows the step's text and the progress (0 to 100) at once, even though the
        /// caller keeps the user interface thread busy.
        /// </summary>
        public void UpdateStatus(string text, int percent)
        {
            if (this.IsDisposed)
            {
                return;
            }

            label_status.Text = text;
            progressBar_status.Value = percent;
            this.Refresh();

            mProcessingEvents = true;
            try
            {
                Application.DoEvents();
            }
            finally
            {
                mProcessingEvents = false;
            }
        }

        /// <summary>
        /// Ends the job: the bar is filled and the window closes, which returns ShowDialog.
        /// </summary>
        public void JobCompleted()
        {
            if (this.IsDisposed)
            {
                return;
            }

            progressBar_status.Value = progressBar_status.Maximum;
            this.Close();
        }
        #endregion

        #region Evénements de la fenêtre
        private void ProgressStatusUI_Shown(object sender, EventArgs e)
        {
            // The window is drawn before the work starts, since the handlers keep the thread busy.
            this.Refresh();

            EventHandler handler = ContentRendered;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void ProgressStatusUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (mProcessingEvents)
            {
                e.Cancel = true;
            }
        }
        #endregion

        #region Code généré par le Concepteur Windows Form
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label label_status;
        private System.Windows.Forms.ProgressBar progressBar_status;

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.label_status = new System.Windows.Forms.Label();
            this.progressBar_status = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label_status
            // 
            this.label_status.AutoEllipsis = true;
            this.label_status.Location = new System.Drawing.Point(12, 9);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(276, 18);
            this.label_status.TabIndex = 0;
            this.label_status.Text = "Traitement en cours...";
            // 
            // progressBar_status
            // 
            this.progressBar_status.Location = new System.Drawing.Point(12, 30);
            this.progressBar_status.Maximum = 100;
            this.progressBar_status.Minimum = 0;
            this.progressBar_status.Name = "progressBar_status";
            this.progressBar_status.Size = new System.Drawing.Size(276, 20);
            this.progressBar_status.TabIndex = 1;
            // 
            // ProgressStatusUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 62);
            this.Controls.Add(this.progressBar_status);
            this.Controls.Add(this.label_status);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressStatusUI";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "MivoDor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgressStatusUI_FormClosing);
            this.Shown += new System.EventHandler(this.ProgressStatusUI_Shown);
            this.ResumeLayout(false);

        }
        #endregion
    }
}

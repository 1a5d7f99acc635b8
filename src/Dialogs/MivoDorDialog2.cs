/*
 * Shows a structural project's elements in a 3D renderer panel and lets the user colour beams and
 * columns by load, show floors and walls with adjustable transparency, and review and apply the
 * affectations fetched for the project. The Load handler creates the renderer on the panel and
 * computes the weight ranges. It then adds every mesh and requests the affectations. It does all
 * of this with mDuringInit set, so handlers raised by its own control changes return early. Later,
 * user events recolour meshes, change visibility or the selection, and call RefreshRdr to repaint.
 * The nested MivoDorDialogImpl hands the dialog's project, renderer and document to the frames
 * shown in the selection panel, and routes their refresh requests back.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MivoDorRenderer;
using MivoDor.Datas;

namespace MivoDor.Dialogs
{
    public class MivoDorDialog2 : Form
    {
        /// <summary>
        /// Adapter built anew for each frame placed in the selection panel. It gives the frame the
        /// dialog's project info, renderer and Revit document, and forwards list and render refresh
        /// requests back to the dialog.
        /// </summary>
        class MivoDorDialogImpl : MivoDorDialogBase
        {
            MivoDorDialog2 mDialog;

            /// <summary>
            /// References are copied once, so the renderer is seen only if Load has already created
            /// it; the frames are only built from click and selection handlers that run after Load.
            /// </summary>
            public MivoDorDialogImpl(MivoDorDialog2 inDlg)
            {
                mDialog = inDlg;
                mSPI = inDlg.mSPI;
                mRenderer = inDlg.mRenderer;
                mRevitDoc = inDlg.mRevitDoc;
            }

            /// <summary>
            /// Calls with -1, the same value as the parameter's default.
            /// </summary>
            public override void UpdateAffectationList()
            {
                mDialog.UpdateAffectationList(-1);
            }

            public override void RefreshRdr()
            {
                mDialog.RefreshRdr();
            }
        }

        static MivoDorDialog2()
        {
            // Registered in the static constructor so it is in place before the first instance
            // runs code that needs MivoDorRenderer types. It loads MivoDorRenderer.dll from the
            // folder of this assembly, which the host's normal probing does not search. Returning
            // null leaves every other assembly to the default resolution.
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                if (e.Name.StartsWith("MivoDorRenderer", StringComparison.OrdinalIgnoreCase))
                {
                    return System.Reflection.Assembly.LoadFile(
                        System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                            "MivoDorRenderer.dll")
                    );
                }
                return null;
            };
        }

        /// <summary>
        /// The renderer is not created here but in Load, where the panel has a native handle and
        /// its laid-out size.
        /// </summary>
        public MivoDorDialog2(StructuralProjectInfo spi)
        {
            mSPI = spi;
            mRevitDoc = spi.RevitDocument;

            InitializeComponent();
        }

        /// <summary>
        /// True only while Load runs, so CheckedChanged, Scroll and selection handlers raised by
        /// Load's own settings leave the renderer untouched.
        /// </summary>
        private bool mDuringInit = false;
        /// <summary>
        /// Null until Load creates it; OnPaint and the floor and wall handlers test for null
        /// because painting or events can come first.
        /// </summary>
        public MivoDorRenderer.Renderer mRenderer;
        public Autodesk.Revit.DB.Document mRevitDoc;
        public StructuralProjectInfo mSPI;
        /// <summary>
        /// Stays null until RequestPrescriptor fills it; the apply button and UpdateAffectationList
        /// check for that.
        /// </summary>
        BeamAffectations mAffectations = null;
        /// <summary>
        /// Extremes over the model, set once in Load and used to normalise the load colours and
        /// fill the legend labels.
        /// </summary>
        double mMinWeight, mMaxWeight;
        double mMinLinearWeight, mMaxLinearWeight;

        private void MivoDorDialog2_Load(object sender, EventArgs e)
        {
            mDuringInit = true;

            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            this.Text += " (" + version.FileVersion + ")";

            // The renderer draws into the panel's native window, with the panel's width and height
            // as they are at this point.
            mRenderer = new MivoDorRenderer.Renderer(this.panel_renderer.Handle, this.panel_renderer.Width, this.panel_renderer.Height);
            mRenderer.ObjectClicked += MRenderer_ObjectClicked;

            // Starting each minimum at MaxValue and each maximum at MinValue lets the first value
            // replace both. With no columns, mMinWeight stays above mMaxWeight, and the colour
            // code then falls back to param 0.
            mMinWeight = double.MaxValue;
            mMinLinearWeight = double.MaxValue;
            mMaxWeight = double.MinValue;
            mMaxLinearWeight = double.MinValue;

            // Columns contribute their total weight and beams their linear weight; other element
            // kinds are not counted in either range.
            foreach(var sei in mSPI.mAllStructuralElements)
            {
                if(sei is StructuralColumnInfo)
                {
                    double weight = sei.GetTotalWeight(false, true);
                    if (weight < mMinWeight)
                        mMinWeight = weight;
                    if (weight > mMaxWeight)
                        mMaxWeight = weight;
                }
                else if(sei is StructuralBeamInfo)
                {
                    double linearWeight = sei.GetLinearWeight(false, true);
                    if (linearWeight < mMinLinearWeight)
                        mMinLinearWeight = linearWeight;
                    if (linearWeight > mMaxLinearWeight)
                        mMaxLinearWeight = linearWeight;
                }
            }

            // The extremes are formatted by UITools using the Revit document, so the legend
            // follows the document's units.
            label_charge_min_beam.Text =  UITools.UserLinearWeightValue(mSPI.RevitDocument, mMinLinearWeight);
            label_charge_max_beam.Text = UITools.UserLinearWeightValue(mSPI.RevitDocument, mMaxLinearWeight);
            label_charge_min_columns.Text = UITools.UserWeightValue(mSPI.RevitDocument, mMinWeight);
            label_charge_max_columns.Text = UITools.UserWeightValue(mSPI.RevitDocument, mMaxWeight);

            // All meshes, elements first and then each floor's loads, are added before the first
            // Render.
            foreach (StructuralElementInfo sei in mSPI.mAllStructuralElements)
            {
                sei.AddMeshToRenderer(mRenderer);
            }
            foreach (StructuralFloorInfo sfi in mSPI.mFloors)
            {
                foreach (var sli in sfi.AllLoads)
                {
                    sli.AddMeshToRenderer(mRenderer);
                }
            }

            mRenderer.Render();

            // The beam legend starts greyed out, matching the beam load checkbox, which starts
            // unchecked.
            label_charge_max_beam.Enabled = false;
            label_charge_min_beam.Enabled = false;
            pictureBox_charges_beam.Enabled = false;

            // These assignments only set the controls. Any event they raise returns at the
            // mDuringInit test, so the floor and wall meshes keep the state in which they were
            // added.
            trackBar_floortransparency.Minimum = 0;
            trackBar_floortransparency.Maximum = 100;
            checkBox_displayfloors.Checked = false;
            trackBar_floortransparency.Value = 70;

            trackBar_walltransparency.Minimum = 0;
            trackBar_walltransparency.Maximum = 100;
            checkBox_displaywalls.Checked = false;
            trackBar_walltransparency.Value = 70;

            button_applyaffectations.Enabled = false;

            // One headerless column as wide as the list, so each affectation shows as a single
            // full-width row.
            listView_affectations.Scrollable = true;
            listView_affectations.View = View.Details;
            listView_affectations.HeaderStyle = ColumnHeaderStyle.None;
            ColumnHeader ch = new ColumnHeader();
            ch.Text = "MyHeader";
            ch.Name = "MyColumn1";
            ch.Width = listView_affectations.Width;
            listView_affectations.Columns.Add(ch);
            // Wired here rather than in InitializeComponent, and while mDuringInit is still true.
            listView_affectations.ItemSelectionChanged += listView_affectations_ItemSelectionChanged;

            // Called before mDuringInit is cleared, so filling the list cannot trigger the
            // selection handler's work.
            RequestPrescriptor();

            mDuringInit = false;
        }

        /// <summary>
        /// Replaces the selection panel's content with a frame matching the element's type. Any
        /// other type leaves the panel empty.
        /// </summary>
        void UpdateUIOfSelection(StructuralElementInfo sei)
        {
            if (this.flowLayoutPanel_selection.Controls.Count > 0)
            {
                this.flowLayoutPanel_selection.Controls.Clear();
            }

            if (sei is StructuralBeamInfo)
            {
                this.flowLayoutPanel_selection.Controls.Add(new BeamFrame(new MivoDorDialogImpl(this), sei as StructuralBeamInfo));
            }
            else if (sei is StructuralFloorInfo)
            {
                this.flowLayoutPanel_selection.Controls.Add(new FloorFrame(new MivoDorDialogImpl(this), sei as StructuralFloorInfo));
            }
            else if (sei is StructuralColumnInfo)
            {
                this.flowLayoutPanel_selection.Controls.Add(new ColumnFrame(new MivoDorDialogImpl(this), sei as StructuralColumnInfo));
            }
        }

        /// <summary>
        /// Clears the selection panel, then shows the affectation in a frame that also receives the
        /// project info.
        /// </summary>
        void UpdateUIOfAffectation(BeamAffectations.Affectation affect)
        {
            if (this.flowLayoutPanel_selection.Controls.Count > 0)
            {
                this.flowLayoutPanel_selection.Controls.Clear();
            }

            this.flowLayoutPanel_selection.Controls.Add(new AffectationFrame(new MivoDorDialogImpl(this), affect, this.mSPI));
        }

        /// <summary>
        /// Rebuilds the list from scratch with one row per affectation, in list order. Row index
        /// therefore equals index into mAffectations.Affectations, which the selection handler
        /// relies on.
        /// </summary>
        public void UpdateAffectationList(int selectedIndex = -1)
        {
            this.listView_affectations.Items.Clear();
            if(mAffectations == null)
                return;
            foreach (BeamAffectations.Affectation affect in mAffectations.Affectations)
            {
                // With 3 ids of beams and a first solution of family "X", calibre "200" and grade
                // 355, the text is "Solution (3 poutres) : X 200 S355". With no solutions it ends
                // after the colon.
                string txt = "Solution ";
                txt += "(" + affect.Ids.Count.ToString();
                if (IsBeamAffectation(affect))
                    txt += " poutres) : ";
                else
                    txt += " poteaux) : ";
                if (affect.Solutions.Count > 0)
                {
                    txt += affect.Solutions[0].Family + " " + affect.Solutions[0].Calibre + " S" + affect.Solutions[0].SteelGrade;
                }

                ListViewItem lvi = this.listView_affectations.Items.Add(txt);

                // Scans the affectation's ids and stops at the first beam or column that is not
                // initialised. Ids matching neither list do not change the result.
                bool allInitialized = true;
                foreach (int id in affect.Ids)
                {
                    // Linear search of the beams for each id, so the cost grows with ids times
                    // elements.
                    StructuralBeamInfo searchedElemBeam = mSPI.mBeams.Find((StructuralBeamInfo x) => 
                    { 
                        return x.RevitBeam.Id.IntegerValue == id; 
                    }
                    );
                    if (searchedElemBeam != null && !searchedElemBeam.IsInitialised)
                    {
                        allInitialized = false;
                        break;
                    }
                    StructuralColumnInfo searchedElemCol = mSPI.mColumns.Find((StructuralColumnInfo x) =>
                    {
                        return x.RevitColumn.Id.IntegerValue == id;
                    }
                    );
                    if (searchedElemCol != null && !searchedElemCol.IsInitialised)
                    {
                        allInitialized = false;
                        break;
                    }
                }

                // Green when every matched element is initialised and there is no error. Red
                // whenever there is an error. Otherwise the row keeps the default background.
                if (allInitialized && String.IsNullOrEmpty(affect.Error))
                {
                    lvi.BackColor = Color.FromArgb(163, 253, 153);
                }
                else if (!String.IsNullOrEmpty(affect.Error))
                {
                    lvi.BackColor = Color.FromArgb(254, 157, 152);
                }
            }
        }

        /// <summary>
        /// Decides from the first id alone: true if it belongs to a beam. Empty ids, or a first id
        /// that is not a beam, give false, which the list labels "poteaux".
        /// </summary>
        public Boolean IsBeamAffectation(BeamAffectations.Affectation affect)
        {
            if(affect.Ids.Count > 0)
            { 
                StructuralBeamInfo searchedElemBeam = mSPI.mBeams.Find((StructuralBeamInfo x) =>
                {
                    return x.RevitBeam.Id.IntegerValue == affect.Ids[0];
                }
                );
                if (searchedElemBeam != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each paint renders the scene and swaps the OpenGL buffers before the base painting runs.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (mRenderer != null)
            {
                mRenderer.Render();
                mRenderer.SwapOpenGLBuffers();
            }

            base.OnPaint(e);
        }

        protected override void OnResizeEnd(EventArgs e)
        {
            base.OnResizeEnd(e);
        }

        /// <summary>
        /// Invalidate followed by Update paints at once, running OnPaint before returning rather
        /// than at the next message loop pass.
        /// </summary>
        public void RefreshRdr()
        {
            this.Invalidate();
            this.Update();
        }

        /// <summary>
        /// Receives the Revit element id of the picked mesh; ids matching no project element are
        /// ignored.
        /// </summary>
        private void MRenderer_ObjectClicked(int inObjectId)
        {
            StructuralElementInfo sei = mSPI.mAllStructuralElements.Find((StructuralElementInfo x) =>
            { return x.RevitElement.Id.IntegerValue == inObjectId; });
            if (sei != null)
            {
                mRenderer.Select(sei.RevitElement.Id.IntegerValue, true, 1.0, 1.0, 1.0, 3.0, true);
                UpdateUIOfSelection(sei);
                this.RefreshRdr();
            }
        }

        /// <summary>
        /// With the checkbox off, every beam gets grey 0.6. With it on, beams get a green-to-red
        /// colour. The view is repainted once after all beams are set.
        /// </summary>
        void UpdateBeamsColor()
        {
            foreach (StructuralBeamInfo sbi in mSPI.mBeams)
            {
                double RShade = 0.6;
                double GShade = 0.6;
                double BShade = 0.6;
                if (checkBox_displaycharges_beam.Checked)
                {
                    double linearWeight = sbi.GetLinearWeight(false, true);
                    // Maps the beam's linear weight to 0..1 across the model range, then from
                    // green to red. With min 10, max 30 and weight 20, param is 0.5 and R = G =
                    // 1.75. At min the colour is (0, 3.5, 0), at max (3.5, 0, 0), as when all beams
                    // weigh the same. Unchecked beams get uniform grey 0.6.
                    double param = mMaxLinearWeight > mMinLinearWeight ? ((linearWeight - mMinLinearWeight) / (mMaxLinearWeight - mMinLinearWeight)) : 0.0;
                    RShade = 3.5 * param;
                    GShade = 3.5 * (1.0 - param);
                    BShade = 0.0;
                }
                mRenderer.SetMeshColor(sbi.RevitBeam.Id.IntegerValue, RShade, GShade, BShade);
            }
            this.RefreshRdr();
        }

        /// <summary>
        /// Same scheme on total weight. With min 100, max 500 and weight 400, param is 0.75, so R =
        /// 2.625 and G = 0.875.
        /// </summary>
        void UpdateColumnsColor()
        {
            foreach (StructuralColumnInfo sci in mSPI.mColumns)
            {
                double RShade = 0.6;
                double GShade = 0.6;
                double BShade = 0.6;
                if (checkBox_display_charges_columns.Checked)
                {
                    double weight = sci.GetTotalWeight(false, true);
                    double param = mMaxWeight > mMinWeight ? ((weight - mMinWeight) / (mMaxWeight - mMinWeight)) : 0.0;
                    RShade = 3.5 * param;
                    GShade = 3.5 * (1.0 - param);
                    BShade = 0.0;
                }
                mRenderer.SetMeshColor(sci.RevitColumn.Id.IntegerValue, RShade, GShade, BShade);
            }
            this.RefreshRdr();
        }

        /// <summary>
        /// Ignored during Load. Otherwise it enables the beam legend, swaps its image between the
        /// enabled and disabled pictures, and recolours the beams.
        /// </summary>
        private void checkBox_displaycharges_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit)
                return;

            label_charge_max_beam.Enabled = checkBox_displaycharges_beam.Checked;
            label_charge_min_beam.Enabled = checkBox_displaycharges_beam.Checked;

            if (checkBox_displaycharges_beam.Checked)
                pictureBox_charges_beam.Image = Properties.Resources.charges;
            else
                pictureBox_charges_beam.Image = Properties.Resources.charges_disable;

            UpdateBeamsColor();
        }

        /// <summary>
        /// Same as the beam handler, for the column legend and column colours.
        /// </summary>
        private void checkBox_display_charges_columns_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit)
                return;

            label_charge_max_columns.Enabled = checkBox_display_charges_columns.Checked;
            label_charge_min_columns.Enabled = checkBox_display_charges_columns.Checked;
            if (checkBox_display_charges_columns.Checked)
                pictureBox_charges_columns.Image = Properties.Resources.charges;
            else
                pictureBox_charges_columns.Image = Properties.Resources.charges_disable;

            UpdateColumnsColor();
        }

        /// <summary>
        /// Checking the box both shows the floors and excludes them from picking; unchecking
        /// reverses both. An exception from one floor is swallowed so the remaining floors are
        /// still updated.
        /// </summary>
        private void checkBox_displayfloors_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit)
                return;

            if (mRenderer == null)
                return;

            label_floortransparency.Enabled = checkBox_displayfloors.Checked;
            trackBar_floortransparency.Enabled = checkBox_displayfloors.Checked;

            foreach (StructuralFloorInfo sfi in mSPI.mFloors)
            {
                try
                {
                    mRenderer.Display(sfi.RevitElement.Id.IntegerValue, checkBox_displayfloors.Checked);
                    mRenderer.SetMeshExcludeFromPicking(sfi.RevitElement.Id.IntegerValue, checkBox_displayfloors.Checked);
                }
                catch
                {
                }
            }
            this.RefreshRdr();
        }

        /// <summary>
        /// The slider runs 0 to 100 and gives transparency 1 − value/100, so 70 gives 0.3. Above 50
        /// the floors are excluded from picking; at 50 or below they can be clicked.
        /// </summary>
        private void trackBar_floortransparency_Scroll(object sender, EventArgs e)
        {
            if (mDuringInit)
                return;

            if (mRenderer == null)
                return;

            int val = trackBar_floortransparency.Value;
            double transparency = 1.0 - (val / 100.0);
            foreach (StructuralFloorInfo sfi in mSPI.mFloors)
            {
                mRenderer.SetMeshExcludeFromPicking(sfi.RevitElement.Id.IntegerValue, val > 50);
                mRenderer.SetMeshTransparency(sfi.RevitElement.Id.IntegerValue, transparency);
            }
            this.RefreshRdr();
        }

        /// <summary>
        /// Same as the floor checkbox, applied to the walls, with picking set before display.
        /// </summary>
        private void checkBox_displaywalls_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit)
                return;

            if (mRenderer == null)
                return;

            label_walltransparency.Enabled = checkBox_displaywalls.Checked;
            trackBar_walltransparency.Enabled = checkBox_displaywalls.Checked;

            foreach (StructuralWallInfo swi in mSPI.mWalls)
            {
                try
                {
                    mRenderer.SetMeshExcludeFromPicking(swi.RevitElement.Id.IntegerValue, checkBox_displaywalls.Checked);
                    mRenderer.Display(swi.RevitElement.Id.IntegerValue, checkBox_displaywalls.Checked);
                }
                catch
                {

                }
            }
            this.RefreshRdr();
        }

        /// <summary>
        /// Same mapping as the floor slider: 1 − value/100, with walls excluded from picking above
        /// 50.
        /// </summary>
        private void trackBar_walltransparency_Scroll(object sender, EventArgs e)
        {
            if (mDuringInit)
                return;

            if (mRenderer == null)
                return;

            int val = trackBar_walltransparency.Value;
            double transparency = 1.0 - (val / 100.0);
            foreach (StructuralWallInfo swi in mSPI.mWalls)
            {
                mRenderer.SetMeshExcludeFromPicking(swi.RevitElement.Id.IntegerValue, val > 50);
                mRenderer.SetMeshTransparency(swi.RevitElement.Id.IntegerValue, transparency);
            }
            this.RefreshRdr();
        }

        /// <summary>
        /// Shows a modal progress window offset by 150 and 30 pixels from the form's centre.
        /// ShowDialog blocks until it closes, so the list and view are refreshed only after the
        /// work in Progress_ContentRendered is done.
        /// </summary>
        private void button_applyaffectations_Click(object sender, EventArgs e)
        {
            if (mAffectations == null)
                return;

            // Open progress
            Point center = new Point(this.Left + (this.Right - this.Left) / 2, this.Top + (this.Bottom - this.Top) / 2);
            center.X -= 150;
            center.Y -= 30;
            ProgressStatusUI psui = new ProgressStatusUI(center.X, center.Y);
            psui.ContentRendered += Progress_ContentRendered;
            psui.ShowDialog();

            UpdateAffectationList();
            this.RefreshRdr();
        }

        /// <summary>
        /// Runs once the progress window has drawn its content. Missing families are loaded into
        /// the document first, then every affectation is applied, and JobCompleted is signalled
        /// last.
        /// </summary>
        private void Progress_ContentRendered(object sender, EventArgs e)
        {
            ProgressStatusUI ui = sender as ProgressStatusUI;
            FamilyManager.LoadAllMissingFamilies(mRevitDoc, mAffectations, ui);

            // Apply all affectations
            mAffectations.ApplyAffectations(this.mRevitDoc, this.mSPI, this.mRenderer, ui);
            ui.JobCompleted();
        }

        /// <summary>
        /// Fetches the affectations for the project, fills the list, and enables the apply button
        /// only when at least one affectation came back.
        /// </summary>
        private void RequestPrescriptor()
        {
            this.mAffectations = ServerCommunication.RequestAffectations(this.mSPI);
            UpdateAffectationList();

            if (this.mAffectations.Affectations.Count > 0)
            {
                this.button_applyaffectations.Enabled = true;
            }
        }

        private void listView_affectations_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // A deselected item leaves the affectation shown until another one is selected.
            if (mDuringInit || !e.IsSelected)
                return;

            int pos = e.ItemIndex;
            // Indexes the affectation list directly, relying on the rows matching its order.
            var affect = mAffectations.Affectations[pos];
            UpdateUIOfAffectation(affect);

            // Clears the previous highlight, then highlights each element of the chosen
            // affectation. The call is the same as for a clicked object, except for its last
            // argument.
            mRenderer.ClearSelection();
            foreach (int meshId in affect.Ids)
            {
                mRenderer.Select(meshId, true, 1.0, 1.0, 1.0, 3.0, false);
            }
            this.RefreshRdr();
        }

        /// <summary>
        /// Container for designer-created components, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MivoDorDialog2));
            this.panel_renderer = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage_loads = new System.Windows.Forms.TabPage();
            this.groupBox_controls = new System.Windows.Forms.GroupBox();
            this.label_charge_max_columns = new System.Windows.Forms.Label();
            this.label_charge_min_columns = new System.Windows.Forms.Label();
            this.pictureBox_charges_columns = new System.Windows.Forms.PictureBox();
            this.checkBox_display_charges_columns = new System.Windows.Forms.CheckBox();
            this.label_walltransparency = new System.Windows.Forms.Label();
            this.trackBar_walltransparency = new System.Windows.Forms.TrackBar();
            this.checkBox_displaywalls = new System.Windows.Forms.CheckBox();
            this.label_floortransparency = new System.Windows.Forms.Label();
            this.trackBar_floortransparency = new System.Windows.Forms.TrackBar();
            this.checkBox_displayfloors = new System.Windows.Forms.CheckBox();
            this.label_charge_max_beam = new System.Windows.Forms.Label();
            this.label_charge_min_beam = new System.Windows.Forms.Label();
            this.pictureBox_charges_beam = new System.Windows.Forms.PictureBox();
            this.checkBox_displaycharges_beam = new System.Windows.Forms.CheckBox();
            this.tabPage_affectations = new System.Windows.Forms.TabPage();
            this.button_applyaffectations = new System.Windows.Forms.Button();
            this.listView_affectations = new System.Windows.Forms.ListView();
            this.flowLayoutPanel_selection = new System.Windows.Forms.FlowLayoutPanel();
            this.label_warning = new System.Windows.Forms.Label();
            this.label_warningmsg = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage_loads.SuspendLayout();
            this.groupBox_controls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_charges_columns)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_walltransparency)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_floortransparency)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_charges_beam)).BeginInit();
            this.tabPage_affectations.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_renderer
            // 
            this.panel_renderer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_renderer.Location = new System.Drawing.Point(12, 270);
            this.panel_renderer.Name = "panel_renderer";
            this.panel_renderer.Size = new System.Drawing.Size(1120, 481);
            this.panel_renderer.TabIndex = 2;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage_loads);
            this.tabControl1.Controls.Add(this.tabPage_affectations);
            this.tabControl1.Location = new System.Drawing.Point(12, 27);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(470, 237);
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
            this.tabPage_loads.Size = new System.Drawing.Size(462, 211);
            this.tabPage_loads.TabIndex = 0;
            this.tabPage_loads.Text = "Charges";
            // 
            // groupBox_controls
            // 
            this.groupBox_controls.Controls.Add(this.label_charge_max_columns);
            this.groupBox_controls.Controls.Add(this.label_charge_min_columns);
            this.groupBox_controls.Controls.Add(this.pictureBox_charges_columns);
            this.groupBox_controls.Controls.Add(this.checkBox_display_charges_columns);
            this.groupBox_controls.Controls.Add(this.label_walltransparency);
            this.groupBox_controls.Controls.Add(this.trackBar_walltransparency);
            this.groupBox_controls.Controls.Add(this.checkBox_displaywalls);
            this.groupBox_controls.Controls.Add(this.label_floortransparency);
            this.groupBox_controls.Controls.Add(this.trackBar_floortransparency);
            this.groupBox_controls.Controls.Add(this.checkBox_displayfloors);
            this.groupBox_controls.Controls.Add(this.label_charge_max_beam);
            this.groupBox_controls.Controls.Add(this.label_charge_min_beam);
            this.groupBox_controls.Controls.Add(this.pictureBox_charges_beam);
            this.groupBox_controls.Controls.Add(this.checkBox_displaycharges_beam);
            this.groupBox_controls.Location = new System.Drawing.Point(6, 6);
            this.groupBox_controls.Name = "groupBox_controls";
            this.groupBox_controls.Size = new System.Drawing.Size(450, 199);
            this.groupBox_controls.TabIndex = 2;
            this.groupBox_controls.TabStop = false;
            this.groupBox_controls.Text = "Contrôles";
            // 
            // label_charge_max_columns
            // 
            this.label_charge_max_columns.AutoSize = true;
            this.label_charge_max_columns.Location = new System.Drawing.Point(375, 51);
            this.label_charge_max_columns.MinimumSize = new System.Drawing.Size(50, 0);
            this.label_charge_max_columns.Name = "label_charge_max_columns";
            this.label_charge_max_columns.Size = new System.Drawing.Size(50, 13);
            this.label_charge_max_columns.TabIndex = 13;
            this.label_charge_max_columns.Text = "label2";
            // 
            // label_charge_min_columns
            // 
            this.label_charge_min_columns.AutoSize = true;
            this.label_charge_min_columns.Location = new System.Drawing.Point(212, 51);
            this.label_charge_min_columns.MinimumSize = new System.Drawing.Size(60, 0);
            this.label_charge_min_columns.Name = "label_charge_min_columns";
            this.label_charge_min_columns.Size = new System.Drawing.Size(60, 13);
            this.label_charge_min_columns.TabIndex = 12;
            this.label_charge_min_columns.Text = "label1";
            // 
            // pictureBox_charges_columns
            // 
            this.pictureBox_charges_columns.Image = global::MivoDor.Properties.Resources.charges_disable;
            this.pictureBox_charges_columns.Location = new System.Drawing.Point(271, 51);
            this.pictureBox_charges_columns.MaximumSize = new System.Drawing.Size(100, 12);
            this.pictureBox_charges_columns.MinimumSize = new System.Drawing.Size(100, 12);
            this.pictureBox_charges_columns.Name = "pictureBox_charges_columns";
            this.pictureBox_charges_columns.Size = new System.Drawing.Size(100, 12);
            this.pictureBox_charges_columns.TabIndex = 11;
            this.pictureBox_charges_columns.TabStop = false;
            // 
            // checkBox_display_charges_columns
            // 
            this.checkBox_display_charges_columns.AutoSize = true;
            this.checkBox_display_charges_columns.Location = new System.Drawing.Point(6, 49);
            this.checkBox_display_charges_columns.Name = "checkBox_display_charges_columns";
            this.checkBox_display_charges_columns.Size = new System.Drawing.Size(193, 17);
            this.checkBox_display_charges_columns.TabIndex = 10;
            this.checkBox_display_charges_columns.Text = "Afficher les charges sur les poteaux";
            this.checkBox_display_charges_columns.UseVisualStyleBackColor = true;
            this.checkBox_display_charges_columns.CheckedChanged += new System.EventHandler(this.checkBox_display_charges_columns_CheckedChanged);
            // 
            // label_walltransparency
            // 
            this.label_walltransparency.AutoSize = true;
            this.label_walltransparency.Location = new System.Drawing.Point(156, 110);
            this.label_walltransparency.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label_walltransparency.Name = "label_walltransparency";
            this.label_walltransparency.Size = new System.Drawing.Size(79, 13);
            this.label_walltransparency.TabIndex = 9;
            this.label_walltransparency.Text = "Transparence :";
            // 
            // trackBar_walltransparency
            // 
            this.trackBar_walltransparency.Location = new System.Drawing.Point(239, 110);
            this.trackBar_walltransparency.Margin = new System.Windows.Forms.Padding(2);
            this.trackBar_walltransparency.Name = "trackBar_walltransparency";
            this.trackBar_walltransparency.Size = new System.Drawing.Size(132, 45);
            this.trackBar_walltransparency.TabIndex = 8;
            this.trackBar_walltransparency.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar_walltransparency.Scroll += new System.EventHandler(this.trackBar_walltransparency_Scroll);
            // 
            // checkBox_displaywalls
            // 
            this.checkBox_displaywalls.AutoSize = true;
            this.checkBox_displaywalls.Location = new System.Drawing.Point(6, 110);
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
            this.label_floortransparency.Location = new System.Drawing.Point(156, 80);
            this.label_floortransparency.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label_floortransparency.Name = "label_floortransparency";
            this.label_floortransparency.Size = new System.Drawing.Size(79, 13);
            this.label_floortransparency.TabIndex = 6;
            this.label_floortransparency.Text = "Transparence :";
            // 
            // trackBar_floortransparency
            // 
            this.trackBar_floortransparency.Location = new System.Drawing.Point(239, 79);
            this.trackBar_floortransparency.Margin = new System.Windows.Forms.Padding(2);
            this.trackBar_floortransparency.Name = "trackBar_floortransparency";
            this.trackBar_floortransparency.Size = new System.Drawing.Size(132, 45);
            this.trackBar_floortransparency.TabIndex = 5;
            this.trackBar_floortransparency.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar_floortransparency.Scroll += new System.EventHandler(this.trackBar_floortransparency_Scroll);
            // 
            // checkBox_displayfloors
            // 
            this.checkBox_displayfloors.AutoSize = true;
            this.checkBox_displayfloors.Location = new System.Drawing.Point(6, 80);
            this.checkBox_displayfloors.Margin = new System.Windows.Forms.Padding(2);
            this.checkBox_displayfloors.Name = "checkBox_displayfloors";
            this.checkBox_displayfloors.Size = new System.Drawing.Size(127, 17);
            this.checkBox_displayfloors.TabIndex = 4;
            this.checkBox_displayfloors.Text = "Afficher les planchers";
            this.checkBox_displayfloors.UseVisualStyleBackColor = true;
            this.checkBox_displayfloors.CheckedChanged += new System.EventHandler(this.checkBox_displayfloors_CheckedChanged);
            // 
            // label_charge_max_beam
            // 
            this.label_charge_max_beam.AutoSize = true;
            this.label_charge_max_beam.Location = new System.Drawing.Point(375, 20);
            this.label_charge_max_beam.MinimumSize = new System.Drawing.Size(50, 0);
            this.label_charge_max_beam.Name = "label_charge_max_beam";
            this.label_charge_max_beam.Size = new System.Drawing.Size(50, 13);
            this.label_charge_max_beam.TabIndex = 3;
            this.label_charge_max_beam.Text = "label2";
            // 
            // label_charge_min_beam
            // 
            this.label_charge_min_beam.AutoSize = true;
            this.label_charge_min_beam.Location = new System.Drawing.Point(212, 20);
            this.label_charge_min_beam.MinimumSize = new System.Drawing.Size(60, 0);
            this.label_charge_min_beam.Name = "label_charge_min_beam";
            this.label_charge_min_beam.Size = new System.Drawing.Size(60, 13);
            this.label_charge_min_beam.TabIndex = 2;
            this.label_charge_min_beam.Text = "label1";
            // 
            // pictureBox_charges_beam
            // 
            this.pictureBox_charges_beam.Image = global::MivoDor.Properties.Resources.charges_disable;
            this.pictureBox_charges_beam.Location = new System.Drawing.Point(271, 21);
            this.pictureBox_charges_beam.MaximumSize = new System.Drawing.Size(100, 12);
            this.pictureBox_charges_beam.MinimumSize = new System.Drawing.Size(100, 12);
            this.pictureBox_charges_beam.Name = "pictureBox_charges_beam";
            this.pictureBox_charges_beam.Size = new System.Drawing.Size(100, 12);
            this.pictureBox_charges_beam.TabIndex = 1;
            this.pictureBox_charges_beam.TabStop = false;
            // 
            // checkBox_displaycharges_beam
            // 
            this.checkBox_displaycharges_beam.AutoSize = true;
            this.checkBox_displaycharges_beam.Location = new System.Drawing.Point(6, 19);
            this.checkBox_displaycharges_beam.Name = "checkBox_displaycharges_beam";
            this.checkBox_displaycharges_beam.Size = new System.Drawing.Size(200, 17);
            this.checkBox_displaycharges_beam.TabIndex = 0;
            this.checkBox_displaycharges_beam.Text = "Afficher les charges sur les ossatures";
            this.checkBox_displaycharges_beam.UseVisualStyleBackColor = true;
            this.checkBox_displaycharges_beam.CheckedChanged += new System.EventHandler(this.checkBox_displaycharges_CheckedChanged);
            // 
            // tabPage_affectations
            // 
            this.tabPage_affectations.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage_affectations.Controls.Add(this.button_applyaffectations);
            this.tabPage_affectations.Controls.Add(this.listView_affectations);
            this.tabPage_affectations.Location = new System.Drawing.Point(4, 22);
            this.tabPage_affectations.Name = "tabPage_affectations";
            this.tabPage_affectations.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage_affectations.Size = new System.Drawing.Size(462, 211);
            this.tabPage_affectations.TabIndex = 1;
            this.tabPage_affectations.Text = "Prescripteur";
            // 
            // button_applyaffectations
            // 
            this.button_applyaffectations.Location = new System.Drawing.Point(5, 5);
            this.button_applyaffectations.Margin = new System.Windows.Forms.Padding(2);
            this.button_applyaffectations.Name = "button_applyaffectations";
            this.button_applyaffectations.Size = new System.Drawing.Size(254, 24);
            this.button_applyaffectations.TabIndex = 3;
            this.button_applyaffectations.Text = "Appliquer toutes les solutions du prescripteur";
            this.button_applyaffectations.UseVisualStyleBackColor = true;
            this.button_applyaffectations.Click += new System.EventHandler(this.button_applyaffectations_Click);
            // 
            // listView_affectations
            // 
            this.listView_affectations.Location = new System.Drawing.Point(2, 41);
            this.listView_affectations.Margin = new System.Windows.Forms.Padding(2);
            this.listView_affectations.Name = "listView_affectations";
            this.listView_affectations.Size = new System.Drawing.Size(367, 180);
            this.listView_affectations.TabIndex = 1;
            this.listView_affectations.UseCompatibleStateImageBehavior = false;
            // 
            // flowLayoutPanel_selection
            // 
            this.flowLayoutPanel_selection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel_selection.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanel_selection.Location = new System.Drawing.Point(488, 49);
            this.flowLayoutPanel_selection.Name = "flowLayoutPanel_selection";
            this.flowLayoutPanel_selection.Size = new System.Drawing.Size(644, 211);
            this.flowLayoutPanel_selection.TabIndex = 4;
            // 
            // label_warning
            // 
            this.label_warning.AutoSize = true;
            this.label_warning.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_warning.Location = new System.Drawing.Point(485, 5);
            this.label_warning.Name = "label_warning";
            this.label_warning.Size = new System.Drawing.Size(98, 13);
            this.label_warning.TabIndex = 5;
            this.label_warning.Text = "Avertissement : ";
            // 
            // label_warningmsg
            // 
            this.label_warningmsg.AutoSize = true;
            this.label_warningmsg.Location = new System.Drawing.Point(579, 5);
            this.label_warningmsg.Name = "label_warningmsg";
            this.label_warningmsg.Size = new System.Drawing.Size(522, 26);
            this.label_warningmsg.TabIndex = 6;
            this.label_warningmsg.Text = resources.GetString("label_warningmsg.Text");
            // 
            // MivoDorDialog2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1144, 760);
            this.Controls.Add(this.label_warningmsg);
            this.Controls.Add(this.label_warning);
            this.Controls.Add(this.flowLayoutPanel_selection);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel_renderer);
            this.MaximumSize = new System.Drawing.Size(1160, 799);
            this.MinimumSize = new System.Drawing.Size(1160, 799);
            this.Name = "MivoDorDialog2";
            this.Text = "MivoDor";
            this.Load += new System.EventHandler(this.MivoDorDialog2_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage_loads.ResumeLayout(false);
            this.groupBox_controls.ResumeLayout(false);
            this.groupBox_controls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_charges_columns)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_walltransparency)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_floortransparency)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_charges_beam)).EndInit();
            this.tabPage_affectations.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Controls created in InitializeComponent, which also wires their handlers, except the
        /// list's selection event, which Load adds.
        /// </summary>
        private System.Windows.Forms.Panel panel_renderer;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage_loads;
        private System.Windows.Forms.TabPage tabPage_affectations;
        private System.Windows.Forms.GroupBox groupBox_controls;
        private System.Windows.Forms.Label label_walltransparency;
        private System.Windows.Forms.TrackBar trackBar_walltransparency;
        private System.Windows.Forms.CheckBox checkBox_displaywalls;
        private System.Windows.Forms.Label label_floortransparency;
        private System.Windows.Forms.TrackBar trackBar_floortransparency;
        private System.Windows.Forms.CheckBox checkBox_displayfloors;
        private System.Windows.Forms.Label label_charge_max_beam;
        private System.Windows.Forms.Label label_charge_min_beam;
        private System.Windows.Forms.PictureBox pictureBox_charges_beam;
        private System.Windows.Forms.CheckBox checkBox_displaycharges_beam;
        private System.Windows.Forms.ListView listView_affectations;
        private System.Windows.Forms.Button button_applyaffectations;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_selection;
        private System.Windows.Forms.Label label_charge_max_columns;
        private System.Windows.Forms.Label label_charge_min_columns;
        private System.Windows.Forms.PictureBox pictureBox_charges_columns;
        private System.Windows.Forms.CheckBox checkBox_display_charges_columns;
        private System.Windows.Forms.Label label_warning;
        private System.Windows.Forms.Label label_warningmsg;
    }
}

/*
 * Shows a structural model in a renderer drawn into panel_renderer and lets the user hide or fade
 * element types, colour beams by load and work through affectations returned by
 * ServerCommunication. The Load handler builds the renderer, computes the beam weight ranges once,
 * adds every element and floor-load mesh, sets the controls while mDuringInit mutes their
 * handlers, then requests the affectations. The affectation list view and the solutions grid are
 * both rebuilt from mAffectations in the same order, so a list item index or grid row index is
 * used directly as an index into mAffectations.Affectations. Selection frames placed in
 * flowLayoutPanel_selection get a MivoDorDialogImpl, through which they refresh the list and the
 * renderer.
 */
using MivoDor.Properties;
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using MivoDor.Datas;
using FamilyManager = MivoDor.Datas.FamilyManager;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using System.IO.Pipes;
using MivoDorRenderer;

namespace MivoDor.Dialogs
{
    public partial class MivoDorDialog3 : Form
    {
        /// <summary>
        /// True only while MivoDorDialog3_Load runs; the handlers that check it return early, so
        /// setting Checked, SelectedIndex or Value during setup does not reach the renderer or
        /// rebuild anything.
        /// </summary>
        private bool mDuringInit;
        /// <summary>
        /// Null until the Load handler runs, which is why OnPaint and several handlers test it
        /// before use.
        /// </summary>
        public Renderer mRenderer;
        public Document mRevitDoc;
        public StructuralProjectInfo mSPI;
        /// <summary>
        /// Filled by RequestPrescriptor; entry i of Affectations matches list item i and grid row i
        /// because both views add one entry per affectation in this order.
        /// </summary>
        private BeamAffectations mAffectations;
        /// <summary>
        /// These four extremes are computed once in the Load handler over mSPI.mBeams; with no
        /// beams they stay at double.MaxValue and double.MinValue, and UpdateBeamsColor then sees
        /// max not greater than min and uses 0.
        /// </summary>
        private double mMinWeight;
        private double mMaxWeight;
        private double mMinLinearWeight;
        private double mMaxLinearWeight;

        /// <summary>
        /// Registered once per AppDomain before the first dialog exists, so MivoDorRenderer.dll
        /// loads from the folder of this assembly rather than from the host's probing paths. Only
        /// names starting with MivoDorRenderer are served; returning null lets other handlers or
        /// the default failure apply.
        /// </summary>
        static MivoDorDialog3()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((_, e) =>
            {
                if (e.Name.StartsWith("MivoDorRenderer", StringComparison.OrdinalIgnoreCase))
                {
                    // Any requested name with this prefix maps to the same file next to the
                    // executing assembly, whatever version the request names.
                    return Assembly.LoadFile(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MivoDorRenderer.dll"));
                }

                return null;
            });
        }

        /// <summary>
        /// Only stores the project data; the renderer needs the panel's handle and size, so it is
        /// built later in the Load handler.
        /// </summary>
        public MivoDorDialog3(StructuralProjectInfo spi)
        {
            mSPI = spi;
            mRevitDoc = spi.RevitDocument;
            InitializeComponent();
        }

        private void MivoDorDialog3_Load(object sender, EventArgs e)
        {
            mDuringInit = true;

            // The window title gets the file version of this assembly appended in parentheses
            // after the designer text.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            this.Text += " (" + myFileVersionInfo.FileVersion + ")";

            // The renderer draws into the panel's native window at the panel's size at this
            // moment; the form's minimum and maximum sizes are equal, so that size does not change
            // afterwards.
            mRenderer = new Renderer(panel_renderer.Handle, panel_renderer.Width, panel_renderer.Height);
            mRenderer.ObjectClicked += MRenderer_ObjectClicked;

            // initialise beam charges slider
            mMinWeight = double.MaxValue;
            mMinLinearWeight = double.MaxValue;
            mMaxWeight = double.MinValue;
            mMaxLinearWeight = double.MinValue;
            // Total and linear weights are tracked separately. Example: totals 12, 30 and 18 leave
            // mMinWeight 12 and mMaxWeight 30.
            foreach (StructuralBeamInfo sbi in mSPI.mBeams)
            {
                double weight = sbi.GetTotalWeight(false, true);
                if (weight < mMinWeight)
                {
                    mMinWeight = weight;
                }
                if (weight > mMaxWeight)
                {
                    mMaxWeight = weight;
                }
                double linearweight = sbi.GetLinearWeight(false, true);
                if (linearweight < mMinLinearWeight)
                {
                    mMinLinearWeight = linearweight;
                }
                if (linearweight > mMaxLinearWeight)
                {
                    mMaxLinearWeight = linearweight;
                }
            }

            // The legend starts with absolute values because radioButton_absoluteload is checked
            // in the designer.
            label_charge_min.Text = UITools.UserWeightValue(mSPI.RevitDocument, mMinWeight);
            label_charge_max.Text = UITools.UserWeightValue(mSPI.RevitDocument, mMaxWeight);

            // add meshes to renderer
            foreach (StructuralElementInfo sei in mSPI.mAllStructuralElements)
            {
                // Every structural element's mesh is added first, then the meshes of each floor's
                // loads, and a single Render follows once all are in.
                sei.AddMeshToRenderer(mRenderer);
            }
            foreach (StructuralFloorInfo floor in mSPI.mFloors)
            {
                foreach (StructuralLoadInfo loadInfo in floor.AllLoads)
                {
                    loadInfo.AddMeshToRenderer(mRenderer);
                }
            }

            mRenderer.Render();

            // controls
            comboBox_display_loads_type.SelectedIndex = 0;
            // SelectedIndex 0 is "Non"; its handler returns early during init, so the legend
            // controls it would hide are hidden here by hand.
            label_loads_max.Visible = false;
            label_loads_min.Visible = false;
            pictureBox_BeamLoads.Visible = false;

            // The grid columns must exist before RequestPrescriptor fills rows through
            // UpdateAffectationList.
            InitialiseSolutionsGridView();

            label_charge_max.Enabled = false;
            label_charge_min.Enabled = false;
            
            pictureBox_charges.Enabled = false;
            // The checkbox and Value of 70 only set control state: CheckedChanged returns early
            // during init and Scroll is raised by user moves, so the floor meshes are not changed
            // here.
            trackBar_floortransparency.Minimum = 0;
            trackBar_floortransparency.Maximum = 100;
            checkBox_displayfloors.Checked = true;
            trackBar_floortransparency.Value = 70;

            trackBar_walltransparency.Minimum = 0;
            trackBar_walltransparency.Maximum = 100;
            checkBox_displaywalls.Checked = true;
            trackBar_walltransparency.Value = 70;

            // Stays disabled unless RequestPrescriptor receives at least one affectation.
            button_applyaffectations.Enabled = false;

            listView_affectations.Scrollable = true;
            // Details view with one column as wide as the control and no visible header, so each
            // item appears as a single full-width line of text.
            listView_affectations.View = System.Windows.Forms.View.Details;
            listView_affectations.HeaderStyle = ColumnHeaderStyle.None;
            ColumnHeader header = new ColumnHeader();
            header.Text = "MyHeader";
            header.Name = "MyColumn1";
            header.Width = listView_affectations.Width;
            listView_affectations.Columns.Add(header);
            // Subscribed in code rather than in the designer; mDuringInit still guards it while
            // RequestPrescriptor fills the list.
            listView_affectations.ItemSelectionChanged += listView_affectations_ItemSelectionChanged;


            // request prescriptor to server
            RequestPrescriptor();

            // Cleared last, so handlers act on the renderer only after every mesh and control is
            // set.
            mDuringInit = false;
        }


        private void UpdateUIOfSelection(StructuralElementInfo sei)
        {
            // The panel holds one frame at a time; element types other than beam, floor and column
            // leave it empty.
            if (flowLayoutPanel_selection.Controls.Count > 0) flowLayoutPanel_selection.Controls.Clear();

            if (sei is StructuralBeamInfo)
            {
                flowLayoutPanel_selection.Controls.Add(new BeamFrame(new MivoDorDialogImpl(this), sei as StructuralBeamInfo));
            }
            else if (sei is StructuralFloorInfo)
            {
                flowLayoutPanel_selection.Controls.Add(new FloorFrame(new MivoDorDialogImpl(this), sei as StructuralFloorInfo));
            }
            else if (sei is StructuralColumnInfo)
            {
                flowLayoutPanel_selection.Controls.Add(new ColumnFrame(new MivoDorDialogImpl(this), sei as StructuralColumnInfo));
            }
        }

        private void UpdateUIOfAffectation(BeamAffectations.Affectation affect)
        {
            if (flowLayoutPanel_selection.Controls.Count > 0) flowLayoutPanel_selection.Controls.Clear();

            flowLayoutPanel_selection.Controls.Add(new AffectationFrame(new MivoDorDialogImpl(this), affect, mSPI));
        }

        /// <summary>
        /// Rebuilds the solutions grid first, then the list view, both from mAffectations. Item
        /// text example: 4 ids, the first a beam, first solution with family F, calibre C and grade
        /// G gives "Solution (4 poutres) : F C SG".
        /// </summary>
        public void UpdateAffectationList(int selectedIndex = -1)
        {
            UpdateSolutionsGridView();
            listView_affectations.Items.Clear();

            // With no affectations both views are left empty, since the grid was already cleared
            // by UpdateSolutionsGridView.
            if (mAffectations == null) return;

            foreach (var affect in mAffectations.Affectations)
            {
                string itemName = "Solution ";
                itemName += "(" + affect.Ids.Count.ToString();
                // The beam or column word rests on the first id only, through IsBeamAffectation.
                if (IsBeamAffectation(affect))
                    itemName += " poutres) : ";
                else
                    itemName += " poteaux) : ";
                if (affect.Solutions.Count > 0)
                {
                    itemName += affect.Solutions[0].Family + " " + affect.Solutions[0].Calibre + " S" + affect.Solutions[0].SteelGrade;
                }

                ListViewItem item = listView_affectations.Items.Add(itemName);

                // Each id is looked up as a beam and as a column; the loop stops at the first
                // match not yet initialised. Ids matching neither, and an empty Ids list, leave
                // allInitialized true.
                bool allInitialized = true;
                foreach (int id in affect.Ids)
                {
                    var b = mSPI.mBeams.Find(x => x.RevitBeam.Id.IntegerValue == id);
                    if (b!=null && !b.IsInitialised)
                    {
                        allInitialized = false;
                        break;
                    }

                    var c = mSPI.mColumns.Find(x => x.RevitColumn.Id.IntegerValue == id);
                    if (c != null && !c.IsInitialised)
                    {
                        allInitialized = false;
                        break;
                    }
                }

                // Green when every element is initialised and there is no error, red whenever
                // Error is non-empty, otherwise the default background.
                if (allInitialized && String.IsNullOrEmpty(affect.Error))
                {
                    item.BackColor = System.Drawing.Color.FromArgb(163, 253, 153);
                }
                else if (!String.IsNullOrEmpty(affect.Error))
                {
                    item.BackColor = System.Drawing.Color.FromArgb(254, 157, 152);
                }
            }
        }

        /// <summary>
        /// True only when Ids is non-empty and its first id is a beam in mSPI.mBeams; a column, an
        /// unknown id or an empty list gives false, shown as columns.
        /// </summary>
        private bool IsBeamAffectation(BeamAffectations.Affectation affect)
        {
            if (affect.Ids.Count > 0 && mSPI.mBeams.Find(x => x.RevitBeam.Id.IntegerValue == affect.Ids[0]) != null)
                return true;
            return false;
        }
        #region Display




        /// <summary>
        /// Every paint of the form re-renders the scene and swaps the OpenGL buffers; before Load
        /// there is no renderer and only the base painting runs.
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
        /// Invalidate marks the form for repaint and Update processes that paint at once, so
        /// OnPaint has drawn the scene before this returns.
        /// </summary>
        public void RefreshRdr()
        {
            this.Invalidate();
            this.Update();
        }
        #endregion Display
        #region Events

        /// <summary>
        /// The clicked id is matched against each element's Revit id; a click on an id with no
        /// element, such as a load mesh, changes nothing.
        /// </summary>
        private void MRenderer_ObjectClicked(int inObjectId)
        {
            // affiche les détails
            var s = mSPI.mAllStructuralElements.Find(x => x.RevitElement.Id.IntegerValue == inObjectId);
            if (s != null)
            {
                // Same arguments as the list-view selection except the final flag, which is true
                // here and false there.
                mRenderer.Select(s.RevitElement.Id.IntegerValue, true, 1, 1, 1, 3, true);
                UpdateUIOfSelection(s);
                RefreshRdr();
            }
        }

        /// <summary>
        /// The beam colours follow comboBox_display_loads_type; this checkbox sets which legend
        /// controls are enabled and swaps the legend image before recolouring.
        /// </summary>
        private void checkBox_displaycharges_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            label_charge_max.Enabled = checkBox_displaycharges.Checked;
            label_charge_min.Enabled = checkBox_displaycharges.Checked;
            radioButton_absoluteload.Enabled = checkBox_displaycharges.Checked;
            radioButton_linearload.Enabled = checkBox_displaycharges.Checked;
            if (checkBox_displaycharges.Checked)
                pictureBox_charges.Image = Resources.charges;
            else
                pictureBox_charges.Image = Resources.charges_disable;

            this.UpdateBeamsColor();
        }

        private void checkBox_displayfloors_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            if (mRenderer == null) return;

            label_floortransparency.Enabled = checkBox_displayfloors.Checked;
            trackBar_floortransparency.Enabled = checkBox_displayfloors.Checked;

            foreach (StructuralFloorInfo floor in mSPI.mFloors)
            {
                // Both calls receive the checkbox state for each floor's id, so floors are shown
                // and hidden as a group.
                mRenderer.SetMeshExcludeFromPicking(floor.RevitElement.Id.IntegerValue, checkBox_displayfloors.Checked);
                mRenderer.Display(floor.RevitElement.Id.IntegerValue, checkBox_displayfloors.Checked);
            }
            RefreshRdr();
        }

        private void trackBar_floortransparency_Scroll(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            if (mRenderer == null) return;

            int val = trackBar_floortransparency.Value;
            // Slider range 0 to 100 becomes 0.0 to 1.0. Example: 70 gives 0.7 and a picking flag
            // of true; 40 gives 0.4 and false.
            double trans = val / 100.0;
            foreach (StructuralFloorInfo floor in mSPI.mFloors)
            {
                mRenderer.SetMeshTransparency(floor.RevitElement.Id.IntegerValue, trans);
                mRenderer.SetMeshExcludeFromPicking(floor.RevitElement.Id.IntegerValue, (val > 50));
            }
            RefreshRdr();
        }

        private void checkBox_displaywalls_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            if (mRenderer == null) return;

            label_walltransparency.Enabled = checkBox_displaywalls.Checked;
            trackBar_walltransparency.Enabled = checkBox_displaywalls.Checked;

            // Same pattern as floors, applied to every wall's id.
            foreach (StructuralWallInfo wall in mSPI.mWalls)
            {
                mRenderer.Display(wall.RevitElement.Id.IntegerValue, checkBox_displaywalls.Checked);
                mRenderer.SetMeshExcludeFromPicking(wall.RevitElement.Id.IntegerValue, checkBox_displaywalls.Checked);
            }
            RefreshRdr();
        }

        private void trackBar_walltransparency_Scroll(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            if (mRenderer == null) return;

            int val = trackBar_walltransparency.Value;
            // Same mapping as the floor slider: 70 gives 0.7, and values above 50 set the picking
            // flag to true.
            double trans = val / 100.0;
            foreach (StructuralWallInfo wall in mSPI.mWalls)
            {
                mRenderer.SetMeshTransparency(wall.RevitElement.Id.IntegerValue, trans);
                mRenderer.SetMeshExcludeFromPicking(wall.RevitElement.Id.IntegerValue, (val > 50));
            }
            RefreshRdr();
        }

        private void button_applyaffectations_Click(object sender, EventArgs e)
        {
            if (mAffectations == null) return;

            // Centre of the form shifted up and left, e.g. Left 100 and width 1110 give X 100 +
            // 555 - 150 = 505.
            System.Drawing.Point showPoint = new System.Drawing.Point(this.Left + (this.Right-this.Left)/2, this.Top+(this.Bottom-this.Top)/2);
            showPoint.X -= 150;
            showPoint.Y -= 30;
            ProgressStatusUI progressUI = new ProgressStatusUI(showPoint.X, showPoint.Y);
            // The work runs from ContentRendered, so it starts once the progress window has drawn;
            // ShowDialog blocks until that window closes, after which the list and scene are
            // refreshed.
            progressUI.ContentRendered += Progress_ContentRendered;
            progressUI.ShowDialog();

            UpdateAffectationList();
            RefreshRdr();
        }

        /// <summary>
        /// Missing families are loaded before the affectations are applied, then JobCompleted tells
        /// the progress window the work is over.
        /// </summary>
        private void Progress_ContentRendered(object sender, EventArgs e)
        {
            var ui = sender as ProgressStatusUI;

            FamilyManager.LoadAllMissingFamilies(mRevitDoc, mAffectations, ui);

            mAffectations.ApplyAffectations(mRevitDoc, mSPI, mRenderer, ui);

            ui.JobCompleted();

        }
        /// <summary>
        /// Asks the server for affectations for this project, fills both views, and enables the
        /// apply-all button only when at least one came back.
        /// </summary>
        private void RequestPrescriptor()
        {
            // client message
            mAffectations = ServerCommunication.RequestAffectations(mSPI);
            UpdateAffectationList();
            if (mAffectations.Affectations.Count > 0)
                button_applyaffectations.Enabled = true;


        }

        private void listView_affectations_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (mDuringInit) return;

            // The item index is used directly as the affectation index, relying on
            // UpdateAffectationList adding items in Affectations order.
            int index = e.ItemIndex;
            BeamAffectations.Affectation a = mAffectations.Affectations[index];

            UpdateUIOfAffectation(a);

            // affiche les poutres concernées
            mRenderer.ClearSelection();
            // The selection is cleared first so only this affectation's ids stay highlighted.
            foreach (int id in a.Ids)
            {
                mRenderer.Select(id, true, 1, 1, 1, 3, false);
            }

            RefreshRdr();
        }

        private void radioButton_absoluteload_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            // Both radio buttons route here or below, and each handler swaps the legend to its own
            // unit before recolouring.
            label_charge_min.Text = UITools.UserWeightValue(mSPI.RevitDocument, mMinWeight);
            label_charge_max.Text = UITools.UserWeightValue(mSPI.RevitDocument, mMaxWeight);

            this.UpdateBeamsColor();
        }

        private void radioButton_linearload_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            label_charge_min.Text = UITools.UserLinearWeightValue(mSPI.RevitDocument, mMinLinearWeight);
            label_charge_max.Text = UITools.UserLinearWeightValue(mSPI.RevitDocument, mMaxLinearWeight);

            this.UpdateBeamsColor();
        }

        /// <summary>
        /// Shared by the four display buttons; the sender's Name picks one element type, every
        /// other type is skipped by continue, and showAll carries that button's state. Example:
        /// unchecking the wall button hides every wall and leaves beams, columns and floors as they
        /// were.
        /// </summary>
        private void checkBox_display_CheckedChanged(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            if (mRenderer == null) return;

            bool showAll = false;
            CheckBox chk = sender as CheckBox;
            foreach (var el in mSPI.mAllStructuralElements)
            {
                if (chk.Name == checkBox_display_floor.Name)
                {
                    if (!(el is StructuralFloorInfo)) continue;
                    showAll = checkBox_display_floor.Checked;
                }
                else if (chk.Name == checkBox_display_wall.Name)
                {
                    if (!(el is StructuralWallInfo)) continue;
                    showAll = checkBox_display_wall.Checked;
                }
                else if (chk.Name == checkBox_display_beam.Name)
                {
                    if (!(el is StructuralBeamInfo)) continue;
                    showAll = checkBox_display_beam.Checked;
                }
                else if (chk.Name == checkBox_display_column.Name)
                {
                    if (!(el is StructuralColumnInfo)) continue;
                    showAll = checkBox_display_column.Checked;
                }

                // The same state goes to both calls for each element of the chosen type.
                mRenderer.SetMeshExcludeFromPicking(el.RevitElement.Id.IntegerValue, showAll);
                mRenderer.Display(el.RevitElement.Id.IntegerValue, showAll);
            }
            RefreshRdr();
        }

        #endregion Events

        #region Global Loads

        /// <summary>
        /// Grey (0.6, 0.6, 0.6) when "Non" is selected. Otherwise the load is normalised into the
        /// min..max range, red gets that fraction and blue the rest. Example: min 10, max 30, beam
        /// 25 gives 0.75, so r 0.75, g 0, b 0.25. Beams that all weigh the same are blue.
        /// </summary>
        private void UpdateBeamsColor()
        {
            foreach (StructuralBeamInfo bi in mSPI.mBeams)
            {
                double r = 0.6;
                double v = 0.6;
                double b = 0.6;
                if (comboBox_display_loads_type.SelectedIndex > 0)
                {
                    double loadValuePourcent = 0;
                    if (comboBox_display_loads_type.SelectedIndex == 1)
                    {
                        // usiing absolute load
                        loadValuePourcent = mMaxWeight > mMinWeight ? (bi.GetTotalWeight(false, true) - mMinWeight) / (mMaxWeight - mMinWeight) : 0;
                    }
                    else if (comboBox_display_loads_type.SelectedIndex == 2)
                    {
                        // usiing linear load
                        loadValuePourcent = mMaxLinearWeight > mMinLinearWeight ? (bi.GetLinearWeight(false, true) - mMinLinearWeight) / (mMaxLinearWeight - mMinLinearWeight) : 0;
                    }
                    r = 1.0 * (loadValuePourcent);
                    v = 0;
                    b = 1.0 * (1 - loadValuePourcent);
                }
                
                // Colours are set per beam id; RefreshRdr follows once after all beams.
                mRenderer.SetMeshColor(bi.RevitBeam.Id.IntegerValue, r, v, b);
            }

            RefreshRdr();
        }

        /// <summary>
        /// Index 0 hides the legend, 1 shows total-weight bounds, 2 shows linear-weight bounds; the
        /// beams are recoloured in every case.
        /// </summary>
        private void comboBox_display_loads_type_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mDuringInit) return;

            bool display = false;
            string minStr = "";
            string maxStr = "";
            if (comboBox_display_loads_type.SelectedIndex != 0)
            {
                if (comboBox_display_loads_type.SelectedIndex == 1)
                {
                    display = true;
                    minStr = UITools.UserWeightValue(mSPI.RevitDocument, mMinWeight);
                    maxStr = UITools.UserWeightValue(mSPI.RevitDocument, mMaxWeight);
                }
                else if (comboBox_display_loads_type.SelectedIndex == 2)
                {
                    display = true;
                    minStr = UITools.UserLinearWeightValue(mSPI.RevitDocument, mMinLinearWeight);
                    maxStr = UITools.UserLinearWeightValue(mSPI.RevitDocument, mMaxLinearWeight);
                }
            }

            label_loads_max.Text = maxStr;
            label_loads_min.Text = minStr;
            label_loads_max.Visible = display;
            label_loads_min.Visible = display;
            pictureBox_BeamLoads.Visible = display;

            UpdateBeamsColor();
        }

        #endregion Global Loads

        #region SolutionsGridView
        /// <summary>
        /// Six columns in a fixed order: status, name, element count, solution combo, information
        /// and apply button; COMBOBOX_AMSOL_COLUMN_INDEX 3 and BUTTON_AMSOL_COLUMN_INDEX 5 rely on
        /// this order.
        /// </summary>
        private void InitialiseSolutionsGridView()
        {
            // Status column
            DataGridViewImageColumn statusIconColumn = new DataGridViewImageColumn();
            statusIconColumn.HeaderText = "Etat";
            statusIconColumn.Width = 16;
            statusIconColumn.FillWeight = 16;
            statusIconColumn.Resizable = DataGridViewTriState.False;
            dataGridView_solutions.Columns.Add(statusIconColumn);

            // Name column
            DataGridViewTextBoxColumn nColumn = new DataGridViewTextBoxColumn();
            nColumn.HeaderText = "Nom";
            dataGridView_solutions.Columns.Add(nColumn);

            // Number of beams
            DataGridViewTextBoxColumn tbcolumn = new DataGridViewTextBoxColumn();
            tbcolumn.HeaderText = "Nombre d'éléments à remplacer";
            dataGridView_solutions.Columns.Add(tbcolumn);

            // Alternate solutions
            DataGridViewComboBoxColumn asColumn = new DataGridViewComboBoxColumn();
            asColumn.HeaderText = "Solution(s) proposée(s)";
            asColumn.FlatStyle = FlatStyle.Flat;
            dataGridView_solutions.Columns.Add(asColumn);

            // Error string
            DataGridViewTextBoxColumn errorColumn = new DataGridViewTextBoxColumn();
            errorColumn.HeaderText = "Informations";
            dataGridView_solutions.Columns.Add(errorColumn);

            // Apply button
            DataGridViewButtonColumn btnColumn = new DataGridViewButtonColumn();
            dataGridView_solutions.Columns.Add(btnColumn);

            // Widths are first fitted to content, then Fill mode spreads the grid width across the
            // columns by fill weight.
            dataGridView_solutions.AutoResizeColumns();
            dataGridView_solutions.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView_solutions.RowHeadersVisible = false;
            dataGridView_solutions.MultiSelect = false;
            dataGridView_solutions.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }

        /// <summary>
        /// Clears and rebuilds every row, numbering solutions from 1 so row i matches
        /// Affectations[i].
        /// </summary>
        private void UpdateSolutionsGridView()
        {
            dataGridView_solutions.Rows.Clear();

            if (mAffectations == null) return;

            int i = 1;
            foreach (var aff in mAffectations.Affectations)
            {
                DataGridViewRow row = new DataGridViewRow();
                bool allInitialized = true;
                foreach (int id in aff.Ids)
                {
                    var b = mSPI.mBeams.Find(x => x.RevitBeam.Id.IntegerValue == id);
                    if (b != null && !b.IsInitialised)
                    {
                        allInitialized = false;
                        break;
                    }

                    var c = mSPI.mColumns.Find(x => x.RevitColumn.Id.IntegerValue == id);
                    if (c != null && !c.IsInitialised)
                    {
                        allInitialized = false;
                        break;
                    }
                }

                // Status outcomes: error with no chosen solution gives error_status; error with a
                // chosen solution gives sol_selected_status until all elements are initialised,
                // then sol_applied_status; no error gives applied_status when all are initialised,
                // otherwise sol_selected_status.
                DataGridViewImageCell statusCol = new DataGridViewImageCell();
                if (!String.IsNullOrEmpty(aff.Error))
                {
                    // probleme avec la solution
                    if (aff.CurrentSolutionIndex == -1)
                        statusCol.Value = Resources.error_status;
                    else
                    {
                        if (!allInitialized)
                            statusCol.Value = Resources.sol_selected_status;
                        else
                            statusCol.Value = Resources.sol_applied_status;
                    }
                } 
                else
                {
                    if (allInitialized)
                        statusCol.Value = Resources.applied_status;
                    else
                    {
                        if (!allInitialized)
                            statusCol.Value = Resources.sol_selected_status;
                        else
                            statusCol.Value = Resources.sol_applied_status;
                    }
                }
                
                row.Cells.Add(statusCol);

                string name = "Solution " + i.ToString();
                DataGridViewTextBoxCell nCol = new DataGridViewTextBoxCell();
                nCol.Value = name;
                row.Cells.Add(nCol);

                string valueTB = aff.Ids.Count.ToString() + " ";
                if (IsBeamAffectation(aff))
                    valueTB += "Poutres";
                else
                    valueTB += "Poteaux";
                DataGridViewTextBoxCell tbCol = new DataGridViewTextBoxCell();
                tbCol.Value = valueTB;
                row.Cells.Add(tbCol);

                DataGridViewComboBoxCell asCol = new DataGridViewComboBoxCell();
                foreach (var aSol in aff.Solutions)
                {
                    asCol.Items.Add(aSol.Name);
                }
                // A single solution is preselected; with several, the combo shows
                // CurrentSolutionIndex's name, or nothing while it is -1.
                if (aff.Solutions.Count == 1)
                {
                    asCol.Value = aff.Solutions[0].Name;
                }
                else if (aff.CurrentSolutionIndex >= 0)
                {
                    asCol.Value = aff.Solutions[aff.CurrentSolutionIndex].Name;
                }
                row.Cells.Add(asCol);

                DataGridViewTextBoxCell errCol = new DataGridViewTextBoxCell();
                if (!String.IsNullOrEmpty(aff.Error))
                    errCol.Value = aff.Error;
                row.Cells.Add(errCol);

                DataGridViewButtonCell btnCol = new DataGridViewButtonCell();
                btnCol.Value = "Appliquer";
                // The button cell is added only when a solution can be determined, the same test
                // CellContentClick uses to pick one.
                if (aff.Solutions.Count == 1 || aff.CurrentSolutionIndex >= 0)
                    row.Cells.Add(btnCol);

                dataGridView_solutions.Rows.Add(row);
                i++;
            }
        }

        private void dataGridView_solutions_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var r = dataGridView_solutions.Rows[e.RowIndex];
            BeamAffectations.Affectation aff = mAffectations.Affectations[e.RowIndex];

            // The index becomes the position of the first solution whose Name equals the chosen
            // text. Example: names A, B, C and choice B give 1.
            var c = r.Cells[COMBOBOX_AMSOL_COLUMN_INDEX] as DataGridViewComboBoxCell;
            if (c != null)
            {
                string selValue = c.Value as string;

                int index = 0;
                foreach (var sol in aff.Solutions)
                {
                    if (selValue == sol.Name) break;
                    index++;
                }

                aff.CurrentSolutionIndex = index;
            }

            // Rebuilding the grid refreshes the status icon and adds the apply button now that a
            // solution is chosen.
            UpdateSolutionsGridView();
        }

        private void dataGridView_solutions_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing at once makes a combo choice raise CellValueChanged immediately instead
            // of only when the cell loses focus.
            if (dataGridView_solutions.IsCurrentCellDirty)
            {
                dataGridView_solutions.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }


        /// <summary>
        /// Zero-based positions matching the column order built in InitialiseSolutionsGridView.
        /// </summary>
        const int BUTTON_AMSOL_COLUMN_INDEX = 5;    // zero based 5th column
        const int COMBOBOX_AMSOL_COLUMN_INDEX = 3;
        /// <summary>
        /// A click in the button column applies that row's solution: the only one if there is a
        /// single solution, otherwise the one at CurrentSolutionIndex. Families it needs are loaded
        /// first, then it is applied to the affectation's ids, and the grid and scene are rebuilt.
        /// </summary>
        private void dataGridView_solutions_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // apply solution to these beams            
            if (e.ColumnIndex == BUTTON_AMSOL_COLUMN_INDEX)
            {
                var r = dataGridView_solutions.Rows[e.RowIndex];
                BeamAffectations.Affectation aff = mAffectations.Affectations[e.RowIndex];

                // find selected solution
                BeamAffectations.Affectation.AlternateSolution sol = null;
                if (aff.Solutions.Count == 1)
                { 
                    sol = aff.Solutions[0];
                } else if (aff.CurrentSolutionIndex >= 0)
                {
                    sol = aff.Solutions[aff.CurrentSolutionIndex];
                }

                if (sol != null)
                {
                    FamilyManager.LoadAllMissingFamilies(mRevitDoc, aff, sol);
                    sol.ApplySolution(mRevitDoc, aff.Ids, mSPI, mRenderer);

                    UpdateSolutionsGridView();
                    RefreshRdr();
                }
            }
        }

        #endregion SolutionsGridView

        /// <summary>
        /// Gives frames the dialog's project data, document and renderer through its base members,
        /// copied when constructed, and forwards list and render refreshes back to this dialog.
        /// </summary>
        private class MivoDorDialogImpl : MivoDorDialogBase
        {
            private MivoDorDialog3 mDialog;

            public MivoDorDialogImpl(MivoDorDialog3 inDlg)
            {
                mDialog = inDlg;
                mSPI = inDlg.mSPI;
                mRenderer = inDlg.mRenderer;
                mRevitDoc = inDlg.mRevitDoc;
            }

            public override void UpdateAffectationList()
            {
                // Called with the default argument, so the list is rebuilt the same way as after
                // applying solutions.
                mDialog.UpdateAffectationList();
            }

            public override void RefreshRdr()
            {
                mDialog.RefreshRdr();
            }
        }
    }
}

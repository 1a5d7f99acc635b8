/*
 * Shows, as a tree, the elements carried by one beam, directly or through other elements. On load
 * the root node names the beam. FillTreeView then walks the supported elements depth first, adding
 * a node for each beam, column, wall or floor and recursing into it. Area loads that the parent
 * beam records for a floor appear as leaves under that floor's node.
 */
using MivoDor.Datas;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MivoDor.Dialogs
{
    public class BeamDetail : Form
    {
        private StructuralBeamInfo mSBI;

        private IContainer components;
        private Button button_close;
        private GroupBox groupBox_supportedelements;
        private TreeView treeView_supportedelements;

        public BeamDetail(StructuralBeamInfo sbi)
        {
            mSBI = sbi;
            InitializeComponent();
        }

        private void BeamDetail_Load(object sender, EventArgs e)
        {
            InitTreeView();
        }

        private void InitTreeView()
        {
            // Starts from an empty tree, so the beam is the only top-level node.
            treeView_supportedelements.Nodes.Clear();

            // Labels begin with the Revit element id in parentheses; an id of 1234 gives "(1234)
            // Beam " followed by the type name.
            string sStartString = "(" + mSBI.RevitElement.Id.IntegerValue.ToString() + ") ";
            sStartString += "Beam " + mSBI.RevitBeam.Symbol.Name;

            FillTreeView(mSBI, treeView_supportedelements.Nodes.Add(sStartString));

        }

        /// <summary>
        /// Adds a node under inParent for each supported child of inSei, then recurses with that
        /// node as parent, so tree depth follows the chain of support.
        /// </summary>
        private void FillTreeView(StructuralElementInfo inSei, TreeNode inParent)
        {
            foreach (StructuralElementInfo sei in inSei.AllSupportedChilds)
            {
                string sStartString = "(" + sei.RevitElement.Id.IntegerValue.ToString() + ") ";
                TreeNode tn = null;

                if (sei is StructuralBeamInfo)
                {
                    StructuralBeamInfo bi = sei as StructuralBeamInfo;
                    // Beam nodes also show the beam's total weight in daN.
                    sStartString += "Beam " + bi.RevitBeam.Symbol.Name + " (" + bi.GetTotalWeight(false,true).ToString() + " daN)";
                    tn = inParent.Nodes.Add(sStartString);
                }
                else if(sei is StructuralColumnInfo)
                {
                    StructuralColumnInfo ci = sei as StructuralColumnInfo;
                    sStartString += "Column " + ci.RevitColumn.Symbol.Name;
                    tn = inParent.Nodes.Add(sStartString);
                }
                else if (sei is StructuralWallInfo)
                {
                    StructuralWallInfo wi = sei as StructuralWallInfo;
                    sStartString += "Wall " + wi.RevitWall.WallType.Name;
                    tn = inParent.Nodes.Add(sStartString);
                }
                else if ( sei is StructuralFloorInfo)
                {
                    StructuralFloorInfo fi = sei as StructuralFloorInfo;
                    sStartString += "Floor " + fi.RevitFloor.FloorType.Name;
                    tn = inParent.Nodes.Add(sStartString);

                    // list potential areaLoads associated to this floor on the supporting beam
                    if (inSei is StructuralBeamInfo)
                    {
                        StructuralBeamInfo sbi = inSei as StructuralBeamInfo;
                        // Area loads come from the parent beam's floor loads, not from the floor;
                        // only entries for this floor id that carry an area load become nodes.
                        foreach (StructuralBeamInfo.FloorLoad fl in sbi.FloorLoads)
                        {
                            if (fl.FloorId == fi.RevitFloor.Id.IntegerValue && fl.SLI != null)
                            {
                                sStartString = "(" + fl.SLI.RevitAreaLoad.Id.IntegerValue.ToString() + ") AreaLoad " + fl.SLI.RevitAreaLoad.Name;
                                tn.Nodes.Add(sStartString);
                            }
                        }
                    }
                }

                // Elements of any other type get no node, and their supported elements are not
                // visited.
                if (tn != null) {
                    FillTreeView(sei, tn);
                }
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
            this.button_close = new System.Windows.Forms.Button();
            this.groupBox_supportedelements = new System.Windows.Forms.GroupBox();
            this.treeView_supportedelements = new System.Windows.Forms.TreeView();
            this.groupBox_supportedelements.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_close
            // 
            this.button_close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_close.Location = new System.Drawing.Point(683, 611);
            this.button_close.Name = "button_close";
            this.button_close.Size = new System.Drawing.Size(75, 23);
            this.button_close.TabIndex = 0;
            this.button_close.Text = "Close";
            this.button_close.UseVisualStyleBackColor = true;
            // 
            // groupBox_supportedelements
            // 
            this.groupBox_supportedelements.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_supportedelements.Controls.Add(this.treeView_supportedelements);
            this.groupBox_supportedelements.Location = new System.Drawing.Point(12, 12);
            this.groupBox_supportedelements.Name = "groupBox_supportedelements";
            this.groupBox_supportedelements.Size = new System.Drawing.Size(746, 593);
            this.groupBox_supportedelements.TabIndex = 1;
            this.groupBox_supportedelements.TabStop = false;
            this.groupBox_supportedelements.Text = "Supported Elements";
            // 
            // treeView_supportedelements
            // 
            this.treeView_supportedelements.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView_supportedelements.Location = new System.Drawing.Point(6, 21);
            this.treeView_supportedelements.Name = "treeView_supportedelements";
            this.treeView_supportedelements.Size = new System.Drawing.Size(734, 566);
            this.treeView_supportedelements.TabIndex = 0;
            // 
            // BeamDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(770, 646);
            this.Controls.Add(this.groupBox_supportedelements);
            this.Controls.Add(this.button_close);
            this.Name = "BeamDetail";
            this.Text = "BeamDetail";
            this.Load += new System.EventHandler(this.BeamDetail_Load);
            this.groupBox_supportedelements.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

using System;
using System.IO;
using System.Windows.Forms;
using Be.Windows.Forms;
using Gartalia.BinaryDOM;
using Gartalia.DataViewer.Properties;

namespace Gartalia.DataViewer
{

    public partial class ViewerControl
    {
        /// <summary>
        /// Expands all nodes.
        /// </summary>
        public void ExpandAll()
        {
            this.treeBDOM.ExpandAll();
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        private bool m_treeSelectMode;
        private bool m_hexSelectMode;

        private BinStorage m_store;             // Owner for all collected data.
        private BinNode m_rootNode;             // One joined tree of all bin nodes

        // Temporary fields for find data.
        private byte[] m_findBytes;
        private long m_findIndex;

        private bool m_nativeViewExpanded;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewerControl));
            this.treeBDOM = new System.Windows.Forms.TreeView();
            this.imageListBDOM = new System.Windows.Forms.ImageList(this.components);
            this.hexBox = new Be.Windows.Forms.HexBox();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.saveSelectionToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nativeView = new System.Windows.Forms.ListBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.contextMenuStrip.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeBDOM
            // 
            this.treeBDOM.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeBDOM.ImageIndex = 0;
            this.treeBDOM.ImageList = this.imageListBDOM;
            this.treeBDOM.Location = new System.Drawing.Point(0, 0);
            this.treeBDOM.Name = "treeBDOM";
            this.treeBDOM.SelectedImageIndex = 0;
            this.treeBDOM.ShowNodeToolTips = true;
            this.treeBDOM.Size = new System.Drawing.Size(225, 692);
            this.treeBDOM.TabIndex = 0;
            this.treeBDOM.DoubleClick += new System.EventHandler(this.TreeBDOM_DoubleClick);
            this.treeBDOM.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeBDOM_AfterSelect);
            // 
            // imageListBDOM
            // 
            this.imageListBDOM.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBDOM.ImageStream")));
            this.imageListBDOM.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListBDOM.Images.SetKeyName(0, "arrows.png");
            this.imageListBDOM.Images.SetKeyName(1, "char.png");
            this.imageListBDOM.Images.SetKeyName(2, "chara.png");
            this.imageListBDOM.Images.SetKeyName(3, "double.png");
            this.imageListBDOM.Images.SetKeyName(4, "doublea.png");
            this.imageListBDOM.Images.SetKeyName(5, "float.png");
            this.imageListBDOM.Images.SetKeyName(6, "floata.png");
            this.imageListBDOM.Images.SetKeyName(7, "i16s.png");
            this.imageListBDOM.Images.SetKeyName(8, "i16sa.png");
            this.imageListBDOM.Images.SetKeyName(9, "i16sbe.png");
            this.imageListBDOM.Images.SetKeyName(10, "i16sbea.png");
            this.imageListBDOM.Images.SetKeyName(11, "i16u.png");
            this.imageListBDOM.Images.SetKeyName(12, "i16ua.png");
            this.imageListBDOM.Images.SetKeyName(13, "i16ube.png");
            this.imageListBDOM.Images.SetKeyName(14, "i16ubea.png");
            this.imageListBDOM.Images.SetKeyName(15, "i32s.png");
            this.imageListBDOM.Images.SetKeyName(16, "i32sa.png");
            this.imageListBDOM.Images.SetKeyName(17, "i32sbe.png");
            this.imageListBDOM.Images.SetKeyName(18, "i32sbea.png");
            this.imageListBDOM.Images.SetKeyName(19, "i32u.png");
            this.imageListBDOM.Images.SetKeyName(20, "i32ua.png");
            this.imageListBDOM.Images.SetKeyName(21, "i32ube.png");
            this.imageListBDOM.Images.SetKeyName(22, "i32ubea.png");
            this.imageListBDOM.Images.SetKeyName(23, "i64s.png");
            this.imageListBDOM.Images.SetKeyName(24, "i64sa.png");
            this.imageListBDOM.Images.SetKeyName(25, "i64sbe.png");
            this.imageListBDOM.Images.SetKeyName(26, "i64sbea.png");
            this.imageListBDOM.Images.SetKeyName(27, "i64u.png");
            this.imageListBDOM.Images.SetKeyName(28, "i64ua.png");
            this.imageListBDOM.Images.SetKeyName(29, "i64ube.png");
            this.imageListBDOM.Images.SetKeyName(30, "i64ubea.png");
            this.imageListBDOM.Images.SetKeyName(31, "i8s.png");
            this.imageListBDOM.Images.SetKeyName(32, "i8sa.png");
            this.imageListBDOM.Images.SetKeyName(33, "i8sbe.png");
            this.imageListBDOM.Images.SetKeyName(34, "i8sbea.png");
            this.imageListBDOM.Images.SetKeyName(35, "i8u.png");
            this.imageListBDOM.Images.SetKeyName(36, "i8ua.png");
            this.imageListBDOM.Images.SetKeyName(37, "i8ube.png");
            this.imageListBDOM.Images.SetKeyName(38, "i8ubea.png");
            this.imageListBDOM.Images.SetKeyName(39, "structure.png");
            this.imageListBDOM.Images.SetKeyName(40, "structurea.png");
            this.imageListBDOM.Images.SetKeyName(41, "wchar.png");
            this.imageListBDOM.Images.SetKeyName(42, "wchara.png");
            this.imageListBDOM.Images.SetKeyName(43, "alt.png");
            this.imageListBDOM.Images.SetKeyName(44, "ptr.png");
            // 
            // hexBox
            // 
            this.hexBox.ContextMenuStrip = this.contextMenuStrip;
            this.hexBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hexBox.Font = new System.Drawing.Font("Courier New", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hexBox.LineInfoVisible = true;
            this.hexBox.Location = new System.Drawing.Point(0, 0);
            this.hexBox.Name = "hexBox";
            this.hexBox.ReadOnly = true;
            this.hexBox.SelectionBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.hexBox.SelectionForeColor = System.Drawing.Color.Black;
            this.hexBox.ShadowSelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(60)))), ((int)(((byte)(188)))), ((int)(((byte)(255)))));
            this.hexBox.Size = new System.Drawing.Size(616, 692);
            this.hexBox.StringViewVisible = true;
            this.hexBox.TabIndex = 2;
            this.hexBox.UseFixedBytesPerLine = true;
            this.hexBox.VScrollBarVisible = true;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveSelectionToFileToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(188, 26);
            // 
            // saveSelectionToFileToolStripMenuItem
            // 
            this.saveSelectionToFileToolStripMenuItem.Name = "saveSelectionToFileToolStripMenuItem";
            this.saveSelectionToFileToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.saveSelectionToFileToolStripMenuItem.Text = "Save Selection To File";
            this.saveSelectionToFileToolStripMenuItem.Click += new System.EventHandler(this.SaveSelectionToFileToolStripMenuItem_Click);
            // 
            // nativeView
            // 
            this.nativeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nativeView.FormattingEnabled = true;
            this.nativeView.IntegralHeight = false;
            this.nativeView.Location = new System.Drawing.Point(0, 0);
            this.nativeView.Margin = new System.Windows.Forms.Padding(0);
            this.nativeView.Name = "nativeView";
            this.nativeView.Size = new System.Drawing.Size(126, 692);
            this.nativeView.TabIndex = 3;
            this.nativeView.SelectedIndexChanged += new System.EventHandler(this.NativeView_SelectedIndexChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeBDOM);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.nativeView);
            this.splitContainer1.Size = new System.Drawing.Size(355, 692);
            this.splitContainer1.SplitterDistance = 225;
            this.splitContainer1.TabIndex = 4;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.splitContainer1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.hexBox);
            this.splitContainer2.Size = new System.Drawing.Size(975, 692);
            this.splitContainer2.SplitterDistance = 355;
            this.splitContainer2.TabIndex = 5;
            // 
            // ViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer2);
            this.Name = "ViewerControl";
            this.Size = new System.Drawing.Size(975, 692);
            this.contextMenuStrip.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private TreeView treeBDOM;
        private HexBox hexBox;
        private ImageList imageListBDOM;
        private ListBox nativeView;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem saveSelectionToFileToolStripMenuItem;
    }
}

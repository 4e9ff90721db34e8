namespace Gartalia.DataViewer
{
	partial class MainForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.menuStrip = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openSchemaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.saveNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.findToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.findNextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.goToToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.filteredViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.expandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.alternativeViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.jumpToPointerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.informationLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.registerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewerControl = new ViewerControl();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.licenseLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.imageListSeverity = new System.Windows.Forms.ImageList(this.components);
			this.menuStrip.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip
			// 
			this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileToolStripMenuItem,
			this.searchToolStripMenuItem,
			this.viewToolStripMenuItem,
			this.helpToolStripMenuItem});
			this.menuStrip.Location = new System.Drawing.Point(0, 0);
			this.menuStrip.Name = "menuStrip";
			this.menuStrip.Size = new System.Drawing.Size(975, 24);
			this.menuStrip.TabIndex = 0;
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.openSchemaToolStripMenuItem,
			this.openDataToolStripMenuItem,
			this.toolStripSeparator1,
			this.saveNodeToolStripMenuItem,
			this.saveSelectionToolStripMenuItem,
			this.toolStripSeparator2,
			this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// openSchemaToolStripMenuItem
			// 
			this.openSchemaToolStripMenuItem.Name = "openSchemaToolStripMenuItem";
			this.openSchemaToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.O)));
			this.openSchemaToolStripMenuItem.Text = "Open &Schema...";
			this.openSchemaToolStripMenuItem.Click += new System.EventHandler(this.OpenSchemaClick);
			// 
			// openDataToolStripMenuItem
			// 
			this.openDataToolStripMenuItem.Name = "openDataToolStripMenuItem";
			this.openDataToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openDataToolStripMenuItem.Text = "&Open Data...";
			this.openDataToolStripMenuItem.Click += new System.EventHandler(this.OpenDataClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			// 
			// saveNodeToolStripMenuItem
			// 
			this.saveNodeToolStripMenuItem.Name = "saveNodeToolStripMenuItem";
			this.saveNodeToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveNodeToolStripMenuItem.Text = "Save &Node To File...";
			this.saveNodeToolStripMenuItem.Click += new System.EventHandler(this.SaveNodeClick);
			// 
			// saveSelectionToolStripMenuItem
			// 
			this.saveSelectionToolStripMenuItem.Name = "saveSelectionToolStripMenuItem";
			this.saveSelectionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.S)));
			this.saveSelectionToolStripMenuItem.Text = "Save Selected &Bytes To File...";
			this.saveSelectionToolStripMenuItem.Click += new System.EventHandler(this.SaveSelectionClick);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitClick);
			// 
			// searchToolStripMenuItem
			// 
			this.searchToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.findToolStripMenuItem,
			this.findNextToolStripMenuItem,
			this.goToToolStripMenuItem,
			this.filteredViewToolStripMenuItem});
			this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
			this.searchToolStripMenuItem.Text = "&Search";
			// 
			// findToolStripMenuItem
			// 
			this.findToolStripMenuItem.Name = "findToolStripMenuItem";
			this.findToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
			this.findToolStripMenuItem.Text = "&Find...";
			this.findToolStripMenuItem.Click += new System.EventHandler(this.FindClick);
			// 
			// findNextToolStripMenuItem
			// 
			this.findNextToolStripMenuItem.Name = "findNextToolStripMenuItem";
			this.findNextToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
			this.findNextToolStripMenuItem.Text = "Find &Next";
			this.findNextToolStripMenuItem.Click += new System.EventHandler(this.FindNextClick);
			// 
			// goToToolStripMenuItem
			// 
			this.goToToolStripMenuItem.Name = "goToToolStripMenuItem";
			this.goToToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.G)));
			this.goToToolStripMenuItem.Text = "&Go To Address...";
			this.goToToolStripMenuItem.Click += new System.EventHandler(this.GoToClick);
			// 
			// filteredViewToolStripMenuItem
			// 
			this.filteredViewToolStripMenuItem.Name = "filteredViewToolStripMenuItem";
			this.filteredViewToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.B)));
			this.filteredViewToolStripMenuItem.Text = "Filtered &View...";
			this.filteredViewToolStripMenuItem.Click += new System.EventHandler(this.FilteredViewClick);
			// 
			// viewToolStripMenuItem
			// 
			this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.expandAllToolStripMenuItem,
			this.alternativeViewToolStripMenuItem,
			this.jumpToPointerToolStripMenuItem,
			this.toolStripSeparator3,
			this.informationLogToolStripMenuItem});
			this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
			this.viewToolStripMenuItem.Text = "&View";
			// 
			// expandAllToolStripMenuItem
			// 
			this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
			this.expandAllToolStripMenuItem.Text = "&Expand All";
			this.expandAllToolStripMenuItem.Click += new System.EventHandler(this.ExpandAllClick);
			// 
			// alternativeViewToolStripMenuItem
			// 
			this.alternativeViewToolStripMenuItem.Name = "alternativeViewToolStripMenuItem";
			this.alternativeViewToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F4;
			this.alternativeViewToolStripMenuItem.Text = "&Alternative View";
			this.alternativeViewToolStripMenuItem.Click += new System.EventHandler(this.AlternativeViewClick);
			// 
			// jumpToPointerToolStripMenuItem
			// 
			this.jumpToPointerToolStripMenuItem.Name = "jumpToPointerToolStripMenuItem";
			this.jumpToPointerToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.J)));
			this.jumpToPointerToolStripMenuItem.Text = "&Jump To Pointer";
			this.jumpToPointerToolStripMenuItem.Click += new System.EventHandler(this.JumpToPointerClick);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			// 
			// informationLogToolStripMenuItem
			// 
			this.informationLogToolStripMenuItem.Name = "informationLogToolStripMenuItem";
			this.informationLogToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L)));
			this.informationLogToolStripMenuItem.Text = "&Information Log...";
			this.informationLogToolStripMenuItem.Click += new System.EventHandler(this.InformationLogClick);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.registerToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// registerToolStripMenuItem
			// 
			this.registerToolStripMenuItem.Name = "registerToolStripMenuItem";
			this.registerToolStripMenuItem.Text = "&Register...";
			this.registerToolStripMenuItem.Click += new System.EventHandler(this.RegisterClick);
			// 
			// viewerControl
			// 
			this.viewerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.viewerControl.Location = new System.Drawing.Point(0, 24);
			this.viewerControl.Name = "viewerControl";
			this.viewerControl.Size = new System.Drawing.Size(975, 692);
			this.viewerControl.TabIndex = 1;
			this.viewerControl.SelectedNodeChanged += new ViewerControl.SelectedNodeChangedEventHandler(this.ViewerControl_SelectedNodeChanged);
			this.viewerControl.BinError += new Gartalia.BinaryDOM.BinEventHandler(this.ViewerControl_BinError);
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.statusLabel,
			this.licenseLabel});
			this.statusStrip.Location = new System.Drawing.Point(0, 716);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(975, 22);
			this.statusStrip.TabIndex = 2;
			// 
			// statusLabel
			// 
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Spring = true;
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// licenseLabel
			// 
			this.licenseLabel.Name = "licenseLabel";
			// 
			// imageListSeverity
			// 
			this.imageListSeverity.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageListSeverity.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListSeverity.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(975, 738);
			this.Controls.Add(this.viewerControl);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.menuStrip);
			this.MainMenuStrip = this.menuStrip;
			this.Name = "MainForm";
			this.Text = "Data Viewer";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.menuStrip.ResumeLayout(false);
			this.menuStrip.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openSchemaToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openDataToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem saveNodeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveSelectionToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem findToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem findNextToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem goToToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem filteredViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem expandAllToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem alternativeViewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem jumpToPointerToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem informationLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem registerToolStripMenuItem;
		private ViewerControl viewerControl;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;
		private System.Windows.Forms.ToolStripStatusLabel licenseLabel;
		private System.Windows.Forms.ImageList imageListSeverity;
	}
}

namespace Gartalia.DataViewer
{
	partial class BinPathForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BinPathForm));
			this.b_find = new System.Windows.Forms.Button();
			this.b_cancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.t_query = new System.Windows.Forms.TextBox();
			this.b_help = new System.Windows.Forms.Button();
			this.helpProvider = new System.Windows.Forms.HelpProvider();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.r_current = new System.Windows.Forms.RadioButton();
			this.r_root = new System.Windows.Forms.RadioButton();
			this.viewerControl = new ViewerControl();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// b_find
			// 
			this.b_find.Location = new System.Drawing.Point(709, 70);
			this.b_find.Margin = new System.Windows.Forms.Padding(4);
			this.b_find.Name = "b_find";
			this.b_find.Size = new System.Drawing.Size(132, 34);
			this.b_find.TabIndex = 4;
			this.b_find.Text = "&Find";
			this.b_find.UseVisualStyleBackColor = true;
			this.b_find.Click += new System.EventHandler(this.FindClick);
			// 
			// b_cancel
			// 
			this.b_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.b_cancel.Location = new System.Drawing.Point(569, 70);
			this.b_cancel.Margin = new System.Windows.Forms.Padding(4);
			this.b_cancel.Name = "b_cancel";
			this.b_cancel.Size = new System.Drawing.Size(132, 34);
			this.b_cancel.TabIndex = 3;
			this.b_cancel.Text = "&Cancel";
			this.b_cancel.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 5);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(257, 17);
			this.label1.TabIndex = 2;
			this.label1.Text = "Please enter path or element to filter by";
			// 
			// t_query
			// 
			this.t_query.Location = new System.Drawing.Point(4, 26);
			this.t_query.Margin = new System.Windows.Forms.Padding(4);
			this.t_query.Name = "t_query";
			this.t_query.Size = new System.Drawing.Size(776, 22);
			this.t_query.TabIndex = 1;
			this.t_query.Text = "child";
			// 
			// b_help
			// 
			this.b_help.Image = ((System.Drawing.Image)(resources.GetObject("b_help.Image")));
			this.b_help.Location = new System.Drawing.Point(789, 22);
			this.b_help.Margin = new System.Windows.Forms.Padding(4);
			this.b_help.Name = "b_help";
			this.b_help.Size = new System.Drawing.Size(40, 32);
			this.b_help.TabIndex = 2;
			this.b_help.UseVisualStyleBackColor = true;
			this.b_help.Click += new System.EventHandler(this.HelpClick);
			// 
			// helpProvider
			// 
			this.helpProvider.HelpNamespace = System.IO.Path.Combine(ViewerUtil.HelpPath, "BinPath.htm");
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.r_current);
			this.groupBox1.Controls.Add(this.r_root);
			this.groupBox1.Location = new System.Drawing.Point(4, 58);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
			this.groupBox1.Size = new System.Drawing.Size(257, 46);
			this.groupBox1.TabIndex = 9;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "What to filter:";
			// 
			// r_current
			// 
			this.r_current.AutoSize = true;
			this.r_current.Location = new System.Drawing.Point(116, 17);
			this.r_current.Margin = new System.Windows.Forms.Padding(4);
			this.r_current.Name = "r_current";
			this.r_current.Size = new System.Drawing.Size(113, 21);
			this.r_current.TabIndex = 1;
			this.r_current.Text = "Selected &tree";
			this.r_current.UseVisualStyleBackColor = true;
			// 
			// r_root
			// 
			this.r_root.AutoSize = true;
			this.r_root.Location = new System.Drawing.Point(9, 17);
			this.r_root.Margin = new System.Windows.Forms.Padding(4);
			this.r_root.Name = "r_root";
			this.r_root.Size = new System.Drawing.Size(93, 21);
			this.r_root.TabIndex = 0;
			this.r_root.Text = "&Document";
			this.r_root.UseVisualStyleBackColor = true;
			// 
			// viewerControl
			// 
			this.viewerControl.Address = ((long)(-1));
			this.viewerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.viewerControl.Location = new System.Drawing.Point(0, 115);
			this.viewerControl.Margin = new System.Windows.Forms.Padding(5);
			this.viewerControl.Name = "viewerControl";
			this.viewerControl.RootNode = null;
			this.viewerControl.Size = new System.Drawing.Size(845, 440);
			this.viewerControl.TabIndex = 8;
			this.viewerControl.TabStop = false;
			// 
			// BinPathForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.b_cancel;
			this.ClientSize = new System.Drawing.Size(845, 555);
			this.Controls.Add(this.viewerControl);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.b_help);
			this.Controls.Add(this.t_query);
			this.Controls.Add(this.b_cancel);
			this.Controls.Add(this.b_find);
			this.HelpButton = true;
			this.helpProvider.SetHelpKeyword(this, "BinPath");
			this.helpProvider.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Index);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MinimumSize = new System.Drawing.Size(863, 256);
			this.Name = "BinPathForm";
			this.Padding = new System.Windows.Forms.Padding(0, 115, 0, 0);
			this.helpProvider.SetShowHelp(this, true);
			this.Text = "Filtered View";
			this.Load += new System.EventHandler(this.BinPathForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button b_find;
		private System.Windows.Forms.Button b_cancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox t_query;
		private System.Windows.Forms.Button b_help;
		private System.Windows.Forms.HelpProvider helpProvider;
		private ViewerControl viewerControl;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton r_current;
		private System.Windows.Forms.RadioButton r_root;

	}
}

namespace Gartalia.DataViewer
{
	partial class AlternativeViewForm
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
			this.viewerControl = new ViewerControl();
			this.SuspendLayout();
			// 
			// viewerControl
			// 
			this.viewerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.viewerControl.Location = new System.Drawing.Point(0, 0);
			this.viewerControl.Name = "viewerControl";
			this.viewerControl.Size = new System.Drawing.Size(975, 692);
			this.viewerControl.TabIndex = 0;
			// 
			// AlternativeViewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(975, 692);
			this.Controls.Add(this.viewerControl);
			this.Name = "AlternativeViewForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Alternative View";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AlternativeViewForm_FormClosed);
			this.ResumeLayout(false);

		}

		#endregion

		private ViewerControl viewerControl;
	}
}

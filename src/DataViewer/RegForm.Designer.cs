using System.ComponentModel;

namespace Gartalia.DataViewer;

partial class RegForm
{
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer? components = null;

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
        ComponentResourceManager resources = new ComponentResourceManager(typeof(RegForm));
        this.regControl1 = new Gartalia.DataViewer.RegControl();
        this.SuspendLayout();
        // 
        // regControl1
        // 
        this.regControl1.Location = new System.Drawing.Point(-3, 0);
        this.regControl1.Margin = new System.Windows.Forms.Padding(5);
        this.regControl1.Name = "regControl1";
        this.regControl1.Size = new System.Drawing.Size(735, 158);
        this.regControl1.TabIndex = 0;
        this.regControl1.Done += this.RegControl1_Done;
        // 
        // RegForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(732, 150);
        this.Controls.Add(this.regControl1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Margin = new System.Windows.Forms.Padding(4);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "RegForm";
        this.ShowInTaskbar = false;
        this.Text = "Software Registration";
        this.ResumeLayout(false);
    }

    #endregion

    private RegControl regControl1;
}

namespace Gartalia.DataViewer;

partial class RegControl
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
        l_current_reg = new Label();
        b_cancel = new Button();
        b_ok = new Button();
        label2 = new Label();
        label3 = new Label();
        t_licensed_to = new TextBox();
        label4 = new Label();
        t_reg_code = new TextBox();
        SuspendLayout();
        // 
        // l_current_reg
        // 
        l_current_reg.AutoSize = true;
        l_current_reg.Location = new Point(116, 10);
        l_current_reg.Name = "l_current_reg";
        l_current_reg.Size = new Size(27, 13);
        l_current_reg.TabIndex = 0;
        l_current_reg.Text = "N/A";
        // 
        // b_cancel
        // 
        b_cancel.Location = new Point(468, 94);
        b_cancel.Name = "b_cancel";
        b_cancel.Size = new Size(75, 23);
        b_cancel.TabIndex = 1;
        b_cancel.Text = "Cancel";
        b_cancel.UseVisualStyleBackColor = true;
        b_cancel.Click += B_cancel_Click;
        // 
        // b_ok
        // 
        b_ok.Location = new Point(387, 94);
        b_ok.Name = "b_ok";
        b_ok.Size = new Size(75, 23);
        b_ok.TabIndex = 2;
        b_ok.Text = "OK";
        b_ok.UseVisualStyleBackColor = true;
        b_ok.Click += B_ok_Click;
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new Point(7, 10);
        label2.Name = "label2";
        label2.Size = new Size(103, 13);
        label2.TabIndex = 5;
        label2.Text = "Current Registration:";
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new Point(7, 43);
        label3.Name = "label3";
        label3.Size = new Size(65, 13);
        label3.TabIndex = 6;
        label3.Text = "Licensed to:";
        // 
        // t_licensed_to
        // 
        t_licensed_to.Location = new Point(122, 40);
        t_licensed_to.Name = "t_licensed_to";
        t_licensed_to.Size = new Size(421, 20);
        t_licensed_to.TabIndex = 7;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new Point(7, 71);
        label4.Name = "label4";
        label4.Size = new Size(94, 13);
        label4.TabIndex = 8;
        label4.Text = "Registration Code:";
        // 
        // t_reg_code
        // 
        t_reg_code.Location = new Point(122, 68);
        t_reg_code.Name = "t_reg_code";
        t_reg_code.Size = new Size(421, 20);
        t_reg_code.TabIndex = 9;
        // 
        // RegControl
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(t_reg_code);
        Controls.Add(label4);
        Controls.Add(t_licensed_to);
        Controls.Add(label3);
        Controls.Add(label2);
        Controls.Add(b_ok);
        Controls.Add(b_cancel);
        Controls.Add(l_current_reg);
        Name = "RegControl";
        Size = new Size(550, 126);
        Load += RegControl_Load;
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private Label l_current_reg;
    private Button b_cancel;
    private Button b_ok;
    private Label label2;
    private Label label3;
    private TextBox t_licensed_to;
    private Label label4;
    private TextBox t_reg_code;
}

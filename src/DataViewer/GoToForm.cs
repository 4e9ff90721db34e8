/*
 * Dialog that reads a byte offset typed in decimal or hexadecimal and exposes it through Offset
 * once it closes with OK. The notation choice is restored from settings on load and saved only
 * after a successful parse. Empty input does nothing, and unparsable input shows a message box
 * while the dialog stays open.
 */
namespace Gartalia.DataViewer {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.Windows.Forms;
	using Properties;

	/// <summary>
	/// Form for go to.
	/// </summary>
	public class GoToForm : Form {
		private IContainer components;
		private Label label1;
		private TextBox t_offset;
		private GroupBox groupBox1;
		private RadioButton r_hex;
		private RadioButton r_decimal;
		private Button b_jump;
		private Button b_cancel;

		/// <summary>
		/// Constructor.
		/// </summary>
		public GoToForm() => InitializeComponent();

		/// <summary>
		/// Jump click.
		/// </summary>
		private void JumpClick(object sender, EventArgs e) {

			if (t_offset.Text.Length == 0) {
				return;
			}

			try {
				// Hex "1F" gives 31; AllowHexSpecifier rejects a "0x" prefix or sign, and
				// "FFFFFFFFFFFFFFFF" parses to -1.
				Offset =
					r_decimal.Checked
					? long.Parse(t_offset.Text, NumberStyles.Integer)
					: long.Parse(t_offset.Text, NumberStyles.AllowHexSpecifier);

				// Saving here, after parsing, means a failed entry leaves the stored notation
				// unchanged.
				Settings.Default.HexOffset = r_hex.Checked;
				Settings.Default.Save();

				DialogResult = DialogResult.OK;
			}
			catch (Exception) {
				// Format and overflow errors both land here, such as twenty decimal digits; Offset
				// keeps its previous value.
				InvalidString();
				return;
			}
		}

		/// <summary>
		/// Get the offset.
		/// </summary>
		public long Offset {
			get;
			private set;
		}


		/// <summary>
		/// Invalid string given.
		/// </summary>
		private static void InvalidString() {
			_ = MessageBox.Show(
				"Cannot convert entered string to a valid numner",
				"Error Message",
				MessageBoxButtons.OK);
		}

		/// <summary>
		/// Sets exactly one radio button, so JumpClick always has a notation to parse with.
		/// </summary>
		private void GoToForm_Load(object sender, EventArgs e) {
			if (Settings.Default.HexOffset) {
				r_hex.Checked = true;
			} else {
				r_decimal.Checked = true;
			}
		}

		/// <summary>
		/// Release resources.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Build the form layout.
		/// </summary>
		private void InitializeComponent() {
			var resources = new ComponentResourceManager(typeof(GoToForm));
			label1 = new Label();
			t_offset = new TextBox();
			groupBox1 = new GroupBox();
			r_hex = new RadioButton();
			r_decimal = new RadioButton();
			b_jump = new Button();
			b_cancel = new Button();
			groupBox1.SuspendLayout();
			SuspendLayout();

			label1.AutoSize = true;
			label1.Location = new Point(19, 16);
			label1.Margin = new Padding(4, 0, 4, 0);
			label1.Name = "label1";
			label1.Size = new Size(213, 17);
			label1.TabIndex = 1;
			label1.Text = "Offset in bytes from the file start:";

			t_offset.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 204);
			t_offset.Location = new Point(23, 50);
			t_offset.Margin = new Padding(4);
			t_offset.Name = "t_offset";
			t_offset.Size = new Size(204, 30);
			t_offset.TabIndex = 0;

			groupBox1.Controls.Add(r_hex);
			groupBox1.Controls.Add(r_decimal);
			groupBox1.Location = new Point(236, 16);
			groupBox1.Margin = new Padding(4);
			groupBox1.Name = "groupBox1";
			groupBox1.Padding = new Padding(4);
			groupBox1.Size = new Size(145, 71);
			groupBox1.TabIndex = 3;
			groupBox1.TabStop = false;
			groupBox1.Text = "Notation";

			r_hex.AutoSize = true;
			r_hex.Location = new Point(9, 42);
			r_hex.Margin = new Padding(4);
			r_hex.Name = "r_hex";
			r_hex.Size = new Size(101, 21);
			r_hex.TabIndex = 1;
			r_hex.Text = "&Hexdecimal";
			r_hex.UseVisualStyleBackColor = true;

			r_decimal.AutoSize = true;
			r_decimal.Location = new Point(9, 21);
			r_decimal.Margin = new Padding(4);
			r_decimal.Name = "r_decimal";
			r_decimal.Size = new Size(79, 21);
			r_decimal.TabIndex = 0;
			r_decimal.Text = "&Decimal";
			r_decimal.UseVisualStyleBackColor = true;

			b_jump.Location = new Point(391, 16);
			b_jump.Margin = new Padding(4);
			b_jump.Name = "b_jump";
			b_jump.Size = new Size(100, 28);
			b_jump.TabIndex = 4;
			b_jump.Text = "Jump";
			b_jump.UseVisualStyleBackColor = true;
			b_jump.Click += JumpClick;

			b_cancel.DialogResult = DialogResult.Cancel;
			b_cancel.Location = new Point(391, 53);
			b_cancel.Margin = new Padding(4);
			b_cancel.Name = "b_cancel";
			b_cancel.Size = new Size(100, 28);
			b_cancel.TabIndex = 5;
			b_cancel.Text = "Cancel";
			b_cancel.UseVisualStyleBackColor = true;

			AcceptButton = b_jump;
			AutoScaleDimensions = new SizeF(8F, 16F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = b_cancel;
			ClientSize = new Size(513, 98);
			Controls.Add(b_cancel);
			Controls.Add(b_jump);
			Controls.Add(groupBox1);
			Controls.Add(t_offset);
			Controls.Add(label1);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = (Icon)resources.GetObject("$this.Icon");
			Margin = new Padding(4);
			Name = "GoToForm";
			Text = "Go to to Address";
			Load += GoToForm_Load;
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}

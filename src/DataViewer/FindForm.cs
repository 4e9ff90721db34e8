/*
 * Dialog that collects a byte pattern to search for, typed either as text or as raw bytes in a hex
 * box. On load it restores the last chosen mode from settings and enables only the matching input.
 * Find rejects an empty pattern, saves the mode and closes with OK, after which the caller reads
 * Bytes. Bytes is rebuilt from the active input on every read.
 */
namespace Gartalia.DataViewer {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;
	using Be.Windows.Forms;
	using Properties;

	/// <summary>
	/// Find form.
	/// </summary>
	public class FindForm : Form {
		private IContainer components;
		private GroupBox groupBox1;
		private RadioButton r_hex;
		private RadioButton r_text;
		private Button b_find;
		private Button b_cancel;
		private HexBox t_hex;
		private TextBox t_find_text;

		/// <summary>
		/// Create a new instance of this class.
		/// </summary>
		public FindForm() => InitializeComponent();

		/// <summary>
		/// On find click.
		/// </summary>
		private void FindClick(object sender, EventArgs e) {

			// Find is also the accept button but sets no DialogResult itself, so returning here
			// keeps the dialog open.
			if (Bytes.Length == 0) {
				//Invalid input.
				return;
			}

			Settings.Default.HexFind = r_hex.Checked;
			Settings.Default.Save();

			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Bytes to find.
		/// </summary>
		public byte[] Bytes {
			get {
				if (r_text.Checked) {
					// ASCII turns characters outside its range into '?', so typing "é" searches
					// for the single byte 0x3F.
					return Encoding.ASCII.GetBytes(t_find_text.Text);
				}
				// The cast holds because load always installs a DynamicByteProvider before the
				// user can press Find.
				return ((DynamicByteProvider)t_hex.ByteProvider).Bytes.ToArray();
			}
		}

		/// <summary>
		/// On load.
		/// </summary>
		private void FindForm_Load(object sender, EventArgs e) {

			// Each load starts the hex input from an empty buffer.
			t_hex.ByteProvider = new Be.Windows.Forms.DynamicByteProvider(Array.Empty<byte>());

			if (Settings.Default.HexFind) {
				r_hex.Checked = true;
			} else {
				r_text.Checked = true;
			}

			UpdateForm();
		}

		/// <summary>
		/// Redraw the form.
		/// </summary>
		private void UpdateForm() {
			// Exactly one of the two inputs is enabled, matching the checked mode.
			t_hex.Enabled = r_hex.Checked;
			t_find_text.Enabled = !r_hex.Checked;
		}

		/// <summary>
		/// Text changed.
		/// </summary>
		private void TextCheckedChanged(object sender, EventArgs e) => UpdateForm();

		/// <summary>
		/// Hex checked.
		/// </summary>
		private void HexCheckedChanged(object sender, EventArgs e) => UpdateForm();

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
			var resources = new ComponentResourceManager(typeof(FindForm));
			groupBox1 = new GroupBox();
			t_hex = new HexBox();
			t_find_text = new TextBox();
			r_hex = new RadioButton();
			r_text = new RadioButton();
			b_find = new Button();
			b_cancel = new Button();
			groupBox1.SuspendLayout();
			SuspendLayout();

			groupBox1.Controls.Add(t_hex);
			groupBox1.Controls.Add(t_find_text);
			groupBox1.Controls.Add(r_hex);
			groupBox1.Controls.Add(r_text);
			groupBox1.Location = new Point(28, 15);
			groupBox1.Margin = new Padding(4);
			groupBox1.Name = "groupBox1";
			groupBox1.Padding = new Padding(4);
			groupBox1.Size = new Size(752, 150);
			groupBox1.TabIndex = 0;
			groupBox1.TabStop = false;
			groupBox1.Text = "Search file for:";

			t_hex.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
			t_hex.Location = new Point(136, 58);
			t_hex.Margin = new Padding(4);
			t_hex.Name = "t_hex";
			t_hex.ShadowSelectionColor = Color.FromArgb(100, 60, 188, 255);
			t_hex.Size = new Size(595, 74);
			t_hex.TabIndex = 3;

			t_find_text.Location = new Point(136, 25);
			t_find_text.Margin = new Padding(4);
			t_find_text.Name = "t_find_text";
			t_find_text.Size = new Size(593, 22);
			t_find_text.TabIndex = 0;

			r_hex.AutoSize = true;
			r_hex.Location = new Point(21, 58);
			r_hex.Margin = new Padding(4);
			r_hex.Name = "r_hex";
			r_hex.Size = new Size(101, 21);
			r_hex.TabIndex = 0;
			r_hex.Text = "&Hexdecimal";
			r_hex.UseVisualStyleBackColor = true;
			r_hex.CheckedChanged += HexCheckedChanged;

			r_text.AutoSize = true;
			r_text.Location = new Point(21, 26);
			r_text.Margin = new Padding(4);
			r_text.Name = "r_text";
			r_text.Size = new Size(56, 21);
			r_text.TabIndex = 0;
			r_text.Text = "&Text";
			r_text.UseVisualStyleBackColor = true;
			r_text.CheckedChanged += TextCheckedChanged;

			b_find.Location = new Point(559, 172);
			b_find.Margin = new Padding(4);
			b_find.Name = "b_find";
			b_find.Size = new Size(100, 28);
			b_find.TabIndex = 4;
			b_find.Text = "&Find";
			b_find.UseVisualStyleBackColor = true;
			b_find.Click += FindClick;

			b_cancel.DialogResult = DialogResult.Cancel;
			b_cancel.Location = new Point(680, 172);
			b_cancel.Margin = new Padding(4);
			b_cancel.Name = "b_cancel";
			b_cancel.Size = new Size(100, 28);
			b_cancel.TabIndex = 5;
			b_cancel.Text = "Cancel";
			b_cancel.UseVisualStyleBackColor = true;

			AcceptButton = b_find;
			AutoScaleDimensions = new SizeF(8F, 16F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = b_cancel;
			ClientSize = new Size(801, 219);
			Controls.Add(b_cancel);
			Controls.Add(b_find);
			Controls.Add(groupBox1);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = (Icon)resources.GetObject("$this.Icon");
			Margin = new Padding(4);
			Name = "FindForm";
			Text = "Find";
			Load += FindForm_Load;
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			ResumeLayout(false);
		}
	}
}

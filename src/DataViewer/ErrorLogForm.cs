/*
 * Shows every entry of the shared ViewerUtil.ErrorLog as one row in a list view, with each row's
 * icon index taken from ErrorLog.SeverityToIdx of that entry's severity. The rows are rebuilt from
 * the shared log when the form loads and again after Clear Log empties that log.
 */
namespace Gartalia.DataViewer {
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Error log form.
	/// </summary>
	public class ErrorLogForm : Form {
		private IContainer components;
		private ListView listView;
		private Button b_close;
		private Button b_clear;

		/// <summary>
		/// Box image list.
		/// </summary>
		public ImageList ImageList {
			// SeverityToIdx values index into this list, so rows show icons only once a matching
			// list is assigned.
			get => listView.SmallImageList;
			set => listView.SmallImageList = value;
		}

		/// <summary>
		/// Create a new instance of this class.
		/// </summary>
		public ErrorLogForm() => InitializeComponent();

		/// <summary>
		/// Clear log click.
		/// </summary>
		private void ClearClick(object sender, System.EventArgs e) {
			// The shared log is emptied first, so the redraw that follows leaves the view with no
			// rows.
			ViewerUtil.ErrorLog.Clear();
			Redraw();
		}

		/// <summary>
		/// Redraw the log.
		/// </summary>
		private void Redraw() {
			// Redraw runs more than once per form, so old rows are dropped before re-adding to
			// avoid duplicates.
			listView.Items.Clear();
			foreach (ErrorLogItem item in ViewerUtil.ErrorLog.Items) {
				listView.Items.Add(item.Message, ErrorLog.SeverityToIdx(item.Severity));
			}
		}

		/// <summary>
		/// On load.
		/// </summary>
		private void ErrorLogForm_Load(object sender, System.EventArgs e) => Redraw();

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
			var resources = new ComponentResourceManager(typeof(ErrorLogForm));
			listView = new ListView();
			b_close = new Button();
			b_clear = new Button();
			SuspendLayout();

			listView.Dock = DockStyle.Fill;
			listView.Location = new Point(0, 0);
			listView.Name = "listView";
			listView.Size = new Size(1017, 585);
			listView.TabIndex = 0;
			listView.UseCompatibleStateImageBehavior = false;
			listView.View = View.List;

			b_close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			b_close.DialogResult = DialogResult.Cancel;
			b_close.Location = new Point(890, 584);
			b_close.Name = "b_close";
			b_close.Size = new Size(124, 22);
			b_close.TabIndex = 1;
			b_close.Text = "Close";
			b_close.UseVisualStyleBackColor = true;

			b_clear.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			b_clear.Location = new Point(761, 584);
			b_clear.Name = "b_clear";
			b_clear.Size = new Size(123, 22);
			b_clear.TabIndex = 2;
			b_clear.Text = "Clear Log";
			b_clear.UseVisualStyleBackColor = true;
			b_clear.Click += ClearClick;

			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = b_close;
			ClientSize = new Size(1017, 605);
			Controls.Add(b_clear);
			Controls.Add(b_close);
			Controls.Add(listView);
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "ErrorLogForm";
			Padding = new Padding(0, 0, 0, 20);
			Text = "Information Log";
			Load += ErrorLogForm_Load;
			ResumeLayout(false);
		}
	}
}

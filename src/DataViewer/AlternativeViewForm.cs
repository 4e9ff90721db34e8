using System.Windows.Forms;
using Gartalia.BinaryDOM;

namespace Gartalia.DataViewer
{
	/// <summary>
	/// Window that shows a node's alternative view in a viewer of its own
	/// </summary>
	public partial class AlternativeViewForm : Form
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AlternativeViewForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Get/Set the root of the shown tree; null leaves the viewer empty
		/// </summary>
		public BinNode RootNode
		{
			get
			{
				return viewerControl.RootNode;
			}
			set
			{
				viewerControl.RootNode = value;
				viewerControl.ExpandRoot(false);
			}
		}

		/// <summary>
		/// Get the viewer that fills the window
		/// </summary>
		public ViewerControl Viewer
		{
			get
			{
				return viewerControl;
			}
		}

		private void AlternativeViewForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// ViewerControl.Dispose leaves the root's store open; Clear disposes it.
			viewerControl.Clear();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Escape closes the window, as Cancel does in the other dialogs.
			if (keyData == Keys.Escape)
			{
				Close();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}
}

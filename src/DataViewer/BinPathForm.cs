using Be.Windows.Forms;
using System;
using System.Linq;
using System.Windows.Forms;
using Gartalia.BinaryDOM;
using System.IO;

namespace Gartalia.DataViewer
{
	/// <summary>
	/// Dialog class for collecting
	/// </summary>
	public partial class BinPathForm : Form
	{
		#region ================================================== CLASS MEMBERS

		/// <summary>
		/// Our result node
		/// </summary>
		private readonly BinNode m_resultNode = new BinStruct();

		#endregion

		#region ---------------------------------------------------- Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public BinPathForm()
		{
			InitializeComponent();
		}

		#endregion

		# region ====================================================== PROPERTIES

		/// <summary>
		/// get the Query string
		/// </summary>
		public string Query
		{
			get
			{
				return t_query.Text;
			}
			set
			{
				t_query.Text = value;
			}
		}


		/// <summary>
		/// Get/Set the root node of the document
		/// </summary>
		public BinNode NodeRoot { get; set; }


		/// <summary>
		/// Get/Set the currently selected node
		/// </summary>
		public BinNode NodeCurrent { get; set; }


		# endregion

		///////////////////////////////////////////////////// EVENT HANDLERS //////

		#region ============================================== EVENT HANDLERS


		/// <summary>
		/// Event handler for when the "Find" button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FindClick(object sender, EventArgs e)
		{
			//	persist what we have changed the values to
			Properties.Settings.Default.BinPathSearchDoc = r_root.Checked;
			// Settings are saved before the null checks, so the query and scope persist even when
			// no lookup runs.
			Properties.Settings.Default.BinPathSearchString = t_query.Text;
			Properties.Settings.Default.Save();

			//	are we ok?
			if ((NodeRoot != null) && (NodeCurrent != null) && (Query != null))
			{
				//	
				//	test our query
				//
				BinNode node;

				// Cleared before the lookup so that a failed query leaves the viewer empty instead
				// of still showing the previous match.
				viewerControl.Clear();

				//	use the root or the current
				try
				{
					// The scope radio buttons decide where the query starts; any exception from
					// the lookup, including a malformed query, lands in the handler below.
					node = ( r_root.Checked ? NodeRoot : NodeCurrent).SelectSingleNode(Query);

					viewerControl.RootNode = node;
					viewerControl.ExpandRoot(false);

				}
				catch (Exception ex)
				{
					string text = "Error looking up '" + Query + "' : " + ex.Message;

					//	no dice..wtf?
					ViewerUtil.ErrorLog.Add(Severity.Warning, text);

					MessageBox.Show(text, "Lookup Error");

					//	clear it out..sorry.
					m_resultNode.ChildNodes.Clear();
				}

			} // end if
		}

		private void HelpClick(object sender, System.EventArgs e)
		{
			string helppath = Path.Combine(ViewerUtil.HelpPath, "BinaryViewer.chm::/binpath.htm");

			// hh.exe opens the page inside the compiled help file; the "::/" part names the topic
			// within the .chm.
			System.Diagnostics.Process.Start("hh.exe", helppath);
		}

		private void BinPathForm_Load(object sender, EventArgs e)
		{
			BinSchemaItem item = new BinSchemaItem() { Name = "Results" };
			BinSchemaType type = new BinSchemaType(BinTypeCode.ITEM_STRUCT);

			//	build up our result node
			m_resultNode.SchemaInfo = new BinSchemaInfo(item, type, false);

			m_resultNode.SchemaInfo.SchemaItem.Name = "Results";

			//	check our current setting
			if (Properties.Settings.Default.BinPathSearchDoc)
			{
				r_root.Checked = true;
			}
			else
			{
				// Exactly one scope button is checked on load, so the Find handler's r_root test
				// always matches a visible choice.
				r_current.Checked = true;
			}

			//	populate with current setting
			t_query.Text = Properties.Settings.Default.BinPathSearchString;
		}
		#endregion
	}
}

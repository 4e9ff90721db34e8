using System;
using System.IO;
using System.Windows.Forms;
using Gartalia.BinaryDOM;
using Gartalia.DOMUtils;
using Gartalia.DataViewer.Properties;

namespace Gartalia.DataViewer
{
	/// <summary>
	/// Main window: one viewer, with a menu for its jobs and the log and register dialogs
	/// </summary>
	public partial class MainForm : Form
	{
		private readonly string[] m_args;

		/// <summary>
		/// The loaded schemas; null while the licence check refuses
		/// </summary>
		private BinSchemaSet m_schemas;

		/// <summary>
		/// The open document, closed when another one is opened
		/// </summary>
		private BinStreamDocument m_document;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="args">Schema files, then the data file last</param>
		public MainForm(string[] args)
		{
			InitializeComponent();
			// The order follows ErrorLog.SeverityToIdx: Error, Warning, Info.
			imageListSeverity.Images.Add(SystemIcons.Error);
			imageListSeverity.Images.Add(SystemIcons.Warning);
			imageListSeverity.Images.Add(SystemIcons.Information);
			m_args = args;
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			CreateSchemaSet();
			if (m_schemas != null && m_args.Length > 0)
			{
				for (int i = 0; i < m_args.Length - 1; i++)
					OpenSchema(m_args[i]);
				OpenData(m_args[m_args.Length - 1]);
			}
		}

		/// <summary>
		/// Creates the schema set and loads the schema folder. The set's constructor runs the
		/// licence check; when it refuses, the window says why and only Register can help.
		/// </summary>
		private void CreateSchemaSet()
		{
			try
			{
				m_schemas = new BinSchemaSet();
				m_schemas.LoadSchemas();
				licenseLabel.Text = ViewerUtil.LicenseInfo;
			}
			catch (Exception ex)
			{
				m_schemas = null;
				ViewerUtil.ErrorLog.Add(Severity.Error, ex.Message);
				licenseLabel.Text = "Cannot open files (" + ex.Message + "). Use Help > Register.";
			}
			openSchemaToolStripMenuItem.Enabled = openDataToolStripMenuItem.Enabled = m_schemas != null;
			CopyErrors();
		}

		private void OpenSchema(string file)
		{
			bool loaded = m_schemas.LoadSchema(file);
			CopyErrors();
			statusLabel.Text = loaded ? "Schema " + file + " loaded" : "Schema " + file + " not loaded: see View > Information Log";
		}

		private void OpenData(string file)
		{
			viewerControl.Clear();
			if (m_document != null)
				m_document.Close();
			m_document = null;
			try
			{
				m_document = m_schemas.LoadDocument(file, true, Settings.Default.DetectDependencies);
			}
			catch (Exception ex)
			{
				ViewerUtil.ErrorLog.Add(Severity.Error, file + ": " + ex.Message);
			}
			CopyErrors();
			if (m_document == null)
			{
				Text = "Data Viewer";
				statusLabel.Text = "Cannot open " + file + ": see View > Information Log";
				return;
			}
			viewerControl.RootNode = m_document;
			viewerControl.ExpandRoot(true);
			Text = "Data Viewer - " + Path.GetFileName(file);
		}

		/// <summary>
		/// Moves the schema and document errors of the set into the shared log.
		/// </summary>
		private void CopyErrors()
		{
			if (m_schemas == null)
				return;
			foreach (BinSchemaValidationEntry entry in m_schemas.SchemaErrors)
				foreach (BinValidationEventArgs e in entry)
					ViewerUtil.ErrorLog.Add(ToSeverity(e.Severity),
						entry.File + (e.Exception.LineNumber >= 0 ? " line " + e.Exception.LineNumber : "") + ": " + e.Exception.Message);
			foreach (BinDocumentValidationEntry entry in m_schemas.DocumentErrors)
				foreach (BinEventArgs e in entry)
					ViewerUtil.ErrorLog.Add(ToSeverity(e.Severity),
						(entry.Document != null ? entry.Document.Name : "Document") + (e.Exception.Position >= 0 ? " at " + e.Exception.Position : "") + ": " + e.Exception.Message);
			m_schemas.ClearErrors();
		}

		private static Severity ToSeverity(SeverityType severity)
		{
			switch (severity)
			{
				case SeverityType.Error: return Severity.Error;
				case SeverityType.Warning: return Severity.Warning;
				default: return Severity.Info;
			}
		}

		private void ViewerControl_BinError(object sender, BinEventArgs e)
		{
			ViewerUtil.ErrorLog.Add(ToSeverity(e.Severity), e.Exception.Message);
			statusLabel.Text = e.Exception.Message;
		}

		private void ViewerControl_SelectedNodeChanged(object source, BinNode selectedNode)
		{
			statusLabel.Text = selectedNode == null ? "" :
				selectedNode.Description + "   position 0x" + selectedNode.Position.ToString("X") + ", size " + selectedNode.Size;
		}

		private void OpenSchemaClick(object sender, EventArgs e)
		{
			using (OpenFileDialog open = new OpenFileDialog() { Title = "Open Schema" })
			{
				if (open.ShowDialog() == DialogResult.OK)
					OpenSchema(open.FileName);
			}
		}

		private void OpenDataClick(object sender, EventArgs e)
		{
			using (OpenFileDialog open = new OpenFileDialog() { Title = "Open Data" })
			{
				if (open.ShowDialog() == DialogResult.OK)
					OpenData(open.FileName);
			}
		}

		private void SaveNodeClick(object sender, EventArgs e) => viewerControl.SaveSelectedNodeToFile();

		private void SaveSelectionClick(object sender, EventArgs e) => viewerControl.SaveSelectedBytesToFile();

		private void ExitClick(object sender, EventArgs e) => Close();

		private void FindClick(object sender, EventArgs e) => viewerControl.Find();

		private void FindNextClick(object sender, EventArgs e) => viewerControl.FindNext();

		private void GoToClick(object sender, EventArgs e) => viewerControl.GoToAddress();

		private void FilteredViewClick(object sender, EventArgs e) => viewerControl.FindBinPath();

		private void ExpandAllClick(object sender, EventArgs e) => viewerControl.ExpandAll();

		/// <summary>
		/// Shows the alternative view, or jumps when the node is a pointer.
		/// </summary>
		private void AlternativeViewClick(object sender, EventArgs e) => viewerControl.ShowAlternativeView(true);

		private void JumpToPointerClick(object sender, EventArgs e) => viewerControl.JumpToPointer();

		private void InformationLogClick(object sender, EventArgs e)
		{
			using (ErrorLogForm dlg = new ErrorLogForm() { ImageList = imageListSeverity })
				dlg.ShowDialog();
		}

		private void RegisterClick(object sender, EventArgs e)
		{
			using (RegForm dlg = new RegForm())
			{
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					if (m_schemas == null)
						CreateSchemaSet();
					else
						licenseLabel.Text = ViewerUtil.LicenseInfo;
				}
			}
		}
	}
}

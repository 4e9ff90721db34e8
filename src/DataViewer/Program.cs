using System;
using System.Windows.Forms;

namespace Gartalia.DataViewer
{
	static class Program
	{
		/// <summary>
		/// Starts the viewer. Arguments: schema files to load, then the data file to open, last.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm(args));
		}
	}
}

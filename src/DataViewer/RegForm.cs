/*
 * Hosts a RegControl in a fixed dialog and turns its Done event into a dialog result: OK when
 * registration succeeded, Cancel otherwise.
 */
using System.Resources;

namespace Gartalia.DataViewer;

public partial class RegForm : Form
{
    public RegForm()
    {
        InitializeComponent();
    }

    private void RegControl1_Done(object sender, EventArgs e)
    {
        DialogResult = regControl1.Updated ? DialogResult.OK : DialogResult.Cancel;
        Close();
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == Keys.Escape)
        {
            Close();
            // Returning true marks Escape as handled, so it is not processed further.
            return true;
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }
}

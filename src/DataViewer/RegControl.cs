/*
 * Shows the current license text on load. OK passes the typed name and code to Licenser.RegNow:
 * success sets Updated and raises Done, while failure only shows a message so the user can retry.
 * Cancel raises Done with Updated left false.
 */
using Gartalia.DOMUtils;

namespace Gartalia.DataViewer;

public partial class RegControl : UserControl
{
    public bool Updated = false;

    public RegControl()
    {
        InitializeComponent();
    }

    private void RegControl_Load(object sender, EventArgs e)
    {
        l_current_reg.Text = ViewerUtil.LicenseInfo;
    }

    public event EventHandler? Done;

    private void B_ok_Click(object sender, EventArgs e)
    {
        if (Licenser.RegNow(t_licensed_to.Text, t_reg_code.Text))
        {
            MessageBox.Show("Thank you for registering the software");
            // Updated is set before Done is raised, because the Done handler reads it to choose
            // the dialog result.
            Updated = true;
            Done(this, new());
        }
        else
            MessageBox.Show("Registration failed. Please make sure you entered registration information with no errors");
    }

    private void B_cancel_Click(object sender, EventArgs e)
    {
        Done(this, new());
    }
}

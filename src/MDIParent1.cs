using System.Windows.Forms;
using SQLPermissionsExtractor.PL;

namespace SQLPermissionsExtractor
{
    /// <summary>
    /// The main window: an MDI container holding the dashboard, which fills it.
    /// </summary>
    public partial class MDIParent1 : Form
    {
        public MDIParent1()
        {
            InitializeComponent();
            Form_Dashboard dashboard = new Form_Dashboard();
            dashboard.MdiParent = this;
            dashboard.Dock = DockStyle.Fill;
            dashboard.Show();
        }
    }
}

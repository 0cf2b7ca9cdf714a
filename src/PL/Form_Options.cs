/*
 * Edits the clone options kept in GlobalStatic. The constructor fills the controls from
 * GlobalStatic and from the databases SQLhelper returns for the principal, and the OK handler
 * copies every control back. The Cancel button closes through its designer-set DialogResult
 * without running code here, so GlobalStatic keeps its previous values.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using TracerX;
using SQLPermissionsExtractor.Utility;

namespace SQLPermissionsExtractor.PL
{
    /// <summary>
    /// Shows the clone options held in GlobalStatic. OK writes them back; Cancel leaves
    /// GlobalStatic untouched.
    /// </summary>
    public partial class Form_Options : Form
    {
        TracerX.Logger Log = TracerX.Logger.GetLogger("SQLPermissionsExtractor");

        /// <summary>
        /// Lists the source server's databases. The ones in GlobalStatic.DatabaseAccessList are
        /// ticked only when the server and principal are the same as last time.
        /// </summary>
        public Form_Options(SqlConnection conn, string principal, bool sameServerAndPrincipal)
        {
            InitializeComponent();
            using (Log.InfoCall())
            {
                List<string> databases = SQLhelper.GetDatabases(conn, principal);
                // Nothing is ticked when the server or principal changed, so a selection made for
                // another server is not carried over; Contains compares names case-sensitively.
                List<string> chosen = sameServerAndPrincipal ? GlobalStatic.DatabaseAccessList : null;
                _DatabasesChLBx.BeginUpdate();
                // A null database list is treated as empty and blank names are skipped, so the
                // list box ends up empty rather than throwing.
                foreach (string database in databases ?? new List<string>())
                {
                    if (!String.IsNullOrEmpty(database))
                    {
                        _DatabasesChLBx.Items.Add(database, chosen != null && chosen.Contains(database));
                    }
                }
                _DatabasesChLBx.EndUpdate();

                _ObjectLevelPermissionsChBx.Checked = GlobalStatic.ApplyObjectLevelPermissions;
                _EnableLoginChBx.Checked = GlobalStatic.EnableLogin;
                _SchemaOwnershipChBx.Checked = GlobalStatic.IncludeSchemaOwnership;
                // With KeepPassword off the box starts empty, and OK then overwrites
                // GlobalStatic.Password with whatever is typed, possibly nothing.
                _PasswordTxBx.Text = GlobalStatic.KeepPassword ? GlobalStatic.Password : "";
                _KeepPasswordChBx.Checked = GlobalStatic.KeepPassword;
            }
        }

        #region Event Handlers

        private void _OKBtn_Click(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                List<string> databases = new List<string>();
                foreach (object item in _DatabasesChLBx.CheckedItems)
                {
                    databases.Add(item.ToString());
                }
                // This replaces the old list with a fresh one in display order, so the previous
                // selection is dropped rather than merged.
                GlobalStatic.DatabaseAccessList = databases;
                GlobalStatic.Password = _PasswordTxBx.Text;
                GlobalStatic.KeepPassword = _KeepPasswordChBx.Checked;
                GlobalStatic.ApplyObjectLevelPermissions = _ObjectLevelPermissionsChBx.Checked;
                GlobalStatic.EnableLogin = _EnableLoginChBx.Checked;
                GlobalStatic.IncludeSchemaOwnership = _SchemaOwnershipChBx.Checked;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        #endregion
    }
}

/*
 * Builds a script that recreates a source SQL Server login's permissions for a new principal name
 * on a target server, and lets the user edit, save or run that script. At construction, saved
 * servers are read from an XML file under the local application data folder and loaded into both
 * server drop-downs. Connections come from SQLhelper and are held in the SourceServer and
 * TargetServer properties, whose setters reset the dependent drop-downs. Script creation takes
 * credentials from the selected ServerInfo, falling back to readOnlyServerInfo, and options from
 * GlobalStatic. The Create, Save and Execute buttons start disabled and are enabled by the
 * selection and text handlers once enough is filled in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Melretro.SqlAdminToolset.Core;
using Melretro.SqlAdminToolset.UserClone;
using ActiproSoftware.SyntaxEditor;
using System.Text;
using Microsoft.Win32;
using TracerX;
using SQLPermissionsExtractor.Utility;

namespace SQLPermissionsExtractor.PL
{
    public partial class Form_Dashboard : Form
    {
        /// <summary>
        /// PopulateServerCombos shows SelectAServer when at least one server is saved and
        /// RegisterAServer when the list is empty. SelectAServer has the same text as
        /// lblSelectServer, so Combobox_Enter clears it, while "Register a server" stays when the
        /// box gets focus.
        /// </summary>
        const string SelectAServer = "Select a server";
        const string RegisterAServer = "Register a server";
        /// <summary>
        /// Set by GetNewServer only when the registration dialog returns OK.
        /// SourceServerInfoBtn_Click copies it into currentSourceSelection right after assigning
        /// SourceServer.
        /// </summary>
        ServerInfo NewServerInfo;
        ServerInfo currentSourceSelection;
        TracerX.Logger Log;
        List<string> DatabaseAccessList = new List<string>();
        /// <summary>
        /// Keyed by ServerName with the default case-sensitive comparer, so "SQL01" and "sql01" are
        /// separate entries, even though the combos match names case-insensitively. The last
        /// ServerInfo written for a name wins. _CreateScriptBtn_Click reads it when the selected
        /// server has no user name or password.
        /// </summary>
        Dictionary<string, ServerInfo> readOnlyServerInfo = new Dictionary<string, ServerInfo>();

        /// <summary>
        /// Placeholder texts shown in empty controls. Combobox_Enter and _TargetPrincipalTxBx_Enter
        /// clear them, and the Leave handlers put them back. ValidateTargetPrincipal treats
        /// lblNewPrincipalName as if no name were typed.
        /// </summary>
        const string lblNewPrincipalName = "New principal name";
        const string lblSelectServer = "Select a server";
        const string lblSelectPrincipalType = "Select a principal type";
        const string lblSelectPrincipal = "Select a principal";
        const string lblSelectTargetDB = "Select default database (optional)";

        /// <summary>
        /// Both are set in the constructor before LoadServers runs, because GetServerList reads
        /// ServersFile.
        /// </summary>
        string SettingsPath;
        string ServersFile;

        private string StrConn_SourceServer = null;

        /// <summary>
        /// The list read by GetServerList. It is passed to the registration dialog, and after the
        /// dialog closes PopulateServerCombos redraws both combos from it.
        /// </summary>
        List<ServerInfo> AllServers;

        private SqlConnection _sourceServer;
        /// <summary>
        /// Setting this property has side effects. It closes the connection it replaces, refreshes
        /// through PopulateSourceDatabaseCmBx, re-adds the principal type only when none is chosen,
        /// always empties the source principal list, and clears currentSourceSelection. Any caller
        /// that needs currentSourceSelection must set it after assigning this property.
        /// </summary>
        private SqlConnection SourceServer
        {
            get
            {
                return _sourceServer;
            }
            set
            {
                // Never assign the connection already held here, because it would be disposed
                // before being stored. The selection handlers reassign only when the server name
                // differs.
                _sourceServer?.Dispose();
                _sourceServer = value;
                PopulateSourceDatabaseCmBx(_sourceServer);
                // clear the source principal type dropdown and add in server login only
                if (_SourcePrincipalTypeCmBx.SelectedIndex == -1)
                {
                    // ResetSourcePrincipalTypeCmBx selects index 0, so "Server login" is
                    // preselected after the first connection. A type chosen earlier is kept.
                    ResetSourcePrincipalTypeCmBx();
                }
                ResetSourcePrincipalCmBx();
                currentSourceSelection = null;
            }
        }
        private SqlConnection _targetServer;
        /// <summary>
        /// Setting this property closes the connection it replaces, reloads the target database
        /// list and clears the new principal name. Connecting to a different target therefore
        /// discards a name the user already typed.
        /// </summary>
        private SqlConnection TargetServer
        {
            get
            {
                return _targetServer;
            }
            set
            {
                // As with SourceServer, the old connection is disposed first, so assigning the
                // same instance would leave a disposed connection in place.
                _targetServer?.Dispose();
                _targetServer = value;
                // PopulateTargetDatabaseCmBx needs a source principal. Connecting a target before
                // choosing one shows the "select a security principal" error box, and the database
                // list stays empty until _SourcePrincipalCmBx_SelectionChangeCommitted fills it.
                PopulateTargetDatabaseCmBx(_targetServer);
                ResetTargetPrincipalTxBx();
            }
        }

        /// <summary>
        /// Server texts remembered from the last time pictureBox1_Click opened the options dialog.
        /// They start empty and are updated only after that dialog closes.
        /// </summary>
        string prevSourceServer = "";
        string prevTargetServer = "";

        public Form_Dashboard()
        {
            // Must run first, because everything after it, including LoadServers, works on the
            // controls it creates.
            InitializeComponent();
            // Logging is configured before the logger is fetched on the next line, so the logger
            // writes to the configured file.
            InitLogging();
            this.Log = TracerX.Logger.GetLogger("SQLPermissionsExtractor");
            string s = "Include multiple databases in the script with the \"Include database access\" option available in the options dialog.\nOptions dialog can be accessed by clicking the gear icon.";
            toolTip1.SetToolTip(_TargetDatabaseCmBx, s);
            // The SQL language definition comes from an embedded resource, encoded as UTF-8 into a
            // stream, and gives the editor its syntax highlighting.
            MemoryStream streamToLoad = new MemoryStream(Encoding.UTF8.GetBytes(Properties.Resources.ActiproSoftware_SQL));
            syntaxEditor1.Document.LoadLanguageFromXml(streamToLoad, 0);
            SettingsPath = GetSettingsPath();
            ServersFile = ServersFilePath;
            // Needs SettingsPath and ServersFile from the two lines above. It fills both server
            // combos and readOnlyServerInfo.
            LoadServers();
        }

        private void _CreateScriptBtn_Click(object sender, EventArgs e)
        {
            // The editor is cleared before generating. A failed generation therefore leaves it
            // empty, and the enabling block at the end does not turn on Execute or Save.
            if (syntaxEditor1.Document.Text.Trim() != "")
            {
                syntaxEditor1.Document.Text = "";
            }

            Cursor = Cursors.WaitCursor;
            // ValidateOptions shows its own message box for the first failed check, so nothing
            // more is shown here when it returns false.
            if (ValidateOptions())
            {
                var sourceServer = (ServerInfo)_SourceServerCmBx.SelectedItem;
                if (sourceServer == null)
                {
                    throw new InvalidOperationException("Source Server Information Cannot be null");
                }

                // Credentials fall back to readOnlyServerInfo, which needs an entry under the
                // exact server name. For example, a selected item with an empty UserName for
                // "SRV1" uses readOnlyServerInfo["SRV1"].UserName. Password is chosen the same
                // way, independently of the user name.
                var userName = String.IsNullOrWhiteSpace(sourceServer.UserName) ? readOnlyServerInfo[sourceServer.ServerName].UserName : sourceServer.UserName;
                var password = String.IsNullOrWhiteSpace(sourceServer.Password) ? readOnlyServerInfo[sourceServer.ServerName].Password : sourceServer.Password;
                var credentials = new SQLCredentials(sourceServer.AuthenticationType,
                    userName,
                    password);
                // The server name sent to the cloning code is the DataSource of the open source
                // connection, not the text in the combo.
                var serverInformation = new ServerInformation(SourceServer.DataSource, credentials);
                // The worker is only handed to GetCloneScript. The call returns CloneResults
                // directly, so the UI thread waits until the script is built.
                var worker = new BackgroundWorker() {WorkerReportsProgress = true};
                // The source principal is the text of the selected login. Target name, version,
                // default database and permission flags come from GetCloneOptions.
                CloneResults results = UserCloneHelper.GetCloneScript(serverInformation, _SourcePrincipalCmBx.SelectedItem.ToString(), GetCloneOptions(), worker);
                if (!results.IsRequestSuccessful)
                {
                    // The version combination error has its own message; any other failure is
                    // logged and shown. The editor stays empty, so the block below does not enable
                    // Execute or Save.
                    if (results.CloningException != null && results.CloningException.Message == ProductConstants.ErrorVersionCombinationNotSupported)
                    {
                        MessageBox.Show(this, "SQL Permissions Extractor was not able to create the SQL script. This may be because the versions of the selected Source and Target instances do not allow the migration of the selected user permissions.", "Unsupported version selected", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else if (results.CloningException != null)
                    {
                        Log.Error(results.CloningException);
                        string msg = string.Format("An error occurred when creating script: {0}{0}{1}", Environment.NewLine, results.CloningException.Message);
                        MessageBox.Show(this, msg, "Failed to create script", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    syntaxEditor1.Document.Text = results.Script;
                }

                // The script is enabled for running or saving only when the editor holds non-blank
                // text after generation.
                if (!String.IsNullOrEmpty(syntaxEditor1.Document.Text) && !String.IsNullOrWhiteSpace(syntaxEditor1.Document.Text))
                {
                    _ExecuteScriptBtn.BackColor = Color.Gainsboro;
                    _ExecuteScriptBtn.Enabled = true;
                    _SaveScriptBtn.BackColor = Color.Gainsboro;
                    _SaveScriptBtn.Enabled = true;
                }
            }
            Cursor = Cursors.Default;
        }

        private void _ExecuteScriptBtn_Click(object sender, EventArgs e)
        {
            // Empty editor text does nothing and shows no message.
            if (!string.IsNullOrEmpty(syntaxEditor1.Document.Text))
            {
                try
                {
                    // The whole editor text, including any edits the user made, runs as one
                    // command on the target connection. Any exception from building or running it
                    // is caught below, logged and shown.
                    using (SqlCommand cmd = new SqlCommand(syntaxEditor1.Document.Text, TargetServer))
                    {
                        cmd.ExecuteNonQuery();
                        MessageBox.Show(this, "Script execution completed successfully", "Execution complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    string msg = string.Format("An error occurred when executing script: {0}{0}{1}", Environment.NewLine, exc.Message);
                    MessageBox.Show(this, msg, "Failed to execute script", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void _PrincipalTypeCmBx_SelectionChangeCommitted(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                // Nothing is reloaded until a saved server object is selected as the source.
                if (!(_SourceServerCmBx.SelectedItem is ServerInfo))
                {
                    return;
                }

                // The old principal list is cleared first. It is refilled only when the source
                // connection is ready and a type is chosen.
                ResetSourcePrincipalCmBx();
                if (ReadyToPopulateSourcePrincipals())
                {
                    PopulateSourcePrincipalsCmBx();
                }
            }
        }

        private void _SaveScriptBtn_Click(object sender, EventArgs e)
        {
            // The dialog defaults to the .sql extension. An existing file chosen by the user is
            // overwritten with the editor text.
            if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    File.WriteAllText(saveFileDialog1.FileName, syntaxEditor1.Document.Text);
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    string msg = string.Format("An error occurred when saving script to file: {0}{0}{1}", Environment.NewLine, exc.Message);
                    MessageBox.Show(this, msg, "Failed to save script", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void _SourceDatabaseCmBx_SelectionChangeCommitted(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                ResetSourcePrincipalCmBx();
                if (ReadyToPopulateSourcePrincipals())
                {
                    PopulateSourcePrincipalsCmBx();
                }
            }
        }

        private void _SourceServerCmBx_Click(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                // Clicking an empty source combo opens the registration dialog instead of showing
                // an empty list.
                if (_SourceServerCmBx.Items.Count < 1)
                {
                    SourceServerInfoBtn_Click(null, null);
                }
            }
        }

        /// <summary>
        /// The designer wires this to SelectedIndexChanged, so it also runs when the selection
        /// changes from code. It lists the target's databases when the target was chosen before
        /// any principal, and enables Create only when a target server text is shown and a name
        /// is present.
        /// </summary>
        private void _SourcePrincipalCmBx_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_SourcePrincipalCmBx.SelectedItem != null && _TargetDatabaseCmBx.Items.Count == 0
                && TargetServer != null && TargetServer.State == ConnectionState.Open)
            {
                PopulateTargetDatabaseCmBx(TargetServer);
            }
            if (_TargetServerCmBx.Text != lblSelectServer
                && !String.IsNullOrEmpty(_TargetPrincipalTxBx.Text) && !String.IsNullOrWhiteSpace(_TargetPrincipalTxBx.Text))
            {
                _CreateScriptBtn.Enabled = true;
                _CreateScriptBtn.BackColor = Color.Gainsboro;
            }
        }

        private void _SourceServerCmBx_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Create is turned off on every source change. It is turned on again by the principal
            // selection or target name handlers.
            _CreateScriptBtn.Enabled = false;
            using (Log.InfoCall())
            {
                ServerInfo selected = _SourceServerCmBx.SelectedItem as ServerInfo;
                if (selected != null)
                {
                    if (SourceServer != null)
                    {
                        // The names are compared case-insensitively. Reselecting "sql01" while
                        // connected to "SQL01" keeps the current connection, which also avoids the
                        // setter disposing a live connection.
                        if (String.Compare(selected.ServerName, SourceServer.DataSource, true) != 0)
                        {
                            SourceServer = SQLhelper.GetConnection(selected);
                        }
                    }
                    else
                    {
                        this.SourceServer = SQLhelper.GetConnection(selected);
                    }
                }
                // If the connection is still not usable, the registration dialog opens prefilled
                // with the selected server, so the user can correct credentials.
                if (!SQLhelper.ConnectionReady(SourceServer))
                {
                    SourceServerInfoBtn_Click(null, null);
                }
                else
                {
                    Log.Info("Successfully connected to " + selected.ServerName + " - (SQL Server Version: " + SourceServer.ServerVersion + ")");
                }

                // Principals are cleared and reloaded for the possibly new connection. The
                // SourceServer setter already cleared them when the connection changed.
                ResetSourcePrincipalCmBx();
                if (ReadyToPopulateSourcePrincipals())
                {
                    PopulateSourcePrincipalsCmBx();
                }
            }
        }

        private void _TargetServerCmBx_Click(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                // An empty target combo opens the registration dialog on click, like the source
                // side.
                if (_TargetServerCmBx.Items.Count < 1)
                {
                    TargetServerInfoBtn_Click(null, null);
                }
            }
        }

        private void _TargetServerCmBx_SelectionChangeCommitted(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                ServerInfo selected = _TargetServerCmBx.SelectedItem as ServerInfo;
                if (selected != null)
                {
                    if (TargetServer != null)
                    {
                        // This follows the same case-insensitive name check as the source handler,
                        // so only a different server replaces and disposes the target connection.
                        if (String.Compare(selected.ServerName, TargetServer.DataSource, true) != 0)
                        {
                            TargetServer = SQLhelper.GetConnection(selected);
                        }
                    }
                    else
                    {
                        TargetServer = SQLhelper.GetConnection(selected);
                    }
                }
                if (!SQLhelper.ConnectionReady(TargetServer))
                {
                    TargetServerInfoBtn_Click(null, null);
                }
                else
                {
                    Log.Info("Successfully connected to " + selected.ServerName + " - (SQL Server Version: " + TargetServer.ServerVersion + ")");
                }
            }

            // Create is disabled after any target change. A later change to the target name text
            // or to the principal selection can enable it again.
            _CreateScriptBtn.Enabled = false;
            _CreateScriptBtn.BackColor = Color.WhiteSmoke;
        }

        private void Btnoptions_Click(object sender, EventArgs e)
        {
            // Expects a source principal to be selected, and opens nothing without one.
            if (_SourcePrincipalCmBx.SelectedItem == null) return;
            // Passes false as the third argument, unlike pictureBox1_Click, and shows the options
            // form without blocking this window.
            Form_Options f = new Form_Options(SourceServer, _SourcePrincipalCmBx.SelectedItem.ToString(), false);
            f.Show();
        }

        //This event handler is required to overcome a known issue with displaying DrawItem tool tips in .net apps
        private void comboBoxWithToolTip_DrawItem(object sender, DrawItemEventArgs e)
        {
            var control = sender as ComboBox;

            // An index below zero means there is no item to draw, for example the edit area of an
            // empty combo.
            if (e.Index < 0) return;
            if (control == null) return;

            var text = control.GetItemText(control.Items[e.Index]);

            e.DrawBackground();

            using (SolidBrush br = new SolidBrush(e.ForeColor))
            {
                e.Graphics.DrawString(text, e.Font, br, e.Bounds);
            }

            // The tooltip appears only for the highlighted row in an open list, not for the edit
            // portion. It is placed at the bottom-right corner of that row, so long server or
            // login names can be read in full.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected && control.DroppedDown && (e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit)
            {
                toolTip1.Show(text, control, e.Bounds.Right, e.Bounds.Bottom);
            }

            e.DrawFocusRectangle();
        }

        //This event handler is required to overcome a known issue with displaying DrawItem tool tips in .net apps
        private void comboBoxWithToolTip_DropDownClosed(object sender, EventArgs e)
        {
            var control = sender as ComboBox;
            if (control == null) return;

            // Hiding on close keeps the tooltip from staying on screen after the list is gone.
            toolTip1.Hide(control);
        }

        private CloneOptions GetCloneOptions()
        {
            CloneOptions options = new CloneOptions();
            // The target principal is the raw text box content. ValidateOptions has already
            // rejected empty text and the placeholder.
            options.UserName = _TargetPrincipalTxBx.Text;
            options.Password = GlobalStatic.Password;
            // The script version is taken from the target connection, so a target connection must
            // exist before scripting.
            options.Version = UserCloneHelper.GetScriptVersion(TargetServer);

            // Only an item picked from the list becomes the default database. Text typed into the
            // combo is ignored.
            if (_TargetDatabaseCmBx.SelectedItem != null)
            {
                options.DefaultDatabase = _TargetDatabaseCmBx.SelectedItem.ToString();
            }

            // Because this flag is always set just above, the condition below reduces to whether
            // GlobalStatic holds a database list.
            options.ApplyDatabasePermissions = true;
            if (options.ApplyDatabasePermissions && GlobalStatic.DatabaseAccessList != null)
            {
                foreach (string db in GlobalStatic.DatabaseAccessList)
                {
                    options.Databases.Add(db);
                }
            }
            // The remaining flags are copied straight from GlobalStatic. Their values reflect
            // whatever was last set there, for example by the options dialog.
            options.ApplyObjectLevelPermissions = GlobalStatic.ApplyObjectLevelPermissions;
            options.EnableLogin = GlobalStatic.EnableLogin;
            options.IncludeSchemaOwnership = GlobalStatic.IncludeSchemaOwnership;
            return options;
        }

        private void GetDatabaseAccessList()
        {
            using (Log.InfoCall())
            {
                SqlConnection conn = this.SourceServer;
            }
        }

        private SqlConnection GetNewServer(ServerInfo selectedServer)
        {
            using (Log.InfoCall())
            {
                // Opens the registration dialog modally with the full server list and the current
                // selection, which may be null.
                Form_ServerInfo toRegister = new Form_ServerInfo(this.AllServers, selectedServer);
                DialogResult result = toRegister.ShowDialog(this);
                // On OK the combos are rebuilt, keeping the current selections by name, and the
                // new entry is recorded for credential fallback before the dialog's open
                // connection is returned. On cancel the combos are still rebuilt and null is
                // returned, so callers keep their existing connection.
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    Log.Info("Successfully connected to " + toRegister.NewServerInfo.ServerName + " - (SQL Server Version: " + toRegister.SQLServerProductVersion + ")");
                    this.NewServerInfo = toRegister.NewServerInfo;
                    PopulateServerCombos(this.AllServers);
                    UpdateReadonlyServerInfo(this.NewServerInfo);
                    return toRegister.Server;
                }
                else
                {
                    PopulateServerCombos(this.AllServers);
                    return null;
                }
            }
        }

        private List<ServerInfo> GetServerList()
        {
            using (Log.InfoCall())
            {
                List<ServerInfo> servers;
                // A missing file, or one that fails to deserialize, yields an empty list, with the
                // error logged in the second case. The window then opens with "Register a server"
                // in both combos.
                if (File.Exists(this.ServersFile))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<ServerInfo>));
                        using (FileStream fs = new FileStream(this.ServersFile, FileMode.Open))
                        {
                            servers = (List<ServerInfo>)serializer.Deserialize(fs);
                            fs.Close();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc);
                        servers = new List<ServerInfo>();
                    }
                }
                else
                {
                    servers = new List<ServerInfo>();
                }
                return servers;
            }
        }

        internal static string GetSettingsPath()
        {
            using (TracerX.Logger.GetLogger("SQLPermissionsExtractor").InfoCall())
            {
                // The folder is two fixed names under the per-user local application data folder.
                // It is static so other forms can locate the same settings.
                string appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(Path.Combine(appdata, "Melretro"), "SQL permissions extractor");
            }
        }

        /// <summary>
        /// The saved servers file, which Form_ServerInfo writes and LoadServers reads.
        /// </summary>
        internal static string ServersFilePath
        {
            get
            {
                return GetSettingsPath() + "\\servers.xml";
            }
        }

        static bool InitLogging()
        {
            // Load logging settings from an app-specific XML file.
            Logger.Xml.Configure(new FileInfo("TracerX.xml"));

            // Change the logging directory (default is the %appdata% folder).
            TracerX.Logger.DefaultBinaryFile.Directory =
                string.Format("%LOCALAPPDATA%\\Melretro\\{0}\\", "SQL permissions extractor");

            // Open the log file with a stream.
            return TracerX.Logger.DefaultBinaryFile.Open();
        }

        private void linkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Falls back to iexplore.exe when the user's default http handler key or its Progid
            // value is missing, or when the value matches none of the names below.
            string browser = "iexplore.exe";
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                if (key != null)
                {
                    Object o = key.GetValue("Progid");
                    if (o != null)
                    {
                        // The ProgID is lower-cased and matched by substring in a fixed order. For
                        // example, "ChromeHTML" becomes "chromehtml", contains "chrome", and
                        // selects chrome.exe.
                        if (o.ToString().ToLower().Contains("chrome"))
                        {
                            browser = "chrome.exe";
                        }
                        else if (o.ToString().ToLower().Contains("firefox"))
                        {
                            browser = "firefox.exe";
                        }
                        else if (o.ToString().ToLower().Contains("safari"))
                        {
                            browser = "safari.exe";
                        }
                        else if (o.ToString().ToLower().Contains("opera"))
                        {
                            browser = "opera.exe";
                        }

                    }
                }

            }
            // The chosen executable is started by name with the forum page address as its only
            // argument.
            Process.Start(browser, "http://community.example/forums/forum/free-tool-forums/sql-permissions-extractor/");
        }

        private void linkLabel2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (Log.InfoCall())
            {
                GetDatabaseAccessList();
            }
        }

        private void LoadServers()
        {
            using (Log.InfoCall())
            {
                // Each saved server is also recorded in readOnlyServerInfo. When two entries share
                // a name exactly, the later one in the file replaces the earlier.
                this.AllServers = GetServerList();
                PopulateServerCombos(this.AllServers);
                foreach (var server in this.AllServers)
                {
                    UpdateReadonlyServerInfo(server);
                }
            }
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            if (_SourcePrincipalCmBx.SelectedItem != null && _TargetServerCmBx.SelectedItem != null && _SourcePrincipalCmBx.SelectedItem != null)
            {
                // These texts are compared with the previous opening. The flag passed to
                // Form_Options is true only when both the source and target server texts are
                // unchanged.
                string txtSource = _SourceServerCmBx.SelectedItem != null ? _SourceServerCmBx.SelectedItem.ToString() : "";
                string txtTarget = _TargetServerCmBx.SelectedItem != null ? _TargetServerCmBx.SelectedItem.ToString() : "";
                bool sameServerAndPrincipal = (prevSourceServer == txtSource && prevTargetServer == txtTarget);
                Form_Options f = new Form_Options(SourceServer, _SourcePrincipalCmBx.SelectedItem.ToString(), sameServerAndPrincipal);

                // The dialog is modal, so the previous server texts are updated only after it
                // closes.
                f.ShowDialog();
                prevSourceServer = txtSource;
                prevTargetServer = txtTarget;

            }
        }

        private void PopulateServerCombos(List<ServerInfo> servers)
        {
            using (Log.InfoCall())
            {
                // The current selections are saved as text, because the items are about to be
                // replaced. They are restored below by case-insensitive name match.
                string sourceServer = "";
                if (_SourceServerCmBx.SelectedItem != null)
                {
                    sourceServer = _SourceServerCmBx.SelectedItem.ToString();
                }

                string targetServer = "";
                if (_TargetServerCmBx.SelectedItem != null)
                {
                    targetServer = _TargetServerCmBx.SelectedItem.ToString();
                }

                _SourceServerCmBx.BeginUpdate();
                _SourceServerCmBx.Items.Clear();
                _TargetServerCmBx.BeginUpdate();
                _TargetServerCmBx.Items.Clear();

                if (servers.Count > 0)
                {
                    // The placeholder is set before items are added. A matching server found in
                    // the loop then replaces it through SelectedItem.
                    _SourceServerCmBx.Text = SelectAServer;
                    _TargetServerCmBx.Text = SelectAServer;

                    foreach (ServerInfo server in servers)
                    {
                        _SourceServerCmBx.Items.Add(server);
                        _TargetServerCmBx.Items.Add(server);

                        if (String.Compare(server.ServerName, sourceServer, true) == 0)
                        {
                            // Setting SelectedItem from code does not raise
                            // SelectionChangeCommitted, so refilling the combos never reconnects.
                            _SourceServerCmBx.SelectedItem = server;
                        }

                        if (String.Compare(server.ServerName, targetServer, true) == 0)
                        {
                            _TargetServerCmBx.SelectedItem = server;
                        }
                    }
                }
                else
                {
                    _SourceServerCmBx.Text = RegisterAServer;
                    _TargetServerCmBx.Text = RegisterAServer;
                }
                _TargetServerCmBx.EndUpdate();
                _SourceServerCmBx.EndUpdate();
            }
        }

        private void PopulateSourceDatabaseCmBx(SqlConnection conn)
        {
            using (Log.InfoCall())
            {
                SQLhelper.ConnectionReady(conn);
            }
        }

        private void PopulateSourcePrincipalCmBx(List<string> principals)
        {
            using (Log.InfoCall())
            {
                _SourcePrincipalCmBx.BeginUpdate();
                this._SourcePrincipalCmBx.Items.Clear();
                // A null or empty list leaves the combo empty, shows an error and moves focus back
                // to the source server. EndUpdate is called before the message box so the cleared
                // list repaints.
                if (principals == null || principals.Count == 0)
                {
                    _SourcePrincipalCmBx.EndUpdate();
                    MessageBox.Show(this, "No security principals found on the source server.", "Security principals not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _SourceServerCmBx.Focus();
                    return;
                }
                foreach (var principal in principals)
                {
                    _SourcePrincipalCmBx.Items.Add(principal);
                }
                _SourcePrincipalCmBx.EndUpdate();
            }
        }

        private void PopulateSourcePrincipalsCmBx()
        {
            using (Log.InfoCall())
            {
                // currently we only support server logins
                if (_SourcePrincipalTypeCmBx.SelectedItem == "Server login")
                {
                    PopulateSourcePrincipalCmBx(SQLhelper.GetLogins(SourceServer));
                }
            }
        }

        private void PopulateTargetDatabaseCmBx(SqlConnection conn)
        {
            using (Log.InfoCall())
            {
                // Needs a source principal first. ValidateSourcePrincipal shows an error box when
                // none is chosen, and the existing list is then left untouched until a principal
                // is chosen. The databases are read from the target connection for the source
                // principal's name.
                if (ValidateSourcePrincipal() && SQLhelper.ConnectionReady(conn))
                {

                    // Database names come from the target connection for the chosen source login's
                    // name. The old list is cleared just before the new names are added, and empty
                    // names are skipped.
                    List<string> dblist = SQLhelper.GetDatabases(conn, _SourcePrincipalCmBx.SelectedItem.ToString());
                    ResetTargetDatabaseCmBx();
                    _TargetDatabaseCmBx.BeginUpdate();
                    foreach (string databaseName in dblist)
                    {
                        if (!String.IsNullOrEmpty(databaseName))
                            _TargetDatabaseCmBx.Items.Add(databaseName);
                    }
                    _TargetDatabaseCmBx.EndUpdate();
                }
            }
        }

        private bool ReadyToPopulateSourcePrincipals()
        {
            using (Log.InfoCall())
            {

                // Both parts are evaluated because the non-short-circuit & is used. Principals
                // load only when the source connection is ready and the type combo has a
                // selection.
                bool serverIsSet = SQLhelper.ConnectionReady(this.SourceServer);
                bool principalTypeIsSet = _SourcePrincipalTypeCmBx.SelectedIndex > -1;

                return (serverIsSet & principalTypeIsSet);
            }
        }

        private void ResetSourceDatabaseCmBx()
        {
            using (Log.InfoCall())
            {
            }
        }

        private void ResetSourcePrincipalCmBx()
        {
            using (Log.InfoCall())
            {
                _SourcePrincipalCmBx.BeginUpdate();
                _SourcePrincipalCmBx.Items.Clear();
                // Clearing the items also drops the selection, so the placeholder text is put back
                // to show that no login is chosen.
                _SourcePrincipalCmBx.Text = lblSelectPrincipal;
                _SourcePrincipalCmBx.EndUpdate();
            }
        }

        private void ResetSourcePrincipalTypeCmBx()
        {
            using (Log.InfoCall())
            {
                _SourcePrincipalTypeCmBx.BeginUpdate();// clear the text box and add in server login only
                _SourcePrincipalTypeCmBx.Items.Clear();
                _SourcePrincipalTypeCmBx.Items.Add("Server login");
                // This selection is made from code, so the wired SelectionChangeCommitted does not
                // fire and principals are not loaded here. The callers load them afterwards.
                _SourcePrincipalTypeCmBx.SelectedIndex = 0;
                _SourcePrincipalTypeCmBx.EndUpdate();
            }
        }

        private void ResetTargetDatabaseCmBx()
        {
            using (Log.InfoCall())
            {
                _TargetDatabaseCmBx.BeginUpdate();
                _TargetDatabaseCmBx.Items.Clear();
                _TargetDatabaseCmBx.EndUpdate();
            }
        }

        private void ResetTargetPrincipalTxBx()
        {
            using (Log.InfoCall())
            {
                // Clear leaves the box empty. The placeholder comes back only when the box loses
                // focus.
                _TargetPrincipalTxBx.Clear();
            }
        }

        private void SourceServerInfoBtn_Click(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                // The current selection prefills the registration dialog so an existing server's
                // details can be edited.
                currentSourceSelection = _SourceServerCmBx.SelectedItem as ServerInfo;
                SqlConnection newServer = GetNewServer(currentSourceSelection);
                if (newServer != null)
                {
                    // SourceServer must be assigned before currentSourceSelection, because the
                    // setter clears that field. Reversing these two lines would leave it null.
                    this.SourceServer = newServer;
                    currentSourceSelection = NewServerInfo;
                    foreach (var item in _SourceServerCmBx.Items)
                    {
                        ServerInfo info = item as ServerInfo;
                        // The combo item is found by case-insensitive match against the new
                        // connection's DataSource. It is selected from code, so
                        // SelectionChangeCommitted does not fire again.
                        if (String.Compare(info.ServerName, SourceServer.DataSource, true) == 0)
                        {
                            _SourceServerCmBx.SelectedItem = info;
                            // if the user didnt set the credentials
                            if (String.IsNullOrWhiteSpace(info.UserName) || String.IsNullOrWhiteSpace(info.Password))
                            {
                                UpdateReadonlyServerInfo(NewServerInfo);
                            }
                        }
                    }
                }
            }
        }

        private void UpdateReadonlyServerInfo(ServerInfo serverInfo)
        {
            // Adds a new name or replaces the stored entry for an existing name. A null ServerName
            // makes the dictionary throw ArgumentNullException.
            if (!readOnlyServerInfo.ContainsKey(serverInfo.ServerName))
            {
                readOnlyServerInfo.Add(serverInfo.ServerName, serverInfo);
            }
            else
            {
                readOnlyServerInfo[serverInfo.ServerName] = serverInfo;
            }
        }

        private void TargetServerInfoBtn_Click(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                ServerInfo selectedServer = _TargetServerCmBx.SelectedItem as ServerInfo;
                SqlConnection newServer = GetNewServer(selectedServer);
                if (newServer != null)
                {
                    // The setter reloads the target databases and clears the typed principal name
                    // before the matching combo item is selected below.
                    TargetServer = newServer;

                    foreach (var item in _TargetServerCmBx.Items)
                    {
                        ServerInfo info = item as ServerInfo;
                        if (String.Compare(info.ServerName, TargetServer.DataSource, true) == 0)
                        {
                            _TargetServerCmBx.SelectedItem = info;
                        }
                    }
                }
            }
        }

        private bool ValidateOptions()
        {
            // The checks run in this order and stop at the first failure, so at most one message
            // box is shown per attempt.
            if (!ValidateSourcePrincipal())
            {
                return false;
            }
            if (!ValidateTargetServer())
            {
                return false;
            }
            if (!ValidateTargetPrincipal())
            {
                return false;
            }
            return true;
        }

        private bool ValidateSourcePrincipal()
        {
            if (_SourcePrincipalCmBx.SelectedItem == null)
            {
                MessageBox.Show(this, "Please select a security principal to be the source.", "Failed to validate source", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        private bool ValidateTargetPrincipal()
        {
            // The name is rejected only when empty or equal to the placeholder. Whitespace such as
            // "  " passes this check.
            if (String.IsNullOrEmpty(_TargetPrincipalTxBx.Text) || _TargetPrincipalTxBx.Text == lblNewPrincipalName)
            {
                MessageBox.Show(this, "Please specify a name for the target principal.", "Failed to validate target", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        private bool ValidateTargetServer()
        {
            if (_TargetServerCmBx.SelectedItem == null)
            {
                MessageBox.Show(this, "Please specify a target server.", "Failed to validate target", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        private void Combobox_Enter(object sender, EventArgs e)
        {
            ComboBox control = sender as ComboBox;
            // Only the four placeholders are cleared, so a real server or login name stays in
            // place when the combo gets focus.
            if (control.Text == lblSelectServer
                || control.Text == lblSelectPrincipalType
                || control.Text == lblSelectPrincipal
                || control.Text == lblSelectTargetDB)
            {
                control.Text = "";
            }
        }

        private void Combobox_Leave(object sender, EventArgs e)
        {
            ComboBox control = sender as ComboBox;
            if (control.Text == "")
            {
                // The placeholder is chosen by the control's Name string. Renaming a control in
                // the designer without updating these cases would leave it blank after focus
                // leaves.
                switch (control.Name)
                {
                    case "_SourceServerCmBx":
                        control.Text = lblSelectServer;
                        break;
                    case "_SourcePrincipalTypeCmBx":
                        control.Text = lblSelectPrincipalType;
                        break;
                    case "_SourcePrincipalCmBx":
                        control.Text = lblSelectPrincipal;
                        break;
                    case "_TargetServerCmBx":
                        control.Text = lblSelectServer;
                        break;
                    case "_TargetDatabaseCmBx":
                        control.Text = lblSelectTargetDB;
                        break;
                }
            }
        }

        private void _TargetPrincipalTxBx_Leave(object sender, EventArgs e)
        {
            if (_TargetPrincipalTxBx.Text == "")
            {
                // Restoring the placeholder raises TextChanged, which may enable Create.
                // ValidateTargetPrincipal still rejects the placeholder when Create is clicked.
                _TargetPrincipalTxBx.Text = lblNewPrincipalName;
            }
        }

        private void _TargetPrincipalTxBx_Enter(object sender, EventArgs e)
        {
            if (_TargetPrincipalTxBx.Text == lblNewPrincipalName)
            {
                _TargetPrincipalTxBx.Text = "";
            }
        }

        private void PrincipalTypeCmbx_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallows every typed character, so the principal type can only be chosen from the
            // list.
            e.Handled = true;
        }

        private void PrincipalTypeCmbx_KeyDown(object sender, KeyEventArgs e)
        {
            // Also suppresses Ctrl+C in the principal type combo.
            if (e.Control && e.KeyCode == Keys.C) e.SuppressKeyPress = true;
        }

        private void _TargetPrincipalTxBx_TextChanged(object sender, EventArgs e)
        {
            // Enables Create only when neither the target server text nor the source principal
            // text shows its placeholder. This handler never disables the button, and
            // ValidateOptions performs the full checks on click.
            if (_TargetServerCmBx.Text != lblSelectServer && _SourcePrincipalCmBx.Text != lblSelectPrincipal)
            {
                _CreateScriptBtn.Enabled = true;
                _CreateScriptBtn.BackColor = Color.Gainsboro;
            }
        }
    }
}

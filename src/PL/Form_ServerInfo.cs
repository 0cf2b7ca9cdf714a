/*
 * Collects a server name, authentication type and credentials, connects, and on success exposes
 * the connection through properties and saves the entry. The combo's handler enables only the
 * fields the chosen type uses, and the connect handler reads the same type properties to blank the
 * disabled fields. SaveServer changes the list passed to the constructor, then rewrites the
 * servers file from it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using TracerX;
using SQLPermissionsExtractor.Utility;

namespace SQLPermissionsExtractor.PL
{
    /// <summary>
    /// Registers a server: connects with the entered settings and, on success, records the entry
    /// in the list it was handed and writes that list to the servers file.
    /// </summary>
    public partial class Form_ServerInfo : Form
    {
        TracerX.Logger Log = TracerX.Logger.GetLogger("SQLPermissionsExtractor");
        List<ServerInfo> servers;

        #region Properties

        /// <summary>The registered entry, always with its password.</summary>
        public ServerInfo NewServerInfo { get; private set; }

        /// <summary>
        /// Set only after a successful connect and not disposed here, so whoever reads it owns it.
        /// </summary>
        public SqlConnection Server { get; private set; }

        public string SQLServerProductVersion { get; private set; }

        #endregion

        public Form_ServerInfo(List<ServerInfo> servers, ServerInfo selectedServer)
        {
            InitializeComponent();
            this.servers = servers;
            _AuthenticationCmBx.Items.AddRange(AuthenticationTypeMethods.AuthenticationTypes);
            AuthenticationTypeEnum type = AuthenticationTypeEnum.SQLServerAuthentication;
            if (selectedServer != null)
            {
                _ServerNameTxBx.Text = selectedServer.ServerName;
                type = selectedServer.AuthenticationType;
                _UserNameTxBx.Text = selectedServer.UserName;
                _PasswordTxBx.Text = selectedServer.Password;
                // A saved entry holds a password only if it was remembered, so a non-empty
                // password restores the tick.
                _RememberPasswordChBx.Checked = _PasswordTxBx.Text.Length > 0;
            }
            // The enum value cast to int is the index, so AuthenticationTypes must follow the
            // enum's order. It is set after the fields are filled so that the change handler
            // enables them correctly.
            _AuthenticationCmBx.SelectedIndex = (int)type;
        }

        #region Event Handlers

        private void _AuthenticationCmBx_SelectedIndexChanged(object sender, EventArgs e)
        {
            AuthenticationTypeProperties properties = SelectedAuthenticationType.GetProperties();
            _UserNameTxBx.Enabled = properties.EnableUsername;
            _PasswordTxBx.Enabled = properties.EnablePassword;
            _RememberPasswordChBx.Enabled = properties.EnablePassword;
        }

        private void _ConnectBtn_Click(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                AuthenticationTypeProperties properties = SelectedAuthenticationType.GetProperties();
                Configuration config = new Configuration();
                config.ServerName = _ServerNameTxBx.Text.Trim();
                config.AuthenticationType = SelectedAuthenticationType;
                // Disabled fields are sent as empty strings even if they still hold text.
                config.UserName = properties.EnableUsername ? _UserNameTxBx.Text : "";
                config.Password = properties.EnablePassword ? _PasswordTxBx.Text : "";
                config.RememberPassword = properties.EnablePassword && _RememberPasswordChBx.Checked;
                ServerInfo serverInfo = new ServerInfo(config.ServerName, config.AuthenticationType, config.UserName, config.Password);

                _ConnectBtn.Text = Constants.Connecting;
                _ConnectBtn.Enabled = false;
                Cursor = Cursors.WaitCursor;
                // The connect blocks the UI thread, so Refresh paints the Connecting state first.
                Refresh();
                SqlConnection conn = SQLhelper.GetConnection(serverInfo);
                Exception error;
                bool ready = SQLhelper.ConnectionReady(conn, out error);
                Cursor = Cursors.Default;
                _ConnectBtn.Text = Constants.Connect;
                _ConnectBtn.Enabled = true;
                // The dialog stays open for another try, and nothing is saved.
                if (!ready)
                {
                    conn.Dispose();
                    MessageBox.Show(this, error.Message, Constants.ConnectionFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                Server = conn;
                SQLServerProductVersion = conn.ServerVersion;
                NewServerInfo = serverInfo;
                // The file gets the password only when Remember password is ticked; NewServerInfo
                // keeps it either way.
                SaveServer(config.RememberPassword ? serverInfo
                    : new ServerInfo(config.ServerName, config.AuthenticationType, config.UserName, ""));
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        #endregion

        #region Helpers

        private AuthenticationTypeEnum SelectedAuthenticationType
        {
            get { return (AuthenticationTypeEnum)_AuthenticationCmBx.SelectedIndex; }
        }

        /// <summary>
        /// Replaces the entry with the same server name (ignoring case) in place, or appends it,
        /// then writes the whole list to the servers file. A failed write is only logged.
        /// </summary>
        private void SaveServer(ServerInfo entry)
        {
            using (Log.InfoCall())
            {
                // Entries are matched by server name alone, ignoring case: saving sql01 with
                // another user replaces an existing SQL01 entry in place.
                int index = servers.FindIndex(s => String.Compare(s.ServerName, entry.ServerName, true) == 0);
                if (index >= 0)
                {
                    servers[index] = entry;
                }
                else
                {
                    servers.Add(entry);
                }
                try
                {
                    Directory.CreateDirectory(Form_Dashboard.GetSettingsPath());
                    XmlSerializer serializer = new XmlSerializer(typeof(List<ServerInfo>));
                    // FileMode.Create truncates an existing file, so the whole list is rewritten.
                    using (FileStream fs = new FileStream(Form_Dashboard.ServersFilePath, FileMode.Create))
                    {
                        serializer.Serialize(fs, servers);
                    }
                }
                catch (Exception exc)
                {
                    // The failure is only logged: the list is already changed and the dialog still
                    // closes with OK.
                    Log.Error(exc);
                }
            }
        }

        #endregion
    }
}

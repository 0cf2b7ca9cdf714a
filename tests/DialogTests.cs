using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SQLPermissionsExtractor.PL;
using SQLPermissionsExtractor.Utility;
using Xunit;

namespace SQLPermissionsExtractor.Tests
{
    [Collection("servers")]
    public class DialogTests
    {
        private readonly StandIns servers;

        public DialogTests(StandIns servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Fills the registration dialog as a user would and presses Connect.
        /// </summary>
        private static void Register(Form dialog, string server, string password, bool remember)
        {
            Ui.Find<TextBox>(dialog, "_ServerNameTxBx").Text = server;
            // The enum value is used as the combo index, so the combo's items must stay in the
            // enum's order.
            Ui.Find<ComboBox>(dialog, "_AuthenticationCmBx").SelectedIndex = (int)AuthenticationTypeEnum.SQLServerAuthentication;
            Ui.Find<TextBox>(dialog, "_UserNameTxBx").Text = "sa";
            Ui.Find<TextBox>(dialog, "_PasswordTxBx").Text = password;
            Ui.Find<CheckBox>(dialog, "_RememberPasswordChBx").Checked = remember;
            Ui.Find<Button>(dialog, "_ConnectBtn").PerformClick();
        }

        [Fact]
        public void RegisteredServersAreListedAfterARestart()
        {
            Ui.NewSettings();
            // The list already holds the source with "old" credentials, and passing list[0] opens
            // the dialog on that entry, so Connect replaces those credentials.
            List<ServerInfo> list = new List<ServerInfo> { new ServerInfo(servers.Source, AuthenticationTypeEnum.SQLServerAuthentication, "old", "old") };
            Form_ServerInfo source = new Form_ServerInfo(list, list[0]);
            Ui.Answering(() => source.ShowDialog(), dialog => Register(dialog, servers.Source, StandIns.SourcePassword, true));
            Assert.Equal(DialogResult.OK, source.DialogResult);
            Assert.Equal("15.00.2000", source.SQLServerProductVersion);
            Assert.Equal(System.Data.ConnectionState.Open, source.Server.State);
            // A null entry opens the dialog for a new server, which is added to the same list.
            Form_ServerInfo target = new Form_ServerInfo(list, null);
            Ui.Answering(() => target.ShowDialog(), dialog => Register(dialog, servers.Target, StandIns.TargetPassword, false));
            // The password stays in memory even though Remember is unchecked; the file read back
            // below holds "" for this server.
            Assert.Equal(StandIns.TargetPassword, target.NewServerInfo.Password);

            // A new main window reloads the servers from the settings file, which stands in for a
            // restart.
            ComboBox listed = Ui.Find<ComboBox>(Ui.Start(), "_SourceServerCmBx");
            ServerInfo[] saved = listed.Items.Cast<ServerInfo>().ToArray();
            Assert.Equal(new[] { servers.Source, servers.Target }, saved.Select(s => s.ServerName));
            Assert.Equal(new[] { "sa", "sa" }, saved.Select(s => s.UserName));
            Assert.Equal(new[] { StandIns.SourcePassword, "" }, saved.Select(s => s.Password));
        }

        [Fact]
        public void WrongPasswordShowsTheLoginErrorAndSavesNothing()
        {
            Ui.NewSettings();
            Form_ServerInfo form = new Form_ServerInfo(new List<ServerInfo>(), null);
            string shown = null;
            // The first answer gets the registration dialog; the failed connect then opens a
            // message box, which goes to the second answer.
            List<string> titles = Ui.Answering(() => form.ShowDialog(),
                dialog =>
                {
                    Register(dialog, servers.Source, "wrong", true);
                    // A failed connect leaves the dialog open, so only Cancel closes it.
                    Assert.True(dialog.Visible);
                    Ui.Find<Button>(dialog, "_CancelBtn").PerformClick();
                },
                message =>
                {
                    shown = Ui.MessageText(message);
                    message.Close();
                });
            Assert.Equal(new[] { "Connect To SQL Server", "Connection Failed" }, titles);
            Assert.Contains("Login failed for user 'sa'", shown);
            Assert.Equal(DialogResult.Cancel, form.DialogResult);
            // Nothing was registered, so no servers file was written to the new settings folder.
            Assert.False(File.Exists(Form_Dashboard.ServersFilePath));
        }

        /// <summary>
        /// Opens the options dialog on the source server and hands it to answer.
        /// </summary>
        private void Options(bool sameServerAndPrincipal, System.Action<Form> answer)
        {
            using (SqlConnection conn = new SqlConnection("Data Source=" + servers.Source + ";User ID=sa;Password=" + StandIns.SourcePassword))
            {
                conn.Open();
                Form_Options form = new Form_Options(conn, "report_admin", sameServerAndPrincipal);
                // The dialog runs inside the using block, so the connection stays open while it is
                // shown.
                Ui.Answering(() => form.ShowDialog(), answer);
            }
        }

        [Fact]
        public void OptionsOkPutsTheChoicesInGlobalStatic()
        {
            // GlobalStatic is static and shared between tests, so each test sets the values it
            // later checks.
            GlobalStatic.DatabaseAccessList = new List<string> { "HR" };
            GlobalStatic.EnableLogin = false;
            GlobalStatic.KeepPassword = false;
            Options(true, dialog =>
            {
                CheckedListBox databases = Ui.Find<CheckedListBox>(dialog, "_DatabasesChLBx");
                // With sameServerAndPrincipal true, the databases in DatabaseAccessList start
                // checked.
                Assert.Equal(new[] { "HR" }, databases.CheckedItems.Cast<string>());
                databases.SetItemChecked(databases.Items.IndexOf("Sales"), true);
                Ui.Find<CheckBox>(dialog, "_EnableLoginChBx").Checked = true;
                Ui.Find<CheckBox>(dialog, "_SchemaOwnershipChBx").Checked = true;
                Ui.Find<TextBox>(dialog, "_PasswordTxBx").Text = "New#Pw1";
                Ui.Find<Button>(dialog, "_OKBtn").PerformClick();
            });
            Assert.Equal(new[] { "HR", "Sales" }, GlobalStatic.DatabaseAccessList.OrderBy(d => d));
            Assert.True(GlobalStatic.EnableLogin && GlobalStatic.IncludeSchemaOwnership);
            Assert.False(GlobalStatic.ApplyObjectLevelPermissions);
            Assert.Equal("New#Pw1", GlobalStatic.Password);

            // Reopening the dialog shows an empty password box, even though OK stored the typed
            // password.
            Options(true, dialog =>
            {
                Assert.Equal("", Ui.Find<TextBox>(dialog, "_PasswordTxBx").Text);
                dialog.Close();
            });
        }

        [Fact]
        public void OptionsCancelChangesNothing()
        {
            GlobalStatic.DatabaseAccessList = new List<string> { "HR" };
            GlobalStatic.ApplyObjectLevelPermissions = false;
            Options(false, dialog =>
            {
                CheckedListBox databases = Ui.Find<CheckedListBox>(dialog, "_DatabasesChLBx");
                // With sameServerAndPrincipal false, no database starts checked, even though
                // DatabaseAccessList holds "HR".
                Assert.Empty(databases.CheckedItems);
                databases.SetItemChecked(databases.Items.IndexOf("Sales"), true);
                Ui.Find<CheckBox>(dialog, "_ObjectLevelPermissionsChBx").Checked = true;
                Ui.Find<Button>(dialog, "_CancelBtn").PerformClick();
            });
            // Cancel leaves the list and flags as they were before the dialog opened.
            Assert.Equal(new[] { "HR" }, GlobalStatic.DatabaseAccessList);
            Assert.False(GlobalStatic.ApplyObjectLevelPermissions);
        }
    }
}

/*
 * Drives the permissions-cloning dashboard end to end against two live servers. Choose saves a
 * source and a target, opens the dashboard, picks report_admin on the source and turns on every
 * script option. Each test then raises button handlers by name and checks the generated script and
 * the messages shown. Rights runs the same catalog queries on both servers, so the source login's
 * rights and the clone's can be compared as lists. Choose sets all four GlobalStatic values, so
 * options changed inside a test last only until the next Choose.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SQLPermissionsExtractor.PL;
using SQLPermissionsExtractor.Utility;
using Xunit;

namespace SQLPermissionsExtractor.Tests
{
    /// <summary>
    /// Tests in the "servers" collection do not run in parallel with each other, which matters
    /// because they share the server fixture and static settings.
    /// </summary>
    [Collection("servers")]
    public class CloneTests
    {
        /// <summary>
        /// What a login holds, read from a server's catalog: {0} is a database.
        /// </summary>
        private static readonly string[] RightsQueries =
        {
            "SELECT r.name FROM sys.server_role_members m JOIN sys.server_principals r ON r.principal_id = m.role_principal_id JOIN sys.server_principals l ON l.principal_id = m.member_principal_id WHERE l.name = @login",
            "SELECT p.state_desc, p.permission_name FROM sys.server_permissions p JOIN sys.server_principals l ON l.principal_id = p.grantee_principal_id WHERE l.name = @login",
            "SELECT u.default_schema_name FROM {0}.sys.database_principals u JOIN sys.server_principals l ON l.sid = u.sid WHERE l.name = @login",
            "SELECT r.name FROM {0}.sys.database_role_members m JOIN {0}.sys.database_principals r ON r.principal_id = m.role_principal_id JOIN {0}.sys.database_principals u ON u.principal_id = m.member_principal_id JOIN sys.server_principals l ON l.sid = u.sid WHERE l.name = @login",
            "SELECT p.state_desc, p.permission_name FROM {0}.sys.database_permissions p JOIN {0}.sys.database_principals u ON u.principal_id = p.grantee_principal_id JOIN sys.server_principals l ON l.sid = u.sid WHERE l.name = @login AND p.class = 0",
            "SELECT p.state_desc, p.permission_name, s.name, o.name FROM {0}.sys.database_permissions p JOIN {0}.sys.objects o ON o.object_id = p.major_id JOIN {0}.sys.schemas s ON s.schema_id = o.schema_id JOIN {0}.sys.database_principals u ON u.principal_id = p.grantee_principal_id JOIN sys.server_principals l ON l.sid = u.sid WHERE l.name = @login AND p.class = 1",
            "SELECT p.state_desc, p.permission_name, s.name FROM {0}.sys.database_permissions p JOIN {0}.sys.schemas s ON s.schema_id = p.major_id JOIN {0}.sys.database_principals u ON u.principal_id = p.grantee_principal_id JOIN sys.server_principals l ON l.sid = u.sid WHERE l.name = @login AND p.class = 3",
            "SELECT s.name FROM {0}.sys.schemas s JOIN {0}.sys.database_principals u ON u.principal_id = s.principal_id JOIN sys.server_principals l ON l.sid = u.sid WHERE l.name = @login",
        };

        /// <summary>
        /// The fixture shared by the collection: Source and Target name the two servers, and Start
        /// is used to get an extra target.
        /// </summary>
        private readonly StandIns servers;

        public CloneTests(StandIns servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// Collects every row of every RightsQueries entry for one login, run once for [Sales] and
        /// once for [HR]. The two server-level queries have no {0}, so their rows appear twice,
        /// once under each database prefix.
        /// </summary>
        private static List<string> Rights(string server, string password, string login)
        {
            List<string> rights = new List<string>();
            // The bracketed name is substituted for {0} as it stands, giving three-part names such
            // as [Sales].sys.schemas.
            foreach (string database in new[] { "[Sales]", "[HR]" })
            {
                for (int i = 0; i < RightsQueries.Length; i++)
                {
                    // Each row is prefixed with the database and the query index, so "[Sales]5:"
                    // marks object-level permissions read in Sales. AddRange enumerates the Select
                    // at once, so the lambda sees the current i and not a later one.
                    rights.AddRange(Ui.Query(server, password, string.Format(RightsQueries[i], database), login).Select(row => database + i + ":" + row));
                }
            }
            return rights;
        }

        /// <summary>
        /// The dashboard with report_admin chosen on the source and a target chosen, as a user picks them.
        /// </summary>
        private Form_Dashboard Choose(string target, string targetPassword, string newName)
        {
            Ui.NewSettings();
            // The source is saved first and the target second, so indexes 0 and 1 in the server
            // boxes below refer to them in that order.
            Ui.SaveServers(new ServerInfo(servers.Source, AuthenticationTypeEnum.SQLServerAuthentication, "sa", StandIns.SourcePassword),
                new ServerInfo(target, AuthenticationTypeEnum.SQLServerAuthentication, "sa", targetPassword));
            Form_Dashboard dashboard = Ui.Start();
            Ui.Find<ComboBox>(dashboard, "_SourceServerCmBx").SelectedIndex = 0;
            // Setting SelectedIndex in code does not fire SelectionChangeCommitted, so the handler
            // is raised by hand before a principal is picked from the list it fills.
            Ui.Raise(dashboard, "_SourceServerCmBx_SelectionChangeCommitted");
            Ui.Find<ComboBox>(dashboard, "_SourcePrincipalCmBx").SelectedItem = "report_admin";
            Ui.Find<ComboBox>(dashboard, "_TargetServerCmBx").SelectedIndex = 1;
            Ui.Raise(dashboard, "_TargetServerCmBx_SelectionChangeCommitted");
            Ui.Find<ComboBox>(dashboard, "_TargetDatabaseCmBx").SelectedItem = "Sales";
            Ui.Find<TextBox>(dashboard, "_TargetPrincipalTxBx").Text = newName;
            // The options are set after the dashboard opens, with all three switches on. The
            // password holds a single quote to exercise escaping in the script.
            GlobalStatic.DatabaseAccessList = new List<string> { "Sales", "HR", "Archive" };
            GlobalStatic.Password = "Clone#Pw'1";
            GlobalStatic.ApplyObjectLevelPermissions = true;
            GlobalStatic.EnableLogin = true;
            GlobalStatic.IncludeSchemaOwnership = true;
            return dashboard;
        }

        [Fact]
        public void ScriptExecutedOnTheTargetGivesTheNewLoginTheSourceLoginsRights()
        {
            Form_Dashboard dashboard = Choose(servers.Target, StandIns.TargetPassword, "report_clone");
            Ui.Raise(dashboard, "_CreateScriptBtn_Click");
            string script = Ui.Find<TextBox>(dashboard, "syntaxEditor1").Text;
            // The quote in Clone#Pw'1 is doubled inside the N'...' literal, as T-SQL requires.
            Assert.Contains("CREATE LOGIN [report_clone] WITH PASSWORD = N'Clone#Pw''1', DEFAULT_DATABASE = [Sales]", script);
            Assert.True(Ui.Find<Button>(dashboard, "_ExecuteScriptBtn").Enabled && Ui.Find<Button>(dashboard, "_SaveScriptBtn").Enabled);

            Assert.Equal(new[] { "Execution complete" }, Ui.Answering(() => Ui.Raise(dashboard, "_ExecuteScriptBtn_Click")));
            List<string> source = Rights(servers.Source, StandIns.SourcePassword, "report_admin");
            // Keeps the comparison from passing on two empty lists: the source must hold at least
            // this object-level DENY, read by query 5 in Sales.
            Assert.Contains("[Sales]5:DENY|DELETE|dbo|Orders", source);
            // Assert.Equal compares the lists entry by entry, order included.
            Assert.Equal(source, Rights(servers.Target, StandIns.TargetPassword, "report_clone"));
            // EnableLogin was set to true in Choose, so the clone must not be disabled.
            Assert.Equal(new[] { "False" }, Ui.Query(servers.Target, StandIns.TargetPassword, "SELECT is_disabled FROM sys.server_principals WHERE name = @login", "report_clone"));

            // Running the same script a second time, after the login has been created, is expected
            // to report failure.
            Assert.Equal(new[] { "Failed to execute script" }, Ui.Answering(() => Ui.Raise(dashboard, "_ExecuteScriptBtn_Click")));
        }

        [Fact]
        public void ScriptFollowsTheLoginTypeAndTheOptions()
        {
            Form_Dashboard dashboard = Choose(servers.Target, StandIns.TargetPassword, "plain_clone");
            // The three options are turned off after Choose and before the script is built.
            GlobalStatic.ApplyObjectLevelPermissions = false;
            GlobalStatic.EnableLogin = false;
            GlobalStatic.IncludeSchemaOwnership = false;
            Ui.Raise(dashboard, "_CreateScriptBtn_Click");
            string script = Ui.Find<TextBox>(dashboard, "syntaxEditor1").Text;
            Assert.Contains("ALTER LOGIN [plain_clone] DISABLE;", script);
            Assert.Contains("GRANT CREATE TABLE TO [plain_clone];", script);
            // With object-level permissions and schema ownership off, no "ON" grant and no ALTER
            // AUTHORIZATION may appear. The DISABLE line follows from EnableLogin being false.
            Assert.DoesNotContain(" ON ", script);
            Assert.DoesNotContain("ALTER AUTHORIZATION", script);

            // Switching to a Windows login without raising any event. The next script must use
            // FROM WINDOWS and carry no password.
            Ui.Find<ComboBox>(dashboard, "_SourcePrincipalCmBx").SelectedItem = "CORP\\jsmith";
            Ui.Raise(dashboard, "_CreateScriptBtn_Click");
            script = Ui.Find<TextBox>(dashboard, "syntaxEditor1").Text;
            Assert.Contains("CREATE LOGIN [plain_clone] FROM WINDOWS WITH DEFAULT_DATABASE = [Sales];", script);
            Assert.Contains("USE [HR];", script);
            Assert.DoesNotContain("USE [Sales];", script);

            Ui.Find<TextBox>(dashboard, "_TargetPrincipalTxBx").Text = "";
            // Clearing the name and raising Leave by hand, as losing focus would, makes the next
            // script creation fail target validation.
            Ui.Raise(dashboard, "_TargetPrincipalTxBx_Leave");
            Assert.Equal(new[] { "Failed to validate target" }, Ui.Answering(() => Ui.Raise(dashboard, "_CreateScriptBtn_Click")));
        }

        [Fact]
        public void SaveWritesTheScriptToTheChosenFile()
        {
            Form_Dashboard dashboard = Choose(servers.Target, StandIns.TargetPassword, "saved_clone");
            Ui.Raise(dashboard, "_CreateScriptBtn_Click");
            // The folder returned by NewSettings is used here only as a place for the saved file.
            string file = Path.Combine(Ui.NewSettings(), "clone.sql");
            // The file chosen in the save dialog is file, so the text on disk must equal the
            // editor's text exactly.
            Ui.Answering(() => Ui.Raise(dashboard, "_SaveScriptBtn_Click"), dialog => Ui.SaveAs(Ui.Field(dashboard, "saveFileDialog1"), file));
            Assert.Equal(Ui.Find<TextBox>(dashboard, "syntaxEditor1").Text, File.ReadAllText(file));
        }

        [Fact]
        public void OlderTargetThanSourceIsRefused()
        {
            // This target comes from servers.Start with its own version string and file. The
            // test's name treats it as older than the source.
            Form_Dashboard dashboard = Choose(servers.Start("14.0.1000.169", "target.sql"), StandIns.TargetPassword, "old_clone");
            Assert.Equal(new[] { "Unsupported version selected" }, Ui.Answering(() => Ui.Raise(dashboard, "_CreateScriptBtn_Click")));
            // A refused script must leave Execute disabled.
            Assert.False(Ui.Find<Button>(dashboard, "_ExecuteScriptBtn").Enabled);
        }
    }
}

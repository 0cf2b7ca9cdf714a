/*
 * Checks the dashboard's start-up and server-selection flow. Each test writes fresh settings,
 * saves server entries, opens the dashboard, raises its handlers by name and reads the controls
 * they fill. Items flattens a combo box's entries to strings for comparison. The help test puts a
 * script in place of the browser on PATH and restores PATH afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SQLPermissionsExtractor.PL;
using SQLPermissionsExtractor.Utility;
using Xunit;

namespace SQLPermissionsExtractor.Tests
{
    [Collection("servers")]
    public class DashboardTests
    {
        private readonly StandIns servers;

        public DashboardTests(StandIns servers)
        {
            this.servers = servers;
        }

        private static string[] Items(ComboBox box)
        {
            return box.Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        [Fact]
        public void StartListsTheSavedServersAndOpensTheLog()
        {
            // The returned settings folder is also where the log file is expected, under a fixed
            // subfolder path.
            string folder = Ui.NewSettings();
            Ui.SaveServers(new ServerInfo("alpha", AuthenticationTypeEnum.SQLServerAuthentication, "sa", "pw"),
                new ServerInfo("beta", AuthenticationTypeEnum.WindowsAuthentication, "", ""));
            Form_Dashboard dashboard = Ui.Start();
            foreach (string name in new[] { "_SourceServerCmBx", "_TargetServerCmBx" })
            {
                ComboBox box = Ui.Find<ComboBox>(dashboard, name);
                Assert.Equal(new[] { "alpha", "beta" }, Items(box));
                // With servers saved, both boxes show a prompt rather than a selection, and they
                // list the servers in the order they were saved.
                Assert.Equal("Select a server", box.Text);
            }
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "Melretro", "SQL permissions extractor"), "*.log"));

            Ui.NewSettings();
            // With fresh settings and no saved servers, the prompt asks for a server to be
            // registered instead.
            Assert.Equal("Register a server", Ui.Find<ComboBox>(Ui.Start(), "_SourceServerCmBx").Text);
        }

        [Fact]
        public void ChoosingServersListsSourceLoginsThenTargetDatabases()
        {
            Ui.NewSettings();
            Ui.SaveServers(new ServerInfo(servers.Source, AuthenticationTypeEnum.SQLServerAuthentication, "sa", StandIns.SourcePassword),
                new ServerInfo(servers.Target, AuthenticationTypeEnum.SQLServerAuthentication, "sa", StandIns.TargetPassword));
            Form_Dashboard dashboard = Ui.Start();
            ComboBox target = Ui.Find<ComboBox>(dashboard, "_TargetServerCmBx");
            target.SelectedIndex = 1;
            // Choosing a target before any source must be refused with exactly one message.
            Assert.Equal(new[] { "Failed to validate source" }, Ui.Answering(() => Ui.Raise(dashboard, "_TargetServerCmBx_SelectionChangeCommitted")));
            Ui.Raise(dashboard, "Btnoptions_Click");

            dashboard = Ui.Start();
            ComboBox source = Ui.Find<ComboBox>(dashboard, "_SourceServerCmBx");
            source.SelectedIndex = 0;
            Ui.Raise(dashboard, "_SourceServerCmBx_SelectionChangeCommitted");
            // Committing the source sets the principal type to server logins and fills the
            // principal list.
            Assert.Equal("Server login", Ui.Find<ComboBox>(dashboard, "_SourcePrincipalTypeCmBx").SelectedItem);
            ComboBox principals = Ui.Find<ComboBox>(dashboard, "_SourcePrincipalCmBx");
            // Assert.Subset takes the expected subset first, so every listed principal must be one
            // of these four names. The next check keeps roles such as sysadmin out.
            Assert.Subset(Items(principals).ToHashSet(), new[] { "sa", "app_reader", "report_admin", "CORP\\jsmith" }.ToHashSet());
            Assert.DoesNotContain("sysadmin", Items(principals));
            // The Windows login must also be a user in HR, read through the dashboard's private
            // _sourceServer connection.
            Assert.Contains("CORP\\jsmith", SQLhelper.GetDatabaseUsers((System.Data.SqlClient.SqlConnection)Ui.Field(dashboard, "_sourceServer"), "HR"));

            principals.SelectedItem = "report_admin";
            target = Ui.Find<ComboBox>(dashboard, "_TargetServerCmBx");
            target.SelectedIndex = 1;
            Ui.Raise(dashboard, "_TargetServerCmBx_SelectionChangeCommitted");
            // Sorting by ordinal makes the check independent of the combo box's order. Ordinal
            // ordering puts uppercase before lowercase, which is why "master" comes last.
            Assert.Equal(new[] { "HR", "Sales", "Staging", "master" }, Items(Ui.Find<ComboBox>(dashboard, "_TargetDatabaseCmBx")).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void HelpOpensTheForumInTheBrowser()
        {
            string folder = Ui.NewSettings();
            string output = Path.Combine(folder, "browser.txt");
            // A shell script named iexplore.exe records the arguments it is started with. It is
            // made executable and put first on PATH, which is ':'-separated here.
            File.WriteAllText(Path.Combine(folder, "iexplore.exe"), "#!/bin/sh\necho \"$*\" > " + output + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "iexplore.exe")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                Ui.Raise(Ui.Start(), "linkHelp_LinkClicked");
                // The script runs in its own process, so the test polls for the file up to 50
                // times at 100 ms, about five seconds in all.
                for (int i = 0; i < 50 && !File.Exists(output); i++)
                {
                    Thread.Sleep(100);
                }
                // Only the forum path is checked, so the test does not depend on the scheme or
                // host passed to the browser.
                Assert.Contains("forums/forum/free-tool-forums/sql-permissions-extractor", File.ReadAllText(output));
            }
            finally
            {
                // PATH is restored even when the test fails, so later tests find the usual
                // programs.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}

// Test helpers: the SQL Server stand-ins the tests talk to, a fresh settings folder per test, and a
// driver that answers the program's modal dialogs the way a user would.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using SQLPermissionsExtractor.PL;
using SQLPermissionsExtractor.Utility;
using Xunit;

namespace SQLPermissionsExtractor.Tests
{
    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<StandIns>
    {
    }

    public sealed class StandIns : IDisposable
    {
        public const string SourcePassword = "Source#Sa1";
        public const string TargetPassword = "Target#Sa1";
        public static readonly string Root = FindRoot();
        public readonly string Source;
        public readonly string Target;
        private readonly List<Process> processes = new List<Process>();

        public StandIns()
        {
            Source = Start("15.0.2000.5", "source.sql");
            Target = Start("15.0.2000.5", "target.sql");
        }

        /// <summary>
        /// Starts a stand-in on a free port and returns its server name, 127.0.0.1,port.
        /// </summary>
        public string Start(string version, string seed)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}/stubs/SqlServer/bin/Release/net48/SqlServer.exe\" --port 0 --version {1} --seed \"{0}/stubs/SqlServer/{2}\"", Root, version, seed));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            processes.Add(process);
            string line = process.StandardOutput.ReadLine();
            return "127.0.0.1," + line.Substring(line.LastIndexOf(':') + 1);
        }

        public void Dispose()
        {
            foreach (Process process in processes)
            {
                process.Kill();
            }
        }

        private static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(StandIns).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }

    public static class Ui
    {
        /// <summary>
        /// Points the program's settings and log folders at a new empty folder.
        /// </summary>
        public static string NewSettings()
        {
            string folder = Path.Combine(Path.GetTempPath(), "spe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            return folder;
        }

        public static void SaveServers(params ServerInfo[] servers)
        {
            Directory.CreateDirectory(Form_Dashboard.GetSettingsPath());
            using (FileStream fs = new FileStream(Form_Dashboard.ServersFilePath, FileMode.Create))
            {
                new XmlSerializer(typeof(List<ServerInfo>)).Serialize(fs, servers.ToList());
            }
        }

        /// <summary>
        /// Starts the program's main window and returns the dashboard inside it.
        /// </summary>
        public static Form_Dashboard Start()
        {
            MDIParent1 main = new MDIParent1();
            main.Show();
            return (Form_Dashboard)main.MdiChildren[0];
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Calls one of the form's event handlers, as its control would.
        /// </summary>
        public static void Raise(object form, string handler)
        {
            MethodInfo method = form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(form, new object[] { null, method.GetParameters()[1].ParameterType == typeof(EventArgs) ? EventArgs.Empty : null });
        }

        /// <summary>
        /// Runs the action; each modal window that it opens is handed, in order, to the next answer
        /// (none left: the window is closed). Returns the titles of the windows seen.
        /// </summary>
        public static List<string> Answering(Action action, params Action<Form>[] answers)
        {
            List<string> seen = new List<string>();
            HashSet<Form> handled = new HashSet<Form>();
            Exception failure = null;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && handled.Add(f)).ToList())
                {
                    seen.Add(form.Text);
                    Action<Form> answer = seen.Count <= answers.Length ? answers[seen.Count - 1] : f => f.Close();
                    // Answered after this tick returns, so that the timer goes on answering the
                    // windows that this answer opens.
                    form.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            answer(form);
                        }
                        catch (Exception exc)
                        {
                            failure = failure ?? exc;
                            form.Close();
                        }
                    }));
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
                // Disposed here: Mono's finalizer would dispose them on its own thread and lay out
                // their owner there, which can bring the test run down.
                foreach (Form form in handled)
                {
                    form.Dispose();
                }
            }
            if (failure != null)
            {
                throw new Exception("A dialog's answer failed", failure);
            }
            return seen;
        }

        /// <summary>
        /// A private field of one of the program's or Windows Forms' objects.
        /// </summary>
        public static object Field(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>
        /// The text of a message box (Mono's message box window keeps it in a field).
        /// </summary>
        public static string MessageText(Form messageBox)
        {
            return (string)Field(messageBox, "msgbox_text");
        }

        /// <summary>
        /// Types a file name into a save dialog that is open and presses Save.
        /// </summary>
        public static void SaveAs(object fileDialog, string file)
        {
            ((ComboBox)Field(fileDialog, "fileNameComboBox")).Text = file;
            ((Button)Field(fileDialog, "openSaveButton")).PerformClick();
        }

        public static List<string> Query(string server, string password, string sql, string login)
        {
            List<string> rows = new List<string>();
            using (SqlConnection conn = new SqlConnection("Data Source=" + server + ";User ID=sa;Password=" + password))
            {
                conn.Open();
                SqlCommand command = new SqlCommand(sql, conn);
                command.Parameters.AddWithValue("@login", login);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
                    }
                }
            }
            rows.Sort();
            return rows;
        }
    }
}

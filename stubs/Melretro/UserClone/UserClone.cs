// Stand-in for the maker's SQL admin toolset (UserClone), which can't be had here: only the members
// the program calls. The clone script is computed from the source server's catalog.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Text;
using Melretro.SqlAdminToolset.Core;
using SQLPermissionsExtractor.Utility;

namespace Melretro.SqlAdminToolset.UserClone
{
    public class CloneOptions
    {
        public string UserName;
        public string Password;
        public int Version;
        public string DefaultDatabase;
        public bool ApplyDatabasePermissions;
        public List<string> Databases = new List<string>();
        public bool ApplyObjectLevelPermissions;
        public bool EnableLogin;
        public bool IncludeSchemaOwnership;
    }

    public class CloneResults
    {
        public bool IsRequestSuccessful;
        public Exception CloningException;
        public string Script;
    }

    public static class UserCloneHelper
    {
        #region Queries
        private const string LoginQuery = "SELECT principal_id, type, is_disabled, default_database_name FROM sys.server_principals WHERE name = @login AND type IN ('S', 'U', 'G')";
        private const string ServerRolesQuery = "SELECT r.name FROM sys.server_role_members m JOIN sys.server_principals r ON r.principal_id = m.role_principal_id WHERE m.member_principal_id = @id";
        private const string ServerPermissionsQuery = "SELECT state_desc, permission_name FROM sys.server_permissions WHERE grantee_principal_id = @id AND class = 100";
        private const string UserQuery = "SELECT u.principal_id, u.name, u.default_schema_name FROM {0}.sys.database_principals u JOIN sys.server_principals l ON l.sid = u.sid WHERE l.principal_id = @id";
        private const string DatabaseRolesQuery = "SELECT r.name FROM {0}.sys.database_role_members m JOIN {0}.sys.database_principals r ON r.principal_id = m.role_principal_id WHERE m.member_principal_id = @uid";
        private const string DatabasePermissionsQuery = "SELECT state_desc, permission_name FROM {0}.sys.database_permissions WHERE grantee_principal_id = @uid AND class = 0";
        private const string ObjectPermissionsQuery = "SELECT p.state_desc, p.permission_name, s.name, o.name FROM {0}.sys.database_permissions p JOIN {0}.sys.objects o ON o.object_id = p.major_id JOIN {0}.sys.schemas s ON s.schema_id = o.schema_id WHERE p.grantee_principal_id = @uid AND p.class = 1";
        private const string SchemaPermissionsQuery = "SELECT p.state_desc, p.permission_name, s.name FROM {0}.sys.database_permissions p JOIN {0}.sys.schemas s ON s.schema_id = p.major_id WHERE p.grantee_principal_id = @uid AND p.class = 3";
        private const string SchemasOwnedQuery = "SELECT name FROM {0}.sys.schemas WHERE principal_id = @uid";
        #endregion

        /// <summary>
        /// The major version of the server, which is the version the script is written for.
        /// </summary>
        public static int GetScriptVersion(SqlConnection conn)
        {
            return int.Parse(conn.ServerVersion.Split('.')[0]);
        }

        /// <summary>
        /// Reads the source login's rights and returns one batch (no GO) that creates them for
        /// options.UserName. Failures come back in CloningException.
        /// </summary>
        public static CloneResults GetCloneScript(ServerInformation server, string principal, CloneOptions options, BackgroundWorker worker)
        {
            CloneResults results = new CloneResults();
            try
            {
                SQLCredentials credentials = server.Credentials;
                using (SqlConnection conn = new SqlConnection(Connection.CreateConnectionString(server.DataSource, credentials.UserName, credentials.Password, credentials.AuthenticationType.GetProperties(), null)))
                {
                    conn.Open();
                    int sourceVersion = GetScriptVersion(conn);
                    if (sourceVersion < 9 || options.Version < sourceVersion)
                    {
                        throw new NotSupportedException(ProductConstants.ErrorVersionCombinationNotSupported);
                    }
                    results.Script = CreateScript(conn, principal, options);
                    results.IsRequestSuccessful = true;
                }
            }
            catch (Exception e)
            {
                results.CloningException = e;
            }
            return results;
        }

        private static string CreateScript(SqlConnection conn, string principal, CloneOptions options)
        {
            List<object[]> login = Query(conn, LoginQuery, "@login", principal);
            if (login.Count == 0)
            {
                throw new InvalidOperationException(string.Format("The login '{0}' was not found on the source server.", principal));
            }
            object id = login[0][0];
            string type = (string)login[0][1];
            string name = Quote(options.UserName);
            StringBuilder script = new StringBuilder();

            script.AppendLine("USE [master];");
            script.Append("CREATE LOGIN ").Append(name);
            script.Append(type == "S" ? " WITH PASSWORD = " + Literal(options.Password ?? "") : " FROM WINDOWS");
            if (!string.IsNullOrEmpty(options.DefaultDatabase))
            {
                script.Append(type == "S" ? ", " : " WITH ").Append("DEFAULT_DATABASE = ").Append(Quote(options.DefaultDatabase));
            }
            script.AppendLine(";");
            script.AppendFormat("ALTER LOGIN {0} {1};", name, options.EnableLogin ? "ENABLE" : "DISABLE").AppendLine();
            foreach (object[] role in Query(conn, ServerRolesQuery, "@id", id))
            {
                script.AppendFormat("EXEC sp_addsrvrolemember {0}, {1};", Literal(options.UserName), Literal((string)role[0])).AppendLine();
            }
            foreach (object[] permission in Query(conn, ServerPermissionsQuery, "@id", id))
            {
                AppendPermission(script, permission, null, name);
            }

            foreach (string database in options.Databases)
            {
                string db = Quote(database);
                List<object[]> user = Query(conn, string.Format(UserQuery, db), "@id", id);
                if (user.Count == 0)
                {
                    continue;
                }
                object uid = user[0][0];
                script.AppendFormat("USE {0};", db).AppendLine();
                script.AppendFormat("CREATE USER {0} FOR LOGIN {0}", name);
                if (user[0][2] is string defaultSchema)
                {
                    script.Append(" WITH DEFAULT_SCHEMA = ").Append(Quote(defaultSchema));
                }
                script.AppendLine(";");
                foreach (object[] role in Query(conn, string.Format(DatabaseRolesQuery, db), "@uid", uid))
                {
                    script.AppendFormat("EXEC sp_addrolemember {0}, {1};", Literal((string)role[0]), Literal(options.UserName)).AppendLine();
                }
                foreach (object[] permission in Query(conn, string.Format(DatabasePermissionsQuery, db), "@uid", uid))
                {
                    AppendPermission(script, permission, null, name);
                }
                if (options.ApplyObjectLevelPermissions)
                {
                    foreach (object[] row in Query(conn, string.Format(ObjectPermissionsQuery, db), "@uid", uid))
                    {
                        AppendPermission(script, row, Quote((string)row[2]) + "." + Quote((string)row[3]), name);
                    }
                    foreach (object[] row in Query(conn, string.Format(SchemaPermissionsQuery, db), "@uid", uid))
                    {
                        AppendPermission(script, row, "SCHEMA::" + Quote((string)row[2]), name);
                    }
                }
                if (options.IncludeSchemaOwnership)
                {
                    foreach (object[] schema in Query(conn, string.Format(SchemasOwnedQuery, db), "@uid", uid))
                    {
                        script.AppendFormat("ALTER AUTHORIZATION ON SCHEMA::{0} TO {1};", Quote((string)schema[0]), name).AppendLine();
                    }
                }
            }
            return script.ToString();
        }

        /// <summary>
        /// The row starts with state_desc and permission_name; securable is null for the server or
        /// the current database.
        /// </summary>
        private static void AppendPermission(StringBuilder script, object[] permission, string securable, string grantee)
        {
            string state = (string)permission[0];
            script.Append(state == "DENY" ? "DENY " : "GRANT ").Append((string)permission[1]);
            if (securable != null)
            {
                script.Append(" ON ").Append(securable);
            }
            script.Append(" TO ").Append(grantee);
            if (state == "GRANT_WITH_GRANT_OPTION")
            {
                script.Append(" WITH GRANT OPTION");
            }
            script.AppendLine(";");
        }

        private static List<object[]> Query(SqlConnection conn, string query, string parameter, object value)
        {
            List<object[]> rows = new List<object[]>();
            using (SqlCommand command = new SqlCommand(query, conn))
            {
                command.Parameters.AddWithValue(parameter, value);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private static string Quote(string identifier)
        {
            return "[" + identifier.Replace("]", "]]") + "]";
        }

        private static string Literal(string value)
        {
            return "N'" + value.Replace("'", "''") + "'";
        }
    }
}

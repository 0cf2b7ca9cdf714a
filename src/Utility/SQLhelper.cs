/*
 * Runs catalog queries against SQL Server over a caller-supplied SqlConnection and returns names,
 * sizes or flags. Each query method first calls ConnectionReady, which reopens a closed or broken
 * connection. Exceptions are logged and swallowed, so a method returns whatever it gathered or a
 * sentinel such as false or -1. Public methods that serve both catalog styles call IsSQL2000 first
 * and dispatch to a 2000 or 2005 variant, which costs an extra query on each call. Database names
 * are bracket-quoted into the query text, while WHERE-clause values go in as parameters.
 */
using Melretro.SqlAdminToolset.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TracerX;

namespace SQLPermissionsExtractor.Utility
{
    public class SQLhelper
    {
        #region Logger

        /// <summary>
        /// Shared logger for every method. Each InfoCall result is disposed when its using block
        /// ends.
        /// </summary>
        private static Logger log = Logger.GetLogger("SQLPermissionsExtractor");

        #endregion

        #region Queries
        /// <summary>
        /// Reads the sysdatabases compatibility view, which exists on 2000 and on later servers, so
        /// this query has no version split.
        /// </summary>
        private static string GetDatabasesQuery = "select name from master.dbo.sysdatabases";

        /// <summary>
        /// {0} receives a bracket-quoted database name. The 2000 form joins sysobjects to sysusers
        /// to get the owner, and the 2005 form uses SCHEMA_NAME. Both return owner or schema first,
        /// then name, for user tables (type U).
        /// </summary>
        private static string GetTablesQuery2000 = "use {0} SELECT  u.name, o.name FROM sysobjects o INNER JOIN sysusers u ON o.uid = u.uid where xtype = 'U'";
        private static string GetTablesQuery2005 = "use {0} SELECT SCHEMA_NAME(schema_id), name FROM sys.objects where type = 'U'";

        private static string GetTableSizeQuery = "use {0} exec sp_spaceused @table";

        /// <summary>
        /// Keeps only the first character of productversion, so an 8.x server gives "8" and a 15.x
        /// server gives "1".
        /// </summary>
        private static string IsSQL2000Query = "SELECT Left(cast(SERVERPROPERTY('productversion') as varchar), 1) as 'version'";
        /// <summary>
        /// Takes the first character of the database compatibility level, so level 80 gives "8"
        /// while levels 90 and 100 give "9" and "1". A database name with no matching row yields no
        /// rows at all.
        /// </summary>
        private static string IsSQL2000DBQuery = "SELECT Left(cast(cmptlevel as varchar), 1) as 'version' from master.dbo.sysdatabases where name = @database";

        private static string GetLogins2000Query = "select [name] from master.dbo.syslogins";
        /// <summary>
        /// Selects login principal types and leaves out type R, which GetServerRoles2005Query
        /// selects instead.
        /// </summary>
        private static string GetLogins2005Query = "select [name] from sys.server_principals where [type] in ('S', 'U', 'G', 'E', 'X')";

        private static string GetServerRoles2005Query = "select [name] from sys.server_principals where [type] = 'R'";

        /// <summary>
        /// issqlrole greater than zero picks roles, and the users query below uses zero to pick the
        /// remainder.
        /// </summary>
        private static string GetDatabaseRoles2000Query = "select [name] from  {0}.dbo.sysusers where [issqlrole] > 0";
        /// <summary>
        /// Selects every column, but the reader uses only column 0, which is name in
        /// sys.database_principals.
        /// </summary>
        private static string GetDatabaseRoles2005Query = "select * from {0}.sys.database_principals where [type] = 'R'";

        private static string GetDatabaseUsers2000Query = "select [name] from {0}.dbo.sysusers where [issqlrole] = 0";
        private static string GetDatabaseUsers2005Query = "select * from {0}.sys.database_principals where [type] in ('S', 'U', 'G')";

        /// <summary>
        /// Returns one character, for example "3", which GetServerEdition converts to the integer
        /// 3.
        /// </summary>
        private static string GetServerEditionQuery = "SELECT Left(cast(SERVERPROPERTY('EngineEdition') as varchar), 1) as 'edition'";

        #endregion
        #region Methods

        /// <summary>
        /// Wraps a database name in brackets so it can be used safely as an identifier
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            // Wraps the value in brackets and doubles any closing bracket inside it, so it cannot
            // end the bracketed name early. For example, a]b becomes [a]]b], and null becomes [].
            return "[" + (identifier ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Gets list of databases on a particular server
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <param name="principle">not used</param>
        /// <returns></returns>
        public static List<string> GetDatabases(SqlConnection conn, string principle)
        {
            using (log.InfoCall(string.Format("GetDatabases - {0}", conn.DataSource)))
            {
                List<string> result = new List<string>();
                // When the connection cannot be readied, the empty list is returned. When the
                // query runs but finds no rows, null is returned, so callers must handle both.
                if (ConnectionReady(conn))
                    try
                    {
                        using (SqlCommand command = new SqlCommand(GetDatabasesQuery, conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // Column 0 is the database name.
                                        // GetSqlString(0).ToString() would give the text "Null"
                                        // for a NULL value.
                                        result.Add(reader.GetSqlString(0).ToString());
                                    }
                                    reader.Close();
                                }
                                else
                                    return null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is not rethrown, so a failure partway through returns the
                        // names read before it.
                        log.Error(e);
                    }
                return result;
            }
        }

        /// <summary>
        /// Gets list of tables on a particular database
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <param name="database">The database the tables belong to</param>
        /// <returns></returns>
        public static List<string> GetTables(SqlConnection conn, string database)
        {
            using (log.InfoCall(string.Format("GetTables - {0}", database)))
            {
                List<string> result = new List<string>();
                if (ConnectionReady(conn))
                    try
                    {
                        // The 2000 check uses the database's compatibility level, not the server
                        // version. A database at level 80 on a newer server therefore gets the
                        // sysobjects query.
                        using (SqlCommand command = new SqlCommand(string.Format(IsSQL2000(conn, database) ? GetTablesQuery2000 : GetTablesQuery2005, QuoteIdentifier(database)), conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                // Unlike the other list methods, no rows yields an empty list
                                // rather than null.
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // Joins owner or schema and name with a dot, for example
                                        // dbo.Orders.
                                        string table = string.Format("{0}.{1}", reader.GetSqlString(0).ToString(), reader.GetSqlString(1).ToString());
                                        result.Add(table);
                                    }

                                    reader.Close();
                                }
                                else
                                    return result;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return result;
            }
        }

        /// <summary>
        /// Gets the table size of the table on a particular database
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <param name="database">The database the tables belong to</param>
        /// <param name="table">The name of the table</param>
        /// <returns></returns>
        public static long GetTableSize(SqlConnection conn, string database, string table)
        {
            using (log.InfoCall(string.Format("GetTableSize: {0}.{1}", database, table)))
            {
                // -1 is returned when the connection cannot be readied, when there are no rows,
                // when the value cannot be parsed, or when an exception occurs.
                long tableSize = -1;
                if (ConnectionReady(conn))
                    try
                    {
                        using (SqlCommand command = new SqlCommand(string.Format(GetTableSizeQuery, QuoteIdentifier(database)), conn))
                        {
                            // A null table is sent as an empty string.
                            command.Parameters.AddWithValue("@table", table ?? string.Empty);
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // The reserved column holds text such as "1234 KB".
                                        // Splitting on the space and parsing the first part gives
                                        // 1234, in kilobytes. If several rows are read, the last
                                        // row decides the result.
                                        if (!long.TryParse(reader.GetSqlValue(2).ToString().Split(' ')[0], out tableSize))
                                            tableSize = -1;
                                    }

                                    reader.Close();
                                }
                                else
                                    return -1;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return tableSize;
            }
        }

        public static SqlConnection GetConnection(ServerInfo config)
        {
            using (log.InfoCall("GetConnection"))
            {
                // Password is read through ServerInfo's getter, so it is decrypted here. The
                // authentication settings come from the enum-indexed properties record.
                SqlConnection initialConn = new SqlConnection(Connection.CreateConnectionString(config.ServerName, config.UserName, config.Password, config.AuthenticationType.GetProperties(), null));
                try
                {
                    // A failed Open is only logged, so the connection returned may still be
                    // closed. Later helper calls pass it through ConnectionReady, which tries to
                    // open it again.
                    initialConn.Open();
                }
                catch (Exception e)
                {
                    log.Error(e);
                    
                }
                return initialConn;
            }
        }

        /// <summary>
        /// Convenience overload for callers that only need the boolean.
        /// </summary>
        public static bool ConnectionReady(SqlConnection conn)
        {
            Exception error;
            return ConnectionReady(conn, out error);
        }

        public static bool ConnectionReady(SqlConnection conn, out Exception error)
        {
            using (log.InfoCall("ConnectionReady"))
            {
                try
                {
                    // A broken connection must be closed before Open can be called, which is why
                    // this check comes before the Closed check.
                    if (conn.State == System.Data.ConnectionState.Broken)
                        conn.Close();
                    // Any state other than Closed after this point, such as Open or Connecting, is
                    // treated as ready without further checks.
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    error = null;
                    return true;
                }
                catch (Exception e)
                {
                    // The exception is logged and handed back through error instead of being
                    // thrown.
                    log.Error(e);
                    error = e;
                    return false;
                }
            }
        }

        /// <summary>
        /// Determines if a connection string is connecting to a SQL Server 2000 Instance
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <returns></returns>
        public static bool IsSQL2000(SqlConnection conn)
        {
            using (log.InfoCall(string.Format("IsSQL2000 - {0}", conn.DataSource)))
            {
                bool result = false;

                // An unreachable connection counts as not 2000, so dispatching callers fall
                // through to their 2005 variants.
                if (!ConnectionReady(conn))
                    return false;

                try
                {
                    using (SqlCommand command = new SqlCommand(IsSQL2000Query, conn))
                    {
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Compares the one-character version text with "8". Version
                                    // 8.x gives true; 9.x gives "9" and false. With several rows,
                                    // the last row decides.
                                    result = string.Compare(reader.GetSqlValue(0).ToString(), "8", true) == 0;
                                }
                                reader.Close();
                            }
                            else
                                return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception leaves result at false, which sends callers to the 2005 path.
                    log.Error(e);
                }
                return result;
            }
        }

        /// <summary>
        /// Determines if a certain database is for a SQL Server 2000 compatible one
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <param name="database">The database to check</param>
        /// <returns></returns>
        public static bool IsSQL2000(SqlConnection conn, string database)
        {
            using (log.InfoCall(string.Format("IsSQL2000 - {0} DB: {1}", conn.DataSource, database)))
            {
                bool result = false;

                if (!ConnectionReady(conn))
                    return false;

                try
                {
                    using (SqlCommand command = new SqlCommand(IsSQL2000DBQuery, conn))
                    {
                        // Here the database name is a parameter, not text formatted into the
                        // query, and null is sent as an empty string.
                        command.Parameters.AddWithValue("@database", database ?? string.Empty);
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Compatibility level 80 gives "8" and true, and level 90
                                    // gives "9" and false.
                                    result = string.Compare(reader.GetSqlValue(0).ToString(), "8", true) == 0;
                                }
                                reader.Close();
                            }
                            else
                                return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
                return result;
            }
        }

        /// <summary>
        /// Determines if a connection string is connecting to a SQL Server 2012 Instance
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <returns></returns>
        public static bool IsSQL2012(SqlConnection conn)
        {
            if (!ConnectionReady(conn))
                return false;

            try
            {
                // ServerVersion looks like 11.00.2100. Only the part before the first dot is
                // compared, so major version 11 alone returns true. Reading ServerVersion on an
                // unusable connection throws, which the catch turns into false.
                return (string.Compare(conn.ServerVersion.Split('.')[0], "11", true) == 0);
            }
            catch (Exception e)
            {
                log.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Gets list of logins for the server
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <returns></returns>
        public static List<string> GetLogins(SqlConnection conn)
        {
            // Runs the version query on every call before fetching logins. The two variants differ
            // only in the catalog they read.
            if (IsSQL2000(conn))
                return GetLogins2000(conn);
            else
                return GetLogins2005(conn);
        }

        private static List<string> GetLogins2000(SqlConnection conn)
        {
            using (log.InfoCall("GetLogins2000"))
            {
                List<string> result = new List<string>();
                // Returns an empty list when the connection cannot be readied, and null when the
                // query finds no rows.
                if (ConnectionReady(conn))
                    try
                    {
                        using (SqlCommand command = new SqlCommand(GetLogins2000Query, conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        result.Add(reader.GetSqlString(0).ToString());
                                    }
                                    reader.Close();
                                }
                                else
                                    return null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return result;
            }
        }

        private static List<string> GetLogins2005(SqlConnection conn)
        {
            using (log.InfoCall("GetLogins2005"))
            {
                List<string> result = new List<string>();
                // Same contract as the 2000 variant: empty list when the connection is not ready,
                // null when no rows come back.
                if (ConnectionReady(conn))
                    try
                    {
                        using (SqlCommand command = new SqlCommand(GetLogins2005Query, conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        result.Add(reader.GetSqlString(0).ToString());
                                    }
                                    reader.Close();
                                }
                                else
                                    return null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return result;
            }
        }

        /// <summary>
        /// Gets server roles for the server
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <returns></returns>
        public static List<string> GetServerRoles(SqlConnection conn)
        {
            // A 2000 server yields an empty list without querying, because sys.server_principals
            // does not exist there.
            if (IsSQL2000(conn))
                return new List<string>();
            else
                return GetServerRoles2005(conn);
        }

        private static List<string> GetServerRoles2005(SqlConnection conn)
        {
            using (log.InfoCall("GetServerRoles2005"))
            {
                List<string> result = new List<string>();
                // An empty list means the connection was not ready; null means the query ran and
                // found no server roles.
                if (ConnectionReady(conn))
                    try
                    {
                        using (SqlCommand command = new SqlCommand(GetServerRoles2005Query, conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        result.Add(reader.GetSqlString(0).ToString());
                                    }
                                    reader.Close();
                                }
                                else
                                    return null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return result;
            }
        }

        /// <summary>
        /// Gets database roles for the particular database and server
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <param name="database">Database the roles belongs to </param>
        /// <returns></returns>
        public static List<string> GetDatabaseRoles(SqlConnection conn, string database)
        {
            // Chooses the variant by server version, unlike GetTables, which checks the database's
            // compatibility level.
            if (IsSQL2000(conn))
                return GetDatabaseRoles2000(conn, database);
            else
                return GetDatabaseRoles2005(conn, database);
        }

        private static List<string> GetDatabaseRoles2000(SqlConnection conn, string database)
        {
            using (log.InfoCall("GetDatabaseRoles2000"))
            {
                List<string> result = new List<string>();
                if (ConnectionReady(conn))
                    try
                    {
                        // The quoted name makes a three-part name, for example
                        // [Sales].dbo.sysusers.
                        using (SqlCommand command = new SqlCommand(string.Format(GetDatabaseRoles2000Query, QuoteIdentifier(database)), conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        result.Add(reader.GetSqlString(0).ToString());
                                    }
                                    reader.Close();
                                }
                                else
                                    return null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return result;
            }
        }

        private static List<string> GetDatabaseRoles2005(SqlConnection conn, string database)
        {
            using (log.InfoCall("GetDatabaseRoles2005"))
            {
                List<string> result = new List<string>();
                if (ConnectionReady(conn))
                    try
                    {
                        // Only column 0, name, is read from the select-star result.
                        using (SqlCommand command = new SqlCommand(string.Format(GetDatabaseRoles2005Query, QuoteIdentifier(database)), conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        result.Add(reader.GetSqlString(0).ToString());
                                    }
                                    reader.Close();
                                }
                                else
                                    return null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return result;
            }
        }

        /// <summary>
        /// Gets database users for the particular database and server
        /// </summary>
        /// <param name="conn">SQLConnection object</param>
        /// <param name="database">Database the users belongs to </param>
        /// <returns></returns>
        public static List<string> GetDatabaseUsers(SqlConnection conn, string database)
        {
            // Also dispatches on server version, not database compatibility level.
            if (IsSQL2000(conn))
                return GetDatabaseUsers2000(conn, database);
            else
                return GetDatabaseUsers2005(conn, database);
        }

        private static List<string> GetDatabaseUsers2000(SqlConnection conn, string database)
        {
            using (log.InfoCall("GetDatabaseUsers2000"))
            {
                List<string> result = new List<string>();
                if (ConnectionReady(conn))
                    try
                    {
                        // Builds the same kind of three-part name as the roles query, filtered to
                        // entries that are not roles.
                        using (SqlCommand command = new SqlCommand(string.Format(GetDatabaseUsers2000Query, QuoteIdentifier(database)), conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        result.Add(reader.GetSqlString(0).ToString());
                                    }
                                    reader.Close();
                                }
                                else
                                    return null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return result;
            }
        }

        private static List<string> GetDatabaseUsers2005(SqlConnection conn, string database)
        {
            using (log.InfoCall("GetDatabaseUsers2005"))
            {
                List<string> result = new List<string>();
                if (ConnectionReady(conn))
                    try
                    {
                        // Reads only column 0 of the select-star result. The type filter in the
                        // query keeps user principals only.
                        using (SqlCommand command = new SqlCommand(string.Format(GetDatabaseUsers2005Query, QuoteIdentifier(database)), conn))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        result.Add(reader.GetSqlString(0).ToString());
                                    }
                                    reader.Close();
                                }
                                else
                                    return null;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                    }
                return result;
            }
        }

        public static int GetServerEdition(SqlConnection conn)
        {
            using (log.InfoCall(string.Format("GetServerEdition - {0}", conn.DataSource)))
            {
                // -1 means the edition could not be read, whether because the connection was not
                // ready, there were no rows, or an error occurred.
                int edition = -1;

                if (!ConnectionReady(conn))
                    return edition;

                try
                {
                    using (SqlCommand command = new SqlCommand(GetServerEditionQuery, conn))
                    {
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (!reader.HasRows)
                                return edition;

                            // Only the first row is read.
                            if (reader.Read())
                            {
                                // Convert.ToInt32 turns "3" into 3. Text that is not a number
                                // throws FormatException, which is caught below and leaves -1.
                                edition = Convert.ToInt32(reader.GetSqlValue(0).ToString());
                            }
                            reader.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
                return edition;
            }
        }
        #endregion
    }
}

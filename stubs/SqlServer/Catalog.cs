// SQL Server stand-in for tests/dev (not the real server): the in-memory catalog.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    // Column types: s nvarchar, i int, l bigint, b bit, x varbinary.
    class Table
    {
        public string[] Cols; public string Types; public List<object[]> Rows = new List<object[]>();
        public Table(string spec)
        {
            var p = spec.Split(' ');
            Cols = p.Select(c => c.Substring(2)).ToArray(); Types = string.Concat(p.Select(c => c[0]));
        }
        public object[] Find(int col, object v) => Rows.FirstOrDefault(r => Catalog.Eq(r[col], v));
    }

    class Db
    {
        public string Name; public int Id, Next = 5, NextSchema = 5;
        public Table Principals = new Table("s:name i:principal_id s:type s:type_desc s:default_schema_name i:owning_principal_id x:sid");
        public Table Members = new Table("i:role_principal_id i:member_principal_id");
        public Table Perms = new Table("i:class s:class_desc i:major_id i:minor_id i:grantee_principal_id i:grantor_principal_id s:permission_name s:state s:state_desc");
        public Table Schemas = new Table("s:name i:schema_id i:principal_id");
        public Table Objects = new Table("s:name i:object_id i:schema_id s:type s:type_desc");
        public Db(string name, int id)
        {
            Name = name; Id = id;
            Principals.Rows.Add(new object[] { "public", 0, "R", "DATABASE_ROLE", null, 1, null });
            Principals.Rows.Add(new object[] { "dbo", 1, "S", "SQL_USER", "dbo", null, new byte[] { 1 } });
            Principals.Rows.Add(new object[] { "guest", 2, "S", "SQL_USER", "guest", null, new byte[] { 0 } });
            int rid = 16384;
            foreach (var r in "db_owner db_accessadmin db_securityadmin db_ddladmin db_backupoperator db_datareader db_datawriter db_denydatareader db_denydatawriter".Split(' '))
            {
                if (rid == 16388) rid++;
                Principals.Rows.Add(new object[] { r, rid++, "R", "DATABASE_ROLE", null, 1, null });
            }
            Schemas.Rows.Add(new object[] { "dbo", 1, 1 });
            Schemas.Rows.Add(new object[] { "guest", 2, 2 });
        }
        public object[] P(string name) => Principals.Find(0, name);
    }

    class Catalog
    {
        public string Version; public int Major; int next = 256, nextObj = 581577110, nextDb = 5;
        public List<Db> Dbs = new List<Db>();
        public Table Logins = new Table("s:name i:principal_id x:sid s:type s:type_desc b:is_disabled s:default_database_name");
        public Table SrvMembers = new Table("i:role_principal_id i:member_principal_id");
        public Table SrvPerms = new Table("i:class s:class_desc i:major_id i:grantee_principal_id i:grantor_principal_id s:permission_name s:state s:state_desc");
        public Dictionary<int, string> Pwd = new Dictionary<int, string>();
        public static readonly string[] ServerScope = { "CONNECT SQL", "VIEW SERVER STATE", "VIEW ANY DATABASE", "VIEW ANY DEFINITION", "ALTER ANY LOGIN",
            "ALTER ANY DATABASE", "CREATE ANY DATABASE", "ALTER SERVER STATE", "ALTER TRACE", "ALTER SETTINGS", "CONTROL SERVER", "SHUTDOWN",
            "ALTER ANY CONNECTION", "AUTHENTICATE SERVER" };

        public Catalog(string version)
        {
            Version = version; Major = int.Parse(version.Split('.')[0]);
            int id = 2;
            foreach (var r in "public sysadmin securityadmin serveradmin setupadmin processadmin diskadmin dbcreator bulkadmin".Split(' '))
                Logins.Rows.Add(new object[] { r, id, new byte[] { (byte)id++ }, "R", "SERVER_ROLE", false, null });
            Dbs.Add(new Db("master", 1));
        }

        public static bool Eq(object a, object b) => Sql.Cmp(a, b) == 0;
        public static string Desc(string t, bool server) => t == "G" ? "WINDOWS_GROUP" : (t == "U" ? "WINDOWS_" : "SQL_") + (server ? "LOGIN" : "USER");
        public Db Db(string name) => Dbs.FirstOrDefault(d => Eq(d.Name, name));
        public object[] Login(string name) => Logins.Rows.FirstOrDefault(r => Eq(r[0], name) && (string)r[3] != "R");
        public object[] Role(string name) => Logins.Rows.FirstOrDefault(r => Eq(r[0], name) && (string)r[3] == "R");
        public int NextObject() => nextObj += 16000057;

        public void CreateDb(string name)
        {
            if (Db(name) != null) throw new SqlErr(1801, $"Database '{name}' already exists. Choose a different database name.");
            Dbs.Add(new Db(name, nextDb++));
        }

        public void CreateLogin(string name, string type, string pwd, string defDb)
        {
            if (Logins.Find(0, name) != null) throw new SqlErr(15025, $"The server principal '{name}' already exists.");
            bool sa = name.Equals("sa", StringComparison.OrdinalIgnoreCase);
            int id = sa ? 1 : next++;
            var r = new object[] { name, id, sa ? new byte[] { 1 } : Guid.NewGuid().ToByteArray(), type, Desc(type, true), false, defDb ?? "master" };
            Logins.Rows.Add(r);
            if (pwd != null) Pwd[id] = pwd;
        }

        public static void AddMember(Table t, int role, int member)
        {
            if (!t.Rows.Any(r => (int)r[0] == role && (int)r[1] == member)) t.Rows.Add(new object[] { role, member });
        }

        // Replaces an existing row with the same key columns; a null state removes it (REVOKE).
        public static void SetPerm(Table t, object[] row, int[] key)
        {
            t.Rows.RemoveAll(r => key.All(k => Eq(r[k], row[k])));
            if (row[row.Length - 1] != null) t.Rows.Add(row);
        }

        public Table Resolve(List<string> parts, string curDb)
        {
            int n = parts.Count;
            string name = parts[n - 1].ToLowerInvariant(), schema = n > 1 ? parts[n - 2].ToLowerInvariant() : "";
            var d = Db(n > 2 ? parts[n - 3] : curDb);
            if (d == null || n > 3 || schema != "" && schema != "sys" && (schema != "dbo" || !name.StartsWith("sys"))) return null;
            switch (name)
            {
                case "server_principals": return Logins;
                case "server_role_members": return SrvMembers;
                case "server_permissions": return SrvPerms;
                case "database_principals": return d.Principals;
                case "database_role_members": return d.Members;
                case "database_permissions": return d.Perms;
                case "schemas": return d.Schemas;
                case "objects": return d.Objects;
                case "syslogins":
                    var l = new Table("s:name x:sid s:dbname i:isntname");
                    foreach (var r in Logins.Rows.Where(r => "SUG".Contains((string)r[3])))
                        l.Rows.Add(new object[] { r[0], r[2], r[6], (string)r[3] == "S" ? 0 : 1 });
                    return l;
                case "sysdatabases":
                    var t = new Table("s:name i:dbid i:cmptlevel");
                    foreach (var x in Dbs) t.Rows.Add(new object[] { x.Name, x.Id, Major * 10 });
                    return t;
            }
            return null;
        }
    }
}

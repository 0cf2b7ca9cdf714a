// SQL Server stand-in for tests/dev (not the real server): the in-memory catalog.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn;

enum ColumnType
{
    NVarChar,
    Int,
    BigInt,
    Bit,
    VarBinary
}

/// <summary>
/// A catalog view: named, typed columns and rows that hold one value per column.
/// </summary>
class Table
{
    public readonly string[] Columns;
    public readonly ColumnType[] Types;
    public readonly List<object[]> Rows = new();

    // columns lists "type name" pairs, separated by commas.
    public Table(string columns)
    {
        string[][] pairs = columns.Split(',').Select(pair => pair.Trim().Split(' ')).ToArray();
        Types = pairs.Select(pair => (ColumnType)Enum.Parse(typeof(ColumnType), pair[0], true)).ToArray();
        Columns = pairs.Select(pair => pair[1]).ToArray();
    }

    public object this[object[] row, string column]
    {
        get => row[Array.IndexOf(Columns, column)];
        set => row[Array.IndexOf(Columns, column)] = value;
    }

    public object[] Find(string column, object value)
    {
        int index = Array.IndexOf(Columns, column);
        return Rows.FirstOrDefault(row => SqlValue.Equal(row[index], value));
    }

    // Replaces the row, if any, with the same values in the key columns.
    public void Replace(object[] row, params string[] key)
    {
        Rows.RemoveAll(old => key.All(column => SqlValue.Equal(this[old, column], this[row, column])));
        Rows.Add(row);
    }

    public void AddUnlessPresent(params object[] row)
    {
        if (!Rows.Any(existing => existing.SequenceEqual(row)))
            Rows.Add(row);
    }
}

class Database
{
    public readonly string Name;
    public readonly int Id;
    public readonly Table Principals = new Table("nvarchar name, int principal_id, nvarchar type, nvarchar type_desc, nvarchar default_schema_name, int owning_principal_id, varbinary sid");
    public readonly Table RoleMembers = new Table("int role_principal_id, int member_principal_id");
    public readonly Table Permissions = new Table("int class, nvarchar class_desc, int major_id, int minor_id, int grantee_principal_id, int grantor_principal_id, nvarchar permission_name, nvarchar state, nvarchar state_desc");
    public readonly Table Schemas = new Table("nvarchar name, int schema_id, int principal_id");
    public readonly Table Objects = new Table("nvarchar name, int object_id, int schema_id, nvarchar type, nvarchar type_desc");
    int nextPrincipalId = 5;
    int nextSchemaId = 5;

    // With SQL Server's fixed users, roles and schemas.
    public Database(string name, int id)
    {
        Name = name;
        Id = id;
        // Only the public, dbo and guest users and the fixed roles are seeded here, whereas SQL
        // Server also has the INFORMATION_SCHEMA and sys users (principal ids 3 and 4).
        Principals.Rows.Add(new object[] { "public", 0, "R", "DATABASE_ROLE", null, 1, null });
        Principals.Rows.Add(new object[] { "dbo", 1, "S", "SQL_USER", "dbo", null, new byte[] { 1 } });
        Principals.Rows.Add(new object[] { "guest", 2, "S", "SQL_USER", "guest", null, new byte[] { 0 } });
        int roleId = 16384;
        foreach (string role in "db_owner db_accessadmin db_securityadmin db_ddladmin db_backupoperator db_datareader db_datawriter db_denydatareader db_denydatawriter".Split(' '))
        {
            // SQL Server leaves 16388 out.
            if (roleId == 16388)
                roleId++;
            Principals.Rows.Add(new object[] { role, roleId++, "R", "DATABASE_ROLE", null, 1, null });
        }
        // Only the dbo and guest schemas are created, whereas SQL Server also has
        // INFORMATION_SCHEMA, sys and one schema for each fixed database role.
        Schemas.Rows.Add(new object[] { "dbo", 1, 1 });
        Schemas.Rows.Add(new object[] { "guest", 2, 2 });
    }

    // Find returns null for a missing name, Get throws SQL Server's error.
    public object[] FindPrincipal(string name) => Principals.Find("name", name);

    public object[] FindSchema(string name) => Schemas.Find("name", name);

    public object[] GetSchema(string name) => FindSchema(name) ?? throw SqlError.NotFound($"find the schema '{name}'");

    public int GetPrincipalId(string name)
    {
        object[] principal = FindPrincipal(name) ?? throw SqlError.NotFound($"find the user '{name}'");
        return (int)Principals[principal, "principal_id"];
    }

    // name is [database.][schema.]object; the schema is dbo unless one is given.
    public static string SchemaName(List<string> name) => name.Count > 1 && name[name.Count - 2] != "" ? name[name.Count - 2] : "dbo";

    public object[] FindObject(List<string> name)
    {
        object[] schema = FindSchema(SchemaName(name));
        if (schema == null)
            return null;
        int schemaId = (int)Schemas[schema, "schema_id"];
        return Objects.Rows.FirstOrDefault(row => SqlValue.Equal(Objects[row, "name"], name.Last()) && (int)Objects[row, "schema_id"] == schemaId);
    }

    public void AlterSchemaOwner(string schema, string principal)
    {
        object[] row = GetSchema(schema);
        Schemas[row, "principal_id"] = GetPrincipalId(principal);
    }

    public void AddRoleMember(string roleName, string memberName)
    {
        object[] role = FindPrincipal(roleName);
        if (role == null || (string)Principals[role, "type"] != "R")
            throw SqlError.NotFound($"alter the role '{roleName}'");
        object[] member = FindPrincipal(memberName) ?? throw SqlError.NotFound($"add the principal '{memberName}'");
        RoleMembers.AddUnlessPresent(Principals[role, "principal_id"], Principals[member, "principal_id"]);
    }

    public void CheckPrincipalIsNew(string name)
    {
        if (FindPrincipal(name) != null)
            throw new SqlError(15023, $"User, group, or role '{name}' already exists in the current database.");
    }

    // The user may CONNECT, and gets the dbo schema unless it is a Windows group.
    public void AddUser(string name, object sid, string type, string defaultSchema)
    {
        if (Principals.Find("sid", sid) != null)
            throw new SqlError(15063, "The login already has an account under a different user name.");
        int id = nextPrincipalId++;
        Principals.Rows.Add(new object[] { name, id, type, Catalog.TypeDescription(type, false), defaultSchema ?? (type == "G" ? null : "dbo"), null, sid });
        Permissions.Rows.Add(new object[] { 0, "DATABASE", 0, 0, id, 1, "CONNECT", "G", "GRANT" });
    }

    // A null owner stands for dbo.
    public void CreateRole(string name, string owner)
    {
        int ownerId = owner == null ? 1 : GetPrincipalId(owner);
        CheckPrincipalIsNew(name);
        Principals.Rows.Add(new object[] { name, nextPrincipalId++, "R", "DATABASE_ROLE", null, ownerId, null });
    }

    public void CreateSchema(string name, string owner)
    {
        int ownerId = owner == null ? 1 : GetPrincipalId(owner);
        if (FindSchema(name) != null)
            throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
        Schemas.Rows.Add(new object[] { name, nextSchemaId++, ownerId });
    }

    public void Grant(string permission, string securableClass, List<string> securable, string principal, string state, string stateDescription)
    {
        int permissionClass = 0;
        string classDescription = "DATABASE";
        int majorId = 0;
        if (securableClass == "SCHEMA")
        {
            permissionClass = 3;
            classDescription = "SCHEMA";
            majorId = (int)Schemas[GetSchema(securable.Last()), "schema_id"];
        }
        else if (securableClass == "OBJECT")
        {
            object[] table = FindObject(securable) ?? throw SqlError.NotFound($"find the object '{securable.Last()}'");
            permissionClass = 1;
            classDescription = "OBJECT_OR_COLUMN";
            majorId = (int)Objects[table, "object_id"];
        }
        // The grantor is always recorded as dbo (1), and any class other than SCHEMA or OBJECT is
        // recorded at database scope, whereas SQL Server records the actual grantor and files
        // other securables, such as roles or users, under their own class.
        object[] row = { permissionClass, classDescription, majorId, 0, GetPrincipalId(principal), 1, permission, state, stateDescription };
        Permissions.Replace(row, "class", "major_id", "minor_id", "grantee_principal_id", "permission_name");
    }
}

/// <summary>
/// The whole server: logins and server roles, server permissions and the databases.
/// </summary>
class Catalog
{
    static readonly string[] ServerScopePermissions =
    {
        "CONNECT SQL", "VIEW SERVER STATE", "VIEW ANY DATABASE", "VIEW ANY DEFINITION", "ALTER ANY LOGIN", "ALTER ANY DATABASE",
        "CREATE ANY DATABASE", "ALTER SERVER STATE", "ALTER TRACE", "ALTER SETTINGS", "CONTROL SERVER", "SHUTDOWN",
        "ALTER ANY CONNECTION", "AUTHENTICATE SERVER"
    };

    public readonly string Version;
    public readonly List<Database> Databases = new();
    // The logins and the server roles (type R).
    public readonly Table Logins = new Table("nvarchar name, int principal_id, varbinary sid, nvarchar type, nvarchar type_desc, bit is_disabled, nvarchar default_database_name");
    public readonly Table ServerRoleMembers = new Table("int role_principal_id, int member_principal_id");
    public readonly Table ServerPermissions = new Table("int class, nvarchar class_desc, int major_id, int grantee_principal_id, int grantor_principal_id, nvarchar permission_name, nvarchar state, nvarchar state_desc");
    public readonly Dictionary<int, string> Passwords = new(); // by principal_id
    readonly int majorVersion;
    int nextLoginId = 256;
    int nextObjectId = 581577110;
    int nextDatabaseId = 5;

    public Catalog(string version)
    {
        Version = version;
        majorVersion = int.Parse(version.Split('.')[0]);
        int id = 2;
        foreach (string role in "public sysadmin securityadmin serveradmin setupadmin processadmin diskadmin dbcreator bulkadmin".Split(' '))
        {
            Logins.Rows.Add(new object[] { role, id, new byte[] { (byte)id }, "R", "SERVER_ROLE", false, null });
            id++;
        }
        // Only master exists at start, unlike SQL Server, which also has tempdb, model and msdb
        // with database ids 2 to 4.
        Databases.Add(new Database("master", 1));
    }

    // type is S (SQL), U (Windows) or G (Windows group).
    public static string TypeDescription(string type, bool server)
    {
        if (type == "G")
            return "WINDOWS_GROUP";
        return (type == "U" ? "WINDOWS_" : "SQL_") + (server ? "LOGIN" : "USER");
    }

    public Database FindDatabase(string name) => Databases.FirstOrDefault(database => SqlValue.Equal(database.Name, name));

    public object[] FindLogin(string name) => FindServerPrincipal(name, false);

    object[] FindServerPrincipal(string name, bool role) => Logins.Rows.FirstOrDefault(row => SqlValue.Equal(Logins[row, "name"], name) && ((string)Logins[row, "type"] == "R") == role);

    object[] GetLogin(string name) => FindLogin(name) ?? throw new SqlError(15007, $"'{name}' is not a valid login or you do not have permission.");

    // null when the login succeeds.
    public SqlError Authenticate(string user, string password, string database, out string loginDatabase)
    {
        loginDatabase = null;
        object[] login = FindLogin(user);
        // Only SQL logins with a stored password can sign in here, whereas SQL Server also accepts
        // Windows authentication.
        if (login == null || (string)Logins[login, "type"] != "S" || (bool)Logins[login, "is_disabled"]
            || !Passwords.TryGetValue((int)Logins[login, "principal_id"], out string expected) || expected != password)
        {
            return new SqlError(18456, $"Login failed for user '{user}'.", 14);
        }
        // A missing default database falls back to master here, whereas SQL Server fails the login
        // with error 4064 when the connection names no database.
        loginDatabase = FindDatabase((string)Logins[login, "default_database_name"])?.Name ?? "master";
        if (database == "")
            return null;
        // Only the database's existence is checked, whereas SQL Server also fails with 4060 when
        // the login has no user, and guest has no access, in that database.
        Database requested = FindDatabase(database);
        if (requested == null)
            return new SqlError(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 14);
        loginDatabase = requested.Name;
        return null;
    }

    public void CreateDatabase(string name)
    {
        if (FindDatabase(name) != null)
            throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
        Databases.Add(new Database(name, nextDatabaseId++));
    }

    // password is null for a Windows login.
    public void CreateLogin(string name, string type, string password, string defaultDatabase)
    {
        if (Logins.Find("name", name) != null)
            throw new SqlError(15025, $"The server principal '{name}' already exists.");
        // No sa login exists until one is created here, unlike SQL Server, where sa always exists
        // with principal_id 1 and sid 0x01.
        bool sa = name.Equals("sa", StringComparison.OrdinalIgnoreCase);
        int id = sa ? 1 : nextLoginId++;
        // A Windows login gets random SID bytes here, whereas SQL Server takes the account's own
        // Windows SID.
        byte[] sid = sa ? new byte[] { 1 } : Guid.NewGuid().ToByteArray();
        Logins.Rows.Add(new object[] { name, id, sid, type, TypeDescription(type, true), false, defaultDatabase ?? "master" });
        if (password != null)
            Passwords[id] = password;
    }

    public void AlterLogin(string name, bool disable) => Logins[FindLogin(name) ?? throw SqlError.NotFound($"alter the login '{name}'"), "is_disabled"] = disable;

    public void AddServerRoleMember(string loginName, string roleName)
    {
        object[] login = GetLogin(loginName);
        object[] role = FindServerPrincipal(roleName, true) ?? throw SqlError.NotFound($"alter the server role '{roleName}'");
        ServerRoleMembers.AddUnlessPresent(Logins[role, "principal_id"], Logins[login, "principal_id"]);
    }

    public void CreateUser(Database database, string user, string loginName, string defaultSchema)
    {
        database.CheckPrincipalIsNew(user);
        object[] login = GetLogin(loginName);
        database.AddUser(user, Logins[login, "sid"], (string)Logins[login, "type"], defaultSchema);
    }

    public void CreateTable(Database database, List<string> name)
    {
        if (name.Count > 2)
        {
            string databaseName = name[name.Count - 3];
            database = FindDatabase(databaseName) ?? throw new SqlError(2702, $"Database '{databaseName}' does not exist.");
        }
        string schemaName = Database.SchemaName(name);
        object[] schema = database.FindSchema(schemaName) ?? throw new SqlError(2760, $"The specified schema name \"{schemaName}\" either does not exist or you do not have permission to use it.");
        if (database.FindObject(name) != null)
            throw new SqlError(2714, $"There is already an object named '{name.Last()}' in the database.");
        nextObjectId += 16000057;
        database.Objects.Rows.Add(new object[] { name.Last(), nextObjectId, database.Schemas[schema, "schema_id"], "U", "USER_TABLE" });
    }

    // On the server (a server-scope permission without ON) or in the database.
    public void Grant(Database database, string permission, string securableClass, List<string> securable, string principal, bool deny, bool withGrantOption)
    {
        string state = deny ? "D" : withGrantOption ? "W" : "G";
        string stateDescription = deny ? "DENY" : withGrantOption ? "GRANT_WITH_GRANT_OPTION" : "GRANT";
        if (securableClass != null || !ServerScopePermissions.Contains(permission))
        {
            database.Grant(permission, securableClass, securable, principal, state, stateDescription);
            return;
        }
        if (!SqlValue.Equal(database.Name, "master"))
            throw new SqlError(4621, "Permissions at the server scope can only be granted when the current database is master");
        object[] login = Logins.Find("name", principal) ?? throw SqlError.NotFound($"find the login '{principal}'");
        object[] row = { 100, "SERVER", 0, Logins[login, "principal_id"], 1, permission, state, stateDescription };
        ServerPermissions.Replace(row, "class", "major_id", "grantee_principal_id", "permission_name");
    }

    // sys.name, or dbo.sysname in the old style; null for any other name.
    public Table FindView(List<string> parts, string currentDatabase)
    {
        int count = parts.Count;
        string name = parts[count - 1].ToLowerInvariant();
        string schema = count > 1 ? parts[count - 2].ToLowerInvariant() : "";
        Database database = FindDatabase(count > 2 ? parts[count - 3] : currentDatabase);
        bool schemaFits = schema is "" or "sys" || schema == "dbo" && name.StartsWith("sys");
        if (database == null || count > 3 || !schemaFits)
            return null;
        // These views hold only some of SQL Server's columns and show every row, without SQL
        // Server's filtering by the caller's metadata permissions.
        return name switch
        {
            "server_principals" => Logins,
            "server_role_members" => ServerRoleMembers,
            "server_permissions" => ServerPermissions,
            "database_principals" => database.Principals,
            "database_role_members" => database.RoleMembers,
            "database_permissions" => database.Permissions,
            "schemas" => database.Schemas,
            "objects" => database.Objects,
            "syslogins" => SysLogins(),
            "sysdatabases" => SysDatabases(),
            _ => null
        };
    }

    Table SysLogins()
    {
        var logins = new Table("nvarchar name, varbinary sid, nvarchar dbname, int isntname");
        foreach (object[] login in Logins.Rows.Where(row => (string)Logins[row, "type"] != "R"))
        {
            int windows = (string)Logins[login, "type"] == "S" ? 0 : 1;
            logins.Rows.Add(new object[] { Logins[login, "name"], Logins[login, "sid"], Logins[login, "default_database_name"], windows });
        }
        return logins;
    }

    Table SysDatabases()
    {
        var databases = new Table("nvarchar name, int dbid, int cmptlevel");
        foreach (Database database in Databases)
            databases.Rows.Add(new object[] { database.Name, database.Id, majorVersion * 10 });
        return databases;
    }
}

// Stand-in for the maker's SQL admin toolset (Core), which can't be had here: only the members
// the program calls.
using System.Data.SqlClient;
using SQLPermissionsExtractor.Utility;

namespace Melretro.SqlAdminToolset.Core
{
    public static class ProductConstants
    {
        public const string ErrorVersionCombinationNotSupported = "The combination of source and target server versions is not supported.";
    }

    public class SQLCredentials
    {
        public AuthenticationTypeEnum AuthenticationType { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public SQLCredentials(AuthenticationTypeEnum authenticationType, string userName, string password)
        {
            AuthenticationType = authenticationType;
            UserName = userName;
            Password = password;
        }
    }

    public class ServerInformation
    {
        public string DataSource { get; private set; }
        public SQLCredentials Credentials { get; private set; }

        public ServerInformation(string dataSource, SQLCredentials credentials)
        {
            DataSource = dataSource;
            Credentials = credentials;
        }
    }

    public static class Connection
    {
        /// <summary>
        /// Builds a SqlClient connection string: integrated security, or the user name and password
        /// that the type enables, the type's Authentication name, and the database when given.
        /// </summary>
        public static string CreateConnectionString(string server, string userName, string password, AuthenticationTypeProperties properties, string database)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server ?? "";
            if (properties.IntegratedSecurity)
            {
                builder.IntegratedSecurity = true;
            }
            if (properties.EnableUsername)
            {
                builder.UserID = userName ?? "";
            }
            if (properties.EnablePassword)
            {
                builder.Password = password ?? "";
            }
            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
            }
            string connectionString = builder.ConnectionString;
            if (!string.IsNullOrEmpty(properties.AuthenticationName))
            {
                connectionString += ";Authentication=\"" + properties.AuthenticationName + "\"";
            }
            return connectionString;
        }
    }
}

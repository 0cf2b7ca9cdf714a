/*
 * Maps each AuthenticationTypeEnum value to a display label and to a properties record. It does
 * this by using the enum's numeric value as an index into two parallel arrays, not by searching on
 * the Type field. Because of that, each array's order must follow the enum's numbering. A value
 * that lies beyond an array's length throws IndexOutOfRangeException. SQLhelper.GetConnection
 * reads the properties record to build its connection string.
 */
using Melretro.SqlAdminToolset.Core;

namespace SQLPermissionsExtractor.Utility
{
    /// <summary>
    /// Extensions for AuthenticationTypeEnum
    /// </summary>
    public static class AuthenticationTypeMethods
    {
        /// <summary>
        /// List of authentication types
        /// </summary>
        public static string[] AuthenticationTypes = new string[]
        {
            "Windows Authentication",
            "SQL Server Authentication",
            "Azure Active Directory - Universal with MFA",
            "Azure Active Directory – Password",
        };
        /// <summary>
        /// List authentication type properties
        /// </summary>
        private static AuthenticationTypeProperties[] properties = new AuthenticationTypeProperties[]
        {
            new AuthenticationTypeProperties(type: AuthenticationTypeEnum.WindowsAuthentication,
                authenticationName: "", integratedSecurity: true, enableUsername: false, enablePassword: false),							
            new AuthenticationTypeProperties(type: AuthenticationTypeEnum.SQLServerAuthentication,
                authenticationName: "", integratedSecurity: false, enableUsername: true, enablePassword: true),
            new AuthenticationTypeProperties(type: AuthenticationTypeEnum.ActiveDirectoryInteractive,
                authenticationName: "Active Directory Interactive", integratedSecurity: false, enableUsername: true, enablePassword: false, showPassword: false),
            new AuthenticationTypeProperties(type: AuthenticationTypeEnum.ActiveDirectoryPassword,
                authenticationName: "Active Directory Password", integratedSecurity: false, enableUsername: true, enablePassword: true, showPassword: true),
            new AuthenticationTypeProperties(type: AuthenticationTypeEnum.ActiveDirectoryIntegrated,
                authenticationName: "Active Directory Integrated", integratedSecurity: false, enableUsername: false, enablePassword: false, showPassword: true),
        };

        /// <summary>
        /// Casts the enum to int and reads that slot of AuthenticationTypes, so an enum value of 1
        /// yields the second label.
        /// </summary>
        public static string GetString(this AuthenticationTypeEnum authenticationType)
        {
            return AuthenticationTypes[(int)authenticationType];
        }

        /// <summary>
        /// Indexes properties the same way. The record returned decides integrated security, the
        /// authentication name and which credential fields are enabled.
        /// </summary>
        public static AuthenticationTypeProperties GetProperties(this AuthenticationTypeEnum authenticationType)
        {
            return properties[(int)authenticationType];
        }
    }
}

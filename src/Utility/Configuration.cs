/*
 * Plain holder for connection settings, with public fields and no behavior. Unlike ServerInfo, it
 * keeps the password as an ordinary string.
 */
namespace SQLPermissionsExtractor.Utility
{
    public class Configuration
    {
        public string ServerName;

        public AuthenticationTypeEnum AuthenticationType;

        public string UserName;

        public string Password;

        public bool RememberPassword;

        public bool IsSQL2000;
    }
}

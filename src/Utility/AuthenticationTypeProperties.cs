namespace SQLPermissionsExtractor.Utility
{
    /// <summary>
    /// Describes how one authentication type behaves in the connect UI and in the connection
    /// string. Only IntegratedSecurity has a public setter, so every other flag is fixed when the
    /// instance is built.
    /// </summary>
    public class AuthenticationTypeProperties
    {
        public AuthenticationTypeEnum Type { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// Information string required by SMO to identify the authentication type
        /// </summary>
        public string AuthenticationName { get; private set; }
        /// <summary>
        /// Determines if the UI related to enter the username will be enabled
        /// </summary>
        public bool EnableUsername { get; private set; }
        /// <summary>
        /// Determines if the UI related to enter the password will be enabled
        /// </summary>
        public bool EnablePassword { get; private set; }
        /// <summary>
        /// Determines is when password is enable, it is displayed as asterisk or as user entered it
        /// </summary>
        public bool ShowPassword { get; private set; }

        public bool IntegratedSecurity { get; set; }

        /// <summary>
        /// All flags default to off except showPassword. A type that passes only type and
        /// authenticationName therefore disables both user fields and uses no integrated security.
        /// </summary>
        public AuthenticationTypeProperties(AuthenticationTypeEnum type, string authenticationName = "",
            bool integratedSecurity = false, bool enableUsername = false, bool enablePassword = false, bool showPassword = true)
        {
            Type = type;
            AuthenticationName = authenticationName;
            IntegratedSecurity = integratedSecurity;
            EnableUsername = enableUsername;
            EnablePassword = enablePassword;
            ShowPassword = showPassword;
        }
    }
}

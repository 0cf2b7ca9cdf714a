namespace SQLPermissionsExtractor.Utility
{
    /// <summary>
    /// The ways a server can be signed in to. AuthenticationTypeMethods indexes its arrays by
    /// these values, so the declaration order matches theirs.
    /// </summary>
    public enum AuthenticationTypeEnum
    {
        WindowsAuthentication,
        SQLServerAuthentication,
        ActiveDirectoryInteractive,
        ActiveDirectoryPassword,
        ActiveDirectoryIntegrated
    }
}

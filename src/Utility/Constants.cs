/*
 * Gathers product labels, connection-status captions, side-panel and tab settings, and the AES key
 * and IV, plus one helper that opens a link in a browser. ServerInfo reads the key and IV strings
 * to encrypt and decrypt stored passwords. FilePath gives the folder of the running assembly. The
 * fallback paths are relative and begin with a backslash. OpenLinkInBrowser chooses an executable
 * from the current user's default http handler in the registry, then starts it with the link as
 * its argument.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SQLPermissionsExtractor.Utility
{
    public static class Constants
    {
        #region Product Information
        public const string ApplicationName = "MelretroPermissionsExtractor";
        public const string ProductName = "SQL permissions extractor";
        public const string VersionNumber = "1.0.0218.0";
        public const string Copyright = "Copyright © Melretro 2015";
        public const string Company = "Melretro";
        #endregion

        #region Private Constants

        /// <summary>
        /// ServerInfo turns this string into bytes with ASCII encoding, one byte per character, and
        /// uses them as the AES key. The byte count must be 16, 24 or 32 for AES to accept it; 32
        /// characters give a 256-bit key. Changing the string makes passwords saved earlier
        /// undecryptable.
        /// </summary>
        public const string EncryptionKey = "REPLACE_WITH_32_CHAR_SECRET_KEY!";
        /// <summary>
        /// Used the same way as the AES IV, which must be exactly 16 bytes, the AES block size.
        /// Changing it also breaks decryption of values already stored.
        /// </summary>
        public const string InitializationVector = "REPLACE_16CHARIV";

        #endregion

        #region Public Constants

        #region Price Constants

        public static string FilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Remove(0, 6);

        public const string UserVoiceLink      = "http://feedback.vendor.example/";
        
        // TAB 1 INFORMATION
        public const string MarketingUrl1      = "http://www.vendor.example/UIFiles/sqlpermsextractor/TabPages/TabPage_SQLsecure.html";
        /// <summary>
        /// Each tab is described by three constants sharing a numeric suffix: a web address, a
        /// relative fallback file and a tab title.
        /// </summary>
        public const string MarketingUrlFallBack1 = @"\StaticHTML\TabPage_SQLsecure_static.png";
        public const string MarketingTabTitle1 = "Permissions Report";

        // TAB 2 INFORMATION
        public const string MarketingUrl2      = "http://www.vendor.example/UIFiles/sqlpermsextractor/TabPages/TabPage_SQLcompliancemanager.html";
        public const string MarketingUrlFallBack2 = @"\StaticHTML\TabPage_SQLcompman_static.png";
        public const string MarketingTabTitle2 = "Confirm DDL Changes";

        //TAB 3 INFORMATION

        public const string MarketingUrl3      = "http://www.vendor.example/UIFiles/sqlpermsextractor/freetools.htm";
        public const string MarketingUrlFallBack3 = @"\StaticHTML\TabPage_FreeTools_static.png";
        public const string MarketingTabTitle3 = "More Free Tools";

        // BANNER AD INFORMATION
        public const string MarketingBanner    = "http://www.vendor.example/UIFiles/sqlpermsextractor/2ads-bottom/SQLpermissionsextractor_2ads_bottom.html";
        public const string MarketingBannerFallBack = @"\StaticHTML\SQLpermissionsextractor_UI_2ad_static.gif";

        // Levelup Link
        public const string LevelUpUrl         = "http://www.vendor.example/UIFiles/tabs/pe-levelup.htm";
        public const string LevelUpUrlFallBack = @"\StaticHTML\pe-levelup.htm";
        // Resources link
        public const string ResourcesUrl       = "http://www.vendor.example/UIFiles/tabs/pe-resources.htm";
        public const string ResourcesUrlFallBack = @"\StaticHTML\pe-resources.htm";
        // More link
        public const string MoreUrl            = "http://www.vendor.example/UIFiles/tabs/pe-morefreetools.htm";
        public const string MoreUrlFallBack    = @"\StaticHTML\pe-morefreetools.htm";

        #endregion

        #region ConnectionStatus
        /// <summary>
        /// Caption and status texts for connecting and disconnecting, kept as strings so they can
        /// be shown directly.
        /// </summary>
        public const string ConnectionFailed      = "Connection Failed";
        public const string Connecting            = "Connecting...";
        public const string DisconnectFailed      = "Disconnect Failed";
        public const string Connect               = "Connect";
        public const string Disconnect            = "Disconnect";
        public const string DisconnectFromSQLServer = "Disconnect from SQL Server";
        public const string connectToSQLServer    = "Connect To SQL Server";
        #endregion

        #region LoggerFileName
        public const string LoggerFileName    = "Logger";
        #endregion
        #region FileName

        public const string CacheKeyFile = "CACHE_APP_KEY";

        #endregion

        #region Property_Status
        /// <summary>
        /// Text values that match the static or dynamic distinction described on
        /// FileInformation.FileType.
        /// </summary>
        public const string Static = "Static";
        public const string Dynamic = "Dynamic";
        #endregion

        #region Side panel constants
        /// <summary>
        /// Keys for the three side-panel entries, each of which has a web address and a fallback
        /// page defined above.
        /// </summary>
        public const string LevelUp = "LevelUp";
        public const string Resources = "Resources";
        public const string MoreTools = "MoreTools";
        #endregion

        public const string ApplicationClosed = "Application Closed";

        public const string NoOfDays = "# of days";

        #endregion

        /// <summary>
        /// Looks up the Progid of the current user's http UserChoice key and lowercases it. It
        /// tests the lowercased text against four browser names in a fixed order, and the first
        /// match wins; if none matches, the default executable is kept.
        /// </summary>
        public static void OpenLinkInBrowser(string link)
        {
            // Default used when the registry key or its Progid value is missing, or when the
            // Progid contains none of the four names.
            var browserPath = @"iexplore.exe";
            // OpenSubKey returns null when the key does not exist, which the check below handles.
            // The using block closes the key once it has been read.
            using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                if (userChoiceKey != null)
                {
                    // GetValue returns null when no value of that name exists, so the Progid tests
                    // are skipped and the default stays.
                    object progIdValue = userChoiceKey.GetValue("Progid");
                    if (progIdValue != null)
                    {
                        // ToLower makes each Contains test case-insensitive. Only the first name
                        // found in the Progid decides the executable.
                        if (progIdValue.ToString().ToLower().Contains("chrome"))
                            browserPath = @"chrome.exe";
                        else if (progIdValue.ToString().ToLower().Contains("firefox"))
                            browserPath = @"firefox.exe";
                        else if (progIdValue.ToString().ToLower().Contains("safari"))
                            browserPath = @"safari.exe";
                        else if (progIdValue.ToString().ToLower().Contains("opera"))
                            browserPath = @"opera.exe";
                    }
                }
            }

            // Starts the chosen executable with the link as its command-line argument rather than
            // shell-opening the link.
            Process.Start(browserPath, link);
        }
    }
}

/*
 * Process-wide settings held in static fields that any code can read or write. The values start
 * empty or false and keep whatever was last assigned until the process ends.
 */
using System;
using System.Collections.Generic;

namespace SQLPermissionsExtractor.Utility
{
    public class GlobalStatic
    {
        public static List<string> DatabaseAccessList = new List<string>();
        public static string Password = String.Empty;
        public static Boolean KeepPassword = false;
        public static Boolean ApplyObjectLevelPermissions = false;
        public static Boolean EnableLogin = false;
        public static Boolean IncludeSchemaOwnership = false;
    }
}

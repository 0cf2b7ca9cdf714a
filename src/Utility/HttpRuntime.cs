/*
 * Holds one static, settable System.Web.Caching.Cache reference, which stays null until a caller
 * assigns it.
 */
using System.Web.Caching;

namespace SQLPermissionsExtractor.Utility
{
    class HttpRuntime
    {
        #region Get/Set
        public static Cache Cache { get; set; }
        #endregion
    }
}

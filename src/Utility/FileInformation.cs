using System;

namespace SQLPermissionsExtractor.Utility
{
    /// <summary>
    /// Describes a file shown on a tab. FileType is expected to hold Constants.Static or
    /// Constants.Dynamic; the string is not checked here.
    /// </summary>
    public class FileInformation
    {
        /// <summary>
        /// Gets-Sets the File Name
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets-Sets the version number of a File
        /// </summary>
        public string FileVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets-Sets the date a File was created
        /// </summary>
        public DateTime CreationDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets-Sets the tab name that will dynamically load HTML File
        /// </summary>
        public string TabName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets-Sets the type of file - static or dynamic
        /// </summary>
        public string FileType
        {
            get;
            set;
        }
    }
}

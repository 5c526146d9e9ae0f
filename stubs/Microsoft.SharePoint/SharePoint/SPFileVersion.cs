// Stand-in for Microsoft.SharePoint.SPFileVersion: one earlier version of a file.
using System;

namespace Microsoft.SharePoint
{
    public class SPFileVersion
    {
        internal SPFileVersion()
        {
        }

        public int ID { get; internal set; }
        public string VersionLabel { get; internal set; }
        public DateTime Created { get; internal set; }
        /// <summary>The bytes of this version.</summary>
        public long Size { get; internal set; }
    }
}

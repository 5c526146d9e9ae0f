// Stand-in for Microsoft.SharePoint.Administration.SPFormDigestSettings: whether a web application
// checks form digests, and how long a digest stays valid.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPFormDigestSettings
    {
        public bool Enabled { get; set; } = true;

        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(30);
    }
}

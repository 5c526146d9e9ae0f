// Stand-in for Microsoft.Office.Server.SocialData.SocialTag: one social tag a user left on a page.
using System;

namespace Microsoft.Office.Server.SocialData
{
    public class SocialTag
    {
        public Uri Url { get; internal set; }
        public string Title { get; internal set; }
        public DateTime LastModifiedTime { get; internal set; }
        public Microsoft.SharePoint.Taxonomy.Term Term { get; internal set; }
        public bool IsPrivate { get; internal set; }
    }
}

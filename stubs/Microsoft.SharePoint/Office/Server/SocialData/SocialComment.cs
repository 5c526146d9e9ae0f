// Stand-in for Microsoft.Office.Server.SocialData.SocialComment: one social comment a user left on a page.
using System;

namespace Microsoft.Office.Server.SocialData
{
    public class SocialComment
    {
        public Uri Url { get; internal set; }
        public string Title { get; internal set; }
        public DateTime LastModifiedTime { get; internal set; }
        public string Comment { get; internal set; }
    }
}

// Stand-in for Microsoft.Office.Server.SocialData.SocialRating: one social rating a user left on a page.
using System;

namespace Microsoft.Office.Server.SocialData
{
    public class SocialRating
    {
        public Uri Url { get; internal set; }
        public string Title { get; internal set; }
        public DateTime LastModifiedTime { get; internal set; }
        public int Rating { get; internal set; }
    }
}

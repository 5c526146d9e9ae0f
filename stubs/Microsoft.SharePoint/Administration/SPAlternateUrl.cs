// Stand-in for Microsoft.SharePoint.Administration.SPAlternateUrl: a URL of a web application in a
// zone.
using System;

namespace Microsoft.SharePoint.Administration
{
    public class SPAlternateUrl
    {
        public SPAlternateUrl(Uri uri, SPUrlZone zone)
        {
            Uri = uri;
            UrlZone = zone;
        }

        public SPAlternateUrl(string url, SPUrlZone zone) : this(new Uri(url), zone)
        {
        }

        public Uri Uri { get; private set; }
        public string IncomingUrl { get { return Uri.ToString().TrimEnd('/'); } }
        public SPUrlZone UrlZone { get; private set; }
    }
}

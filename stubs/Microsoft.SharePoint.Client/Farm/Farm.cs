// Part of the client object model stand-in: reaches the in-memory farm of the server stand-in by URL,
// as the client service of a SharePoint site would.
using System;
using System.IO;
using System.Net;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint.Client
{
    internal static class Farm
    {
        /// <summary>The site collection at the URL; an address the farm does not serve fails as a web request would.</summary>
        public static SPSite OpenSite(string url)
        {
            try
            {
                return new SPSite(url);
            }
            catch (FileNotFoundException e)
            {
                throw new WebException("The remote server returned an error: (404) Not Found. " + e.Message, WebExceptionStatus.ProtocolError);
            }
        }

        /// <summary>The web at the URL, the deepest web of its site collection that the URL names.</summary>
        public static SPWeb OpenWeb(string url)
        {
            return OpenSite(url).OpenWeb();
        }

        /// <summary>The file at a server-relative URL of the site collection, in whichever of its webs holds it
        /// (list attachments at Lists/LIST/Attachments/ID/NAME too).</summary>
        public static SPFile GetFile(string webUrl, string serverRelativeUrl)
        {
            string path = serverRelativeUrl.Replace('\\', '/');
            return (path.StartsWith("/") ? OpenWeb(new Uri(new Uri(webUrl), path).ToString()) : OpenWeb(webUrl)).GetFile(path);
        }

        public static void SaveFile(string webUrl, string serverRelativeUrl, byte[] content, bool overwrite)
        {
            SPWeb web = OpenWeb(webUrl);
            string path = serverRelativeUrl.Replace('\\', '/');
            int slash = path.LastIndexOf('/');
            SPFolder folder = web.GetFolder(slash <= 0 ? "/" : path.Substring(0, slash));
            if (folder == null || !folder.Exists)
                throw new WebException("The remote server returned an error: (409) Conflict.", WebExceptionStatus.ProtocolError);
            folder.Files.Add(path.Substring(slash + 1), content, overwrite);
        }
    }
}

/*
 * Splits a URI into host, path and query parameters, and rebuilds it with AbsoluteUri. Host keeps
 * scheme, user info, host and port. Path keeps the path as given. The fragment is dropped. The
 * method defaults to GET. Headers, parameters and form content live in separate dictionaries that
 * callers fill before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Brabefen.Cloud.Core.Server.Interfaces;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;

namespace Brabefen.Cloud.Core.Web
{
    /// <summary>
    /// A REST call to send with a RequestHandler. The Authorization value is the bare access
    /// token, kept with the other headers and sent as a Bearer header.
    /// </summary>
    public class Request : IRequest
    {
        private const string AUTHORIZATION = "Authorization";

        public Request(Uri uri)
        {
            Guard.ArgumentNotNull(uri, "uri");
            Host = new Uri(uri.GetLeftPart(UriPartial.Authority));
            Path = uri.AbsolutePath;
            HttpHeaders = new Dictionary<string, string>();
            Parameters = new Dictionary<string, string>();
            ContentParameters = new Dictionary<string, string>();
            Method = HttpMethod.Get;
            // Query parsing splits on & and then on the first =, skips empty pairs, gives a name
            // without = an empty value, and lets the last duplicate win: "?a=1&b&a=3" yields a=3
            // and b="".
            foreach (var pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var nameValue = pair.Split(new[] { '=' }, 2);
                // UnescapeDataString leaves a plus sign as a plus; it does not turn it into a
                // space.
                Parameters[Uri.UnescapeDataString(nameValue[0])] = nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1]) : string.Empty;
            }
        }

        public Uri Host { get; private set; }
        public string Path { get; private set; }
        public Dictionary<string, string> HttpHeaders { get; private set; }
        public Dictionary<string, string> Parameters { get; private set; }
        public Dictionary<string, string> ContentParameters { get; private set; }
        public string ContentType { get; set; }
        public Encoding ContentEncoding { get; set; }
        public HttpContent Content { get; set; }
        public Guid SessionId { get; set; }
        public string ThumbPrint { get; set; }
        public HttpMethod Method { get; set; }
        public TimeSpan? Timeout { get; set; }

        public string Authorization
        {
            get
            {
                string value;
                // The header dictionary uses the default case-sensitive comparer, so only the
                // exact key "Authorization" is seen here.
                return HttpHeaders.TryGetValue(AUTHORIZATION, out value) ? value : null;
            }
            set
            {
                // Setting null or empty removes the header instead of storing an empty value.
                if (string.IsNullOrEmpty(value))
                    HttpHeaders.Remove(AUTHORIZATION);
                else
                    HttpHeaders[AUTHORIZATION] = value;
            }
        }

        public Uri AbsoluteUri
        {
            // Path starts with "/", so it resolves from the host root. The query is rebuilt from
            // Parameters, so changes made after construction are included.
            get { return new Uri(Host, Path + GetQueryString()); }
        }

        public Uri Uri
        {
            get { return AbsoluteUri; }
        }

        public string GetQueryString()
        {
            if (Parameters.Count == 0)
                return string.Empty;
            // Names and values are escaped again, so a value parsed from "a%20b" goes back out as
            // "a%20b".
            return "?" + string.Join("&", Parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }
    }
}

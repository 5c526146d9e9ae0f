/*
 * Holds the endpoint table and session credentials that requests need: named relative paths are
 * registered once, and GetUri joins one of them with ApiHostUri on demand.
 */
using System;
using System.Collections.Generic;
using Brabefen.Cloud.Core.Server.Interfaces;

namespace Brabefen.Cloud.Core.Web
{
    /// <summary>
    /// The service's base address with its named endpoints, and the tokens of the signed-in
    /// session. Endpoints are resolved against the base address.
    /// </summary>
    public class RequestConfig : IRequestConfig
    {
        /// <summary>
        /// Maps a name to a path relative to ApiHostUri. Names are compared case-sensitively and
        /// are never null or empty.
        /// </summary>
        private readonly Dictionary<string, string> _apiUris = new Dictionary<string, string>();

        public RequestConfig(Uri apiHostUri)
        {
            ApiHostUri = apiHostUri;
        }

        public Guid SessionId { get; set; }
        public Uri ApiHostUri { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AccessToken { get; set; }
        public string ThumbPrint { get; set; }
        public string RefreshToken { get; set; }

        public IReadOnlyDictionary<string, string> ApiUris
        {
            get { return _apiUris; }
        }

        public bool AddApiUri(string name, string value)
        {
            // A duplicate name is refused rather than overwritten, so the first value stays until
            // RemoveApiUri takes it out.
            if (string.IsNullOrEmpty(name) || _apiUris.ContainsKey(name))
                return false;
            _apiUris.Add(name, value);
            return true;
        }

        public bool AddApiUris(Dictionary<string, string> apiUris)
        {
            bool added = true;
            foreach (var apiUri in apiUris)
            {
                // &= does not short-circuit, so every entry is tried even after one is refused.
                // The result is true only when all of them were added.
                added &= AddApiUri(apiUri.Key, apiUri.Value);
            }
            return added;
        }

        public bool RemoveApiUri(string name)
        {
            return _apiUris.Remove(name);
        }

        public Uri GetUri(string name)
        {
            // An unknown name throws KeyNotFoundException from the indexer. The value is resolved
            // as a relative reference: if the base path lacks a trailing slash, its last segment
            // is replaced, and a value starting with a slash replaces the whole base path.
            return new Uri(ApiHostUri, _apiUris[name]);
        }
    }
}

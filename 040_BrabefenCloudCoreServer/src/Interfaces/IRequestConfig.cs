using Brabefen.Cloud.Core.Server.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Server.Interfaces.IRequestConfig interface.
    /// </summary>
    public interface IRequestConfig
    {
        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        /// <value>The session id.</value>
        Guid SessionId { get; set; }
        /// <summary>
        /// Base host for API calls; named endpoints are kept in ApiUris.
        /// </summary>
        Uri ApiHostUri { get; set; }
        string ClientId { get; set; }
        string ClientSecret { get; set; }
        /// <summary>
        /// AccessToken and RefreshToken hold the OAuth tokens used to authorize requests.
        /// </summary>
        string AccessToken { get; set; }
        string ThumbPrint { get; set; }
        string RefreshToken { get; set; }
        /// <summary>
        /// Read-only view; change entries through AddApiUri, AddApiUris and RemoveApiUri.
        /// </summary>
        IReadOnlyDictionary<string, string> ApiUris { get; }

        /// <summary>
        /// Adds an endpoint uri to the request config.
        /// </summary>
        /// <param name="name">The name of the endpoint</param>
        /// <param name="value">The value of the endpoint uri</param>
        /// <returns>true on success, otherwise false</returns>
        /// <remarks>This will ignore the ApiDefaults.DefaultApiUri value.</remarks>
        bool AddApiUri(string name, string value);

        /// <summary>
        /// Adds a dictionary of endpoint uris to the request config.
        /// </summary>
        /// <param name="apiUris">The dictionary of endpoint uris</param>
        /// <returns>true on success, otherwise false</returns>
        bool AddApiUris(Dictionary<string, string> apiUris);

        /// <summary>
        /// Removes an endpoint uri from the request config.
        /// </summary>
        /// <param name="name">The name of the endpoint</param>
        /// <returns>true on success, otherwise false</returns>
        /// <remarks>This will ignore the ApiDefaults.DefaultApiUri value.</remarks>
        bool RemoveApiUri(string name);

        /// <summary>
        /// Resolves a named endpoint from ApiUris.
        /// </summary>
        Uri GetUri(string name);
    }
}

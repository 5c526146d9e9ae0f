using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Server.Interfaces.IRequest interface.
    /// </summary>
    public interface IRequest
    {
        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <value>The host.</value>
        Uri Host { get; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        string Path { get; }

        /// <summary>
        /// Gets the HTTP headers.
        /// </summary>
        /// <value>The HTTP headers.</value>
        Dictionary<string, string> HttpHeaders { get; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        Dictionary<string, string> Parameters { get; }

        /// <summary>
        /// Gets the content parameters.
        /// </summary>
        /// <value>The content parameters.</value>
        Dictionary<string, string> ContentParameters { get; }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        string ContentType { get; set; }
        /// <summary>
        /// Encoding used to write the request content.
        /// </summary>
        System.Text.Encoding ContentEncoding { get; set; }
        HttpContent Content { get; set; }
        string Authorization { get; set; }
        /// <summary>
        /// SessionId and ThumbPrint identify the caller's session and certificate for the request.
        /// </summary>
        Guid SessionId { get; set; }
        string ThumbPrint { get; set; }

        HttpMethod Method { get; set; }
        /// <summary>
        /// AbsoluteUri and Uri are built from Host, Path and the query parameters.
        /// </summary>
        Uri AbsoluteUri { get; }
        Uri Uri { get; }

        /// <summary>
        /// Gets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        TimeSpan? Timeout { get; set; }

        /// <summary>
        /// Builds the query string from Parameters.
        /// </summary>
        string GetQueryString();
    }
}

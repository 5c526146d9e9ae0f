using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;
using Brabefen.Cloud.Streams;

namespace Brabefen.Cloud.Core.Web
{
    /// <summary>
    /// Use this class to expose the stream and error checking handling.
    /// </summary>
    public abstract class ExposedStreamContent : StreamContent
    {
        public ExposedStreamContent(Stream content)
            : base(content)
        {
            // Keeps its own reference to the stream handed to StreamContent, since the base class
            // does not expose it to subclasses.
            Content = content;
        }

        protected Stream Content { get; set; }
    }
}

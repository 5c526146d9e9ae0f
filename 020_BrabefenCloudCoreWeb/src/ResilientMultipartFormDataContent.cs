/*
 * Rebuilds a multipart form body so that its plain stream parts become ResilientStreamContent,
 * while every other part is carried over unchanged. WrapContentAsync walks the source parts once
 * and fills this instance. AddResilientStreamContent picks the Add overload from the part's
 * disposition name and file name. The Dispose pair then releases the parts, closing the base
 * stream of each resilient part that is not externally owned.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;

namespace Brabefen.Cloud.Core.Web
{
    internal class ResilientMultipartFormDataContent : MultipartFormDataContent
    {
        /// <summary>
        /// Set on the first WrapContentAsync call, so one instance holds the parts of a single
        /// source.
        /// </summary>
        private bool _alreadyWrapping = false;

        public ResilientMultipartFormDataContent() { }

        public async Task WrapContentAsync(MultipartFormDataContent multiContent)
        {
            if (_alreadyWrapping)
            {
                throw new System.InvalidOperationException("ResilientMultipartFormDataContent can only wrap one MultipartFormDataContent in it's lifetime.  Use a new instance if you need to wrap additional MultipartFormDataContent objects.");
            }
            else
            {
                // The flag is set before the null check, so a call that fails on a null argument
                // still uses up the instance.
                _alreadyWrapping = true;
            }

            Guard.ArgumentNotNull(multiContent, "multiContent");

            foreach (HttpContent content in multiContent)
            {
                // This is an exact type match: subclasses of StreamContent fail this test and are
                // added as they are.
                if (content.GetType() == typeof(StreamContent))
                {
                    var keyName = content.Headers.ContentDisposition.Name;
                    var fileName = content.Headers.ContentDisposition.FileName;

                    var stream = await content.ReadAsStreamAsync().ConfigureAwait(false);
                    AddResilientStreamContent(stream, keyName, fileName);
                }
                else
                {
                    base.Add(content);
                }
            }
        }

        private void AddResilientStreamContent(System.IO.Stream stream, string keyName, string fileName)
        {
            // With no name the part is added without a disposition name, and a file name is used
            // only when a name is present.
            if (!string.IsNullOrEmpty(keyName))
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    base.Add(new ResilientStreamContent(stream), keyName, fileName);
                }
                else
                {
                    base.Add(new ResilientStreamContent(stream), keyName);
                }
            }
            else
            {
                base.Add(new ResilientStreamContent(stream));
            }
        }

        public new void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// The public Dispose above hides the base one and is the only path here that passes false.
        /// A call through an HttpContent reference reaches this method with true and releases
        /// nothing.
        /// </summary>
        protected override void Dispose(bool netFrameWorkDisposing)
        {
            if (!netFrameWorkDisposing)
            {
                foreach (var content in this)
                {
                    var resilientStreamContent = content as ResilientStreamContent;
                    if ((null != resilientStreamContent) && !resilientStreamContent.ExternalOwnedDisposal)
                    {
                        resilientStreamContent.BaseStream.Close();
                        resilientStreamContent.Dispose();
                    }
                    else
                    {
                        content.Dispose();
                    }
                }

                base.Dispose(netFrameWorkDisposing);
            }
        }
    }
}

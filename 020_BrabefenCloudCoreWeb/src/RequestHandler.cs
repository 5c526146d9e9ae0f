/*
 * Turns an IRequest into an HttpRequestMessage, sends it through one HttpClient under a retry
 * policy and fills a Response<T>. The request content is converted once, before the policy runs.
 * Each attempt then records its retry number, raises OnAuthorize, builds a new message and writes
 * status, headers and body into the same response object. An exception from any step, cancellation
 * included, puts its message in ContentString.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Server.Constants;
using Brabefen.Cloud.Core.Server.Interfaces;
using Brabefen.Cloud.Core.Server.Interfaces.Utilities;
using Brabefen.Cloud.Core.Web.Extensions;

namespace Brabefen.Cloud.Core.Web
{
    /// <summary>
    /// Sends requests over HTTP. Stream and multipart bodies are made resilient first, so that each
    /// attempt of the retry policy can send them again; OnAuthorize is raised before each attempt.
    /// Failures come back as a response with status Error, never as an exception.
    /// </summary>
    public class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// One client serves every call on this handler. It sends the process's default
        /// credentials, in addition to any Authorization header taken from the request.
        /// </summary>
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseDefaultCredentials = true });

        public event OnAuthorizeHandler OnAuthorize;

        public Task<IResponse<T>> ExecuteAsync<T>(IRequest request) where T : class
        {
            // With NoRetryPolicy and no cancellation token, the request is tried once.
            return ExecuteAsync<T>(request, new NoRetryPolicy(), CancellationToken.None);
        }

        public Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy) where T : class
        {
            return ExecuteAsync<T>(request, retryPolicy, CancellationToken.None);
        }

        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy, CancellationToken cancellationToken) where T : class
        {
            Guard.ArgumentNotNull(request, "request");
            // A null policy means a single attempt.
            var policy = retryPolicy ?? new NoRetryPolicy();
            // Created outside the attempts so that the catch below can still return it, holding
            // whatever the last attempt wrote.
            var response = new Response<T>();
            try
            {
                // Runs before the policy so that the buffered content is built once and shared by
                // every attempt.
                await MakeContentResilientAsync(request).ConfigureAwait(false);
                await policy.ExecuteAsync(async () =>
                {
                    // Set first, so a response from a later attempt carries that attempt's number.
                    response.CurrentRetryNumber = policy.CurrentRetryNumber;
                    // Raised before the message is built, so headers a handler puts on the
                    // request, such as a new access token, reach this attempt.
                    OnAuthorize?.Invoke(this, new OnAuthorizeEventArgs(request));
                    // A new message for every attempt, because HttpClient refuses to send the same
                    // HttpRequestMessage twice.
                    var message = CreateMessage(request);
                    // Sending starts here; with a Timeout the pending task and the message are
                    // handed to TimeoutAfter.
                    var sending = _client.SendAsync(message, cancellationToken);
                    // The HTTP response is disposed when the attempt ends; only the copied values
                    // outlive it.
                    using (var httpResponse = request.Timeout.HasValue
                        ? await sending.TimeoutAfter(request.Timeout.Value, message).ConfigureAwait(false)
                        : await sending.ConfigureAwait(false))
                    {
                        response.StatusCode = httpResponse.StatusCode;
                        response.Headers = httpResponse.Headers;
                        // The body is read as text whatever T is, and an error body is kept too.
                        response.ContentString = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // Any 2xx code gives Success, 401 gives Unauthorized, and every other
                        // code, such as 404 or 500, gives Error.
                        response.Status = httpResponse.IsSuccessStatusCode ? ResponseStatus.Success
                            : httpResponse.StatusCode == HttpStatusCode.Unauthorized ? ResponseStatus.Unauthorized
                            : ResponseStatus.Error;
                    }
                    return response;
                }, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // An exception replaces the status and body; StatusCode and Headers keep any
                // values an earlier attempt set.
                response.Status = ResponseStatus.Error;
                response.ContentString = ex.Message;
            }
            return response;
        }

        private static async Task MakeContentResilientAsync(IRequest request)
        {
            // Without content there is nothing to buffer.
            if (request.Content == null)
                return;

            // The exact type is compared, so content of a derived type is sent unchanged.
            if (request.Content.GetType() == typeof(MultipartFormDataContent))
            {
                var multipart = new ResilientMultipartFormDataContent();
                await multipart.WrapContentAsync((MultipartFormDataContent)request.Content).ConfigureAwait(false);
                request.Content = multipart;
            }
            else if (request.Content.GetType() == typeof(StreamContent))
            {
                var original = request.Content;
                // The original stream is read once here; every later attempt sends the resilient
                // copy.
                var resilient = new ResilientStreamContent(await original.ReadAsStreamAsync().ConfigureAwait(false));
                // Content-Length is not copied, leaving the new content to report its own length.
                foreach (var header in original.Headers.Where(h => h.Key != "Content-Length"))
                {
                    resilient.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                request.Content = resilient;
            }
        }

        private static HttpRequestMessage CreateMessage(IRequest request)
        {
            // A request without a method is sent as GET.
            var message = new HttpRequestMessage(request.Method ?? HttpMethod.Get, request.Uri);
            foreach (var header in request.HttpHeaders)
            {
                // An Authorization entry is always sent with the Bearer scheme, its value taken as
                // the token.
                if (header.Key == "Authorization")
                    message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", header.Value);
                else
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            // A thumbprint, when set, is added as a User-Agent value.
            if (!string.IsNullOrEmpty(request.ThumbPrint))
            {
                message.Headers.TryAddWithoutValidation("User-Agent", request.ThumbPrint);
            }
            // The same content object is attached to every attempt's message; that is why it was
            // made resilient first.
            if (request.Content != null)
            {
                message.Content = request.Content;
                // The request's ContentType replaces any content type the content already had.
                if (!string.IsNullOrEmpty(request.ContentType))
                {
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue(request.ContentType);
                    // The charset is the encoding's WebName, for example utf-8 for UTF8Encoding.
                    if (request.ContentEncoding != null)
                        message.Content.Headers.ContentType.CharSet = request.ContentEncoding.WebName;
                }
            }
            return message;
        }
    }
}

/*
 * Wraps another request handler so that each request and its response are written to a trace
 * provider as multi-line text blocks, while the real work is passed through to the inner handler
 * unchanged. The three shorter ExecuteAsync overloads all funnel into the four-argument one,
 * supplying CancellationToken.None or a NoRetryPolicy where an argument is left out. That method
 * logs the request, awaits the inner handler, then logs the response and returns the inner
 * handler's response object itself. Credential-bearing header values are masked before they reach
 * the log.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brabefen.Cloud.Core.Server.Interfaces;

namespace Brabefen.Cloud.Core.Web
{
    public class RequestHandlerLogger : Brabefen.Cloud.Core.Server.Interfaces.IRequestHandler
    {
        /// <summary>
        /// Set only by the constructor and not checked for null, so a null provider only fails at
        /// the first ExecuteAsync call.
        /// </summary>
        private ITraceEventProvider _logger;
        private IRequestHandler _handler;
        /// <summary>
        /// Day comes before month, with millisecond precision; the '/' and ':' in a custom format
        /// are replaced by the current culture's separators, so output can differ between machines
        /// even though the time is UTC.
        /// </summary>
        private const string EVENT_TIMESTAMP_FORMATSTRING = "dd/MM/yyyy HH:mm:ss.fff";
        private const string CURRENT_TIMESTAMP_BEFORE = "Before Request Timestamp";
        private const string CURRENT_TIMESTAMP_AFTER = "After Request Timestamp";
        private const string REQUEST_URL = "Request Url";
        private const string RESULT = "Result string";
        private const string STATUS_CODE = "Status code";
        private const string REQUEST_METHOD = "Method";
        private const string THREAD_ID = "Thread Id";
        public event OnAuthorizeHandler OnAuthorize;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requestHandler">Request handler to use</param>
        /// <param name="logger">Provider that trace information is written to</param>
        public RequestHandlerLogger(IRequestHandler requestHandler, ITraceEventProvider logger)
        {
            _logger = logger;
            _handler = requestHandler;
        }

        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request) where T : class
        {
            return await ExecuteAsync<T>(request, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request, CancellationToken cancellationToken) where T : class
        {
            // When only a cancellation token is supplied, the request is not retried.
            return await ExecuteAsync<T>(request, new NoRetryPolicy(), cancellationToken).ConfigureAwait(false);            
        }

        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy) where T : class
        {
            return await ExecuteAsync<T>(request, retryPolicy, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy, CancellationToken cancellationToken) where T : class
        {
            StringBuilder requestLog = new StringBuilder();
            requestLog.AppendLine();
            requestLog.AppendLine(string.Format("{0}:{1}", CURRENT_TIMESTAMP_BEFORE,
                DateTime.UtcNow.ToString(EVENT_TIMESTAMP_FORMATSTRING, CultureInfo.CurrentCulture)));            
            requestLog.AppendLine(string.Format("{0}:{1}", REQUEST_URL, request.Uri.AbsoluteUri));
            requestLog.AppendLine(string.Format("{0}:{1}", REQUEST_METHOD, request.Method));
            // GetRequestHeaders already ends with a newline, so AppendLine leaves a blank line
            // after the header block.
            requestLog.AppendLine(GetRequestHeaders(request));
            requestLog.AppendLine(string.Format("{0}:{1}", THREAD_ID, Thread.CurrentThread.ManagedThreadId));
            // The request block is written before delegation, so it is logged even if the inner
            // handler throws; in that case no response block follows, because nothing catches the
            // exception.
            _logger.TraceInfo(requestLog.ToString());

            // The retry policy and token go through untouched, so one call here produces exactly
            // one pair of log blocks however many attempts the inner handler makes.
            IResponse<T> response = await _handler.ExecuteAsync<T>(request, retryPolicy, cancellationToken).ConfigureAwait(false);

            var responseLog = new StringBuilder();
            responseLog.AppendLine(string.Format("{0}:{1}", CURRENT_TIMESTAMP_AFTER,
                DateTime.UtcNow.ToString(EVENT_TIMESTAMP_FORMATSTRING, CultureInfo.CurrentCulture)));
            responseLog.AppendLine(string.Format("{0}:{1}", REQUEST_URL, request.Uri.AbsoluteUri));
            // The whole response body is logged as-is, with no truncation.
            responseLog.AppendLine(string.Format("{0}:{1}", RESULT, response.ContentString));
            responseLog.AppendLine(string.Format("{0}:{1}", STATUS_CODE, response.StatusCode));
            // Because of ConfigureAwait(false) this can be a different thread id from the one in
            // the request block.
            responseLog.AppendLine(string.Format("{0}:{1}", THREAD_ID, Thread.CurrentThread.ManagedThreadId));
            _logger.TraceInfo(responseLog.ToString());
            return response;
        }
                

        private string GetRequestHeaders(IRequest request)
        {
            StringBuilder requestHeaders = new StringBuilder();
            // With no headers, the block contains only the start and end marker lines.
            using (var headerEnumerator = request.HttpHeaders.GetEnumerator())
            {
                requestHeaders.AppendLine("*** Request Headers Start ***");
                while (headerEnumerator.MoveNext())
                {
                    var current = headerEnumerator.Current;
                    // For example, a header "authorization" with value "Bearer abc" is logged as
                    // "authorization:***", while every other header is written verbatim.
                    string value = IsSensitiveHeader(current.Key) ? "***" : current.Value;
                    requestHeaders.AppendLine(string.Format("{0}:{1}", current.Key, value));
                }
                requestHeaders.AppendLine("*** Request Headers End ***");
            }
            return requestHeaders.ToString();
        }

        /// <summary>
        /// The match ignores case but requires the exact name, so a header such as
        /// "X-Authorization" is not masked.
        /// </summary>
        private static bool IsSensitiveHeader(string name)
        {
            return string.Equals(name, "Authorization", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Proxy-Authorization", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "Cookie", StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Brabefen.Cloud.Core.Web
{
    using Brabefen.Cloud.Core.Server.Interfaces;
    using Brabefen.Cloud.Core.Server.Interfaces.Client;
    using Brabefen.Cloud.Core.Server.Interfaces.Utilities;

    using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	///     Makes a REST call to the server where the access token is stored in the header.
	/// </summary>
	public class TokenAwareRequestHandler : IRequestHandler
	{
		private readonly IRequestHandler _innerHandler;

		private readonly ITokenProvider _tokenProvider;

		/// <summary>
		///     Creates an instance of the Authenticated REST command
		/// </summary>
		/// <param name="tokenProvider"> The token client </param>
		/// <param name="customHandler">
		///     Optional. A custom request handler that can be passed in.
		/// </param>
		public TokenAwareRequestHandler(
			ITokenProvider tokenProvider,
			IRequestHandler customHandler = null)
		{
			Guard.ArgumentNotNull(tokenProvider, "tokenProvider");
			// When no handler is passed in, a default RequestHandler is created and owned by this
			// instance.
			_innerHandler = customHandler ?? new RequestHandler();
			_tokenProvider = tokenProvider;

			// Subscribing here lets every request the inner handler sends, including each retry,
			// get a token fetched at that moment rather than one cached when the request was
			// built.
			_innerHandler.OnAuthorize += _innerHandler_OnAuthorize;
		}

		/// <summary>
		/// This event is never raised by this class; authorization is handled internally through
		/// the inner handler's event.
		/// </summary>
		public event OnAuthorizeHandler OnAuthorize;

		private void _innerHandler_OnAuthorize(object sender, OnAuthorizeEventArgs args)
		{
			// Events raised without a request are ignored and no token is fetched.
			if(args.Request != null)
			{
				// The event handler is synchronous, so the async token lookup is blocked on;
				// ConfigureAwait(false) keeps its continuation off the caller's context, which
				// helps avoid a deadlock when called from a UI or ASP.NET thread.
				var token = _tokenProvider.RetrieveTokenAsync().ConfigureAwait(false).GetAwaiter().GetResult();
				// A null token result leaves the Authorization value null instead of throwing, so
				// the request goes out unauthenticated.
				args.Request.Authorization = token?.Token;
			}
		}

		/// <summary>
		///     Executes a rest call to the server
		/// </summary>
		/// <typeparam name="T"> The expected return type </typeparam>
		/// <param name="request"> The request to call the server with. Do not include any authorization headers. </param>
		/// <returns> The response object from the server. </returns>
		public Task<IResponse<T>> ExecuteAsync<T>(IRequest request) where T : class
		{
			return ExecuteAsync<T>(request, CancellationToken.None);
		}

		/// <summary>
		///     Executes a rest call to the server
		/// </summary>
		/// <typeparam name="T"> The expected return type </typeparam>
		/// <param name="request"> The request to call the server with. Do not include any authorization headers. </param>
		/// <param name="cancellationToken"> The cancellation token. </param>
		/// <returns> The response object from the server. </returns>
		public Task<IResponse<T>> ExecuteAsync<T>(IRequest request, CancellationToken cancellationToken) where T : class
		{
			// Without an explicit policy a request is tried once, with no retries.
			return ExecuteAsync<T>(request, new NoRetryPolicy(), cancellationToken);
		}

		/// <summary>
		///     Executes a rest call to the server
		/// </summary>
		/// <typeparam name="T"> The expected return type </typeparam>
		/// <param name="request"> The request to call the server with. Do not include any authorization headers. </param>
		/// <param name="retryPolicy"> Specifies when retries should happen and how frequently should they occur. </param>
		/// <returns> The response object from the server. </returns>
		public Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy) where T : class
		{
			return ExecuteAsync<T>(request, retryPolicy, CancellationToken.None);
		}

		/// <summary>
		///     Executes a rest call to the server
		/// </summary>
		/// <typeparam name="T"> The expected return type </typeparam>
		/// <param name="request"> The request to call the server with. Do not include any authorization headers. </param>
		/// <param name="retryPolicy"> Specifies when retries should happen and how frequently should they occur. </param>
		/// <param name="cancellationToken"> The cancellation token. </param>
		/// <returns> The response object from the server. </returns>
		public Task<IResponse<T>> ExecuteAsync<T>(IRequest request, IRetryPolicy retryPolicy, CancellationToken cancellationToken) where T : class
		{
			// All overloads end here; the token is attached later, when the inner handler raises
			// OnAuthorize.
			return _innerHandler.ExecuteAsync<T>(request, retryPolicy, cancellationToken);
		}
	}
}

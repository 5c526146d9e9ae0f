namespace Brabefen.Cloud.Client
{
	using Models;
	using Brabefen.Cloud.Core.Interfaces;
	using Brabefen.Cloud.Core.Server.Interfaces;
	using Brabefen.Cloud.Core.Web;
	using Brabefen.CloudHelper;
    using Brabefen.CloudHelper.AuthenticationService.Models;
    using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Http;
	using System.Runtime.Caching;
	using System.Threading.Tasks;

    /// <summary>
    /// This the cloud offering of BinderAuthenticationService UI. It was created to facilitate usage of interface.
    /// While you can implement your own Authentication Service client,  
    /// this version encapsulates REST calls to the cloud service. 
    /// </summary>
    public class AuthenticationServiceClient : IAuthenticationServiceClient
    {
        //FIELDS
        //CONSTANTS
        private RequestConfig _callContext;
        private IRequestHandler _handler;
        private string _clientId;
        private const string CURRENT_USER_CACHE_KEY = "CURRENT_USER";
        private const string CURRENT_USER_CONTEXT_CACHE_KEY = "CURRENT_USER_CONTEXT";


        //PROPERTIES
        public string ClientId
        {
            get
            {
                return _clientId;
            }
        }


        private Dictionary<string,string> API_URIS = new Dictionary<string, string>
			{
				{"Token", "/token"},
				{"Discovery", "api/service-discovery"},
				{"ApiKey", "api/v1.0/apikeys"},
				{"Users", "api/v1.0/users"},
				{"GetRoleUsers", "api/v1.0/roles/{0}/users"},
				{"GetCurrentUserInfo", "api/v1.0/users/current" },
				{"GetUserContext", "api/v1.0/users/current/context" },
				{"VerifyStamp", "api/v1.0/users/verifystamp/{0}"}
			};

        /// <summary>
        /// The two caches are static, so every client instance in the process shares them, keyed
        /// only by API key or user id.
        /// </summary>
        private static MemoryCache _apiCache = new MemoryCache("apiKeyCache");
        private static MemoryCache _usersCache = new MemoryCache("usersCache");
        /// <summary>
        /// Used by every overload that takes no duration; for example, an entry added at 10:00
        /// expires at 12:00.
        /// </summary>
        private readonly TimeSpan _defaultCacheDuration = TimeSpan.FromHours(2);

        /// <summary>
        /// Creates a new client connection to the service at the given URL.
        /// </summary>
        /// <param name="clientId">Client Identification for authorization</param>
        /// <param name="serviceBaseUrl">Base URI for User authorizing and Service discovery</param>
        /// <param name="thumbPrint">If you are inspecting traffic, make sure you pass this on ALL requests to the cloud service.</param>
        public AuthenticationServiceClient(string clientId, Uri serviceBaseUrl, string thumbPrint = null, IClientSessionManager sessionMgr = null)
        {
            _clientId = clientId;
            _callContext = new RequestConfig(serviceBaseUrl);
            _callContext.AddApiUris(API_URIS);
            _callContext.ThumbPrint = thumbPrint;
            _handler = new RequestHandler();
            SessionManager = sessionMgr;
            // Only the default session manager is subscribed here; a manager passed in by the
            // caller does not push renewed tokens into this client.
            if (SessionManager == null)
            {
                SessionManager = new DefaultClientSessionManager(this);
                SessionManager.OnSessionUpdated += OnSessionUpdated;
            }
        }


		/// <summary>
		/// The request handler can be supplied here; a null handler falls back to the default one,
		/// while a null context throws.
		/// </summary>
		internal AuthenticationServiceClient(string clientId,  RequestConfig serviceContext, IRequestHandler handler)
		{
			_clientId = clientId;
			_callContext = serviceContext;
			if(serviceContext != null)
			{
				_callContext.AddApiUris(API_URIS);
            }
			else
			{
				throw new ArgumentNullException("serviceContext is required when constructing an instance of the AuthenticationServiceClient.");
			}

			_handler = handler;
			if (handler == null)
			{
				_handler = new RequestHandler();
			}
		}

        /// <summary>
        /// Updates come for every session the manager holds, so only those for this client's own
        /// session replace its tokens.
        /// </summary>
        private void OnSessionUpdated(object source, ClientSessionUpdateArgs args)
        {
            if (SessionId == args.SessionId)
            {
                _callContext.AccessToken = args.NewSession.Token;
                _callContext.RefreshToken = args.NewSession.RefreshToken;
            }
        }


        /// <summary>
        /// This is an optional property, used when leveraging refresh tokens.
        /// </summary>
        public IClientSessionManager SessionManager { get; internal set; }

        public Guid SessionId
        {
            get { return _callContext.SessionId; }
        }

        /// <summary>
        /// Authenticates the user access to the Cloud Service. Populates all relevant internal context needed to 
        /// call other services.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="thumbPrint">UA Header injected into all requests for grouping/filtering in Platform Metrics</param>
        /// <returns>The Access Token Session</returns>
        public async Task<IAccessToken> AuthenticateAsync(string userName, string password, string thumbPrint = null)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["client_id"] = _clientId;
            dic["username"] = userName;
            dic["password"] = password;
            dic["grant_type"] = "password";
            Uri uri = new Uri(_callContext.GetUri("Token").ToString());
            HttpContent content = new FormUrlEncodedContent(dic);

            var request = new Request(uri)
            {
                Method = HttpMethod.Post,
                ThumbPrint = _callContext.ThumbPrint,
                Content = content
            };

            var response = await _handler.ExecuteAsync<string>(request).ConfigureAwait(false);
            response.ThrowOnError();

            // The token response is read before the context is updated, so a response that fails
            // to parse leaves the previous tokens in place.
            var token = new OAuthResponse(response.ContentString);
            token.ClientId = _clientId;

            _callContext.AccessToken = token.Token;
            _callContext.RefreshToken = token.RefreshToken;

            if (SessionManager != null)
            {
                // The session id is recorded on sign-in; requests then carry it so
                // renewed tokens can be matched back to this client.
                _callContext.SessionId = SessionManager.Add(token);
            }

            return token;
        }

        /// <summary>
        /// Refreshes the users token access using the users refresh token.
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <returns></returns>
        public async Task<IAccessToken> RefreshAsync(string refreshToken)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["client_id"] = _clientId;
            dic["refresh_token"] = refreshToken;
            dic["grant_type"] = "refresh_token";

            Uri uri = new Uri(_callContext.GetUri("Token").ToString());
            HttpContent content = new FormUrlEncodedContent(dic);

            Request request = new Request(uri)
            {
                Method = HttpMethod.Post,
                ThumbPrint = _callContext.ThumbPrint,
                Content = content
            };

            var response = await _handler.ExecuteAsync<string>(request).ConfigureAwait(false);
            response.ThrowOnError();

            OAuthResponse token = new OAuthResponse(response.ContentString);
            token.ClientId = _clientId;

            _callContext.AccessToken = token.Token;
            _callContext.RefreshToken = token.RefreshToken;

            if (SessionManager != null)
            {
                // A refresh token not yet known to the manager starts a new session, and the new
                // id is stored as this client's session id.
                var sessionId = SessionManager.FindByRefreshTokenValue(refreshToken);
                if(sessionId == Guid.Empty)
                {
                    _callContext.SessionId = SessionManager.Add(token);
                }
                else
                {
                    SessionManager.Update(sessionId, token);
                }
            }

            return token;
        }

        /// <summary>
        /// Returns the service locations of the entire service catalog.  
        /// </summary>
        /// <returns></returns>
        public async Task<IDictionary<string, IServiceLocation>> DiscoverServicesAsync()
        {
            // Every call below needs an access token, so signing in or refreshing must come first.
            if (String.IsNullOrEmpty(_callContext.AccessToken))
            {
                throw new InvalidOperationException("You must authenticate successfully (using AuthenticateAsync) before requesting Service Discovery.");
            }

            var request = new Request(new Uri(_callContext.GetUri("Discovery").ToString()))
            {
                Authorization = _callContext.AccessToken,
                SessionId = _callContext.SessionId,
                Method = HttpMethod.Get,
                ThumbPrint = _callContext.ThumbPrint
            };

            var response = await _handler.ExecuteAsync<string>(request);
            response.ThrowOnError();

            return ParseDiscoveryJson(response.ContentString);
        }

        /// <summary>
        /// Singular ApiKey check for this app. At a minimum, pass in the ApiKey
        /// </summary>
        /// <param name="apiKey">ApiKey to be tested for access</param>
        public async Task<ApplicationDTO> GetAppFromApiKeyAsync(string apiKey)
        {
            return await GetAppFromApiKeyAsync(apiKey, _defaultCacheDuration).ConfigureAwait(false);
        }
        /// <summary>
        /// Singular ApiKey check for this app. At a minimum, pass in the ApiKey
        /// </summary>
        /// <param name="apiKey">ApiKey to be tested for access</param>
        /// <param name="cacheDuration">In-memory duration of cache</param>
        public async Task<ApplicationDTO> GetAppFromApiKeyAsync(string apiKey, TimeSpan cacheDuration)
        {
            // An empty key returns null before the sign-in check and without touching the cache.
            if (string.IsNullOrEmpty(apiKey))
            {
                return null;
            }
            if (String.IsNullOrEmpty(_callContext.AccessToken))
            {
                throw new InvalidOperationException("You must authenticate successfully (using AuthenticateAsync) before requesting an ApiKey check.");
            }

            ApplicationDTO apiKeyInfo;
            if (_apiCache.Contains(apiKey))
            {
                apiKeyInfo = (ApplicationDTO)_apiCache.Get(apiKey);
                // An entry matching ApplicationDTO.Empty by name records a key the service did not
                // recognise, and is reported as null.
                if (apiKeyInfo.Name == ApplicationDTO.Empty.Name)
                {
                    return null;
                }
                else
                {
                    return apiKeyInfo;
                }
            }

            // The body is the key prefixed with "=", a form-encoded value with no field name, sent
            // with the content type set below.
            var apikeyContent = new StringContent("=" + apiKey);
            Request request = new Request(new Uri(_callContext.GetUri("ApiKey").ToString()))
            {
                Authorization = _callContext.AccessToken,
                SessionId = _callContext.SessionId,
                Method = HttpMethod.Post,
                ThumbPrint = _callContext.ThumbPrint,
                ContentType = "application/x-www-form-urlencoded",
                Content = apikeyContent
            };

            var response = await _handler.ExecuteAsync<string>(request).ConfigureAwait(false);
            response.ThrowOnError();

            apiKeyInfo = JsonConvert.DeserializeObject<ApplicationDTO>(response.ContentString);
            if(apiKeyInfo == null)
            {
                apiKeyInfo = ApplicationDTO.Empty;
            }

            // Misses are cached too, as ApplicationDTO.Empty, so an unknown key is not re-posted
            // to the service until the entry expires.
            _apiCache.Add(
                new CacheItem(apiKey, apiKeyInfo),
                new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.Add(cacheDuration) });
            if(apiKeyInfo.Name == ApplicationDTO.Empty.Name)
                return null;
            else
                return apiKeyInfo;
        }


        /// <summary>
        /// Grabbing user information from the authorization service.
        /// </summary>
        /// <param name="userId">Guid format of userid</param>
        /// <returns></returns>
        public async Task<UserDTO> GetUserAsync(Guid userId)
        {
            return await GetUserAsync(userId, _defaultCacheDuration).ConfigureAwait(false);
        }
        /// <summary>
        /// Grabbing user information from the authorization service.
        /// </summary>
        /// <param name="userId">Guid format of userid</param>
        /// <param name="cacheDuration">In-memory duration of cache</param>
        /// <returns></returns>
        public async Task<UserDTO> GetUserAsync(Guid userId, TimeSpan cacheDuration)
        {
            string strUserId = userId.ToString();
            if (String.IsNullOrEmpty(_callContext.AccessToken))
            {
                throw new InvalidOperationException("You must authenticate successfully (using AuthenticateAsync) before requesting an ApiKey check.");
            }

            // A cached user is returned before any request, so changes on the service stay unseen
            // for up to the cache duration (two hours by default).
            if (_usersCache.Contains(strUserId))
            {
                return (UserDTO)_usersCache.Get(strUserId);
            }

            // The id is appended as a path segment, e.g. ".../users/<guid>" in its default
            // hyphenated form.
            var request = new Request(new Uri(string.Format("{0}/{1}", _callContext.GetUri("Users"), userId)))
            {
                Authorization = _callContext.AccessToken,
                SessionId = _callContext.SessionId,
                Method = HttpMethod.Get,
                ThumbPrint = _callContext.ThumbPrint
            };
            var response = await _handler.ExecuteAsync<string>(request).ConfigureAwait(false);
            response.ThrowOnError();

            UserDTO dto = JsonConvert.DeserializeObject<UserDTO>(response.ContentString);

            // MemoryCache.Add leaves an existing entry in place, so if two calls race for the same
            // user the first stored value wins.
            _usersCache.Add(
               new CacheItem(strUserId, dto),
               new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.Add(cacheDuration) });

            return dto;
        }

        /// <summary>
        /// Grabbing user information from the authorization service for the current user.
        /// </summary>
        /// <returns></returns>
        public async Task<UserDTO> GetCurrentUserAsync()
        {
            return await GetCurrentUserAsync(_defaultCacheDuration).ConfigureAwait(false);
        }
        /// <summary>
        /// Grabbing user information from the authorization service for the current user.
        /// </summary>
        /// <param name="cacheDuration">In-memory duration of cache</param>
        /// <returns></returns>
        public async Task<UserDTO> GetCurrentUserAsync(TimeSpan cacheDuration)
        {
            if (String.IsNullOrEmpty(_callContext.AccessToken))
            {
                throw new InvalidOperationException("You must authenticate successfully (using AuthenticateAsync) before getting user context.");
            }

            // The current user is cached under a key tied to the access token that made the call.
            var cacheKey = CURRENT_USER_CACHE_KEY + ":" + _callContext.AccessToken;
            if (_usersCache.Contains(cacheKey))
            {
                return (UserDTO)_usersCache.Get(cacheKey);
            }

            var request = new Request(_callContext.GetUri("GetCurrentUserInfo"))
            {
                Authorization = _callContext.AccessToken,
                SessionId = _callContext.SessionId,
                Method = HttpMethod.Get,
                ThumbPrint = _callContext.ThumbPrint
            };
            var response = await _handler.ExecuteAsync<string>(request).ConfigureAwait(false);
            response.ThrowOnError();

            UserDTO dto = JsonConvert.DeserializeObject<UserDTO>(response.ContentString);

            _usersCache.Add(
               new CacheItem(cacheKey, dto),
               new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.Add(cacheDuration) });

            return dto;
        }

        /// <summary>
        /// Grabbing the current user's context from the authorization service.
        /// </summary>
        /// <returns></returns>
        public async Task<UserContextDTO> GetUserContextAsync()
        {
            return await GetUserContextAsync(_defaultCacheDuration).ConfigureAwait(false);
        }
        /// <summary>
        /// Grabbing the current user's context from the authorization service.
        /// </summary>
        /// <param name="cacheDuration">In-memory duration of cache</param>
        /// <returns></returns>
        public async Task<UserContextDTO> GetUserContextAsync(TimeSpan cacheDuration)
        {
            if (String.IsNullOrEmpty(_callContext.AccessToken))
            {
                throw new InvalidOperationException("You must authenticate successfully (using AuthenticateAsync) before getting user context.");
            }

            // Like the current user, the context sits under a key tied to the token that made
            // the call.
            var cacheKey = CURRENT_USER_CONTEXT_CACHE_KEY + ":" + _callContext.AccessToken;
            if (_usersCache.Contains(cacheKey))
            {
                return (UserContextDTO)_usersCache.Get(cacheKey);
            }

            var request = new Request(_callContext.GetUri("GetUserContext"))
            {
                Authorization = _callContext.AccessToken,
                SessionId = _callContext.SessionId,
                Method = HttpMethod.Get,
                ThumbPrint = _callContext.ThumbPrint
            };
            var response = await _handler.ExecuteAsync<string>(request).ConfigureAwait(false);
            response.ThrowOnError();

            UserContextDTO dto = JsonConvert.DeserializeObject<UserContextDTO>(response.ContentString);

            _usersCache.Add(
               new CacheItem(cacheKey, dto),
               new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.Add(cacheDuration) });

            return dto;
        }

        /// <summary>
        /// Role members are fetched on every call and never cached.
        /// </summary>
        public async Task<List<UserDTO>> GetUsersInRole(Guid roleId) 
        {
            if (String.IsNullOrEmpty(_callContext.AccessToken))
            {
                throw new InvalidOperationException("You must authenticate successfully (using AuthenticateAsync) before requesting an ApiKey check.");
            }

            var request = new Request(new Uri(string.Format(_callContext.GetUri("GetRoleUsers").ToString(), roleId)))
            {
                Authorization = _callContext.AccessToken,
                SessionId = _callContext.SessionId,
                Method = HttpMethod.Get,
                ThumbPrint = _callContext.ThumbPrint
            };
            var response = await _handler.ExecuteAsync<string>(request).ConfigureAwait(false);
            response.ThrowOnError();

            return JsonConvert.DeserializeObject<List<UserDTO>>(response.ContentString);
        }

        public async Task<bool> IsValidSecurityStamp(string securityStamp)
        {
            if (String.IsNullOrEmpty(_callContext.AccessToken))
            {
                throw new InvalidOperationException("You must authenticate successfully (using AuthenticateAsync) before requesting an ApiKey check.");
            }

            // The stamp goes into the path unescaped, so characters such as "/" or "?" change the
            // URL that is requested.
            var request = new Request(new Uri(string.Format(_callContext.GetUri("VerifyStamp").ToString(), securityStamp)))
            {
                Authorization = _callContext.AccessToken,
                SessionId = _callContext.SessionId,
                Method = HttpMethod.Get,
                ThumbPrint = _callContext.ThumbPrint
            };
            var response = await _handler.ExecuteAsync<string>(request).ConfigureAwait(false);
            response.ThrowOnError();

            // The service body is expected to be a bare JSON true or false.
            bool validStamp = JsonConvert.DeserializeObject<bool>(response.ContentString);

            return validStamp;
        }

        private IDictionary<string, IServiceLocation> ParseDiscoveryJson(string json)
        {
            // Each entry under "serviceCatalog" becomes one location keyed by its Name; a repeated
            // name makes Dictionary.Add throw.
            var children = JObject.Parse(json)["serviceCatalog"].Children().ToList();
            var result = new Dictionary<string, IServiceLocation>();
            foreach (JToken child in children)
            {
                ServiceLocation loc = JsonConvert.DeserializeObject<ServiceLocation>(child.ToString());
                result.Add(loc.Name, loc);
            }

            return result;
        }
    }
}

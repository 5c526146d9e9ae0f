/*
 * Builds AuthenticationServiceClient instances in two ways. CreateClient hands its arguments
 * straight to a client constructor. CreateAppClient assembles the request pipeline itself from a
 * request handler and a RequestConfig.
 */
using System;
using System.Net.Http.Headers;
using Brabefen.Cloud.Core.Server.Interfaces;
using Brabefen.Cloud.Core.Web;

namespace Brabefen.Cloud.Client
{
    /// <summary>
    /// Creates clients for talking to the Authentication service.
    /// </summary>
    public static class AuthenticationServiceFactory
    {
        public static AuthenticationServiceClient CreateClient( String clientId, 
                                                                Uri authUrl, 
                                                                String thumbPrint = null,
                                                                IClientSessionManager sessionMgr = null )
        {
            return new AuthenticationServiceClient( clientId, authUrl, thumbPrint, sessionMgr );
        }
        
        /// <summary>
        /// The sessionId is used in two places: the session-aware handler gets it when a session
        /// manager is given, and the RequestConfig gets it in every case.
        /// </summary>
        public static AuthenticationServiceClient CreateAppClient( String        clientId, 
                                                                   Uri           authUrl, 
                                                                   Guid          sessionId, 
                                                                   IAppLocalSessionManager sessionMgr,
                                                                   String        thumbPrint = null )
        {
            // A null sessionMgr gives a plain RequestHandler; otherwise a plain RequestHandler is
            // wrapped together with the session id and the manager.
            IRequestHandler requestHandler = ( sessionMgr != null )
                                                ? (IRequestHandler) new AppSessionAwareRequestHandler( new RequestHandler(), sessionId, sessionMgr ) 
                                                : new RequestHandler();
            // The config carries the auth URL, a fixed AccessToken literal, the session id and the
            // optional thumbprint.
            RequestConfig requestConfig = new RequestConfig( authUrl ) { AccessToken = "auto-fill", SessionId = sessionId, ThumbPrint = thumbPrint };
            return new AuthenticationServiceClient( clientId, requestConfig, requestHandler );
        }
    }
}

/*
 * Wraps AuthenticationServiceClient in two blocking calls that obtain or renew an access token and
 * return only its token string.
 */
using System;
using System.IO.IsolatedStorage;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using Brabefen.Cloud.Client;
using Brabefen.Cloud.Client.Models;
using Brabefen.Cloud.Core.Interfaces;

namespace Brabefen.CloudHelper
{
    [ Obsolete( "Please use Brabefen.Cloud.Client.AuthenticationServiceClient instead." )]
    public class CloudAuthenticate
    {
        /// <summary>
        /// A new client with a fixed thumbprint is built on each call. GetAwaiter().GetResult()
        /// blocks the caller and rethrows the failure's own exception rather than an
        /// AggregateException.
        /// </summary>
        public string GetToken(string clientID, string userName, string password, string endpoint)
        {
            AuthenticationServiceClient client = new AuthenticationServiceClient( clientID, new Uri( endpoint ), "59154182760F3B3794D2C2DAB899502DE3DC0C21" );
            IAccessToken token = client.AuthenticateAsync( userName, password ).GetAwaiter().GetResult();
            return token.Token;
        }

        /// <summary>
        /// Any refresh token or expiry in the renewed token is dropped; only Token is returned.
        /// </summary>
        public string RenewToken(string clientID, string refreshToken, string endpoint)
        {
            AuthenticationServiceClient client = new AuthenticationServiceClient( clientID, new Uri( endpoint ), "59154182760F3B3794D2C2DAB899502DE3DC0C21" );
            IAccessToken token = client.RefreshAsync( refreshToken ).GetAwaiter().GetResult();
            return token.Token;
        }
    }
}

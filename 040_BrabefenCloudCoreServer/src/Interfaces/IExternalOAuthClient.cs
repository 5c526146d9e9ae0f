using System.Threading.Tasks;
using Brabefen.Cloud.Core.Server.Models;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Defines a Brabefen.Cloud.Core.Server.Interfaces.IExternalOAuthClient interface.
    /// </summary>
    public interface IExternalOAuthClient
    {
        /// <summary>
        /// Constructs a uri to use in an HttpRequestMessage for user consent and authorization.
        /// </summary>
        /// <remarks>
        /// The OAuth 2.0 authorization endpoint requirements are defined in Section 3.1 of
        /// http://tools.ietf.org/html/draft-ietf-oauth-v2-24.
        ///
        /// The OAuth 2.0 parameter ranges are defined in Appendix A of
        /// http://tools.ietf.org/html/draft-ietf-oauth-v2-24.
        /// </remarks>
        /// <param name="issuer">a CloudConnectionIssuer object</param>
        /// <param name="state">an opaque value used by the client to maintain state between the request and callback</param>
        /// <param name="scope">the access request scope</param>
        /// <param name="resourceUri">a uri indicating the protected resource being accessed</param>
        /// <returns>a string containing the authorization uri</returns>
        string BuildOAuthRequestUri(ICloudConnectionIssuer issuer, string state, string scope = null, string resourceUri = null);

        /// <summary>
        /// Uses the authorization code to request an access token. the RefreshToken, AccessToken, 
        /// and TokenExpiration values in the passed in credentials object will be modified
        /// with the new authorization code.
        /// </summary>
        /// <param name="issuer">a CloudConnectionIssuer object</param>
        /// <param name="authCode">the authorization code returned by the request uri</param>
        /// <param name="resourceUri">a uri indicating the protected resource being accessed</param>
        /// <returns>a CloudConnection object</returns>
        Task<ICloudConnection> ClaimAccessToken(ICloudConnectionIssuer issuer, string authCode, string resourceUri = null, ICloudConnection currentConnection = null);
    }
}

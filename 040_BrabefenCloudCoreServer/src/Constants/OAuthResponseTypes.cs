namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>
	/// These values are the literal OAuth response_type parameters and must match the protocol
	/// strings exactly.
	/// </summary>
	public class OAuthResponseTypes
	{
        /// <summary>RFC, Typical Web-App Sequence of using an Authorization Code to retrieve a Bearer Token</summary>
        public const string Code = "code";

        /// <summary>RFC, One-sided solution using Implicit/User-Agent Grant Flow to retrieve an Access Token</summary>
        public const string Token = "token";

    }
}

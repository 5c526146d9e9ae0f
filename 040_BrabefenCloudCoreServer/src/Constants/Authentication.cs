using System.Resources;

namespace Brabefen.Cloud.Core.Server.Constants
{
	/// <summary>
	/// Claim type names carried in issued tokens; changing one makes tokens issued earlier
	/// unreadable for that claim.
	/// </summary>
	public class Authentication
	{
        //
        // Claims
        //

        /// <summary>Named claim of a user's associated tenant</summary>
        public const string TenancyClaim = "tenancy";
        /// <summary>Named claim of a user's session that they have logged-in as</summary>
        public const string SessionClaim = "session";
        /// <summary>Named claim for a user's refresh token</summary>
        public const string RefreshTokenClaim = "refresh";
        /// <summary>Named claim for represents the ClientId of the user's token</summary>
        public const string ClientIdClaim = "client";
    }

    public class WellKnownClaimNames
    {
        ///<summary>A profile setting indicating a users language preferences</summary>
        public const string Language = "language";
    }

    /// <summary>
    /// Locale codes are used as resource file keys, so each must match an existing resource culture
    /// name.
    /// </summary>
    public class WellKnownLanguages
    {
        ///<summary>A unique locale code for the English resource file</summary>
        public const string EN = "en"; 
    }
}

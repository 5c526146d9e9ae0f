/*
 * Fixed string names for OAuth token form fields and the grant type values posted in them.
 */
namespace Brabefen.Cloud.Client
{
	internal class OAuthConstant
	{
		public const string THUMB_PRINT = "YOUR_THUMB_PRINT";
		public const string ACCESS_TOKEN = "access_token";
		public const string GRANT_TYPE_PASSWORD = "password";
		/// <summary>
		/// Same text as REFRESH_TOKEN, but this one is a grant value and that one a field name.
		/// </summary>
		public const string GRANT_TYPE_REFRESH = "refresh_token";
		public const string REFRESH_TOKEN = "refresh_token";
		public const string EXPIRES_IN = "expires_in";
		public const string CLIENT_ID = "client_id";
		public const string USERNAME = "username";
		public const string PASSWORD = "password";
		public const string GRANT_TYPE = "grant_type";
	}
}

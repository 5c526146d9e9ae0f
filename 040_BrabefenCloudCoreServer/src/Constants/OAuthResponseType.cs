/*
 * OAuth response types, with member names in OAuth's lower case.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
    public enum OAuthResponseType
    {
        code,
        token
    }
}

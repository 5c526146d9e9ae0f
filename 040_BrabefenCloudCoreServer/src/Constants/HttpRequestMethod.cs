/*
 * HTTP methods a request may use, spelled as in HTTP.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
    public enum HttpRequestMethod
    {
        DELETE,
        GET,
        HEAD,
        OPTIONS,
        POST,
        PUT
    }
}

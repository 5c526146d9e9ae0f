using System.Web;

namespace xcAdmin
{
    /// <summary>
    /// Holds the authentication setup entry point; it registers no providers, so calling it leaves
    /// authentication unchanged.
    /// </summary>
    public static class AuthConfig
    {
        public static void RegisterAuth()
        {
           
        }
    }
}

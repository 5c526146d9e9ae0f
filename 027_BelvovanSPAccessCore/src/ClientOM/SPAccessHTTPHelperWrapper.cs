using System;
using System.Net;
using Microsoft.SharePoint.Client;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Holds the sign-in of one user on one SharePoint address and the cookies that sign-in gave,
    /// for client contexts and web service proxies to send along.
    /// </summary>
    public abstract class SPAccessHTTPHelperWrapper
    {
        private CookieContainer cookieContainer;

        protected SPAccessHTTPHelperWrapper(string siteUrl, string userName, string password)
        {
            SiteUrl = siteUrl;
            UserName = userName;
            Password = password;
        }

        public string SiteUrl { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        /// <summary>The cookies of the sign-in, made on first use; null when the sign-in failed.</summary>
        public CookieContainer CookieContainer
        {
            get
            {
                if (cookieContainer == null)
                    cookieContainer = SignIn();
                return cookieContainer;
            }
        }

        public CookieContainer getCookieContainer()
        {
            return CookieContainer;
        }

        /// <summary>Signs in and returns the cookies the server set, or null when it refused.</summary>
        protected abstract CookieContainer SignIn();

        /// <summary>Adds the sign-in cookies to each request a client context sends.</summary>
        public void clientContext_ExecutingWebRequest(object sender, WebRequestEventArgs e)
        {
            e.WebRequestExecutor.WebRequest.CookieContainer = CookieContainer;
        }
    }
}

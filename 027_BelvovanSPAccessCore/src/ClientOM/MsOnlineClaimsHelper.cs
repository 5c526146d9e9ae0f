/*
 * Signs a user in to a site and returns the cookies the site set, or null on failure. In forms
 * mode it posts a SOAP Login call to the site's authentication service and accepts the result only
 * when the reply reports no error. Otherwise it simply requests the site with network credentials.
 * The site URL, user name and password come from the base class, and SignIn overrides its sign-in
 * step. Only a WebException is caught here.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using Belvovan.CPCommon;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Claims sign-in of a user on a (hosted) SharePoint site. With forms authentication the
    /// site's Authentication web service is asked to log the user in; otherwise the site is
    /// requested with the user's credentials. Either way the cookies the site sets are kept.
    /// </summary>
    public class MsOnlineClaimsHelper : SPAccessHTTPHelperWrapper
    {
        private readonly bool useForms;

        public MsOnlineClaimsHelper(string siteUrl, string userName, string password, bool useForms)
            : base(siteUrl, userName, password)
        {
            this.useForms = useForms;
        }

        protected override CookieContainer SignIn()
        {
            // One container collects every cookie set during the exchange and is what the caller
            // receives on success.
            CookieContainer cookies = new CookieContainer();
            try
            {
                HttpWebRequest request;
                if (useForms)
                {
                    request = (HttpWebRequest)WebRequest.Create(SiteUrl.TrimEnd('/') + "/_vti_bin/Authentication.asmx");
                    request.Method = "POST";
                    request.ContentType = "text/xml; charset=utf-8";
                    request.Headers.Add("SOAPAction", "\"http://schemas.microsoft.com/sharepoint/soap/Login\"");
                    // The user name and password are XML-escaped, so characters such as < or &
                    // cannot break the envelope.
                    string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                        + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                        + "<Login xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><username>" + SecurityElement.Escape(UserName)
                        + "</username><password>" + SecurityElement.Escape(Password) + "</password></Login></soap:Body></soap:Envelope>";
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    // The container has to be attached before the request is sent, or the cookies
                    // from the login reply are not captured.
                    request.CookieContainer = cookies;
                    using (Stream s = request.GetRequestStream())
                        s.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    request = (HttpWebRequest)WebRequest.Create(SiteUrl);
                    request.Credentials = new NetworkCredential(UserName, Password);
                    request.CookieContainer = cookies;
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (useForms)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string reply = reader.ReadToEnd();
                            // A reply without the NoError code (case ignored) means the login was
                            // refused. Null is then returned even though the HTTP call succeeded.
                            if (reply.IndexOf("<ErrorCode>NoError</ErrorCode>", StringComparison.OrdinalIgnoreCase) < 0)
                                return null;
                        }
                    }
                }
                return cookies;
            }
            catch (WebException ex)
            {
                // GetResponse raises an error status as a WebException. It is logged as a warning
                // with the user and site, and the result is null.
                LoggingUtil.WriteTrace(TraceLevel.Warning, "Sign-in of " + UserName + " at " + SiteUrl + " failed: " + ex.Message, SPAccessC.SPAccessSwitch);
                return null;
            }
        }
    }
}

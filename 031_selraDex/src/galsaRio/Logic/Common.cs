/*
 * Helpers shared by the client. GetServiceURL derives a service address from the hosting page's
 * URL, and GetSLClient uses it to build a service proxy whose transport security follows the URL
 * scheme. The other static methods convert loosely typed values, such as fields that may be null
 * or DBNull, into strings, numbers and Excel-friendly date text, falling back to empty or zero.
 * They also put a session id into URL templates and show modal messages. No state is kept between
 * calls.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Browser;
using selraDex.Model;
using System.ServiceModel;
using selraDex.SLClient;
using Telerik.Windows.Controls;

namespace galsaRio.Logic
{
    public class Common
    {
       
        /// <summary>
        /// Keeps everything up to and including the first slash after the "_layouts/" segment and
        /// appends the partial path, so a page under _layouts/App/ yields that folder followed by
        /// the partial path. With no later slash, the partial path is joined onto the whole URL;
        /// with no "_layouts/" at all, the result is empty.
        /// </summary>
        public static string GetServiceURL(string RequestURL, string ServicePartialURL)
        {
            string result = "";

            // The search ignores case, and the index it finds is then used on the original string.
            int iLayout = RequestURL.ToLower().IndexOf("_layouts/");
            if (iLayout >= 0)
            {
                // Nine is the length of "_layouts/", so the search for the next slash starts just
                // past that segment.
                iLayout = RequestURL.IndexOf("/", iLayout+9 );
                if (iLayout >= 0)
                {
                    result = RequestURL.Substring(0, iLayout + 1) + ServicePartialURL;
                }
                else
                {
                    result = RequestURL + "/" + ServicePartialURL;
                }
            }

            return result;
        }

        public static SLClientClient GetSLClient()
        {
            SLClientClient SLClient = new SLClientClient();

            // The proxy is pointed at the service beside the hosting page rather than at its
            // configured address. The casts below assume the binding is a BasicHttpBinding, and
            // schemes other than http and https leave its security mode unchanged.
            string Url = GetServiceURL(HtmlPage.Document.DocumentUri.AbsoluteUri, "Services/SLClient.svc");
            SLClient.Endpoint.Address = new EndpointAddress(Url);
            Uri uri = new Uri(Url);
            if (uri.Scheme == "http")
                ((BasicHttpBinding)SLClient.Endpoint.Binding).Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
            else if (uri.Scheme == "https")
                ((BasicHttpBinding)SLClient.Endpoint.Binding).Security.Mode = BasicHttpSecurityMode.Transport;
            return SLClient;
        }
        
        public static void ProcessURL(ref string sUrl, string SessionId)
        {
            if (sUrl.IndexOf("@@SessionId@@") >= 0 )
                sUrl = sUrl.Replace("@@SessionId@@", SessionId);
        }

        public static void ShowMessage(string msg)
        {
            System.Windows.MessageBox.Show(msg,"ControlPoint", MessageBoxButton.OK);
        }

        public static string xc2string(object os)
        {
            if (os == null || os is System.DBNull)
                return "";

            return os.ToString();
        }

        /// <summary>
        /// Returns 0 for null, DBNull or non-numeric input, and also for decimals or thousands
        /// separators that IsNumeric accepts but long.TryParse rejects.
        /// </summary>
        public static long xc2long(object os)
        {
            if (os == null || os is System.DBNull)
                return 0;
            else if (IsNumeric(os))
            {
                long result;
                if (long.TryParse(os.ToString(), out result))
                    return result;
            }

            return 0;
        }

        /// <summary>
        /// Unlike xc2long, this skips IsNumeric and calls decimal.TryParse directly with the
        /// current culture, returning 0 when parsing fails.
        /// </summary>
        public static decimal xc2decimal(object os)
        {
            if (os == null || os is System.DBNull)
                return new decimal(0);
            else 
            {
                decimal result = new decimal(0.0);
                if (decimal.TryParse(os.ToString(), out result))
                    return result;
            }

            return new decimal(0);
        }

        /// <summary>
        /// Uses NumberStyles.Any with the invariant culture, so signs, thousands separators,
        /// decimals, exponents and parentheses are accepted; null converts to an empty string and
        /// yields false.
        /// </summary>
        public static bool IsNumeric(object Expression)
        {
            bool isNum;
            double retNum;

            isNum = Double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
            return isNum;
        } 

        public static int xcBool2Int(bool boolValue)
        {
            if (boolValue == true)
                return 1;

            return 0;
        }

        // format datetime for use by Excel in csv downloads
        public static string xcDate2String(DateTime dt)
        {
            return string.Format("{0:u}",dt).Substring(0,19);
        }

        // format datetime for use by Excel in csv downloads
        public static string xcDate2String(string date)
        {
            return string.Format("{0:u}", DateTime.Parse(date)).Substring(0,19);
        }
    }
}

// Stand-in for Microsoft.SharePoint.Utilities.SPHttpUtility: encoding of text for scripts and URLs.
using System.Text;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        /// <summary>Escapes text for use inside a quoted JavaScript string.</summary>
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            if (string.IsNullOrEmpty(scriptLiteralToEncode)) return string.Empty;
            StringBuilder sb = new StringBuilder(scriptLiteralToEncode.Length);
            foreach (char c in scriptLiteralToEncode)
            {
                if (c == '\\' || c == '\'' || c == '"' || c < 0x20 || c == '<' || c == '>' || c == '&' || c > 0x7e)
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Encodes the characters of a URL path; '#' is kept only when allowHashParameter.</summary>
        public static string UrlPathEncode(string urlToEncode, bool allowHashParameter)
        {
            if (string.IsNullOrEmpty(urlToEncode)) return urlToEncode;
            string encoded = HttpUtility.UrlPathEncode(urlToEncode);
            return allowHashParameter ? encoded : encoded.Replace("#", "%23");
        }
    }
}

// Stand-in for Microsoft.SharePoint.Utilities.SPEncode: encoding of text for script.
using System.Text;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPEncode
    {
        /// <summary>The text escaped for use inside a JavaScript string literal.</summary>
        public static string ScriptEncode(string strScript)
        {
            if (strScript == null) return null;
            StringBuilder sb = new StringBuilder(strScript.Length);
            foreach (char c in strScript)
            {
                if (c == '\\' || c == '\'' || c == '"') sb.Append('\\').Append(c);
                else if (c < ' ' || c == '<' || c == '>' || c == '&') sb.AppendFormat("\\u{0:X4}", (int)c);
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

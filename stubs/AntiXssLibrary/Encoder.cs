// Stand-in for Microsoft.Security.Application.Encoder (the AntiXSS library): the encoder of the AntiXSS library. Mono's System.Web has no System.Web.Security.AntiXss.AntiXssEncoder, so the white-list encoding is done here: letters, digits, space and . , - _ pass, every other character is written as a numeric entity (HTML, XML), a %XX UTF-8 escape (URL) or a \\xHH / \\uHHHH escape (JavaScript).
using System.Globalization;
using System.Text;

namespace Microsoft.Security.Application
{
    public static class Encoder
    {
        private static bool IsSafe(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ' || c == '.' || c == ',' || c == '-' || c == '_';
        }

        public static string HtmlEncode(string input)
        {
            return HtmlEncode(input, false);
        }

        public static string HtmlEncode(string input, bool useNamedEntities)
        {
            if (string.IsNullOrEmpty(input)) return input ?? string.Empty;
            StringBuilder output = new StringBuilder(input.Length * 2);
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                if (IsSafe(c))
                {
                    output.Append(c);
                    continue;
                }
                if (useNamedEntities)
                {
                    switch (c)
                    {
                        case '<': output.Append("&lt;"); continue;
                        case '>': output.Append("&gt;"); continue;
                        case '&': output.Append("&amp;"); continue;
                        case '"': output.Append("&quot;"); continue;
                    }
                }
                int code = char.IsHighSurrogate(c) && i + 1 < input.Length ? char.ConvertToUtf32(c, input[++i]) : c;
                output.Append("&#").Append(code.ToString(CultureInfo.InvariantCulture)).Append(';');
            }
            return output.ToString();
        }

        public static string XmlEncode(string input)
        {
            return HtmlEncode(input, false);
        }

        public static string UrlEncode(string input)
        {
            if (string.IsNullOrEmpty(input)) return input ?? string.Empty;
            StringBuilder output = new StringBuilder(input.Length * 3);
            foreach (byte b in Encoding.UTF8.GetBytes(input))
            {
                char c = (char)b;
                if (b < 128 && c != ' ' && c != ',' && IsSafe(c) || c == '~')
                    output.Append(c);
                else
                    output.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return output.ToString();
        }

        /// <summary>The text as a JavaScript string literal in single quotes.</summary>
        public static string JavaScriptEncode(string input)
        {
            return JavaScriptEncode(input, true);
        }

        /// <summary>The text escaped for use inside a JavaScript string; in single quotes when emitQuotes is set.</summary>
        public static string JavaScriptEncode(string input, bool emitQuotes)
        {
            StringBuilder output = new StringBuilder();
            foreach (char c in input ?? string.Empty)
            {
                if (IsSafe(c))
                    output.Append(c);
                else if (c < 256)
                    output.Append("\\x").Append(((int)c).ToString("x2", CultureInfo.InvariantCulture));
                else
                    output.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
            }
            return emitQuotes ? "'" + output + "'" : output.ToString();
        }
    }
}

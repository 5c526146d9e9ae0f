using galsaRio.Logic;

namespace Belvovan.Lib
{
    /// <summary>
    /// Escapes text to stand inside a quoted JavaScript literal, as LibCommon.JavaScriptEncode.
    /// </summary>
    public static class JavaScriptStringExtensions
    {
        public static string JavaScriptEncode(this string s)
        {
            return s.EncodeJavaScriptString();
        }
    }
}

using System.Text.RegularExpressions;

namespace CPCACommon
{
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces every occurrence of oldValue, in any case, with newValue (taken literally).
        /// </summary>
        public static string ReplaceCaseInsensitive(this string input, string oldValue, string newValue)
        {
            return Regex.Replace(input, Regex.Escape(oldValue), (newValue ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
        }
    }
}

/*
 * Extension form of string.IsNullOrEmpty, callable on a null string, where it returns true.
 */
namespace galsaRio.Logic
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}

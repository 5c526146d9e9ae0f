/*
 * Parses a string into a member of enum T, returning false and default(T) instead of throwing,
 * including on null input.
 */
using System;

namespace CPLicensingCommon
{
    public static class EnumExtensions
    {
        public static bool TryParseEnum<T>(string input, out T output, bool ignoreCase = false)
        {
            try
            {
                output = (T)Enum.Parse(typeof(T), input, ignoreCase);
                return true;
            }
            catch
            {
                output = default(T);
                return false;
            }
        }
    }
}

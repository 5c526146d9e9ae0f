// Stand-in for the licensing vendor's SDK: command-line helpers of its utilities.
using System;

namespace Slps.Common
{
    public static class CommandLineParsing
    {
        /// <summary>True for "/option" or "-option", in any letter case.</summary>
        public static bool ParameterIsOption(string parameter, string option)
        {
            if (string.IsNullOrEmpty(parameter) || (parameter[0] != '/' && parameter[0] != '-'))
                return false;
            return string.Equals(parameter.Substring(1), option, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when the argument is the switch itself, in any letter case.</summary>
        public static bool IsParameter(string argument, string @switch)
        {
            return string.Equals((argument ?? string.Empty).Trim(), @switch, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True for "parameter=value", in any letter case; value is what follows the '='.</summary>
        public static bool IsParameterWithValue(string argument, string parameter, out string value)
        {
            value = null;
            if (argument == null)
                return false;
            int eq = argument.IndexOf('=');
            if (eq < 0 || !string.Equals(argument.Substring(0, eq).Trim(), parameter, StringComparison.OrdinalIgnoreCase))
                return false;
            value = argument.Substring(eq + 1).Trim();
            return true;
        }
    }
}

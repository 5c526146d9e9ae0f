/*
 * Static argument checks that throw at once when a precondition fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brabefen.Cloud.Core.Server.Interfaces.Utilities
{
    /// <summary>
    /// Argument checks used by constructors and methods; messages come from ExceptionMessages.
    /// </summary>
    public static class Guard
    {
        public static void ArgumentNotNull(object argumentValue, string argumentName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        public static void ArgumentNotDefaultValue<T>(T argumentValue, string argumentName)
        {
            // default(T) is null for reference types and zero-like for value types, so null, 0 or
            // Guid.Empty all throw; the ArgumentException carries argumentName in both its message
            // and ParamName.
            if (EqualityComparer<T>.Default.Equals(argumentValue, default(T)))
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, ExceptionMessages.ArgumentCannotBeDefault, argumentName), argumentName);
            }
        }
    }
}

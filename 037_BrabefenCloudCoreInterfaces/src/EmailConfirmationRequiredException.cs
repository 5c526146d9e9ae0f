/*
 * Extends Exception directly with a parameterless constructor and one taking a message, and adds
 * no state.
 */
using System;

namespace Brabefen.Cloud.Core.Interfaces
{
    public class EmailConfirmationRequiredException : Exception
    {
        public EmailConfirmationRequiredException() : base()
        {
        }

        public EmailConfirmationRequiredException(string message) : base(message)
        {
        }
    }
}

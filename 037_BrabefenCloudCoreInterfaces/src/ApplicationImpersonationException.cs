/*
 * Extends Exception directly, not CloudConfictException, and its only constructor requires a
 * message, which it passes straight to the base.
 */
using System;

namespace Brabefen.Cloud.Core.Interfaces
{
    public class ApplicationImpersonationException : Exception
    {
        public ApplicationImpersonationException(string errorMessage) : base(errorMessage)
        {

        }
    }
}

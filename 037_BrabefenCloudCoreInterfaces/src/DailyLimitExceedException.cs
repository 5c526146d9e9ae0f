/*
 * Adds a settable Detail string to CloudConfictException; Message stays the runtime default
 * because the base constructor passes no text.
 */
namespace Brabefen.Cloud.Core.Interfaces
{
    public class DailyLimitExceedException : CloudConfictException
    {
        /// <summary>
        /// The detail.
        /// </summary>
        public string Detail { get; set; }
    }
}

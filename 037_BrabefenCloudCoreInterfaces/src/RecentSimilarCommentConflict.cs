/*
 * Adds only a settable Detail string to CloudConfictException.
 */
namespace Brabefen.Cloud.Core.Interfaces
{
    public class RecentSimilarCommentConflict : CloudConfictException
    {
        /// <summary>
        /// The detail.
        /// </summary>
        public string Detail { get; set; }
    }
}

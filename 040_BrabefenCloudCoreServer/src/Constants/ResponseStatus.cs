/*
 * Outcome of a response; Unknown is zero, the default value.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
    public enum ResponseStatus
    {
        Unknown = 0,
        Success = 1,
        Pending = 2,
        Error = 3,
        Unauthorized = 4
    }
}

/*
 * Two-valued choice between soft and hard deletion; Soft is implicitly 0, so it is the default
 * value.
 */
namespace Brabefen.Cloud.Core.Interfaces.Constants
{
    public enum PlatformResourceDeletionType
    {
        Soft,
        Hard
    }
}

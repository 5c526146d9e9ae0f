/*
 * Kinds of entry, from Error at zero to FeedBackRequest at four.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public enum EntryType
    {
        Error = 0,

        Warning = 1,

        Info = 2,        

        Conflict = 3,        

        FeedBackRequest = 4
    }
}

/*
 * Writes job journal entries from format strings, optionally tagged with an EntryType, or from
 * entry objects; cached entries are counted and written out by Flush.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces
{
    public interface IJobJournal
    {
        void WriteEntry(EntryType entryType, string format, params object[] parameters);
        void WriteEntry(IJobJournalEntry entry);
        void WriteEntry(string format, params object[] parameters);
        int CachedEntryCount { get; }
        bool Flush();
    }
}

using System;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Captures the common data required to associate a journal with a job.  The implementation
    /// of this interface is intended to be directly mappable to a storage entity.
    /// </summary>
    public interface IJobJournalEntry
    {
        DateTime? Created { get; set; }
        Guid JobId { get; set; }
        DateTime? LastModified { get; set; }
        string Tenant { get; set; }
    }
}

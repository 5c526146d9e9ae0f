/*
 * Describes one change record: a change type held as an untyped object, the site Guid and the
 * time, plus four settable Recovered string properties that callers can write after the record
 * exists.
 */
using System;

namespace Belvovan.SPObjects
{
    public interface IxcCPChange
    {
        object ChangeType { get; }
        Guid SiteId { get; }
        DateTime Time { get; }

        string RecoveredId { get; set; }
        string RecoveredWebId  { get; set; }
        string RecoveredModifiedBy { get; set; }
        string RecoveredUrl { get; set; }
    }
}

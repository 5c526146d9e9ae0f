/*
 * Declares three value sets: how two dates compare, the lock states a CP can be in, and which kind
 * of statistics list is meant.
 */
using System.Data.Sql;

namespace DiscoveryService.Framework
{
    public enum DateCompareState { Equal, Earlier, Later }
    public enum CPLock { NotLocked, WriteLocked, ReadOnlyLocked, ReadOnlyLockedPreSP2, FullyLocked }
    public enum CPStatsListType { Undefined, FarmStats, WAPStats, SiteCollectionStats }
}

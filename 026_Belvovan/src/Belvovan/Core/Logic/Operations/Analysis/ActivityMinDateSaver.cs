/*
 * Base class for caching minimum activity dates. Subclasses define the cache key, and the two
 * helpers read and write nullable dates in the shared cache. A read returns null when nothing is
 * stored under the key or the stored object is not a DateTime.
 */
using System;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    /// <summary>
    /// Represents shared min date logic , use by Activity and Trend reports 
    /// </summary>
    public abstract class ActivityMinDateSaver
    {

        /// <summary>
        /// Both helpers build their keys through this method, so a read and a save with the same
        /// type and id use the same key.
        /// </summary>
        protected abstract string GetCacheKey(string type, string name);

        /// <summary>
        ///  GetCacheValue
        /// </summary>
        protected DateTime? GetCacheValue(string type, string id)
        {
            DateTime? dtCache = null;
            var cacheKey = GetCacheKey(type, id);
            var cachedObj = xcCache.getStoredCacheObject(cacheKey, false);
            if (cachedObj != null && cachedObj is DateTime?)
            {
                dtCache = cachedObj as DateTime?;
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Key " + cacheKey + " Get From Cache",
                    SPAccessC.SPAccessSwitch);
            }
            return dtCache;
        }

        /// <summary>
        /// SaveCacheValue
        /// </summary>
        protected void SaveCacheValue(string type, string id, DateTime? value)
        {
            // Null dates are never stored, so a later read for that key finds nothing and returns
            // null. Stored entries last for the configured cache duration.
            if (!value.HasValue) return;
            var cacheKey = GetCacheKey(type, id);
            xcCache.StoreCacheObject(value, cacheKey, CoreCommon.GetCacheDuration());
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Key "+ cacheKey + " was stored in cache",
                   SPAccessC.SPAccessSwitch);
        }
    } // ActivityMinDateSaver
}

using System;
using System.Collections.Generic;
using System.Web;
using System.Configuration;

namespace Belvovan.CommonCore
{
    /// <summary>
    /// Helpers over two different stores: Application state (HttpApplicationState) and the
    /// process-wide HttpRuntime cache, which also backs HttpContext.Current.Cache.
    /// </summary>
    public class xcCache
    {
        /// <summary>
        /// A new GUID string per call, so keys from StoreObject never collide with each other.
        /// </summary>
        public static string GenUniqueKey()
        {
            return Guid.NewGuid().ToString();
        }
        public static string StoreObject(System.Web.HttpApplicationState Application, object oPassed)
        {
            string key = GenUniqueKey();
            // Application.Add does not replace an existing key the way an indexer set would. The
            // GUID key is new on every call, so no earlier entry shares its name.
            Application.Add(key, oPassed);
            return key;
        }
        public static void StoreObjectWithKey(System.Web.HttpApplicationState Application, string key, object oPassed)
        {
            Application.Set(key, oPassed);
        }
        /// <summary>
        /// Stores an object to hashtable object uses expirein as minutes before automatically removed
        /// if expire is 0, the object will never be automatically removed
        /// </summary>
        [ObsoleteAttribute]
        public static void StoreCacheObject(System.Web.HttpContext context, object oPassed, string sKey, int expirein)
        {
            StoreCacheObject(oPassed, sKey, expirein, 0);
        }
        public static void StoreCacheObject(object oPassed, string sKey)
        {
            StoreCacheObject(oPassed, sKey, 0, 0);
        }
        public static void StoreCacheObject(object oPassed, string sKey, int expirein)
        {
            StoreCacheObject(oPassed, sKey, expirein, 0);
        }
        [ObsoleteAttribute]
        public static void StoreCacheObject(System.Web.HttpContext context, object oPassed, string sKey, int expireinMinutes, int expireinSeconds)
        {
            StoreCacheObject(oPassed, sKey, expireinMinutes, expireinSeconds);
        }
        /// <summary>
        /// Expiry is sliding: each read restarts the clock. For example, 2 minutes and 30 seconds
        /// gives a 00:02:30 window. A value of zero or below in both arguments means no expiry at
        /// all, so callers passing -1 keep the item until it is removed. NotRemovable stops the
        /// cache from evicting it under memory pressure.
        /// </summary>
        public static void StoreCacheObject(object oPassed, string sKey, int expireinMinutes, int expireinSeconds)
        {
            TimeSpan slidingTime;
            // A negative part is still passed to TimeSpan when the other part is positive. For
            // example, (1, -30) gives 30 seconds.
            if (expireinMinutes > 0 || expireinSeconds > 0)
                slidingTime = new TimeSpan(0, expireinMinutes, expireinSeconds);
            else
            {
                slidingTime = System.Web.Caching.Cache.NoSlidingExpiration;
            }

            // Insert replaces any item already stored under sKey.
            // Mono's cache throws when Insert replaces a NotRemovable item, so the old one is removed first.
            System.Web.HttpRuntime.Cache.Remove(sKey);
            System.Web.HttpRuntime.Cache.Insert(sKey, oPassed, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
               slidingTime, System.Web.Caching.CacheItemPriority.NotRemovable, null);
        }

        /// <summary>
        /// The value is read before the remove, so it is still returned when blnRemove is true. A
        /// missing key returns null.
        /// </summary>
        public static object getStoredObject(System.Web.HttpApplicationState Application, string key, bool blnRemove)
        {
            object oPassed = Application.Get(key);
            if (blnRemove)
            {
                Application.Remove(key);
            }
            return oPassed;
        }
        /// <summary>
        /// Defaults to removing, so each stored object is read once unless the three-argument
        /// overload is used.
        /// </summary>
        public static object getStoredObject(System.Web.HttpApplicationState Application, string key)
        {
            return getStoredObject(Application, key, true);
        }

        [ObsoleteAttribute]
        public static object getStoredCacheObject(System.Web.HttpContext context, string key, bool blnRemove)
        {
            return getStoredCacheObject(key, blnRemove);
        }

        /// <summary>
        /// Get and Remove are two separate calls, so another thread can read the same item in
        /// between. A missing key returns null. Without blnRemove the item stays cached.
        /// </summary>
        public static object getStoredCacheObject(string key, bool blnRemove = false)
        {
            object cacheItem = System.Web.HttpRuntime.Cache.Get(key);
            if (blnRemove)
            {
                System.Web.HttpRuntime.Cache.Remove(key);
            }
            return cacheItem;
        }

        /// <summary>
        /// Lookup order is the cached "ControlPointSettings" table, first with the exact key and
        /// then with the key upper-cased, and only then the config file appSettings. The table is
        /// read only while a web request is in progress.
        /// </summary>
        public static string GetAppSettings(string key, bool DoNotLog = false)
        {
            // The settings table is only read here. Whatever fills it under "ControlPointSettings"
            // must supply a string-to-string dictionary, or the cast below throws.
            Dictionary<string, string> aktCpSettings = null;
            if (HttpContext.Current != null)
            {
                aktCpSettings = (Dictionary<string, string>)HttpContext.Current.Cache.Get("ControlPointSettings");
                if (aktCpSettings != null)
                {
                    if (aktCpSettings.ContainsKey(key))
                    {
                        return aktCpSettings[key];
                    }
                    if (aktCpSettings.ContainsKey(key.ToUpper()))
                    {
                        return aktCpSettings[key.ToUpper()];
                    }
                }
            }
            else if (!DoNotLog)
            {
                // DoNotLog exists because WriteTrace itself calls this method to read switch
                // levels. Tracing from that path would recurse.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Getting app setting " + key + " -web context is null", Belvovan.CPCommon.LoggingUtil.GeneralTraceSwitch);
            }

            string sResult = ConfigurationManager.AppSettings[key];
            // Callers get "" rather than null for a missing or empty setting, so they can Trim or
            // ToUpper the result directly.
            if (string.IsNullOrEmpty(sResult))
                return "";
            return sResult;
        }

        /// <summary>
        /// Store the status of a longer running task, ex: xcTaskHelper, that the client is interested in
        /// </summary>
        /// <param name="taskID">A string uniquely identifying the task</param>
        /// <param name="message">The message to be stored. Can be any object</param>
        /// <param name="minToKeep">The number of minutes to keep the message. To keep the message indefinitely, set minToKeep to 0</param>        
        public static void SetStatus(string taskID, object message, int minToKeep)
        {
            // The absolute expiry is Now plus minToKeep minutes, and a minToKeep of 0 keeps the
            // entry with no absolute expiry. This call needs a current HttpContext, and
            // throws a NullReferenceException outside a request.
            HttpContext.Current.Cache.Remove("TASK_" + taskID.ToString());
            HttpContext.Current.Cache.Insert("TASK_" + taskID.ToString(), message, null,
                    minToKeep == 0 ? System.Web.Caching.Cache.NoAbsoluteExpiration : DateTime.Now.AddMinutes(minToKeep), System.Web.Caching.Cache.NoSlidingExpiration,
                    System.Web.Caching.CacheItemPriority.NotRemovable, null);
        }

        /// <summary>
        /// Gets the latest status of the task.
        /// </summary>
        /// <param name="taskID">The string uniquely identifying the task</param>
        /// <returns>Latest status as an object. This returned object needs to be cast back into original type by the caller</returns>        
        public static object GetStatus(string taskID)
        {
            // The "TASK_" prefix keeps task entries apart from other keys in the same cache.
            // Returns null once the entry has expired or been removed.
            return HttpContext.Current.Cache["TASK_" + taskID.ToString()];
        }

        /// <summary>
        /// Removes Stored status for the passed taskID
        /// </summary>
        /// <param name="taskID">The string uniquely identifying the task</param>
        public static void RemoveStatus(string taskID)
        {
            HttpContext.Current.Cache.Remove("TASK_" + taskID.ToString());
        }
    }
}

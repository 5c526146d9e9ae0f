/*
 * Holds process-wide discovery state in public static members: a dictionary of DataTables keyed by
 * string, flags for new updates, stop requests and expired time, a start time, two user names and
 * a task ID. One instance is built eagerly and exposed through Instance, but all other members are
 * static and reachable without it.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace galsaRio.Logic
{
    public sealed class DiscoverySingleton
    {
        static readonly DiscoverySingleton instance = new DiscoverySingleton();

        public static Dictionary<string, DataTable> TableVault = new Dictionary<string, System.Data.DataTable>();
        public static bool newUpdatesPresent = false;
        public static bool stopProcesssing = false;
        public static DateTime start
        {get; set;}
        public static string runningUser
        {get; set;}
        public static string attemptingUser
        { get; set; }
        // used in the xcDiscoveryFramework.cs file when processing sites
        public static string taskID
        {get; set;}

        public static string lockObject = "";
        
        public static bool DiscoveryTimeExpired=false;

        /// <summary>
        /// The empty static constructor stops the type being marked beforefieldinit, so instance is
        /// created when the class is first touched rather than at a runtime-chosen earlier point.
        /// </summary>
        static DiscoverySingleton()
        {

        }

        DiscoverySingleton()
        {

        }



        public static DiscoverySingleton Instance
        {
            get
            {
                return instance;
            }
        }     
    }
}

namespace DiscoveryService.Framework
{
    public static class Enumerations
    {
        /// <summary>
        /// ServiceInteractionType in DiscoveryService.xml. 0 (the element missing) is "not set".
        /// </summary>
        public enum ExecuteType { Local = 1, Powershell = 2, WCF = 3 }

        /// <summary>
        /// Status of an xcDiscoveryQueue row: 0 while its task runs, 1 once it has run (and is
        /// ready for its next run).
        /// </summary>
        public enum QueueStatus { InProgress = 0, Complete = 1 }

        /// <summary>PermissionsSettings.DiscoverBA.</summary>
        public enum DiscoverBusinessAdmin { No = 0, Yes = 1 }
    }
}

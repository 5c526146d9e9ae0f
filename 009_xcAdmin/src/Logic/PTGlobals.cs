namespace xcAdmin.Logic
{
    /// <summary>
    /// The node types (NT_) of the navigation tree and the entry types (EN_) of actions and personal settings, as the tree's XML names them.
    /// </summary>
    public static class PTGlobals
    {
        public const string NT_FARM = "FARM";
        public const string NT_SITE = "SITE";
        public const string NT_WEB = "WEB";
        public const string NT_LIST = "LIST";
        public const string NT_USER = "USER";
        public const string NT_SPACTION = "SPACTION";
        public const string EN_ACTION = "ACTION";
        public const string EN_SPACTION = "SPACTION";
        public const string EN_FAVORITES = "FAVORITES";
    }
}

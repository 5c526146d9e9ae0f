namespace galsaRio.Logic
{
    /// <summary>
    /// Fixed names the code compares with: SharePoint's system account login, and the cache value
    /// that marks a task as running on an online site ("siteId*taskId" entries).
    /// </summary>
    public static class NamesVault
    {
        public const string SystemAccount = "SHAREPOINT\\system";
        public const string OnlineRunningTask = "OnlineRunningTask";
    }
}

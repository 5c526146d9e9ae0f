namespace galsaRio.Logic
{
    /// <summary>
    /// The statistics lists of the configuration site: one for the farm, one for the web applications and
    /// one for the site collections.
    /// </summary>
    public enum CPStatsListType
    {
        Undefined,
        FarmStats,
        WAPStats,
        SiteCollectionStats
    }
}

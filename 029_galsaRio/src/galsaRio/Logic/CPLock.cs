namespace galsaRio.Logic
{
    /// <summary>
    /// Lock state of a site collection. The first five are ordered by how much they block:
    /// traversal compares them (actions run below AddOnlyAll, reports below ReadOnly). The others
    /// name the lock kinds the navigation and content-mobility code test for.
    /// </summary>
    public enum CPLock
    {
        None = 0,
        AddOnly,
        AddOnlyAll,
        ReadOnly,
        NoAccess,
        Locked,
        ContentLocked,
        InContentMobilityImport,
        no_scLock,
        scStorePlusDataLock,
        scStorePlusNoDataLock
    }
}

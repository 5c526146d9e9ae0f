namespace galsaRio.Logic
{
    /// <summary>
    /// The zones of a web application's URLs, named and numbered like SharePoint's SPUrlZone so the
    /// two convert by name or by value.
    /// </summary>
    public enum CPURLZone
    {
        Default = 0,
        Intranet = 1,
        Internet = 2,
        Custom = 3,
        Extranet = 4
    }
}

namespace galsaRio.Logic
{
    /// <summary>
    /// How a list opens its documents, named and numbered like SharePoint's DefaultItemOpen.
    /// </summary>
    public enum CPDefaultItemOpen
    {
        PreferClient = 0,
        Browser = 1
    }
}

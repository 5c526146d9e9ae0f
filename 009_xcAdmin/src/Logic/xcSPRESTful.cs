namespace xcSPObjects.RESTful
{
    /// <summary>
    /// Pages of the application that service addresses are built from: WCFServiceBase.GetURL keeps
    /// the request's address up to the application's layouts folder and appends the page.
    /// </summary>
    public static class xcSPRESTful
    {
        /// <summary>The application's start page (see _default.aspx).</summary>
        public const string RootPage = "xcMain.aspx";
    }
}

namespace galsaRio.Logic
{
    /// <summary>
    /// Role of a user-management job. The first seven are named and numbered like SharePoint's
    /// SPRoleType, so ConvertSPCP converts them by name; the others are the permission-level names
    /// some callers set.
    /// </summary>
    public enum CPRoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6,
        Designer = 7,
        FullControl = 8,
        Design = 9,
        Contribute = 10,
        Read = 11,
        Edit = 12
    }
}

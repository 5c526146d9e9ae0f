namespace galsaRio.Logic
{
    /// <summary>
    /// Who sees draft items of a list, named and numbered like SharePoint's DraftVisibilityType.
    /// </summary>
    public enum CPDraftVisibilityType
    {
        Reader = 0,
        Author = 1,
        Approver = 2
    }
}

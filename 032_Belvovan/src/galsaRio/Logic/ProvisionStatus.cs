namespace galsaRio.Logic
{
    /// <summary>
    /// Status of a site provisioning request, kept by name in the request list's status column:
    /// requested, reviewed and approved or rejected, then created (instantiation, processing) and
    /// completed or failed.
    /// </summary>
    public enum ProvisionStatus
    {
        None,
        Requested,
        Pending,
        PeerReviewed,
        Approved,
        Rejected,
        Instantiation,
        Processing,
        Completed,
        Failed,
        Error
    }
}

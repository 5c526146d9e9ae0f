/*
 * Status values for a request's RequestStatus field, from None through Error.
 */
namespace CPAutoApproveRequests
{
    public enum ProvisionStatus
    {
        None,
        Requested,
        Approved,
        Rejected,
        Processing,
        Completed,
        Error
    }
}

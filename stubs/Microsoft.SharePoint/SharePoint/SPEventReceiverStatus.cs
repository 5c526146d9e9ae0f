// Stand-in for Microsoft.SharePoint.SPEventReceiverStatus: what a receiver decided.
namespace Microsoft.SharePoint
{
    public enum SPEventReceiverStatus
    {
        Continue,
        CancelNoError,
        CancelWithError,
        CancelWithRedirectUrl
    }
}

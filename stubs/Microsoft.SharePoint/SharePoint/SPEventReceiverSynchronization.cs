// Stand-in for Microsoft.SharePoint.SPEventReceiverSynchronization: whether a receiver runs in line.
namespace Microsoft.SharePoint
{
    public enum SPEventReceiverSynchronization
    {
        Default,
        Synchronous,
        Asynchronous
    }
}

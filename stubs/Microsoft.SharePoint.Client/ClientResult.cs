// Stands in for Microsoft.SharePoint.Client.ClientResult<T>: a value a call returns when the batch runs.
namespace Microsoft.SharePoint.Client
{
    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }
}

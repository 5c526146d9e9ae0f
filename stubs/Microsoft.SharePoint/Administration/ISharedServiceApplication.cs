// Stand-in for Microsoft.SharePoint.Administration.ISharedServiceApplication: a service application
// that can be published to other farms.
namespace Microsoft.SharePoint.Administration
{
    public interface ISharedServiceApplication
    {
        /// <summary>True when the service application is published for use by other farms.</summary>
        bool Shared { get; }
    }
}

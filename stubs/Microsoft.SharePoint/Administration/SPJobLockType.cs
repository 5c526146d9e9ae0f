// Stand-in for Microsoft.SharePoint.Administration.SPJobLockType: how a timer job is locked when it runs.
namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType
    {
        None,
        ContentDatabase,
        Job
    }
}

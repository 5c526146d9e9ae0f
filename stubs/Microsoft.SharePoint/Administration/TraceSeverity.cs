// Stand-in for Microsoft.SharePoint.Administration.TraceSeverity: the level of a ULS trace entry.
namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity
    {
        None = 0,
        Unexpected = 10,
        Monitorable = 15,
        High = 20,
        Medium = 50,
        Verbose = 100,
        VerboseEx = 200
    }
}

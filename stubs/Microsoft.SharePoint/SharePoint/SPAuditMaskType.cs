// Stand-in for Microsoft.SharePoint.SPAuditMaskType: the events an audit setting records, as flags.
namespace Microsoft.SharePoint
{
    [System.Flags]
    public enum SPAuditMaskType
    {
        None = 0,
        CheckIn = 1,
        CheckOut = 2,
        ChildDelete = 4,
        Copy = 8,
        Delete = 16,
        Move = 32,
        ProfileChange = 64,
        SchemaChange = 128,
        Search = 256,
        SecurityChange = 512,
        Undelete = 1024,
        Update = 2048,
        View = 4096,
        Workflow = 8192
    }
}

// Stand-in for Microsoft.SharePoint.SPAuditMaskType: the events an audit setting records, as flags.
// Stand-in for Microsoft.SharePoint.SPAuditMaskType: the kinds of events an audit records (flags).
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
        CheckOut = 1,
        CheckIn = 2,
        View = 4,
        Delete = 8,
        Update = 16,
        ProfileChange = 32,
        ChildDelete = 64,
        SchemaChange = 128,
        SecurityChange = 256,
        Undelete = 512,
        Workflow = 1024,
        Copy = 2048,
        Move = 4096,
        Search = 8192,
        All = -1
    }
}

// Stand-in for Microsoft.SharePoint.SPFieldMultiLineText: a column of several lines of text (type Note).
namespace Microsoft.SharePoint
{
    public class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText(SPFieldCollection fields, string internalName, string title)
            : base(fields, internalName, title, SPFieldType.Note)
        {
        }
    }
}

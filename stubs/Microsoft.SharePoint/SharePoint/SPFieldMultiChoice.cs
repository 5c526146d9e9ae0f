// Stand-in for Microsoft.SharePoint.SPFieldMultiChoice: a column whose values are picked from its
// Choices (the base of choice columns).
namespace Microsoft.SharePoint
{
    public class SPFieldMultiChoice : SPField
    {
        internal SPFieldMultiChoice(SPFieldCollection fields, string internalName, string title, SPFieldType type)
            : base(fields, internalName, title, type)
        {
        }
    }
}

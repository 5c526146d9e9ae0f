// Stand-in for Microsoft.SharePoint.SPFieldChoice: a column holding one of its Choices.
namespace Microsoft.SharePoint
{
    public class SPFieldChoice : SPFieldMultiChoice
    {
        internal SPFieldChoice(SPFieldCollection fields, string internalName, string title)
            : base(fields, internalName, title, SPFieldType.Choice)
        {
        }
    }
}

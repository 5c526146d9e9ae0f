// Stand-in for Microsoft.SharePoint.SPAlertTemplate: the template an alert's message is made from.
namespace Microsoft.SharePoint
{
    public class SPAlertTemplate
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}

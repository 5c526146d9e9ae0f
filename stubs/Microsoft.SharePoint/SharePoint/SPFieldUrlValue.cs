// Stand-in for Microsoft.SharePoint.SPFieldUrlValue: the value of a hyperlink field, stored as
// "url, description".
namespace Microsoft.SharePoint
{
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue()
        {
        }

        public SPFieldUrlValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            int comma = fieldValue.IndexOf(", ");
            Url = comma < 0 ? fieldValue : fieldValue.Substring(0, comma);
            Description = comma < 0 ? fieldValue : fieldValue.Substring(comma + 2);
        }

        public string Url { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Url + ", " + Description;
        }
    }
}

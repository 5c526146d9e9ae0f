// Stand-in for Microsoft.SharePoint.SPFieldLookupValue: the value of a lookup field, stored as
// "id;#value".
namespace Microsoft.SharePoint
{
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue()
        {
        }

        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        public SPFieldLookupValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            int sep = fieldValue.IndexOf(";#");
            int id;
            if (sep < 0)
            {
                if (int.TryParse(fieldValue, out id)) LookupId = id;
                else LookupValue = fieldValue;
                return;
            }
            if (int.TryParse(fieldValue.Substring(0, sep), out id)) LookupId = id;
            LookupValue = fieldValue.Substring(sep + 2);
        }

        public int LookupId { get; private set; }
        public string LookupValue { get; private set; }

        public override string ToString()
        {
            return LookupId + ";#" + LookupValue;
        }
    }
}

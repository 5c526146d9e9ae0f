// Stand-in for Microsoft.SharePoint.SPFieldLookup: a column whose values point at items of another
// list (person columns are lookups into the user information list).
namespace Microsoft.SharePoint
{
    public class SPFieldLookup : SPField
    {
        internal SPFieldLookup(SPFieldCollection fields, string internalName, string title, SPFieldType type)
            : base(fields, internalName, title, type)
        {
        }

        /// <summary>The id of the list looked up, as a braced GUID text; empty when not set.</summary>
        public string LookupList { get; set; }

        /// <summary>The internal name of the column shown from the list looked up.</summary>
        public string LookupField { get; set; }
    }
}

// Stand-in for Microsoft.SharePoint.SPFieldUser: a person column; its values are "id;#name" texts.
namespace Microsoft.SharePoint
{
    public class SPFieldUser : SPFieldLookup
    {
        internal SPFieldUser(SPFieldCollection fields, string internalName, string title)
            : base(fields, internalName, title, SPFieldType.User)
        {
        }

        /// <summary>The user value of an "id;#name" text, null for an empty one.</summary>
        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            return new SPFieldUserValue(ParentList.ParentWeb, value);
        }
    }
}

// Stand-in for Microsoft.SharePoint.SPFieldUserValue: a person column's value, "id;#name", with the
// user of that id in the web's site collection.
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public class SPFieldUserValue
    {
        private readonly SPWeb web;

        public SPFieldUserValue(SPWeb web, string fieldValue)
        {
            this.web = web;
            string[] parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            int id;
            LookupId = int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? id : 0;
            LookupValue = parts.Length > 1 ? parts[1] : "";
        }

        public int LookupId { get; private set; }
        public string LookupValue { get; private set; }

        /// <summary>The user of LookupId, null when the site collection has none.</summary>
        public SPUser User
        {
            get
            {
                try { return web.SiteUsers.GetByID(LookupId); }
                catch (SPException) { return null; }
            }
        }

        public override string ToString()
        {
            return LookupId.ToString(CultureInfo.InvariantCulture) + ";#" + LookupValue;
        }

        public SPFieldUserValue(SPWeb web, int id, string name) : this(web, id + ";#" + name)
        {
        }
    }
}

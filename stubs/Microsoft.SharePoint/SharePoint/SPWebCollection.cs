// Stand-in for Microsoft.SharePoint.SPWebCollection: subwebs of a web, or all webs of a site
// collection. Add creates a subweb: WebAdding receivers (on the parent web and the site collection)
// may refuse it; WebProvisioned runs once it exists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Internal;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Looks webs up by id, by name or by a URL relative to the site collection, throwing
    /// FileNotFoundException when none matches. Add runs the WebAdding receivers and returns null
    /// if they refuse. Add throws NotSupportedException on a collection with no parent web, unlike
    /// SharePoint, where an AllWebs collection also creates webs. The language and convert-if-there
    /// arguments are ignored here, though SharePoint uses them.
    /// </summary>
    public class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly SPSite site;
        private readonly SPWeb parent;
        private readonly List<SPWeb> webs;

        internal SPWebCollection(SPSite site, SPWeb parent, List<SPWeb> webs)
        {
            this.site = site;
            this.parent = parent;
            this.webs = webs;
        }

        public int Count { get { return webs.Count; } }
        public SPWeb this[int index] { get { return webs[index]; } }
        public SPWeb this[Guid id] { get { return Find(w => w.ID == id, id.ToString()); } }

        /// <summary>By name (subwebs) or by URL relative to the site collection (all webs).</summary>
        public SPWeb this[string strName]
        {
            get
            {
                string name = strName.Trim('/');
                return Find(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(w.ServerRelativeUrl.Trim('/'), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(w.ServerRelativeUrl.Substring(site.ServerRelativeUrl.TrimEnd('/').Length).Trim('/'), name, StringComparison.OrdinalIgnoreCase), strName);
            }
        }

        private SPWeb Find(Predicate<SPWeb> match, string what)
        {
            SPWeb web = webs.Find(match);
            if (web == null) throw new System.IO.FileNotFoundException("There is no Web named \"" + what + "\".");
            return web;
        }

        public SPWeb Add(string strWebUrl)
        {
            return Add(strWebUrl, strWebUrl, "", 1033, "STS#0", false, false);
        }

        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            if (parent == null)
                throw new NotSupportedException("Webs are added to a web's Webs collection.");
            string name = strWebUrl.Trim('/');
            if (webs.Exists(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The Web site address \"" + parent.ServerRelativeUrl.TrimEnd('/') + "/" + name + "\" is already in use.");
            string url = parent.ServerRelativeUrl.TrimEnd('/') + "/" + name;
            SPWebEventProperties adding = new SPWebEventProperties(SPEventReceiverType.WebAdding, parent, Guid.Empty, parent.ID, url);
            if (!EventHost.Run(adding, parent.EventReceivers, site.EventReceivers))
                return null;
            SPWeb web = new SPWeb(site, parent, name, strTitle);
            web.Description = strDescription ?? "";
            web.WebTemplate = strWebTemplate;
            if (useUniquePermissions) web.BreakRoleInheritance(true);
            webs.Add(web);
            SPWebEventProperties provisioned = new SPWebEventProperties(SPEventReceiverType.WebProvisioned, web, web.ID, parent.ID, url);
            EventHost.Run(provisioned, parent.EventReceivers, site.EventReceivers);
            FarmDatabases.Changed(site);
            return web;
        }

        public void Delete(string strWebUrl)
        {
            this[strWebUrl].Delete();
        }

        public IEnumerator<SPWeb> GetEnumerator() { return webs.ToArray().AsEnumerable().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

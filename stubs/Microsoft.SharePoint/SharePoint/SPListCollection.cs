// Stand-in for Microsoft.SharePoint.SPListCollection: a web's lists, by title, index or id. Add and
// Delete run the list event receivers registered on the web and the site collection; a -ing receiver
// that cancels refuses the change with its error message.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Internal;

namespace Microsoft.SharePoint
{
    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly SPWeb web;
        private readonly List<SPList> lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public int Count { get { return lists.Count; } }
        public SPWeb Web { get { return web; } }
        public SPList this[int index] { get { return lists[index]; } }

        public SPList this[string strListName]
        {
            get
            {
                SPList list = TryGetList(strListName);
                if (list == null) throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
                return list;
            }
        }

        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = lists.Find(l => l.ID == uniqueID);
                if (list == null) throw new SPException("List does not exist.");
                return list;
            }
        }

        public SPList GetList(Guid uniqueID, bool fetchMetadata)
        {
            // fetchMetadata is ignored here. In SharePoint it only decides whether the list's
            // metadata is loaded up front, and the same list comes back either way.
            return this[uniqueID];
        }

        public SPList TryGetList(string listTitle)
        {
            return lists.Find(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            bool library = templateType == SPListTemplateType.DocumentLibrary || templateType == SPListTemplateType.PictureLibrary || templateType == SPListTemplateType.WebPageLibrary;
            return Add(title, description, library ? title : "Lists/" + title, templateType);
        }

        /// <summary>Creates a list from a list definition, with the definition's columns.</summary>
        public Guid Add(string title, string description, SPListTemplate template)
        {
            Guid id = Add(title, description, template.BaseType == SPBaseType.DocumentLibrary ? title : "Lists/" + title, template.Type);
            if (id == Guid.Empty) return id;
            SPList list = this[id];
            foreach (string[] f in template.Fields)
            {
                SPField field = list.Fields.FirstOrDefault(x => x.InternalName == f[0]);
                if (field != null) field.Title = f[1];
                else field = list.Fields.Create(f[0], f[1], (SPFieldType)Enum.Parse(typeof(SPFieldType), f[2], true));
                if (!string.IsNullOrEmpty(f[3]))
                    foreach (string c in f[3].Split(';')) field.Choices.Add(c);
            }
            return id;
        }

        internal Guid Add(string title, string description, string url, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null)
                throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            SPListEventProperties adding = new SPListEventProperties(SPEventReceiverType.ListAdding, web, null, title, (int)templateType);
            if (!EventHost.Run(adding, web.EventReceivers, web.Site.EventReceivers))
                return Guid.Empty;
            SPList list = templateType == SPListTemplateType.DocumentLibrary || templateType == SPListTemplateType.PictureLibrary
                ? new SPDocumentLibrary(web, title, description, url, templateType)
                : new SPList(web, title, description, url, templateType);
            lists.Add(list);
            SPListEventProperties added = new SPListEventProperties(SPEventReceiverType.ListAdded, web, list, title, (int)templateType);
            EventHost.Run(added, web.EventReceivers, web.Site.EventReceivers);
            return list.ID;
        }

        public void Delete(Guid uniqueID)
        {
            SPList list = this[uniqueID];
            SPListEventProperties deleting = new SPListEventProperties(SPEventReceiverType.ListDeleting, web, list, list.Title, (int)list.BaseTemplate);
            if (!EventHost.Run(deleting, list.EventReceivers, web.EventReceivers, web.Site.EventReceivers))
                return;
            lists.Remove(list);
            list.RootFolder.Delete();
            SPListEventProperties deleted = new SPListEventProperties(SPEventReceiverType.ListDeleted, web, null, list.Title, (int)list.BaseTemplate);
            deleted.ListIdValue = list.ID;
            EventHost.Run(deleted, web.EventReceivers, web.Site.EventReceivers);
        }

        public IEnumerator<SPList> GetEnumerator() { return lists.ToArray().AsEnumerable().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

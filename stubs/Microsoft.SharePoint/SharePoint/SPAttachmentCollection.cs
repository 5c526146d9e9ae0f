// Stand-in for Microsoft.SharePoint.SPAttachmentCollection: the files attached to a list item, kept in
// the list's Attachments/<item id> folder. AddNow attaches at once (the item must be saved) after the
// ItemAttachmentAdding receivers allow it.
using System;
using System.Collections;
using Microsoft.SharePoint.Internal;

namespace Microsoft.SharePoint
{
    public class SPAttachmentCollection : IEnumerable
    {
        private readonly SPListItem item;

        internal SPAttachmentCollection(SPListItem item)
        {
            this.item = item;
        }

        private SPFolder Folder
        {
            get { return item.ID == 0 ? null : item.ParentList.RootFolder.Find("Attachments/" + item.ID); }
        }

        public int Count { get { return Folder == null ? 0 : Folder.Files.Count; } }
        public string this[int index] { get { return Folder.Files[index].Name; } }

        public string UrlPrefix
        {
            get { return item.ParentList.RootFolder.ServerRelativeUrl + "/Attachments/" + item.ID + "/"; }
        }

        /// <summary>
        /// Unlike SharePoint, where Add only queues the file and the item's Update saves it, this
        /// stub attaches the file at once through AddNow. So the item must already have an ID, and
        /// the ItemAttachmentAdding and ItemAttachmentAdded receivers run during this call.
        /// </summary>
        public void Add(string leafName, byte[] data)
        {
            AddNow(leafName, data);
        }

        public SPFile AddNow(string leafName, byte[] data)
        {
            if (item.ID == 0) throw new SPException("The list item must be saved before files are attached to it.");
            SPFolder folder = item.ParentList.RootFolder.Ensure("Attachments/" + item.ID);
            if (folder.Files.Find(leafName) != null)
                throw new SPException("A file with the name " + leafName + " already exists.");
            SPItemEventProperties adding = new SPItemEventProperties(SPEventReceiverType.ItemAttachmentAdding, item.ParentList, item, item.ID);
            adding.AfterUrl = UrlPrefix + leafName;
            adding.AfterProperties["vti_filesize"] = data.Length;
            SPWeb web = item.ParentList.ParentWeb;
            if (!EventHost.Run(adding, item.ParentList.EventReceivers, web.EventReceivers, web.Site.EventReceivers))
                return null;
            SPFile file = folder.Files.AddPlain(leafName, data);
            SPItemEventProperties added = new SPItemEventProperties(SPEventReceiverType.ItemAttachmentAdded, item.ParentList, item, item.ID);
            added.AfterUrl = adding.AfterUrl;
            EventHost.Run(added, item.ParentList.EventReceivers, web.EventReceivers, web.Site.EventReceivers);
            return file;
        }

        /// <summary>
        /// Unlike SharePoint, where Delete only marks the attachment and the item's Update removes
        /// it, this stub removes the file at once and runs no attachment event receivers. A name
        /// that is not found is ignored.
        /// </summary>
        public void Delete(string leafName)
        {
            SPFolder folder = Folder;
            SPFile file = folder == null ? null : folder.Files.Find(leafName);
            if (file != null) folder.Files.Remove(file);
        }

        public IEnumerator GetEnumerator()
        {
            SPFolder folder = Folder;
            if (folder == null) yield break;
            foreach (SPFile f in folder.Files) yield return f.Name;
        }
    }
}

// Stand-in for Microsoft.SharePoint.SPFile: a file in a folder; in a document library it has a list
// item.
using System;

namespace Microsoft.SharePoint
{
    public class SPFile
    {
        private readonly SPFolder folder;
        private byte[] content;
        private readonly System.Collections.Hashtable properties = new System.Collections.Hashtable();

        internal SPFile(SPFolder folder, string name, byte[] content, bool exists)
        {
            this.folder = folder;
            Name = name;
            this.content = content ?? new byte[0];
            Exists = exists;
            TimeCreated = DateTime.Now;
            TimeLastModified = TimeCreated;
        }

        public string Name { get; private set; }
        public bool Exists { get; private set; }
        public SPFolder ParentFolder { get { return folder; } }
        public SPListItem Item { get; internal set; }
        public DateTime TimeCreated { get; private set; }
        public DateTime TimeLastModified { get; private set; }
        public long Length { get { return content.Length; } }
        public System.Collections.Hashtable Properties { get { return properties; } }

        /// <summary>The users in the item's Author and Editor columns, null where the file has no item or
        /// the column no user.</summary>
        public SPUser Author { get { return ItemUser("Author"); } }
        public SPUser ModifiedBy { get { return ItemUser("Editor"); } }

        private SPUser ItemUser(string column)
        {
            if (Item == null || !Item.Fields.ContainsField(column)) return null;
            SPFieldUserValue value = Item.Fields.GetField(column).GetFieldValue(Item[column] as string) as SPFieldUserValue;
            return value == null ? null : value.User;
        }
        public string Url { get { return folder.Url == "" ? Name : folder.Url + "/" + Name; } }
        public string ServerRelativeUrl { get { return folder.ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + Url; } }

        public byte[] OpenBinary()
        {
            if (!Exists) throw new System.IO.FileNotFoundException("The file " + ServerRelativeUrl + " does not exist.");
            return (byte[])content.Clone();
        }

        public void SaveBinary(byte[] file)
        {
            content = (byte[])file.Clone();
            TimeLastModified = DateTime.Now;
        }

        public void Update()
        {
            if (Item != null) Item.Update();
        }

        public void Delete()
        {
            if (Item != null) Item.Delete();
            else folder.Files.Remove(this);
        }

        /// <summary>The earlier versions of the file; the stand-in keeps none, SaveBinary replaces the content.</summary>
        public SPFileVersionCollection Versions { get { return versions ?? (versions = new SPFileVersionCollection()); } }
        private SPFileVersionCollection versions;
        public SPCheckOutStatus CheckOutStatus { get; internal set; }
        public bool RequiresCheckout { get { return folder.List != null && folder.List.ForceCheckout; } }

        public System.IO.Stream OpenBinaryStream()
        {
            return new System.IO.MemoryStream(OpenBinary(), false);
        }

        public void SaveBinary(System.IO.Stream file)
        {
            using (System.IO.MemoryStream copy = new System.IO.MemoryStream())
            {
                file.CopyTo(copy);
                SaveBinary(copy.ToArray());
            }
        }

        /// <summary>Whether the file belongs to a document library.</summary>
        public bool InDocumentLibrary { get { return folder.List != null && folder.List.BaseType == SPBaseType.DocumentLibrary; } }

        /// <summary>When the file was checked out (its last change while it is checked out).</summary>
        public DateTime CheckedOutDate { get { return CheckOutStatus == SPCheckOutStatus.None ? DateTime.MinValue : TimeLastModified; } }

        /// <summary>The web part manager of this page, over a web of its own that the caller disposes.</summary>
        public WebPartPages.SPLimitedWebPartManager GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            SPWeb web = folder.ParentWeb;
            return new WebPartPages.SPLimitedWebPartManager(new SPSite(web.Site.ID).OpenWeb(web.ID));
        }

        /// <summary>How a file is checked out (the file's own enumeration in SharePoint).</summary>
        public enum SPCheckOutStatus
        {
            None,
            Online,
            Offline,
            LongTerm,
            ShortTerm
        }

        /// <summary>Checks the file out to the current user (the item's CheckoutUser column).</summary>
        public void CheckOut()
        {
            if (CheckOutStatus != SPCheckOutStatus.None)
                throw new SPException("The file " + Name + " is already checked out.");
            CheckOutStatus = SPCheckOutStatus.ShortTerm;
            SPUser user = folder.ParentWeb.CurrentUser;
            if (Item == null || user == null) return;
            Item["CheckoutUser"] = user.ID.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";#" + user.Name;
            Item.SystemUpdate(false);
        }

        public void CheckIn(string comment, SPCheckinType checkinType)
        {
            CheckOutStatus = SPCheckOutStatus.None;
            if (Item != null && Item.Fields.ContainsField("CheckoutUser")) Item["CheckoutUser"] = null;
            if (Item != null) Item.Update();
        }

        /// <summary>The id of the file: its list item's, or one of its own outside a list.</summary>
        public Guid UniqueId { get { return Item != null ? Item.UniqueId : (uniqueId == Guid.Empty ? (uniqueId = Guid.NewGuid()) : uniqueId); } }
        private Guid uniqueId;

        /// <summary>The user the file is checked out to (the item's CheckoutUser column), null when it is not checked out.</summary>
        public SPUser CheckedOutByUser { get { return CheckOutStatus == SPCheckOutStatus.None ? null : ItemUser("CheckoutUser"); } }
    }
}

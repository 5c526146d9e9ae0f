// Stands in for Microsoft.SharePoint.Client.File of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class File : ClientObject
    {
        public string Name { get { return Get<string>(); } }
        public string Title { get { return Get<string>(); } }
        public string ServerRelativeUrl { get { return Get<string>(); } }
        public long Length { get { return Get<long>(); } }
        public bool Exists { get { return Get<bool>(); } }
        public DateTime TimeCreated { get { return Get<DateTime>(); } }
        public DateTime TimeLastModified { get { return Get<DateTime>(); } }
        public CheckOutType CheckOutType { get { return Get<CheckOutType>(); } }
        public string CheckInComment { get { return Get<string>(); } }
        public int MajorVersion { get { return Get<int>(); } }
        public int MinorVersion { get { return Get<int>(); } }
        public string UIVersionLabel { get { return Get<string>(); } }
        public User Author { get { return Child<User>("Author"); } }
        public User ModifiedBy { get { return Child<User>("ModifiedBy"); } }
        public User CheckedOutByUser { get { return Child<User>("CheckedOutBy"); } }
        public ListItem ListItemAllFields { get { return Child<ListItem>("Item"); } }
        public ClientResult<System.IO.Stream> OpenBinaryStream()
        {
            ClientResult<System.IO.Stream> result = new ClientResult<System.IO.Stream>();
            Queue(() => result.Value = new System.IO.MemoryStream((byte[])ServerValues.Invoke(Server, "OpenBinary")));
            return result;
        }
        /// <summary>
        /// checkInType is ignored in this stub; in the library it chooses a minor, major or
        /// overwrite check-in.
        /// </summary>
        public void CheckIn(string comment, CheckinType checkInType) { Queue(() => ServerValues.Invoke(Server, "CheckIn", comment)); }
        public void CheckOut() { Queue(() => ServerValues.Invoke(Server, "CheckOut")); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            object file = Farm.GetFile(context.Url, serverRelativeUrl);
            if (file == null || !(bool)ServerValues.Read(file, "Exists"))
                throw new System.Net.WebException("The remote server returned an error: (404) Not Found.");
            return new FileInformation(new System.IO.MemoryStream((byte[])ServerValues.Invoke(file, "OpenBinary")));
        }
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, System.IO.Stream stream, bool overwriteIfExists)
        {
            System.IO.MemoryStream content = new System.IO.MemoryStream();
            stream.CopyTo(content);
            Farm.SaveFile(context.Url, serverRelativeUrl, content.ToArray(), overwriteIfExists);
        }
    }
}

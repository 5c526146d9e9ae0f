// Stands in for Microsoft.SharePoint.Client.Folder of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class Folder : ClientObject
    {
        public string Name { get { return Get<string>(); } }
        public string ServerRelativeUrl { get { return Get<string>(); } }
        public int ItemCount { get { return Get<int>(); } }
        public FolderCollection Folders { get { return Child<FolderCollection>("SubFolders"); } }
        public FileCollection Files { get { return Child<FileCollection>("Files"); } }
        public Folder ParentFolder { get { return Child<Folder>("ParentFolder"); } }
        public ListItem ListItemAllFields { get { return Child<ListItem>("Item"); } }
        public PropertyValues Properties { get { return Child<PropertyValues>("Properties"); } }
        public void Update() { QueueUpdate(); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
    }
}

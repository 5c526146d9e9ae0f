// Stands in for Microsoft.SharePoint.Client.FolderCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FolderCollection : ClientObjectCollection<Folder>
    {
        public Folder Add(string url)
        {
            Folder folder = Create<Folder>(Context, null);
            Queue(() => folder.Bind(ServerValues.Invoke(Server, "Add", url)));
            Added(folder);
            return folder;
        }
        public Folder GetByUrl(string url) { return Member(folders => folders.FirstOrDefault(f => string.Equals((string)ServerValues.Read(f, "Name"), url, StringComparison.OrdinalIgnoreCase) || string.Equals((string)ServerValues.Read(f, "ServerRelativeUrl"), url, StringComparison.OrdinalIgnoreCase))); }
    }
}

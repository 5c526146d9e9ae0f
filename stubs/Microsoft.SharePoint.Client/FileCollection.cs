// Stands in for Microsoft.SharePoint.Client.FileCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FileCollection : ClientObjectCollection<File>
    {
        public File GetByUrl(string url) { return Member(files => files.FirstOrDefault(f => string.Equals((string)ServerValues.Read(f, "Name"), url, StringComparison.OrdinalIgnoreCase) || string.Equals((string)ServerValues.Read(f, "ServerRelativeUrl"), url, StringComparison.OrdinalIgnoreCase))); }
    }
}

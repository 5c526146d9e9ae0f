// Stands in for Microsoft.SharePoint.Client.FileSystemObjectType of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum FileSystemObjectType
    {
        Invalid = -1, File = 0, Folder = 1, Web = 2
    }
}

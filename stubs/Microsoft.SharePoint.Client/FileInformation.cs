// Stands in for Microsoft.SharePoint.Client.FileInformation of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FileInformation
    {
        internal FileInformation(System.IO.Stream stream) { Stream = stream; }
        public System.IO.Stream Stream { get; private set; }
    }
}

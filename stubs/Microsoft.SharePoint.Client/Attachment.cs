// Stands in for Microsoft.SharePoint.Client.Attachment of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class Attachment : ClientObject
    {
        private string fileName;
        private string serverRelativeUrl;
        internal override void OnRefresh(object server)
        {
            fileName = Convert.ToString(server);
            serverRelativeUrl = Convert.ToString(ServerValues.Read(Parent == null ? null : Parent.Server, "UrlPrefix")) + fileName;
        }
        public string FileName { get { return fileName; } }
        public string ServerRelativeUrl { get { return serverRelativeUrl; } }
    }
}

// Stands in for Microsoft.SharePoint.Client.ChangeContentType of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeContentType : Change
    {
        [ServerName("Id")]
        public ContentTypeId ContentTypeId { get { return Get<ContentTypeId>(); } }
        public Guid WebId { get { return Get<Guid>(); } }
    }
}

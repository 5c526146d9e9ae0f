// Stands in for Microsoft.SharePoint.Client.ContentTypeCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        public ContentType GetById(string contentTypeId) { return Member(types => types.FirstOrDefault(t => string.Equals(Convert.ToString(ServerValues.Read(t, "Id")), contentTypeId, StringComparison.OrdinalIgnoreCase))); }
    }
}

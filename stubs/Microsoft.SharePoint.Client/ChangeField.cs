// Stands in for Microsoft.SharePoint.Client.ChangeField of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeField : Change
    {
        [ServerName("Id")]
        public Guid FieldId { get { return Get<Guid>(); } }
        public Guid WebId { get { return Get<Guid>(); } }
    }
}

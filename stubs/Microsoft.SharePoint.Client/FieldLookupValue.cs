// Stands in for Microsoft.SharePoint.Client.FieldLookupValue of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FieldLookupValue
    {
        public int LookupId { get; set; }
        public string LookupValue { get; internal set; }
    }
}

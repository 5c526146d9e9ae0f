// Stands in for Microsoft.SharePoint.Client.FieldUserValue of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FieldUserValue : FieldLookupValue
    {
        public string Email { get; internal set; }
        public static FieldUserValue FromUser(string userName) { return new FieldUserValue { LookupId = -1, LookupValue = userName }; }
    }
}

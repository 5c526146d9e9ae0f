// Stands in for Microsoft.SharePoint.Client.ChangeToken of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ChangeToken
    {
        public string StringValue { get; set; }
        public override string ToString() { return StringValue; }
    }
}

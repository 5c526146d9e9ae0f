// Stands in for Microsoft.SharePoint.Client.FieldUrlValue of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FieldUrlValue
    {
        public string Url { get; set; }
        public string Description { get; set; }
    }
}

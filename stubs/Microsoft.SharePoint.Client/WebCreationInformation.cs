// Stands in for Microsoft.SharePoint.Client.WebCreationInformation of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class WebCreationInformation
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Language { get; set; }
        public string WebTemplate { get; set; }
        public bool UseSamePermissionsAsParentSite { get; set; }
    }
}

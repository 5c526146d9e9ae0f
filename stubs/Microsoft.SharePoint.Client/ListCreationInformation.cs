// Stands in for Microsoft.SharePoint.Client.ListCreationInformation of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ListCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public int TemplateType { get; set; }
        public QuickLaunchOptions QuickLaunchOption { get; set; }
    }
}

// Stands in for Microsoft.SharePoint.Client.NavigationNodeCreationInformation of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class NavigationNodeCreationInformation
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsExternal { get; set; }
        public bool AsLastNode { get; set; }
        public NavigationNode PreviousNode { get; set; }
    }
}

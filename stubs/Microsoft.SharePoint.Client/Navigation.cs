// Stands in for Microsoft.SharePoint.Client.Navigation of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class Navigation : ClientObject
    {
        public bool UseShared { get { return Get<bool>(); } set { Set(value); } }
        public NavigationNodeCollection QuickLaunch { get { return Child<NavigationNodeCollection>("QuickLaunch"); } }
        public NavigationNodeCollection TopNavigationBar { get { return Child<NavigationNodeCollection>("TopNavigationBar"); } }
    }
}

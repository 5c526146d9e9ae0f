// Stands in for Microsoft.SharePoint.Client.NavigationNode of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class NavigationNode : ClientObject
    {
        public int Id { get { return Get<int>(); } }
        public string Title { get { return Get<string>(); } set { Set(value); } }
        public string Url { get { return Get<string>(); } set { Set(value); } }
        public bool IsVisible { get { return Get<bool>(); } set { Set(value); } }
        public NavigationNodeCollection Children { get { return Child<NavigationNodeCollection>("Children"); } }
        public void Update() { QueueUpdate(); }
        public void DeleteObject() { Queue(() => ServerValues.Invoke(Server, "Delete")); }
    }
}

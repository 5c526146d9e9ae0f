// Stands in for Microsoft.SharePoint.Client.NavigationNodeCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class NavigationNodeCollection : ClientObjectCollection<NavigationNode>
    {
        public NavigationNode Add(NavigationNodeCreationInformation parameters)
        {
            NavigationNode node = Create<NavigationNode>(Context, null);
            Queue(() => node.Bind(FarmNavigation.Add(Server, parameters.Title, parameters.Url, parameters.IsExternal, parameters.AsLastNode, parameters.PreviousNode == null ? null : parameters.PreviousNode.Server)));
            Added(node);
            return node;
        }
    }
}

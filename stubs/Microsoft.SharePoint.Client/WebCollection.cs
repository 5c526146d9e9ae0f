// Stands in for Microsoft.SharePoint.Client.WebCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class WebCollection : ClientObjectCollection<Web>
    {
        public Web Add(WebCreationInformation parameters)
        {
            Web web = Create<Web>(Context, null);
            Queue(() => web.Bind(ServerValues.Invoke(Server, "Add", parameters.Url, parameters.Title, parameters.Description ?? string.Empty, (uint)parameters.Language, parameters.WebTemplate, !parameters.UseSamePermissionsAsParentSite, false)));
            Added(web);
            return web;
        }
    }
}

// Stands in for Microsoft.SharePoint.Client.ListCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ListCollection : ClientObjectCollection<List>
    {
        public List GetByTitle(string title) { return Member(lists => lists.FirstOrDefault(l => string.Equals((string)ServerValues.Read(l, "Title"), title, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("List '" + title + "' does not exist at site with URL '" + Context.Url + "'.")); }
        public List GetById(Guid id) { return Member(lists => lists.FirstOrDefault(l => Equals(ServerValues.Read(l, "ID"), id)) ?? throw new ServerException("List does not exist.")); }
        /// <summary>
        /// Only Title, Description and TemplateType are used; unlike SharePoint, Url and the other
        /// creation settings are ignored.
        /// </summary>
        public List Add(ListCreationInformation parameters)
        {
            List list = Create<List>(Context, null);
            Queue(delegate
            {
                Microsoft.SharePoint.SPListCollection lists = (Microsoft.SharePoint.SPListCollection)Server;
                Guid id = lists.Add(parameters.Title, parameters.Description ?? string.Empty, (Microsoft.SharePoint.SPListTemplateType)parameters.TemplateType);
                list.Bind(lists[id]);
            });
            Added(list);
            return list;
        }
    }
}

// Stands in for Microsoft.SharePoint.Client.GroupCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class GroupCollection : ClientObjectCollection<Group>
    {
        public Group GetByName(string name) { return Member(groups => groups.FirstOrDefault(g => string.Equals((string)ServerValues.Read(g, "Name"), name, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("Group cannot be found.")); }
        public Group GetById(int id) { return Member(groups => groups.FirstOrDefault(g => Equals(ServerValues.Read(g, "ID"), id)) ?? throw new ServerException("Group cannot be found.")); }
        public Group Add(GroupCreationInformation parameters)
        {
            Group group = Create<Group>(Context, null);
            Queue(delegate
            {
                ((Microsoft.SharePoint.SPGroupCollection)Server).Add(parameters.Title, Farm.OpenWeb(Context.Url).CurrentUser, null, parameters.Description ?? string.Empty);
                group.Bind(((System.Collections.IEnumerable)Server).Cast<object>().First(g => string.Equals((string)ServerValues.Read(g, "Name"), parameters.Title, StringComparison.OrdinalIgnoreCase)));
            });
            return group;
        }
        public void Remove(Group group) { Queue(() => ServerValues.Invoke(Server, "Remove", ServerValues.Read(group.Server, "Name"))); }
        public void RemoveById(int id) { Queue(() => ((Microsoft.SharePoint.SPGroupCollection)Server).Remove(((Microsoft.SharePoint.SPGroupCollection)Server).GetByID(id).Name)); }
        public void RemoveByLoginName(string loginName) { Queue(() => ServerValues.Invoke(Server, "Remove", loginName)); }
    }
}

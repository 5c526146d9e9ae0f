// Stands in for Microsoft.SharePoint.Client.UserCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class UserCollection : ClientObjectCollection<User>
    {
        public User GetByLoginName(string loginName) { return Member(users => users.FirstOrDefault(u => string.Equals((string)ServerValues.Read(u, "LoginName"), loginName, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("User cannot be found.")); }
        public User GetById(int id) { return Member(users => users.FirstOrDefault(u => Equals(ServerValues.Read(u, "ID"), id)) ?? throw new ServerException("User cannot be found.")); }
        public User GetByEmail(string emailAddress) { return Member(users => users.FirstOrDefault(u => string.Equals((string)ServerValues.Read(u, "Email"), emailAddress, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("User cannot be found.")); }
        public User Add(UserCreationInformation parameters)
        {
            User user = Create<User>(Context, null);
            Queue(delegate
            {
                ServerValues.Invoke(Server, "Add", parameters.LoginName, parameters.Email ?? string.Empty, parameters.Title ?? string.Empty, string.Empty);
                user.Bind(((System.Collections.IEnumerable)Server).Cast<object>().First(u => string.Equals((string)ServerValues.Read(u, "LoginName"), parameters.LoginName, StringComparison.OrdinalIgnoreCase)));
            });
            return user;
        }
        public User AddUser(User user)
        {
            Queue(() => ServerValues.Invoke(Server, "Add", ServerValues.Read(user.Server, "LoginName"), ServerValues.Read(user.Server, "Email"), ServerValues.Read(user.Server, "Name"), string.Empty));
            return user;
        }
        public void Remove(User user) { Queue(() => ServerValues.Invoke(Server, "Remove", ServerValues.Read(user.Server, "LoginName"))); }
        public void RemoveById(int id) { Queue(() => ((Microsoft.SharePoint.SPUserCollection)Server).Remove(((Microsoft.SharePoint.SPUserCollection)Server).GetByID(id).LoginName)); }
        public void RemoveByLoginName(string loginName) { Queue(() => ServerValues.Invoke(Server, "Remove", loginName)); }
    }
}

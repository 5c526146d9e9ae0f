// Stands in for Microsoft.SharePoint.Client.UserProfiles.PeopleManager of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public class PeopleManager : ClientObject
    {
        public PeopleManager(ClientRuntimeContext context) : base(context) { }
        public PersonProperties GetPropertiesFor(string accountName) { return Create<PersonProperties>(Context, () => FarmPrincipals.PersonFor(Context.Url, accountName)); }
    }
}

// Stands in for Microsoft.SharePoint.Client.Site of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class Site : ClientObject
    {
        public Guid Id { get { return Get<Guid>(); } }
        public string Url { get { return Get<string>(); } }
        public string ServerRelativeUrl { get { return Get<string>(); } }
        public UsageInfo Usage { get { return Get<UsageInfo>(); } }
        public Web RootWeb { get { return Child<Web>("RootWeb"); } }
        public User Owner { get { return Child<User>("Owner"); } }
        public Web OpenWeb(string strUrl) { return Create<Web>(Context, () => ServerValues.Invoke(Server, "OpenWeb", strUrl)); }
        public Web OpenWebById(Guid gWebId) { return Create<Web>(Context, () => ServerValues.Invoke(Server, "OpenWeb", gWebId)); }
        public ChangeCollection GetChanges(ChangeQuery query) { return ChangeCollection.For(this, query); }
    }
}

// Stands in for Microsoft.SharePoint.Client.WebTemplate of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class WebTemplate : ClientObject
    {
        [ServerName("ID")]
        public int Id { get { return Get<int>(); } }
        public uint Lcid { get { return Get<uint>(); } }
        public string Name { get { return Get<string>(); } }
        public string Title { get { return Get<string>(); } }
        public string Description { get { return Get<string>(); } }
        public bool IsHidden { get { return Get<bool>(); } }
        public bool IsRootWebOnly { get { return Get<bool>(); } }
        public bool IsSubWebOnly { get { return Get<bool>(); } }
        public string DisplayCategory { get { return Get<string>(); } }
    }
}

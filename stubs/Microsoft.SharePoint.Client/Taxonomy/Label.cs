// Stands in for Microsoft.SharePoint.Client.Taxonomy.Label of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class Label : ClientObject
    {
        public string Value { get { return Get<string>(); } }
        public int Language { get { return Get<int>(); } }
        public bool IsDefaultForLanguage { get { return Get<bool>(); } }
    }
}

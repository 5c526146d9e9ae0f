// Stands in for Microsoft.SharePoint.Client.Search.Query.KeywordQuery of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Search.Query
{
    public class KeywordQuery : ClientObject
    {
        public KeywordQuery(ClientRuntimeContext context) : base(context) { SelectProperties = new StringCollection(); RowLimit = 500; }
        public string QueryText { get; set; }
        public StringCollection SelectProperties { get; private set; }
        public int RowLimit { get; set; }
        public int StartRow { get; set; }
        public bool TrimDuplicates { get; set; }
    }
}

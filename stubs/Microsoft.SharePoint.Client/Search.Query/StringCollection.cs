// Stands in for Microsoft.SharePoint.Client.Search.Query.StringCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Search.Query
{
    public class StringCollection : List<string>
    {

    }
}

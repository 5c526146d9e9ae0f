// Stands in for Microsoft.SharePoint.Client.CheckOutType of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum CheckOutType
    {
        Online = 0, Offline = 1, None = 2
    }
}

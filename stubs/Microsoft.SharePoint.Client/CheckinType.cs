// Stands in for Microsoft.SharePoint.Client.CheckinType of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum CheckinType
    {
        MinorCheckIn = 0, MajorCheckIn = 1, OverwriteCheckIn = 2
    }
}

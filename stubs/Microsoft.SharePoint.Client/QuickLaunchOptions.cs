// Stands in for Microsoft.SharePoint.Client.QuickLaunchOptions of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum QuickLaunchOptions
    {
        Off = 0, On = 1, DefaultValue = 2
    }
}

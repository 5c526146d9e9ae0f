// Stands in for Microsoft.SharePoint.Client.ClientAuthenticationMode of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum ClientAuthenticationMode
    {
        Default = 0, FormsAuthentication = 1, Anonymous = 2
    }
}

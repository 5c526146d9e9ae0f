// Stands in for Microsoft.SharePoint.Client.AddFieldOptions of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public enum AddFieldOptions
    {
        DefaultValue = 0, AddToDefaultContentType = 1, AddToNoContentType = 2, AddToAllContentTypes = 4, AddFieldInternalNameHint = 8, AddFieldToDefaultView = 16, AddFieldCheckDisplayName = 32
    }
}

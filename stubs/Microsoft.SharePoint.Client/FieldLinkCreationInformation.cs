// Stands in for Microsoft.SharePoint.Client.FieldLinkCreationInformation of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FieldLinkCreationInformation
    {
        public Field Field { get; set; }
    }
}

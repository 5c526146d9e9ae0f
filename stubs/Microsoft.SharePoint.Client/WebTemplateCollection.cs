// Stands in for Microsoft.SharePoint.Client.WebTemplateCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class WebTemplateCollection : ClientObjectCollection<WebTemplate>
    {
        public WebTemplate GetByName(string name) { return Member(templates => templates.FirstOrDefault(t => string.Equals((string)ServerValues.Read(t, "Name"), name, StringComparison.OrdinalIgnoreCase))); }
    }
}

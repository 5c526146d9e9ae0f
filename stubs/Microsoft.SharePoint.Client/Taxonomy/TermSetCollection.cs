// Stands in for Microsoft.SharePoint.Client.Taxonomy.TermSetCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TermSetCollection : ClientObjectCollection<TermSet>
    {

    }
}

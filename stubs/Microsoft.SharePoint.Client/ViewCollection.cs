// Stands in for Microsoft.SharePoint.Client.ViewCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ViewCollection : ClientObjectCollection<View>
    {
        public View GetByTitle(string strTitle) { return Member(views => views.FirstOrDefault(v => string.Equals((string)ServerValues.Read(v, "Title"), strTitle, StringComparison.OrdinalIgnoreCase)) ?? throw new ServerException("View '" + strTitle + "' does not exist.")); }
        public View GetById(Guid guidId) { return Member(views => views.FirstOrDefault(v => Equals(ServerValues.Read(v, "ID"), guidId)) ?? throw new ServerException("View does not exist.")); }
    }
}

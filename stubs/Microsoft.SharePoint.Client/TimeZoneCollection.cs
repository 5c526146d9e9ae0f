// Stands in for Microsoft.SharePoint.Client.TimeZoneCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class TimeZoneCollection : ClientObjectCollection<TimeZone>
    {
        public TimeZone GetById(int id) { return Member(zones => zones.FirstOrDefault(z => Equals(ServerValues.Read(z, "ID"), id))); }
    }
}

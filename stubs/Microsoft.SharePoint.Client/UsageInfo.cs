// Stands in for Microsoft.SharePoint.Client.UsageInfo of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class UsageInfo
    {
        public long Storage { get; set; }
        public double StoragePercentageUsed { get; set; }
        public long Visits { get; set; }
        public long Hits { get; set; }
        public long Bandwidth { get; set; }
        public long DiscussionStorage { get; set; }
    }
}

/*
 * Configures a storage trend report and adjusts its cached-data SQL template. ProcessAuxilliary
 * turns group-by on when given more than three entries. GetSQL4Cached, which must run after it for
 * that to take effect, fills the @MORGROUPBY and @ISANL placeholders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Belvovan.CommonCore;
using Belvovan.CPCommon;

namespace Belvovan.Core.Logic.Operations
{
    public class SiteStorageTrendOperation : OperationBase
    {
        private bool includeGroupBy;

        public SiteStorageTrendOperation()
            : base()
        {
            AlwaysProcessSiteCollectionLive = false;
            ProcessStorage = true;
            ProcessSiteStorage = true;
            SCLevelReport = true;
            ProcessDatesParm = true;
            ProcessDatesParmRange = true;
            CalculateDiscoveryOffset = true;
        }


        public override void GetSQL4Cached(StringBuilder sb, string guid, string type, Dictionary<string, object> hshParm)
        {
            // With group-by on, the WAP and SITE columns of xcTopHierarchy are inserted, trailing
            // comma included. Otherwise this placeholder and @ISANL become empty.
            string addGroupBies = includeGroupBy ? "xcTopHierarchy.WAP,xcTopHierarchy.SITE," : "";
            sb.Replace("@MORGROUPBY", addGroupBies);
            sb.Replace("@ISANL", "");
            this.SiteLevelReport = true;
        }

        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            if (sAuxilliary == null)
            {
                return null;
            }
            if (sAuxilliary.Length > 3)
            {
                includeGroupBy = true;
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using Belvovan.CommonCore.DataContracts.REST.Dashboard;

namespace Belvovan.SPAccessCore.Dashboard
{
    /// <summary>
    /// The dashboard figures of one user (summary tiles, site counts by day, site collection
    /// sizes), kept in memory between the calculation and the tiles that show them.
    /// </summary>
    public class DashboardContainer
    {
        private static readonly Dictionary<string, DashboardContainer> containers = new Dictionary<string, DashboardContainer>(StringComparer.OrdinalIgnoreCase);

        public bool isDataAvailable;
        public bool isInProcess;

        public List<SiteCount> SiteCounts = new List<SiteCount>();
        public List<SCSize> SCSizes = new List<SCSize>();
        public List<SummaryElement> Summary = new List<SummaryElement>();

        /// <summary>The container of the user, made empty on first use.</summary>
        public static DashboardContainer GetContainer(string user)
        {
            lock (containers)
            {
                DashboardContainer container;
                if (!containers.TryGetValue(user ?? string.Empty, out container))
                {
                    container = new DashboardContainer();
                    containers[user ?? string.Empty] = container;
                }
                return container;
            }
        }

        /// <summary>Adds a summary tile (its caption, value and image).</summary>
        public void AddSummaryData(string name, string value, string image)
        {
            lock (Summary)
            {
                Summary.Add(new SummaryElement(name, value, image));
            }
        }

        /// <summary>Drops the figures before they are calculated again.</summary>
        public void Empty()
        {
            lock (Summary) { Summary = new List<SummaryElement>(); }
            lock (SiteCounts) { SiteCounts = new List<SiteCount>(); }
            lock (SCSizes) { SCSizes = new List<SCSize>(); }
            isDataAvailable = false;
        }
    }
}

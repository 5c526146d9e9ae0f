/*
 * View model for the dashboard page. It keeps the session id handed over by the controller and
 * builds the link list the view shows, appending that id to every link URL. It also reports the
 * current user's site count and whether data is available, returning 0 or false whenever the
 * container lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using galsaRio.Logic;
using Belvovan.Core.Logic;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.Dashboard;
using Belvovan.SPAccessAdmin;

namespace xcAdmin.Areas.UI.Models
{
    public class Links
    {
        private string m_Session;

        /// <summary>
        /// Filled by GetDashboardLinks. Calling that method twice appends the same links again,
        /// because the list is never cleared.
        /// </summary>
        public List<DashboardData> DashboardLinks = new List<DashboardData>();

        public Links(string sessionId)
        {
            this.m_Session = sessionId;
        }

        public List<DashboardData> GetDashboardLinks()
        {
            var CPLinks = Common.GetLinks();
            var nLinks = CPLinks.Count;

            for (var i = 0; i < nLinks; i++)
            {
                AddDashboardElement(CPLinks, i);
            }
            return this.DashboardLinks;
        }

        private void AddDashboardElement(List<DashboardData> CPLinks, int i)
        {
            var e = new DashboardData();
            // The URL is plain concatenation: layouts root, then the configured link URL, then the
            // session id, with no separator inserted between them.
            e.URL = galsaRio.Logic.CoreCommon.FSLayoutsBelvovan() + CPLinks[i].URL + this.m_Session;
            e.Description = GetDescription(CPLinks[i].Description);

            // The first link, and any link whose resolved text contains Site Provisioning, opens
            // in a new window. All other links replace the current page.
            if (i == 0 || e.Description.Contains("Site Provisioning"))
            {
                e.Target = "_blank";
            }
            else
            {
                e.Target = "_self";
            }

            this.DashboardLinks.Add(e);
        }

        private string GetDescription(string linkDescription)
        {
            var result = linkDescription;

            // A leading underscore marks a resource key: _Foo is looked up as Foo. Any other text
            // is used as written.
            if (linkDescription.StartsWith("_"))
            {
                result = Traverse.ResourceManager.GetString(linkDescription.Substring(1));
            }

            return result;
        }


        public int GetSiteCount()
        {
            var nSiteCount = 0;
            try
            {
                nSiteCount = DashboardContainer.GetContainer(SPAccessC.GetUserName()).SiteCounts.Count;

            }
            catch { }
            return nSiteCount;
        }

        public bool DataAvailable()
        {
            var isAvailable = false;
            try
            {
                var container = DashboardContainer.GetContainer(SPAccessC.GetUserName());
                isAvailable = (container != null) && container.isDataAvailable;
            }
            catch { }
            return isAvailable;
        }

    }
}

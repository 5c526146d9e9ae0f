/*
 * Represents a site collection found either by Guid or by URL, and records both from the shared
 * SPAccessC.HostedSiteCollections map or, if the map lacks it, from a client-context query on the
 * base class's site object. The root web is created on first access and then reused by WebCount,
 * GetUser, both GetWeb overloads and GetAllWebs. GetAllWebs walks the web tree recursively and
 * returns the root and all of its descendants as one flat list. Building from a URL can add a
 * newly found site to HostedSiteCollections, so later lookups by Guid find it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore.ClientOM;
namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPSiteWS : CPSiteClient
    {
        private CPWebWS rootWeb;
        private Guid id;
        private string url;

        /// <summary>
        /// Lookup order: a Guid already in HostedSiteCollections takes its stored URL, Guid.Empty
        /// stands for the primary site collection, and any other Guid throws.
        /// </summary>
        public CPSiteWS(Guid siteGuid)
            : base(siteGuid, false)
        {
            if (SPAccessC.HostedSiteCollections.ContainsKey(siteGuid))
            {
                url = SPAccessC.HostedSiteCollections[siteGuid];
            }
            else if (siteGuid == Guid.Empty)
            {
                url = SPAccessC.GetPrimarySiteCollectionUrl();
                // A server round trip happens only when Id is not already loaded on the client
                // object.
                if (!site.IsPropertyAvailable("Id"))
                {
                    context.Load(site, s => s.Id);
                    context.ExecuteQuery();

                }
                // The real Guid replaces Guid.Empty, so ID never reports the empty Guid for the
                // primary site.
                siteGuid = site.Id;
            }
            else
            {
                throw new InvalidOperationException("No site collection is found with the Guid:" + siteGuid.ToString());
            }
            this.id = siteGuid;
            return;
        }
        public CPSiteWS(string siteUrl)
            : base(siteUrl, false)
        {
            if (string.IsNullOrEmpty(siteUrl) == true)
            {
                throw new InvalidOperationException("URL cannot be null or Empty");
            }
            Guid siteGuid = SPAccessC.HostedSiteCollections.FirstOrDefault(x => x.Value.ToLower().Trim().Equals(siteUrl.ToLower().Trim())).Key;
            if (siteGuid.Equals(Guid.Empty))
            {
                try
                {
                    context.Load(site, s => s.Id, s => s.Url, s => s.ServerRelativeUrl, s => s.RootWeb);
                    context.ExecuteQuery();
                    siteGuid = site.Id;
                    if (!siteGuid.Equals(Guid.Empty))
                    {
                        // A new Guid is registered with the lowercased URL. A Guid that is already
                        // known replaces the caller's URL with the stored one, so Url keeps the
                        // form held in the map.
                        if (!SPAccessC.HostedSiteCollections.ContainsKey(siteGuid))
                        {   
                            SPAccessC.HostedSiteCollections.Add(siteGuid, siteUrl.ToLower());
                        }
                        else
                        {
                            siteUrl = SPAccessC.HostedSiteCollections[siteGuid];
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the query or the registration is written to the console and
                    // rethrown as InvalidOperationException with the URL appended; the original
                    // exception type is not kept.
                    Console.WriteLine(e.Message);

                    throw new InvalidOperationException(e.Message + " at: " + siteUrl);
                }

                // A query that succeeds but returns an empty Id also fails construction.
                if (siteGuid.Equals(Guid.Empty))
                {
                    throw new InvalidOperationException("No site collection found with the Url:" + siteUrl);
                }
            }
            this.url = siteUrl;
            this.id = siteGuid;
        }

        public override int WebCount()
        {
            // Counts only the root's direct children as returned by GetWebs; it includes neither
            // deeper webs nor the root itself.
            return RootWeb.GetWebs().Count;
        }
        public override Guid ID
        {
            get
            {
                return this.id;
            }
        }
        public override string Url
        {
            get
            {
                return this.url;
            }
        }

        public override IxcCPWeb RootWeb
        {
            get
            {

                if (this.rootWeb == null)
                {
                    // Built once and cached; every later call returns the same instance.
                    rootWeb = new CPWebWS(ID, Url, null) { IsRootWeb = true };
                }
                return rootWeb;
            }
        }

        public override Belvovan.SPObjects.IxcCPUser GetUser(string login)
        {
            // Linear, case-sensitive match on login against the root web's SiteUsers; returns null
            // when no user matches.
            return RootWeb.SiteUsers.FirstOrDefault(x => x.Login == login);

        }
        public override IxcCPWeb GetWeb(Guid guid)
        {
            // Comparing with the root first forces the root web to be created. Guid.Empty maps to
            // the "/cpconfig" web under the site URL, and any other Guid is resolved by
            // CommonWS.GetWebById.
            if (RootWeb.ID == guid)
                return this.RootWeb;
            if (guid == Guid.Empty)
                return new CPWebWS(this.ID, this.Url + "/cpconfig", true);

            return CommonWS.GetWebById(guid, this.ID);
        }
        public override IxcCPWeb GetWeb(string webUrl)
        {
            // An exact string match is needed; any other spelling of the root URL gets a new
            // CPWebWS instead of the cached root.
            if (this.RootWeb.Url == webUrl)
                return this.RootWeb;

            return new CPWebWS(this.ID, webUrl, true);
        }
        /// <summary>
        /// Depth-first, parent-before-child order: a root R with children A (which has child A1)
        /// and B gives R, A, A1, B.
        /// </summary>
        public override List<IxcCPWeb> GetAllWebs()
        {
            List<IxcCPWeb> webs = new List<IxcCPWeb>();
            webs.Add(RootWeb);
            foreach (IxcCPWeb web in RootWeb.GetWebs())
            {
                var subsites = GetSubsites(web);
                webs.AddRange(subsites);
            }
            return webs;
        }
        /// <summary>
        /// Returns the web itself followed by its whole subtree. A null or empty child list ends
        /// the recursion.
        /// </summary>
        private List<IxcCPWeb> GetSubsites(IxcCPWeb web)
        {
            List<IxcCPWeb> subsites = new List<IxcCPWeb>() { web };
            var ChildWebs = web.GetWebs();
            if (ChildWebs != null && ChildWebs.Count > 0)
            {
                foreach (IxcCPWeb subweb in ChildWebs)
                {
                    var subsubsites = GetSubsites(subweb); //here for each subsite we are trying to get all their subsites.
                    subsites.AddRange(subsubsites);
                }
            }
            return subsites;
        }
    }
}

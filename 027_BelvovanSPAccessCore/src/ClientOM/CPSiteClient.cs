/*
 * Presents a client-object-model site collection as IxcCPSite, holding one ClientContext and its
 * Site for the wrapper's lifetime. The constructors either build the context from a site ID or URL
 * and optionally load Id, Url, ServerRelativeUrl and RootWeb, or take an existing context or site.
 * Getters check IsObjectPropertyInstantiated and query only when a value is missing, so reads
 * after the first need no round trip. The root web wrapper is created lazily and reused by user
 * lookups, the web tree walk and Update, and Dispose releases it together with the context.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Linq;
using galsaRio;
using galsaRio.Logic;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;
using site = Microsoft.SharePoint.Client;
using web = Microsoft.SharePoint.Client;
using taxonomy = Microsoft.SharePoint.Client.Taxonomy;
using Belvovan.SPAccessCore.CPObjects.ClientOM;
using Belvovan.CPCommon;
using System.Security.Permissions;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// This declarative demand requires every caller of the class to hold full trust under code
    /// access security.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class CPSiteClient : IxcCPSite, IDisposable
    {
        /// <summary>
        /// All queries this wrapper makes run through this single context and the Site proxy taken
        /// from it.
        /// </summary>
        public site.Site site;
        public site.ClientContext context;

        /// <summary>
        /// The cached root web wrapper is built on first RootWeb access and disposed in Dispose.
        /// </summary>
        CPWebClient rootWeb;

        public CPSiteClient(Guid siteGuid)
            : this(siteGuid, true)
        { }

        #region Constructor

        /// <summary>
        /// With loadSite false, no round trip happens here; the getters below fetch each property
        /// the first time it is read.
        /// </summary>
        public CPSiteClient(Guid SiteGuid, bool loadSite)
        {
            context = SPAccessClientC.GetClientContext(SiteGuid);
            site = context.Site;
            if (loadSite)
            {
                context.Load(site, s => s.Id, s => s.Url, s => s.ServerRelativeUrl, s => s.RootWeb);
                context.ExecuteQuery();
            }
        }

        public CPSiteClient(string siteUrl, bool loadSite)
        {
            context = SPAccessClientC.GetClientContext(siteUrl);
            site = context.Site;
            if (loadSite)
            {
                context.Load(site, s => s.Id, s => s.Url, s => s.ServerRelativeUrl, s => s.RootWeb);
                context.ExecuteQuery();
            }
        }

        /// <summary>
        /// This constructor always loads the same four site fields, with no option to skip the
        /// query.
        /// </summary>
        public CPSiteClient(site.ClientContext aContext)
        {
            context = aContext;
            site = context.Site;
            context.Load(site, s => s.Id, s => s.Url, s => s.ServerRelativeUrl, s => s.RootWeb);
            context.ExecuteQuery();
        }

        /// <summary>
        /// No query is issued here; the getters load site properties on demand through the given
        /// context.
        /// </summary>
        public CPSiteClient(site.Site asite, site.ClientContext acontext)
        {
            context = acontext;
            site = asite;
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The root web is disposed only while a context exists, and always before that
                // context.
                if (context != null)
                {
                    if (rootWeb != null)
                    {
                        rootWeb.Dispose();
                    }
                    context.Dispose();
                }
            }
        }

        public virtual int WebCount()
        {
            return site.RootWeb.Webs.Count;
        }

        #region IxcCPSite members
        public virtual Guid ID
        {
            get
            {
                // Id is fetched only when it is still unloaded, as after a constructor that ran
                // with loadSite false.
                if (!site.IsObjectPropertyInstantiated("Id"))
                {
                    context.Load(site, s => s.Id);
                    context.ExecuteQuery();
                }
                return site.Id;
            }
        }

        public long QuotaStorageMaximumLevel
        {
            get { return 0; }
        }

        public long QuotaStorageWarningLevel
        {
            get { return 0; }
        }

        public string PortalName
        {
            get { return null; }
        }

        public string PortalUrl
        {
            get { return null; }
        }

        public string ServerRelativeUrl
        {
            get
            {
                if (!site.IsObjectPropertyInstantiated("ServerRelativeUrl"))
                {
                    context.Load(site, s => s.ServerRelativeUrl);
                    context.ExecuteQuery();
                }
                return site.ServerRelativeUrl;
            }
        }

        public virtual string Url
        {
            get
            {
                if (!site.IsObjectPropertyInstantiated("Url"))
                {
                    context.Load(site, s => s.Url);
                    context.ExecuteQuery();
                }
                return site.Url;
            }
        }

        public DateTime LastContentModifiedDate
        {
            get { return DateTime.MinValue; }
        }

        public DateTime LastSecurityModifiedDate
        {
            get { return DateTime.MinValue; }
        }

        /// <summary>
        /// Delegates to the root web, which is created and loaded on first use.
        /// </summary>
        public Boolean AllowUnsafeUpdates
        {
            get { return RootWeb.AllowUnsafeUpdates; }
            set { RootWeb.AllowUnsafeUpdates = value; }
        }

        public String ContentDatabaseConnectionString
        {
            get { return String.Empty; }
        }

        public site.Site GetSite
        {
            get
            {
                return site;
            }
        }
        #endregion

        #region IxcCPSite Members

        public virtual IxcCPWeb RootWeb
        {
            get
            {
                if (rootWeb == null)
                {
                    // The wrapper is built from the site's RootWeb proxy and loaded through this
                    // context once; later reads reuse it.
                    rootWeb = new CPWebClient(site, site.RootWeb);
                    CPWebClient.LoadWeb(rootWeb.GetWeb(), context);
                }
                return rootWeb;
            }
        }

        /// <summary>
        /// Get the wap of the current web site
        /// </summary>
        /// <returns></returns>
        public IxcCPWap GetWap()
        {
            return CPWapHosted.Instance;
        }

        public site.ClientContext GetContext()
        {
            return this.context;
        }

        #region IxcCPSite Members


        public virtual IxcCPUser GetUser(String login)
        {
            web.User user = null;
            // If the user with the corresponding login
            // is not found in the site collection, 
            // catch the exception and stop it from propagating.
            try
            {
                // EnsureUser resolves the login against the root web, and ExecuteQuery runs the
                // lookup and the load as one request.
                user = site.RootWeb.EnsureUser(login);
                context.Load(user);
                context.ExecuteQuery();
            }
            catch
            {
                user = null;
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "IxcCPUser GetUser: User " + login + "is not found at the site with Guid " + site.Id, SPAccessC.SPAccessSwitch);
            }

            if (user != null)
            {
                // The user wrapper is tied to the root web wrapper, which is created on first use
                // if needed.
                return new CPUserClient(user, (CPWebClient)(this.RootWeb));
            }
            else
            {
                return null;
            }
        }

        public virtual IxcCPWeb GetWeb(Guid guid)
        {
            web.Web innerWeb = site.OpenWebById(guid);
            // GetWeb loads the web before wrapping it. OpenWeb below instead wraps the web with
            // the context and does not load it.
            CPWebClient.LoadWeb(innerWeb, context);
            return new CPWebClient(site, innerWeb);
        }

        public virtual IxcCPWeb GetWeb(String webUrl)
        {
            web.Web innerWeb = site.OpenWeb(webUrl);
            CPWebClient.LoadWeb(innerWeb, context);
            return new CPWebClient(site, innerWeb);
        }
        #endregion

        public CPLock GetLock()
        {
            return 0;
        }



        #endregion

        #region IxcUnsafe<site.Site> Members

        public string MakeFullUrl(string ServerRelativeUrl)
        {
            Uri siteUri = new Uri(Url);
            // The site URL keeps only its scheme, host and port, and the argument is appended as
            // it is. The argument must therefore start with a slash and already include any site
            // path.
            return siteUri.GetLeftPart(UriPartial.Authority) + ServerRelativeUrl;
        }


        #endregion

        #region IxcCPSite Members


        public long GetStorage(out double PercentageUsed)
        {
            if (!site.IsObjectPropertyInstantiated("Usage"))
            {
                // Usage is loaded once; both values below are then read from that same usage
                // object.
                context.Load(site, s => s.Usage);
                context.ExecuteQuery();
            }

            PercentageUsed = site.Usage.StoragePercentageUsed;

            return site.Usage.Storage;
        }

        public bool AllowRssFeeds
        {
            get { throw new NotImplementedException(); }
        }

        public Dictionary<string, bool> GetSPDesignerSettings()
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, object> GetSPAuditLogTrimmingSettings()
        {
            throw new NotImplementedException();
        }

        public IxcCPWeb OpenWeb(string strUrl)
        {
            Web web = this.site.OpenWeb(strUrl);
            // Unlike GetWeb, the web is wrapped with the context and is not loaded here.
            return web == null ? null : new CPWebClient(this.context, web);
        }

        public IxcCPWeb OpenWeb(Guid gWebId)
        {
            Web web = this.site.OpenWebById(gWebId);
            return web == null ? null : new CPWebClient(this.context, web);
        }

        #endregion

        #region IxcCPSite Members


        public IxcCPWap WebApplication
        {
            get { return this.GetWap(); }
        }

        public IxcCPUser Owner
        {
            get
            {
                if (!site.IsObjectPropertyInstantiated("Owner"))
                {
                    // Only the owner's Id, Email, PrincipalType, Title and LoginName are requested
                    // before the user wrapper is built.
                    context.Load(site.Owner, s => s.Id, s => s.Email, s => s.PrincipalType, s => s.Title, s => s.LoginName);
                    context.ExecuteQuery();
                }
                return new CPUserClient(site.Owner, (CPWebClient)(this.RootWeb));
            }
        }

        #endregion

        #region IxcCPSite Members


        public IxcCPChangeCollection GetChanges(IxcCPChangeQuery query)
        {
            // The query must be a CPChangeQueryClient; any other implementation makes this cast
            // throw InvalidCastException.
            ChangeCollection changes = this.site.GetChanges(((CPChangeQueryClient)query).GetSharePointObject());
            context.Load(changes);
            context.ExecuteQuery();
            return new CPChangeCollectionClient(changes);
        }

        #endregion

        /// <summary>
        /// This method gets the list of all Web's
        /// under this current site collection.
        /// </summary>
        /// <returns>list of webguids</returns>
        public List<Guid> AllWebGuids()
        {
            // The IDs come from GetAllWebs, so they follow its order: the root first, then each
            // subtree depth-first.
            return getAllWebGuids(context.Web);
        }

        private List<Guid> getAllWebGuids(Web oWebsite)
        {
            List<Guid> arrWebGUIDs = new List<Guid>();
            List<IxcCPWeb> webs = GetAllWebs();
            if (webs.Count > 0)
            {
                foreach (IxcCPWeb web in webs)
                {
                    arrWebGUIDs.Add(web.ID);
                }
            }
            return arrWebGUIDs;
        }

        public virtual List<IxcCPWeb> GetAllWebs()
        {
            List<IxcCPWeb> AllWebs = new List<IxcCPWeb>();
            // The root comes first, then each top-level subweb followed by its whole subtree. For
            // example, a root R with children A (which has child A1) and B gives R, A, A1, B.
            AllWebs.Add(this.RootWeb);
            foreach (IxcCPWeb ow in this.RootWeb.GetWebs())
            {
                List<IxcCPWeb> theseWebs = this.GetSubsites(ow);
                AllWebs.AddRange(theseWebs);
            }
            return AllWebs;
        }

        private List<IxcCPWeb> GetSubsites(IxcCPWeb web)
        {
            // Each web is listed before its descendants, and a null or empty child list ends the
            // recursion.
            List<IxcCPWeb> myWebs = new List<IxcCPWeb>() { web };
            List<IxcCPWeb> childWebs = web.GetWebs();
            if (childWebs != null && childWebs.Count > 0)
            {
                foreach (IxcCPWeb childWeb in childWebs)
                {
                    List<IxcCPWeb> theseWebs = GetSubsites(childWeb);
                    myWebs.AddRange(theseWebs);
                }
            }
            return myWebs;
        }

        public void Update()
        {
            // Creates the root web wrapper if needed, then runs ExecuteQuery to send whatever its
            // Update queued on this context.
            this.RootWeb.Update();
            context.ExecuteQuery();
        }
    }
}

/*
 * Wraps an SPSite behind IxcCPSite and IDisposable, resolving it from a site GUID, a URL or an
 * existing SPSite, and exposes its properties, webs, users, lock, change log and settings through
 * wrapper types. An empty GUID selects the configuration root site through the current SharePoint
 * context, and that site is flagged so Dispose leaves it open; every other construction path that
 * yields a site lets Dispose release it. Webs opened here are handed out as CPWeb wrappers.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using Belvovan.SPObjects;
using System.Diagnostics;
using galsaRio.Logic;
using Belvovan.CPCommon;

namespace Belvovan.SPAccessCore
{
    public class CPSite : IxcCPSite, IDisposable
    {
        #region Members
        /// <summary>
        /// The wrapped site; null when an empty GUID was given and no SharePoint context could be
        /// obtained.
        /// </summary>
        private SPSite site;
        //flag that specifies whether site is current site and shouldn't be disposed
        private bool isCurrentSite;
        #endregion

        public CPSite(Guid SiteGuid)
        {
            // With an existing context, the root comes from GetCPConfigurationRootSiteOld;
            // otherwise a context is created first and, if one now exists,
            // GetCPConfigurationRootSite is used. In both cases the site is marked as the current
            // site so Dispose skips it.
            if (SiteGuid == Guid.Empty)
            {
                if (SPContext.Current != null)
                {
                    site = SPAccessC.GetCPConfigurationRootSiteOld().Site;
                    isCurrentSite = true;
                    return;
                }
                else
                    SPAccessC.CreateSPContextIfNull();

                if (SPContext.Current != null)
                {
                    site = SPAccessC.GetCPConfigurationRootSite().Site;
                    isCurrentSite = true;
                }
                else
                    site = null;
            }
            else
            {
                // Always create new site object in the case to don't be used cached one.
                // When GUID is published at first time then it was created new WSP and a new GUID
                // but actually web app already could exist and form Objects Model cache could keep old site
                // with empty GUID  -- in the case an exception occure...
                bool WorkingZoneisInternetNetwork = false;
                // GetWorkingZone is asked for the zone with its flag set to false.
                site = new SPSite(SiteGuid, SPAccessC.GetWorkingZone(WorkingZoneisInternetNetwork));
            }
        }

        /// <summary>
        /// isCurrentSite stays false, so disposing this wrapper disposes the SPSite passed in.
        /// </summary>
        public CPSite(SPSite asite)
        {
            site = asite;
        }

        public CPSite(string URL)
        {
            site = new SPSite(URL);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work: a current-context site or a null site is left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (!isCurrentSite && site != null)
                        site.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// Counts only the direct child webs of the root web, not every web in the site collection.
        /// </summary>
        public int WebCount()
        {
            return site.RootWeb.Webs.Count;
        }

        #region IxcCPSite Members

        public Guid ID
        {
            get { return site.ID; }
        }

        public long QuotaStorageMaximumLevel
        {
            get { return site.Quota.StorageMaximumLevel; }
        }

        public long QuotaStorageWarningLevel
        {
            get { return site.Quota.StorageWarningLevel; }
        }

        public string PortalName
        {
            get { return site.PortalName; }
        }

        public string PortalUrl
        {
            get { return site.PortalUrl; }
        }

        public string ServerRelativeUrl
        {
            get { return site.ServerRelativeUrl; }
        }

        public string Url
        {
            get { return site.Url; }
        }

        public DateTime LastContentModifiedDate
        {
            get { return site.LastContentModifiedDate; }
        }

        public DateTime LastSecurityModifiedDate
        {
            get { return site.LastSecurityModifiedDate; }
        }

        public bool AllowUnsafeUpdates
        {
            get { return site.AllowUnsafeUpdates; }
            set { site.AllowUnsafeUpdates = value; }
        }

        public string ContentDatabaseConnectionString
        {
            get { return site.ContentDatabase.DatabaseConnectionString; }
        }

        /// <summary>
        /// Saves the root web through a fresh CPWeb made by RootWeb.
        /// </summary>
        public void Update()
        {
            this.RootWeb.Update();
        }

        public SPSite GetSPSite()
        {
            return site;
        }

        public IxcCPWap GetWap()
        {
            return CPWapClassic.GetInstance(this.site);
        }
        #endregion

        #region IxcCPSite Members


        /// <summary>
        /// A new CPWeb is made on every read, paired with this site.
        /// </summary>
        public IxcCPWeb RootWeb
        {
            get { return new CPWeb(site, site.RootWeb); }
        }

        #endregion

        #region IxcCPSite Members
        public IxcCPWeb GetWeb(Guid guid)
        {
            SPWeb resultingWeb = site.OpenWeb(guid);
            return new CPWeb(site, resultingWeb);
        }

        /// <summary>
        /// Unlike the GUID overload, the web is wrapped without the parent site.
        /// </summary>
        public IxcCPWeb GetWeb(string webUrl)
        {
            return new CPWeb(site.OpenWeb(webUrl));
        }

        /// <summary>
        /// Any exception from the lookup, such as an unknown login, is logged as a warning and the
        /// method returns null.
        /// </summary>
        public IxcCPUser GetUser(string login)
        {
            SPUser user = null;
            try
            {
                user = site.RootWeb.SiteUsers[login];
            }
            catch (Exception)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning, "IxcCPUser GetUser: User " + login + "is not found at the site with Guid " + site.ID, SPAccessC.SPAccessSwitch);
            }

            if (user != null)
                return new CPUser(user);
            else
                return null;
        }
        #endregion

        #region IxcCPSite Members


        public CPLock GetLock()
        {
            return SPAccessC.GetLock(this.site);
        }

        public string MakeFullUrl(string ServerRelativeUrl)
        {
            return site.MakeFullUrl(ServerRelativeUrl);
        }

        public bool AllowRssFeeds
        {
            get { return site.AllowRssFeeds; }
        }

        public Dictionary<string, bool> GetSPDesignerSettings()
        {
            return CoreSPCompatible.GetSPDesignerSettingsForSite(site);
        }

        public Dictionary<string, object> GetSPAuditLogTrimmingSettings()
        {
            return CoreSPCompatible.GetSPAuditLogTrimmingSettingsForSite(site);
        }
        #endregion

        /// <summary>
        /// Both OpenWeb overloads return null only if SharePoint hands back no web; exceptions
        /// thrown by OpenWeb itself are not caught.
        /// </summary>
        public IxcCPWeb OpenWeb(string strUrl)
        {
            SPWeb resultingWeb = site.OpenWeb(strUrl);

            if (resultingWeb != null)
                return new CPWeb(site, resultingWeb);
            return null;
        }

        public IxcCPWeb OpenWeb(Guid gWebId)
        {
            SPWeb resultingWeb = site.OpenWeb(gWebId);

            if (resultingWeb != null)
                return new CPWeb(site, resultingWeb);

            return null;
        }

        public IxcCPWap WebApplication
        {
            get { return SPAccessC.GetCPWap(site); }
        }

        public IxcCPUser Owner
        {
            get { return new CPUser(site.Owner); }
        }



        /// <summary>
        /// The query must be the classic CPChangeQuery; its SharePoint query runs against the whole
        /// site and the result is wrapped as a classic CPChangeCollection.
        /// </summary>
        public IxcCPChangeCollection GetChanges(IxcCPChangeQuery query)
        {
            return new CPObjects.Classic.CPChangeCollection(this.site.GetChanges(((CPObjects.Classic.CPChangeQuery)query).GetSharePointObject()));
        }



        /// <summary>
        /// Walks AllWebs and wraps every SPWeb it yields, in enumeration order, without passing the
        /// parent site.
        /// </summary>
        public List<IxcCPWeb> GetAllWebs()
        {
            List<IxcCPWeb> ixcCPWebCollecction = new List<IxcCPWeb>();

            foreach (SPWeb web in site.AllWebs)
            {
                CPWeb cPWeb = new CPWeb(web);
                ixcCPWebCollecction.Add(cPWeb);
            }

            return ixcCPWebCollecction;
        }


    }
}

/*
 * Wraps a SharePoint web application (SPWebApplication) behind the IxcCPWap interface. The static
 * GetInstance overloads resolve the working URL zone through SPAccessC and pass the web
 * application and zone to the constructor. The constructor records the id, display name, zone URL
 * and configured flag once. Site counts, site lists, application pool details, policies and change
 * log settings are read from the wrapped SPWebApplication each time they are accessed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Belvovan.CPCommon;

namespace Belvovan.SPAccessCore
{
    public class CPWapClassic : CPBaseObject<SPWebApplication>, IxcCPWap
    {
        /// <summary>
        /// Uses the zone returned by SPAccessC.GetWorkingZone, and returns null when the persisted
        /// object is not an SPWebApplication.
        /// </summary>
        public static IxcCPWap GetInstance(SPPersistedObject wap)
        {
            SPUrlZone zone = SPAccessC.GetWorkingZone();
            return GetInstance(wap, zone);
        }

        /// <summary>
        /// Wraps the web application that holds the given site collection, using the working zone.
        /// </summary>
        public static IxcCPWap GetInstance(SPSite site)
        {
            SPUrlZone zone = SPAccessC.GetWorkingZone();
            return GetInstance(site.WebApplication, zone);
        }

        /// <summary>
        /// Scans the web applications of the content service for a matching Id. It returns null
        /// when none matches; otherwise it wraps the first match in the working zone.
        /// </summary>
        public static IxcCPWap GetInstance(Guid wapId)
        {
            IxcCPWap cpWap = null;
            SPUrlZone zone = SPAccessC.GetWorkingZone();

            var wapList = from wap in SPWebService.ContentService.WebApplications where wap.Id.Equals(wapId) select wap;

            if (wapList.Count() >= 1)
                cpWap = GetInstance(wapList.First(), zone);
            return cpWap;
        }

        /// <summary>
        /// Every other overload ends here. The as-cast makes any persisted object other than an
        /// SPWebApplication return null instead of throwing.
        /// </summary>
        public static IxcCPWap GetInstance(SPPersistedObject wap, SPUrlZone zone)
        {
            SPWebApplication webApp = wap as SPWebApplication;
            if (webApp != null)
                return new CPWapClassic(webApp, zone);
            return null;
        }

        /// <summary>
        /// Shared by all instances; ClearWapCache replaces it with a new empty dictionary.
        /// </summary>
        static Dictionary<Guid, IxcCPWap> waps = new Dictionary<Guid, IxcCPWap>();

        private Guid id;
        private string url = string.Empty;
        private string displayName = string.Empty;

        private SPWebApplication spWAP;
        private bool isWebAppConfigured; // default is false

        /// <summary>
        /// Id, display name, URL and the configured flag are read once here, so later changes to
        /// the web application do not show in those properties. The default zone uses the GetWAPUrl
        /// overload without a zone argument; any other zone is passed through.
        /// </summary>
        public CPWapClassic(SPWebApplication wap, SPUrlZone zone)
        {
            id = wap.Id;
            spWAP = wap;
            displayName = SPAccessC.GetWAPName(spWAP);
            if (zone == SPUrlZone.Default)
            {
                url = SPAccessC.GetWAPUrl(spWAP);
            }
            else
            {
                url = SPAccessC.GetWAPUrl(spWAP, zone);
            }

            isWebAppConfigured = SPAccessC.IsWebAppConfigured(spWAP);
        }

        public Guid Id
        {
            get
            {
                return id;
            }
        }

        public string Url
        {
            get
            {
                return url;
            }
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        /// <summary>
        /// Read from the web application on each access, unlike the values captured in the
        /// constructor.
        /// </summary>
        public int SiteCount
        {
            get
            {
                return spWAP.Sites.Count;
            }
        }


        public bool IsAdministrationWebApplication
        {
            get
            {
                return spWAP.IsAdministrationWebApplication;
            }
        }



        public bool IsWebAppConfigured
        {
            get
            {
                return isWebAppConfigured;
            }
        }


        public string ApplicationPoolName
        {
            get
            {
                return spWAP.ApplicationPool.Name;
            }
        }


        public string ApplicationPoolUserName
        {
            get
            {
                return spWAP.ApplicationPool.Username;
            }
        }

        public IxcCPFarm Farm
        {
            get { return CPFarmClassic.Instance; }
        }

        /// <summary>
        /// Builds a new list on each call, with one CPSite per site collection in the web
        /// application.
        /// </summary>
        public List<IxcCPSite> Sites
        {
            get
            {
                List<IxcCPSite> objSiteList = new List<IxcCPSite>();
                foreach (SPSite site in spWAP.Sites)
                {
                    objSiteList.Add(new CPSite(site));
                }
                return objSiteList;
            }
        }

        /// <summary>
        /// Delegates to SPAccessC and passes this wrapper, so the display name is built from its
        /// properties; addCount is forwarded unchanged.
        /// </summary>
        public string GetDisplayName(bool addCount)
        {
            return SPAccessC.GetDisplayName(this, addCount);
        }

        #region IxcSPObject Members        

        public static void ClearWapCache()
        {
            waps = new Dictionary<Guid, IxcCPWap>();
        }

        public bool UseClaimsAuthentication
        {
            get { return CoreSPCompatible.UseClaimsAuthentication(spWAP); }
        }

        #endregion




        #region Additions for xcCopy Performance Boost
        public IxcCPPolicyCollection Policies
        {
            get { return new CPPolicyCollection(spWAP.Policies); }
        }

        /// <summary>
        /// Wraps only the policies defined for the given URL zone, whereas Policies wraps the web
        /// application's whole policy collection.
        /// </summary>
        public IxcCPPolicyCollection ZonePolicies(SPUrlZone zone)
        {
            return new CPPolicyCollection(spWAP.ZonePolicies(zone));
        }

        /// <summary>
        /// Gets the underlying Microsoft.SharePoint.Administration
        /// Web Application.  Should only be used if you absolutely
        /// cant find the method/class you need in the wrapper classes
        /// </summary>
        /// <returns>The underlying SharePoint web application</returns>
        public override SPWebApplication GetSharePointObject()
        {
            return spWAP;
        }

        #endregion

        public bool ChangeLogExpirationEnabled
        {
            get
            {
                return spWAP.ChangeLogExpirationEnabled;
            }
        }

        public TimeSpan ChangeLogRetentionPeriod
        {
            get
            {
                return spWAP.ChangeLogRetentionPeriod;
            }
        }

        /// <summary>
        /// Asks SharePoint to resolve the login as a user, security group, distribution list or
        /// SharePoint group within this web application; returns null when nothing resolves.
        /// </summary>
        public IxcCPPrincipalInfo ResolveWindowsPrincipal(string loginUser)
        {
            IxcCPPrincipalInfo ret = null;
            SPPrincipalInfo principalinfo = SPUtility.ResolveWindowsPrincipal(this.spWAP, loginUser, SPPrincipalType.User | SPPrincipalType.SecurityGroup | SPPrincipalType.DistributionList | SPPrincipalType.SharePointGroup, false);
            if (principalinfo != null)
            {
                ret = new Belvovan.SPAccessCore.CPObjects.Classic.CPPrincipalInfo(principalinfo);
            }
            return ret;
        }
    }
}

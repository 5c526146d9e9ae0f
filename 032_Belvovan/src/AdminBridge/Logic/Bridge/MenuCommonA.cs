/*
 * Runs the shared first-load steps of an admin page: configuration and claims setup, the page
 * access check, session creation, and license validation that produces a warning banner text.
 * PageLoad calls the page's own PageLoad first. The rest runs only on the first request, not on
 * postbacks, and its steps must keep their order, because the redirect for denied users happens
 * before any session is created or the license is read. The file also fetches the farm tree node
 * either locally or over WCF, and passes objects between pages by storing them in a cache under a
 * key that is added to the URL.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;

using Belvovan.Lib;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Details;

using System.Runtime.InteropServices;

using galsaRio.Logic;


using Belvovan.CommonCore;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint.Administration;
namespace Belvovan.AdminBridge.Logic.Bridge
{
    public class MenuCommonA
    {
        #region navigation

        public static string PageLoad(xcPage page, bool createSession)
        {
            string message = "";
            page.PageLoad();

            if (!page.IsPostBack)
            {

                // A SharePoint web counts as available when GetCurrentWeb does not throw; any
                // exception marks the page as not SharePoint-backed, so the configuration and
                // claims setup below is skipped.
                bool isSPBacked = true;
                try
                {
                    SPAccessA.GetCurrentWeb();
                }
                catch { isSPBacked = false; }

                // In client mode, settings are stored only when none are cached yet. In server
                // mode they are stored on every first load that creates a session. Either way a
                // SharePoint web must be available.
                if ((SPAccessCore.SPAccessC.isClientOM && ConfSetMethods.GetConfigSettings() == null && isSPBacked)
                    || (!SPAccessCore.SPAccessC.isClientOM && isSPBacked && createSession))
                {
                    SPACompatible.StoreConfigSettings(false);
                    SPAccessCore.SPAccessC.InitializeClaimsSettings();
                }



                // Runs as a non-admin check, so a user without access is redirected before any
                // session or license work happens.
                DetailsA.isPageAccessible(page, false);

                // if site perms, most of time user wont be farm admin, so they wont be able to access dashboard.
                if (!createSession
                    && !string.IsNullOrEmpty(page.Request.QueryString["DASHBOARD"])
                    && page.Request.QueryString["DASHBOARD"].ToLower() == "true"
                    )
                    createSession = true;
                                
                // A new session takes the page's unique id and the current user name; otherwise an
                // id passed as SessionId in the query string is reused, and with neither, the page
                // keeps its existing SessionId.
                if (createSession)
                {
                    Session.CreateSesion(page.GetUniqueId(), SPAccessA.GetUserName(), page.Request);
                    
                    page.SessionId = page.GetUniqueId();
                }
                else if (!string.IsNullOrEmpty(page.Request.QueryString["SessionId"]))
                {                    
                    page.SessionId = page.Request.QueryString["SessionId"];

                }
                if (!page.IsPostBack)
                {
                    xcStandardLib.BelvovanValue axval =
                        CPLicenseActivator.GetStamp(page.SessionId, galsaRio.Logic.Common.GetCPCurrentVersion(false), true);

                    // An unlicensed module stops the page with a LicenseException instead of
                    // returning a message.
                    if (!axval.isML(page.Request.Url.ToString()))
                    {
                        throw new LicenseException("This module is not licensed.");
                    }
                    // The warnings are gathered only when a session is created, so pages opened
                    // with an existing SessionId get no banner.
                    if (createSession && axval.LicenseExpiryWarning)
                    {
                        int days = axval.RemainingDaysForLicenseExpiry;
                        if (days == 0)
                        {
                            message = string.Format(CommonCore.xcAdminResources.YourLicenseWillExpireToday);
                        }
                        else
                        {
                            message = string.Format(CommonCore.xcAdminResources.YourLicenseWillExpireInNextDays,
                                axval.RemainingDaysForLicenseExpiry);
                        }
                    }

                    if (createSession && axval.UserWarning)
                    {
                        // The percentage is how far Users exceeds People: with People 100 and
                        // Users 120 it is (20 / 100) * 100 = 20. The decimal cast keeps the
                        // fraction from being truncated to zero by integer division, and People
                        // must be non-zero here.
                        message = (message == string.Empty)
                                      ? string.Format(CommonCore.xcAdminResources.UserWarning,
                                        axval.People,
                                        (int)(((axval.Users - axval.People) / (decimal)(axval.People)) * 100))
                                      : message +
                                        string.Format(CommonCore.xcAdminResources.UserWarning,
                                        axval.People,
                                        (int)(((axval.Users - axval.People) / (decimal)(axval.People)) * 100));
                    }

                    if (createSession && axval.ReactivationWarning)
                    {
                        // A negative day count means the reactivation allowance is used up, and
                        // zero gets its own "only today" text.
                        if (axval.RemainingDaysForReactivation >= 0)
                        {
                            int days = axval.RemainingDaysForReactivation;
                            if (days == 0)
                            {
                                message = (message == string.Empty)
                                              ? string.Format(
                                                CommonCore.xcAdminResources.YouHaveOnlyTodayToReactivateTheLicense)
                                              : message +
                                                string.Format(
                                                CommonCore.xcAdminResources.YouHaveOnlyTodayToReactivateTheLicense);
                            }
                            else
                            {
                                message = (message == string.Empty)
                                              ? string.Format(CommonCore.xcAdminResources.YouHaveDaysToReactivateTheLicense,
                                                axval.RemainingDaysForReactivation)
                                              : message +
                                                string.Format(CommonCore.xcAdminResources.YouHaveDaysToReactivateTheLicense,
                                                axval.RemainingDaysForReactivation);
                            }
                        }
                        else
                        {
                            message = (message == string.Empty)
                                          ? string.Format(
                                            CommonCore.xcAdminResources.ReactivationLimitExceeded)
                                          : message +
                                            string.Format(CommonCore.xcAdminResources.ReactivationLimitExceeded);
                        }
                    }

                    // The contact line is added only when at least one warning was collected, so a
                    // clean license returns an empty string.
                    message = (message != string.Empty) ? message + string.Format(CommonCore.xcAdminResources.PleaseContactBrabefenToUpdateYourLicense) : string.Empty;
                }
     
           }
            return message;
        }

        public static PTTreeNode GetFarmNodeMF(Guid farmGuid, PTTreeNode ndRoot, WindowsImpersonationContext ctx)
        {
            try
            {
                try
                {
                    // The home farm is read in-process. Any other farm is asked through its
                    // "NavigationService" WCF endpoint, with the configured navigation timeout as
                    // the operation timeout.
                    if (SPAccessA.IsHomeFarm(farmGuid.ToString()) )
                    {
                        ndRoot = quaveRex.Logic.CommonProcessing.CommonC.getFarmNode();
                    }
                    else
                    {
                        WCFClient aClient = galsaRio.Logic.Common.GetWCFClient(farmGuid.ToString(), "NavigationService");
                        aClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();

                        aClient.UseServiceClient<Belvovan.Services.INavigationService>((client) =>
                            {
                                 // The result is captured from inside the service callback, so
                                 // ndRoot keeps the caller's value if the call never completes.
                                 ndRoot = client.GetFarmNode();
                            }
                        );

                    }
                    
                }
                finally { if (ctx != null) ctx.Undo(); }
            }
            catch { }

            return ndRoot;
        }

        public static List<PTTreeNode> getParentsList(PTTreeNode nd)
        {
            return SPAccessA. getParentsList(nd);

        }



        /// <summary>
        /// Caches the object under a fresh key with the UI cache expiration and appends that key as
        /// XKey. For example, "list.aspx" becomes "list.aspx?XKey=k" and "list.aspx?id=1" becomes
        /// "list.aspx?id=1&amp;XKey=k". The receiving page must read the object before the cache
        /// entry expires.
        /// </summary>
        public static string PassObjectInURL(object oPassed,string sUrl  )
        {
            string sKey=xcCache.GenUniqueKey() ;

            xcCache.StoreCacheObject(oPassed, sKey, CoreCommon.GetUIChacheExpiration());
            string sParamAppender = "&";
            if (sUrl.IndexOf("?") == -1) sParamAppender = "?";


           return sUrl + sParamAppender + "XKey=" + sKey;
        }

        #endregion

    }
}

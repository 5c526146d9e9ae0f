namespace Belvovan.SPAccessCore
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Permissions;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.Web;
    using Belvovan.CommonCore;
    using Belvovan.SPAccessCore.ClientOM;
    using Belvovan.SPAccessCore.CPObjects;
    using Belvovan.SPAccessCore.CPObjects.Classic;
    using Belvovan.SPAccessCore.Web_Services;
    using Belvovan.SPObjects;
    using Microsoft.Office.RecordsManagement.Reporting;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Client.Taxonomy;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.Workflow;
    using galsaRio.Logic;

    /// <summary>Core class containing functions that have been implemented for SharePoint 2010 and SharePoint 2007 version compatibility.</summary>
    public class CoreSPCompatible
    {
        #region Public Methods
        /// <summary>
        /// Gets the version number.
        /// </summary>
        /// <value>The version number.</value>
        public static int VersionNumber
        {
            get { return SPVersion.Version; }
        }

        /// <summary>
        /// Gets the SPDesigner settings for the site.
        /// </summary>
        /// <param name="site">The SPSite that the information is required for.</param>
        /// <returns>dictionary of settings</returns>
        public static Dictionary<string, bool> GetSPDesignerSettingsForSite(SPSite site)
        {
            return SPAccess14C.GetSPDesignerSettingsForSite(site);
        }

        /// <summary>
        /// Sets the SPDesigner settings for the site.
        /// </summary>
        /// <param name="site">The SPSite to set the information for.</param>
        /// <param name="settings">RightsSPDesignerSettings dictionary to set the information in.</param>
        /// <returns>
        /// status message
        /// </returns>
        public static string SetSPDesignerSettingsForSite(SPSite site, Dictionary<string, bool> settings)
        {
            // Builds a status message, listing every setting that the web application blocks at
            // farm level, so the caller can tell which requested values were not applied.
            string message = "";
            List<string> lisDisabledSettings = new List<string>();
            // Each site flag is written only when its web application permits it. A blocked flag
            // is left unchanged and its key is recorded instead. The dictionary must still hold
            // all four keys, because each one is read only inside its permitted branch and a
            // missing key would throw there.
            if (site.WebApplication.AllowDesigner)
            {
                site.AllowDesigner = settings["EnableSPDesigner"];
            }
            else
            {
                lisDisabledSettings.Add("EnableSPDesigner");
            }
            if (site.WebApplication.AllowMasterPageEditing)
            {
                site.AllowMasterPageEditing = settings["EnableCustomizingMasterPages"];
            }
            else
            {
                lisDisabledSettings.Add("EnableCustomizingMasterPages");
            }
            if (site.WebApplication.AllowRevertFromTemplate)
            {
                site.AllowRevertFromTemplate = settings["EnableDetachingPages"];
            }
            else
            {
                lisDisabledSettings.Add("EnableDetachingPages");
            }
            if (site.WebApplication.ShowURLStructure)
            {
                site.ShowURLStructure = settings["EnableManagingSiteURLStructure"];
            }
            else
            {
                lisDisabledSettings.Add("EnableManagingSiteURLStructure");
            }

            if (lisDisabledSettings.Count == 0)
            {
                message = "SharePoint Designer Settings have been modified.";
            }
            else if (lisDisabledSettings.Count == 4)
            {
                message = "SharePoint Designer Settings were not modified. They are disabled at the web application level.";
            }
            else
            {
                // Partial case, for example "except 'EnableSPDesigner,EnableDetachingPages'" when
                // two of the four were blocked.
                message = "SharePoint Designer Settings have been modified except '" + string.Join(",", lisDisabledSettings.ToArray()) + "' as they were disabled at the web application level";
            }

            return message;
        }

        /// <summary>
        /// Gets the audit log trimming settings for the site.
        /// </summary>
        /// <param name="site">The SP site.</param>
        /// <returns></returns>
        public static Dictionary<string, object> GetSPAuditLogTrimmingSettingsForSite(SPSite site)
        {
            return SPAccess14C.GetSPAuditLogTrimmingSettingsForSite(site);
        }

        /// <summary>
        /// Sets the audit log trimming settings for the site.
        /// </summary>
        /// <param name="site">The SP site.</param>
        /// <param name="settings">The settings.</param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public static void SetSPAuditLogTrimmingSettingsForSite(SPSite site, Dictionary<string, object> settings)
        {
            // Throws if "TrimAuditLog" is missing or holds a non-bool. The trim flag is written
            // first, so a later failure in this method leaves it already applied.
            bool trimAuditLog = (bool)settings["TrimAuditLog"];
            site.TrimAuditLog = trimAuditLog;
            // Retention and the report location are written only when trimming is enabled. Turning
            // trimming off leaves the previous retention and location in place.
            if (trimAuditLog == true)
            {
                int numberOfDays = 0;
                // The value goes through ToString so that both ints and numeric strings are
                // accepted. A non-numeric value falls back to 0 instead of throwing. A null value
                // still throws here.
                if (int.TryParse(settings["TrimRetention"].ToString(), out numberOfDays))
                {
                    site.AuditLogTrimmingRetention = numberOfDays;
                }
                else
                {
                    site.AuditLogTrimmingRetention = 0;
                }

                // A null location becomes an empty string before it is passed on, so the callout
                // never receives null.
                string trimreportlocation = settings["ReportStorageLocation"] != null ? settings["ReportStorageLocation"].ToString() : string.Empty;
                AuditLogTrimmingReportCallout.SetAuditReportStorageLocation(site, trimreportlocation);
            }
        }

        /// <summary>
        /// Gets the specified ADGroup from the site depending on the current mode.
        /// </summary>
        /// <param name="site">The xcCPSite that the ADGroup is required for.</param>
        /// <param name="group">The string with the group name.</param>
        /// <returns>The xcCPUser representing the ADGroup.</returns>
        public static IxcCPUser GetAdGroupFromSite(IxcCPSite site, string group)
        {
            // In hosted mode the lookup is left to the site wrapper, and the server object model
            // below is never touched.
            if (SPAccessC.isOnline)
            {
                return site.GetUser(group);
            }

            SPWeb web = ((CPWeb)site.RootWeb).GetWeb();

            SPUser retGroup = null;

            // Matching ignores case and accepts either the login name or the display name. Only
            // domain groups are considered, and the first match wins.
            string groupL = group.ToLower();

            foreach (SPUser iUser in web.SiteUsers)
            {
                if (iUser.IsDomainGroup == true)
                {
                    if ((iUser.LoginName.ToLower() == groupL) || (iUser.Name.ToLower() == groupL))
                    {
                        retGroup = iUser;
                        break;
                    }
                }
            }

            // Returns null, not an exception, when no domain group matches.
            if (retGroup == null)
            { return null; }
            else
            { return new CPUser(retGroup); }
        }

        /// <summary>
        /// Handles conversion of the username to the proper claims based string for the webapplication.
        /// </summary>
        /// <param name="wap">the webapplication used for resolving the principal.</param>
        /// <param name="userName">The username to resolve.</param>
        /// <returns>The username with claims here.</returns>
        public static SPPrincipalInfo ResolveClaimsPrincipal(SPWebApplication wap, string userName)
        {
            return SPAccess14C.ResolveClaimsPrincipal(wap, userName);
        }

        /// <summary>
        /// Determines whether the specified user A is user B.
        /// </summary>
        /// <param name="userA">The user A.</param>
        /// <param name="userB">The user B.</param>
        /// <returns>
        /// <c>true</c> if the specified user A is user B; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreUsersEqual(SPUser userA, SPUser userB)
        {
            return SPAccess14C.AreUsersEqual(userA, userB);
        }

        /// <summary>
        /// Determines whether the specified user A is user B.
        /// </summary>
        /// <param name="userA">The user A.</param>
        /// <param name="userB">The user B.</param>
        /// <returns>
        /// <c>true</c> if the specified user A is user B; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreUsersEqual(string userA, string userB)
        {
            return SPAccess14C.AreUsersEqual(userA, userB);
        }

        /// <summary>
        /// Gets the encoded claim user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>the encoded string</returns>
        public static string GetEncodedClaimUser(string user)
        {
            return SPAccess14C.GetEncodedClaimUser(user);
        }

        /// <summary>
        /// Determines whether the specified input is a windows account.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>
        ///   <c>true</c> if [is windows account] [the specified loginname]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWindowsAccount(string input)
        {
            return SPAccess14C.IsWindowsAccount(input);
        }

        /// <summary>
        /// Returns the normalized name from the claimed username.
        /// </summary>
        /// <param name="spweb">The current web.</param>
        /// <param name="loginName">The claimed username.</param>
        /// <returns>The standard username</returns>
        public static string GetNormalizedNameFromClaim(SPWeb spweb, string loginName)
        {
            return SPAccess14C.GetNormalizedNameFromClaim(spweb, loginName);
        }

        /// <summary>
        /// Gets the normalized name from claim.
        /// </summary>
        /// <param name="spweb">The current web.</param>
        /// <param name="loginName">The claimed username.</param>
        /// <returns>The standard username</returns>
        public static string GetNormalizedNameFromClaim(IxcCPWeb spweb, string loginName)
        {
            return SPAccess14C.GetNormalizedNameFromClaim(spweb, loginName);
        }

        /// <summary>
        /// Gets the normalized name from claim.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        public static string GetNormalizedNameFromClaim(IxcCPWeb web, IxcCPUser user)
        {
            // A null user passes a null login to the resolver, whose result for null is decided
            // there.
            string loginName = (user == null) ? null : user.Login;
            return GetNormalizedNameFromClaim(web, loginName);
        }

        /// <summary>
        /// Gets the normalized name from claim.
        /// </summary>
        /// <param name="spweb">The current web.</param>
        /// <param name="user">The SharePoint user.</param>
        /// <returns></returns>
        public static string GetNormalizedNameFromClaim(SPWeb spweb, SPUser user)
        {
            string loginName = (user != null) ? user.LoginName : null;
            return SPAccess14C.GetNormalizedNameFromClaim(spweb, loginName);
        }

        /// <summary>
        /// Returns the normalized name from the claimed username.
        /// </summary>
        /// <param name="loginName">The claimed username.</param>
        /// <returns>The standard username</returns>
        public static string GetNormalizedNameFromClaim(string loginName)
        {
            // No web is given, so resolution runs without site context. The cast picks the SPWeb
            // overload over the IxcCPWeb one.
            return SPAccess14C.GetNormalizedNameFromClaim((SPWeb)null, loginName);
        }

        /// <summary>
        /// Returns the de-claimed username from the claimed username.
        /// </summary>
        /// <param name="spweb">The current web.</param>
        /// <param name="loginName">The claimed username.</param>
        /// <returns>The de-claimed username.</returns>
        public static string DeClaimName(SPWeb spweb, string loginName)
        {
            // Falls back to the raw login name when the name cannot be normalized, so the result
            // is never null unless the login name itself is null.
            return SPAccess14C.GetNormalizedNameFromClaim(spweb, loginName) ?? loginName;
        }

        /// <summary>
        /// Returns the de-claimed username from the claimed username.
        /// </summary>
        /// <param name="spweb">The current web.</param>
        /// <param name="loginName">The claimed username.</param>
        /// <returns>The de-claimed username.</returns>
        public static string DeClaimName(IxcCPWeb spweb, string loginName)
        {
            return SPAccess14C.GetNormalizedNameFromClaim(spweb, loginName) ?? loginName;
        }

        /// <summary>
        /// Declaims the name.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        public static string DeClaimName(IxcCPWeb web, IxcCPUser user)
        {
            string loginName = (user == null) ? null : user.Login;
            return DeClaimName(web, loginName);
        }

        /// <summary>
        /// Declaims the name.
        /// </summary>
        /// <param name="spweb">The current web.</param>
        /// <param name="user">The SharePoint user.</param>
        /// <returns></returns>
        public static string DeClaimName(SPWeb spweb, SPUser user)
        {
            string loginName = (user != null) ? user.LoginName : null;
            return SPAccess14C.GetNormalizedNameFromClaim(spweb, loginName) ?? loginName;
        }

        /// <summary>
        /// Returns the de-claimed username from the claimed username.
        /// </summary>
        /// <param name="loginName">The claimed username.</param>
        /// <returns>The de-claimed username.</returns>
        public static string DeClaimName(string loginName)
        {
            return SPAccess14C.GetNormalizedNameFromClaim((SPWeb)null, loginName) ?? loginName;
        }

        /// <summary>
        /// Determines whether the specified user name is an AD group or not.
        /// </summary>
        /// <param name="wap">The wap.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="adName">The AD name.</param>
        /// <returns>
        ///   <c>true</c> if the specified user name is an AD group; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsUserNameADGroup(SPWebApplication wap, string userName, out string adName)
        {
            return SPAccess14C.IsUserNameADGroup(wap, userName, out adName);
        }

        /// <summary>
        /// Determines whether the specified web WAP is claims enabled.
        /// </summary>
        /// <param name="site">The spWeb object.</param>
        /// <returns>
        ///   <c>true</c> if the specified spWeb is claims enabled; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsClaimsEnabled(SPSite site)
        {
            if (SPAccessC.isOnline == true)
            {
                // In hosted mode the site or URL is ignored. The answer depends only on whether
                // the HOSTEDUSERPREFIX app setting is non-empty.
                return isHostedClaimsEnabled();
            }
            return SPAccess14C.IsClaimsEnabled(site);
        }

        /// <summary>
        /// Determines whether the specified web WAP is claims enabled.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <returns></returns>
        public static bool IsClaimsEnabled(IxcCPSite site)
        {
            if (SPAccessC.isOnline == true)
            {
                return isHostedClaimsEnabled();
            }
            return SPAccess14C.IsClaimsEnabled(((CPSite)site).GetSPSite());
        }

        /// <summary>
        /// Determines whether [is claims enabled] [the specified URL].
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>
        ///   <c>true</c> if [is claims enabled] [the specified URL]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsClaimsEnabled(string url)
        {
            if (SPAccessC.isOnline == true)
            {
                return isHostedClaimsEnabled();
            }
            return SPAccess14C.IsClaimsEnabled(url);
        }

        /// <summary>
        /// Determines whether [is hosted claims enabled].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is hosted claims enabled]; otherwise, <c>false</c>.
        /// </returns>
        public static bool isHostedClaimsEnabled()
        {
            // Compares against "" only. If the setting comes back null, this returns true.
            return CoreCommon.getAppSettings("HOSTEDUSERPREFIX") != "";
        }

        /// <summary>
        /// Finds the SPUser in SPWeb.
        /// </summary>
        /// <param name="spweb">The spWeb.</param>
        /// <param name="user">The user.</param>
        /// <returns>SharePoint user.</returns>
        public static SPUser FindSPUserInSPWeb(SPWeb spweb, string user)
        {
            return SPAccess14C.FindSPUserInSPWeb(spweb, user);
        }

        /// <summary>
        /// Finds the SPUser in SPGroup.
        /// </summary>
        /// <param name="spgroup">The spgroup.</param>
        /// <param name="user">The user.</param>
        /// <returns>SharePoint user.</returns>
        public static SPUser FindSPUserInSPGroup(SPGroup spgroup, string user)
        {
            return SPAccess14C.FindSPUserInSPGroup(spgroup, user);
        }

        /// <summary>
        /// Gets the channel to access the SP Services using the logged in user.
        /// </summary>
        /// <typeparam name="T">The type of the web service.</typeparam>
        /// <param name="factory">The factory.</param>
        /// <param name="endPoint">The end point.</param>
        /// <returns>Web Service proxy</returns>
        public static T GetChannel4Claims<T>(ChannelFactory<T> factory, EndpointAddress endPoint)
        {
            // Credentials must be configured for claims before the channel is created, so that the
            // channel acts as the logged-on user.
            SPChannelFactoryOperations.ConfigureCredentials(factory, SPServiceAuthenticationMode.Claims);
            return SPChannelFactoryOperations.CreateChannelActingAsLoggedOnUser<T>(factory, endPoint);
        }

        /// <summary>
        /// Gets the list offline client availability for the web.
        /// </summary>
        /// <param name="web">The spWeb.</param>
        /// <returns>flag</returns>
        public static bool GetOfflineClientAvailability(SPWeb web)
        {
            return (web.ExcludeFromOfflineClient == false);
        }

        /// <summary>
        /// Gets the visual update settings for the web.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <returns>context flag</returns>
        public static int GetWebVisualUpdateSettings(SPWeb web)
        {
            // Maps the web's UI version to a flag. UI version 3 gives 1. Version 4 with version
            // configuration enabled gives 2. Every other case gives 3.
            if (web.UIVersion == 3)
            {
                return 1;
            }
            if (web.UIVersion == 4 && web.UIVersionConfigurationEnabled == true)
            {
                return 2;
            }
            return 3;
        }

        /// <summary>
        /// Disables the Taiwan language option for SharePoint 2013.
        /// </summary>
        /// <param name="spweb">The SharePoint web object.</param>
        /// <param name="LCID">Taiwan lanugage code.</param>
        /// <returns>
        /// flag whether it can hidden or not
        /// </returns>
        public static bool HideTaiwan(SPWeb spweb, int LCID)
        {
            // Always returns false whatever the arguments, so the caller never hides the language.
            return false;
        }

        /// <summary>
        /// Validations the formula.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static string ValidationFormula(SPList list)
        {
            return list.ValidationFormula;
        }

        /// <summary>
        /// Sets the validation formula.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="value">The value.</param>
        public static void SetValidationFormula(SPList list, String value)
        {
            list.ValidationFormula = value;
        }

        /// <summary>
        /// Validations the message.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static string ValidationMessage(SPList list)
        {
            return list.ValidationMessage;
        }

        /// <summary>
        /// Sets the validation message.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="value">The value.</param>
        public static void SetValidationMessage(SPList list, String value)
        {
            list.ValidationMessage = value;
        }

        /// <summary>
        /// Excludes from offline client.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static bool ExcludeFromOfflineClient(SPList list)
        {
            return list.ExcludeFromOfflineClient;
        }

        /// <summary>
        /// Sets the exclude from offline client.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetExcludeFromOfflineClient(SPList list, bool value)
        {
            list.ExcludeFromOfflineClient = value;
        }

        /// <summary>
        /// Navigates for forms pages.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static bool NavigateForFormsPages(SPList list)
        {
            return list.NavigateForFormsPages;
        }

        /// <summary>
        /// Sets the navigate for forms pages.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetNavigateForFormsPages(SPList list, bool value)
        {
            list.NavigateForFormsPages = value;
        }

        /// <summary>
        /// Gets the query limit based on version.
        /// </summary>
        /// <returns>the query limit</returns>
        public static uint GetQueryLimit()
        {
            // Fixed limit used for every version.
            return 2000;
        }

        /// <summary>
        /// Breaks the role inheritance.
        /// </summary>
        /// <param name="securableObject">The securable object.</param>
        /// <param name="copyRoleAssignments">if set to <c>true</c> [copy role assignments].</param>
        /// <param name="clearSubScopes">if set to <c>true</c> [clear sub scopes].</param>
        public static void BreakRoleInheritance(Microsoft.SharePoint.SPSecurableObject securableObject, bool copyRoleAssignments, bool clearSubScopes)
        {
            securableObject.BreakRoleInheritance(copyRoleAssignments, clearSubScopes);
        }

        /// <summary>
        /// Adds the list item to the sp list
        /// </summary>
        /// <param name="list">The SPList object.</param>
        /// <returns>the new list item</returns>
        public static SPListItem AddListItem(SPList list)
        {
            return list.AddItem();
        }

        /// <summary>
        /// Gets the role assignment collection enumerator.
        /// </summary>
        /// <param name="roleAssignmentCollection">The role assignment collection.</param>
        /// <returns></returns>
        public static IEnumerator GetRoleAssignmentCollectionEnumerator(SPRoleAssignmentCollection roleAssignmentCollection)
        {
            return roleAssignmentCollection.GetEnumerator();
        }

        /// <summary>
        /// Gets the parent securable object.
        /// </summary>
        /// <param name="roleAssignmentCollection">The role assignment collection.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static IxcSecurableObject GetParentSecurableObject(SPRoleAssignmentCollection roleAssignmentCollection)
        {
            // Only webs, lists and list items are wrapped. Any other parent type throws
            // InvalidOperationException with the object's ToString in the message.
            if (roleAssignmentCollection.ParentSecurableObject is SPWeb)
            {
                return new CPWeb((SPWeb)roleAssignmentCollection.ParentSecurableObject);
            }
            if (roleAssignmentCollection.ParentSecurableObject is SPList)
            {
                return new CPList((SPList)roleAssignmentCollection.ParentSecurableObject);
            }
            if (roleAssignmentCollection.ParentSecurableObject is SPListItem)
            {
                return new CPListItem((SPListItem)roleAssignmentCollection.ParentSecurableObject);
            }
            throw new InvalidOperationException(roleAssignmentCollection.ParentSecurableObject + ": Type not found");
        }

        /// <summary>
        /// Gets the use claims authentication for WAP.
        /// </summary>
        /// <param name="spWAP">The WAP.</param>
        /// <returns>flag whether claims enabled</returns>
        public static bool UseClaimsAuthentication(SPWebApplication spWAP)
        {
            return spWAP.UseClaimsAuthentication;
        }

        /// <summary>
        /// Sets the ADFS provider.
        /// </summary>
        public static void SetADFSProvider()
        {
            SPAccess14C.SetADFSProvider();
        }

        /// <summary>
        /// Gets the unique item ids.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static List<int> GetUniqueItemIds(SPList list)
        {
            List<int> ids = new List<int>();

            foreach (SPListItemInfo item in list.GetItemsWithUniquePermissions())
            {
                ids.Add(item.Id);
            }

            return ids;
        }

        /// <summary>
        /// Gets the cp configuration site.
        /// </summary>
        /// <returns>the Configsite object</returns>
        public static IxcCPWeb GetCPConfigSite()
        {
            if (SPAccessC.isClientOM == true)
            {
                return CommonWS.GetConfigSite();
            }
            return SPAccessC.GetCPConfigurationSite();
        }

        /// <summary>
        /// Gets the current web, cached per user.
        /// </summary>
        /// <param name="siteId">The site id.</param>
        /// <param name="webId">The web id.</param>
        /// <returns></returns>
        public static IxcCPWeb GetCurrentWeb(Guid siteId, Guid webId)
        {
            // The cache key holds the user name and the site and web ids, so each user caches one
            // web for each pair of ids.
            string cacheKey = "ConfigSiteCSOMOnline" + SPAccessC.GetUserName() + siteId.ToString() + webId.ToString();

            IxcCPWeb influentialWeb = (IxcCPWeb)xcCache.getStoredCacheObject(cacheKey, false);

            if (influentialWeb == null)
            {
                influentialWeb = new CPWebClient(siteId, webId, true);

                if (influentialWeb != null)
                {
                    // Stored with a lifetime argument of 10, in whatever unit xcCache uses.
                    xcCache.StoreCacheObject(influentialWeb, cacheKey, 10);
                }
            }

            return influentialWeb;
        }

        /// <summary>
        /// Gets the CSOM web.
        /// </summary>
        /// <param name="iWeb">The i web.</param>
        /// <returns></returns>
        public static IxcCPWeb GetCsomWeb(IxcCPWeb iWeb)
        {
            CPWebClient csomWeb = iWeb as CPWebClient;

            if (csomWeb != null)
            {
                // Builds a new client web wrapper from the same context and web, so the caller
                // gets a separate wrapper instance.
                return new CPWebClient(csomWeb.GetContext(), csomWeb.GetWeb());
            }
            return iWeb;
        }

        /// <summary>
        /// Gets the used storage.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="PercentageUsed">The percentage used.</param>
        /// <returns></returns>
        public static long GetStorage(IxcCPSite site, out double PercentageUsed)
        {
            CPSiteClient csomSite = site as CPSiteClient;
            // The out value is set first, so a non-client site returns 0 used storage and 0
            // percent.
            PercentageUsed = 0;

            if (csomSite == null)
            {
                return 0;
            }

            return csomSite.GetStorage(out PercentageUsed);
        }

        /// <summary>
        /// Gets the site.
        /// </summary>
        /// <param name="siteId">The site id.</param>
        /// <returns></returns>
        public static IxcCPSite GetSite(Guid siteId)
        {
            if (SPAccessC.isClientOM == true)
            {
                return new CPSiteWS(siteId);
            }
            return new CPSite(new SPSite(siteId));
        }

        /// <summary>
        /// Gets the site.
        /// </summary>
        /// <param name="URL">The URL.</param>
        /// <returns></returns>
        public static IxcCPSite GetSite(string URL)
        {
            if (SPAccessC.isClientOM == true)
            {
                return new CPSiteWS(URL);
            }
            return new CPSite(new SPSite(URL));
        }

        /// <summary>
        /// Gets the template experience version.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns></returns>
        public static int GetTemplateExperience(SPWebTemplate template)
        {
            return template.CompatibilityLevel;
        }

        /// <summary>
        /// Gets the experience version.
        /// </summary>
        /// <param name="siteId">The site id.</param>
        /// <returns></returns>
        public static int GetExperienceVersion(Guid siteId)
        {
            // The SPSite created here is disposed once the level is read.
            using (SPSite site = new SPSite(siteId))
            {
                return site.CompatibilityLevel;
            }
        }

        /// <summary>
        /// Gets the field value.
        /// </summary>
        /// <param name="spListItem">The sp list item.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        public static string GetFieldValue(IxcCPListItem spListItem, string fieldName)
        {
            // Expects the item and its parent list to be client wrappers. A server-side item fails
            // here with a null reference or an invalid cast.
            CPListClient clientList = spListItem.ParentList as CPListClient;
            ListItem item = (spListItem as CPListItemClient).GetItem();

            ClientContext context = clientList.GetContext();
            // Only the requested field is loaded, which needs one server round trip. A null field
            // value throws on ToString.
            context.Load(item, i => i[fieldName]);

            context.ExecuteQuery();

            return item[fieldName].ToString();
        }

        /// <summary>
        /// Gets the experience range of the WAP.
        /// </summary>
        /// <param name="wapId">The wap id.</param>
        /// <returns>the list of min and max experience for the WAP</returns>
        public static List<int> GetWAPExperienceRange(Guid wapId)
        {
            List<int> versions = new List<int>();

            // The GUID must identify a web application in the farm, otherwise the cast fails.
            SPCompatibilityRange range = ((Microsoft.SharePoint.Administration.SPWebApplication)SPAccessC.GetFarm().GetObject(wapId)).CompatibilityRange;

            // Index 0 holds the minimum compatibility level and index 1 holds the maximum.
            versions.Add(range.MinCompatibilityLevel);
            versions.Add(range.MaxCompatibilityLevel);

            return versions;
        }

        /// <summary>
        /// Disable Grid Editing for the List.
        /// </summary>
        /// <param name="list">The SharePoint List.</param>
        /// <returns></returns>
        public static bool DisableGridEditing(SPList list)
        {
            return list.DisableGridEditing;
        }

        /// <summary>
        /// Set the Disable Grid Editing property for the list.
        /// </summary>
        /// <param name="list">The SharePoint List.</param>
        /// <param name="value">The new value.</param>
        public static void SetDisableGridEditing(SPList list, Boolean value)
        {
            list.DisableGridEditing = value;
        }

        /// <summary>
        /// Gets the CPTaxonomySession object.
        /// </summary>
        /// <param name="iSite">The isite.</param>
        /// <returns></returns>
        internal static IxcCPTaxonomySession GetTaxonomySession(IxcCPSite iSite)
        {
            if (SPAccessC.isClientOM == true)
            {
                // The site wrapper must match the active mode, either the client or the server
                // object model. Otherwise the cast gives null and the constructor argument fails.
                return new CPTaxonomySessionClient((iSite as CPSiteClient).GetContext());
            }
            return new CPTaxonomySession((iSite as CPSite).GetSPSite());
        }

        #endregion Public Methods

        #region QueryHelper
        /// <summary>
        /// Gets the query.
        /// </summary>
        /// <returns></returns>
        internal static IxcCPQuery GetQuery()
        {
            return new CPQueryClient();
        }

        /// <summary>
        /// Gets the query.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns></returns>
        internal static IxcCPQuery GetQuery(IxcCPView view)
        {
            return new CPQueryClient(view);
        }

        /// <summary>
        /// Gets the view XML.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns></returns>
        public static string GetViewXml(SPView view)
        {
            return view.GetViewXml();
        }
        #endregion QueryHelper

        #region ClientHelper
        /// <summary>
        /// Uploads the list file content.
        /// </summary>
        /// <param name="cpList">The cp list.</param>
        /// <param name="file">The file.</param>
        /// <param name="FileContent">Content of the file.</param>
        /// <param name="folderServerRelativeUrl">The folder server relative URL.</param>
        public static void UploadListFileContent(IxcCPList cpList, String file, byte[] FileContent, string folderServerRelativeUrl)
        {
            // Accepts only a client list wrapper. Passing a server list throws
            // InvalidCastException.
            SPAccessClientC.UploadListFileContent(((CPListClient)cpList).GetList(), file, FileContent, folderServerRelativeUrl, null);
        }

        /// <summary>
        /// Initializes the properties for set list properties operation.
        /// </summary>
        /// <param name="list">The list.</param>
        public static void InitializePropertiesForSetListPropertiesOperation(IxcCPList list)
        {
            if (SPAccessC.isClientOM == true)
            {
                SPAccessClientC.InitializePropertiesForSetListPropertiesOperation(list);
            }
        }

        /// <summary>
        /// Initializes the properties for list properties report.
        /// </summary>
        /// <param name="list">The list.</param>
        public static void InitializePropertiesForListPropertiesReport(IxcCPList list)
        {
            if (SPAccessC.isClientOM == true)
            {
                SPAccessClientC.InitializePropertiesForListPropertiesReport(list);
            }
        }

        /// <summary>
        /// Initializes the properties for perm actions.
        /// </summary>
        /// <param name="list">The list.</param>
        public static void InitializePropertiesForPermActions(IxcCPList list)
        {
            if (SPAccessC.isClientOM == true)
            {
                SPAccessClientC.InitializePropertiesForPermActions(list);
            }
        }

        /// <summary>
        /// Creates the site provision request.
        /// </summary>
        /// <param name="dtRequest">The dt request.</param>
        /// <returns></returns>
        public static Boolean CreateSiteProvisionRequest(DataTable dtRequest)
        {
            // When the client object model is off, nothing is created and the method reports
            // success.
            Boolean status = true;
            if (SPAccessC.isClientOM == true)
            {
                status = SPAccessClientC.CreateProvisionRequests(dtRequest);
            }

            return status;
        }

        /// <summary>
        /// Validates the site collection request.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public static String ValidateSiteCollectionRequest(String url)
        {
            // An empty string means no validation was done or no problem was found. The two cases
            // cannot be told apart.
            string status = "";
            if (SPAccessC.isClientOM == true)
            {
                status = SPAccessClientC.ValidateSiteCollectionRequest(url);
            }
            return status;
        }

        /// <summary>
        /// Validates the site request.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public static String ValidateSiteRequest(String url)
        {
            string status = "";
            if (SPAccessC.isClientOM == true)
            {
                status = SPAccessClientC.ValidateSiteRequest(url);
            }
            return status;
        }

        #endregion ClientHelper
    }

    /// <summary>
    /// Wraps a SharePoint alert.
    /// </summary>
    public class CPAlert : IxcCPAlert
    {
        private SPAlert alert;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPAlert"/> class.
        /// </summary>
        /// <param name="alert">The alert.</param>
        public CPAlert(SPAlert alert)
        {
            this.alert = alert;
        }

        #region IxcCPAlert Members

        /// <summary>
        /// Gets the user id.
        /// </summary>
        /// <value>The user id.</value>
        public int UserId
        {
            get
            {
                return alert.UserId;
            }
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public Guid ID
        {
            get
            {
                return alert.ID;
            }
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>The item.</value>
        public IxcCPListItem Item
        {
            get
            {
                return new CPListItem(alert.Item);
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return alert.Title;
            }
        }

        /// <summary>
        /// Gets the list ID.
        /// </summary>
        /// <value>The list ID.</value>
        public Guid ListID
        {
            get
            {
                return alert.ListID;
            }
        }
        #endregion
    }

    /// <summary>
    /// Wraps a SharePoint alert collection.
    /// </summary>
    public class CPAlertCollection : IxcCPAlertCollection, IEnumerable<IxcCPAlert>, IEnumerable
    {
        private SPAlertCollection alertCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPAlertCollection"/> class.
        /// </summary>
        /// <param name="alertCollection">The alert collection.</param>
        public CPAlertCollection(SPAlertCollection alertCollection)
        {
            this.alertCollection = alertCollection;
        }

        #region IEnumerable<IxcCPAlert> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // Delegates to the generic enumerator, so both enumerations yield CPAlert wrappers.
            return ((IEnumerable<IxcCPAlert>)this).GetEnumerator();
        }

        #endregion

        #region IEnumerable<IxcCPAlert> Members

        System.Collections.Generic.IEnumerator<IxcCPAlert> IEnumerable<IxcCPAlert>.GetEnumerator()
        {
            foreach (SPAlert iAlert in alertCollection)
            {
                yield return new CPAlert(iAlert);
            }
        }
        #endregion

        /// <summary>
        /// Counts this instance.
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            return alertCollection.Count;
        }

        /// <summary>
        /// Deletes the specified alert id.
        /// </summary>
        /// <param name="alertId">The alert id.</param>
        public void Delete(Guid alertId)
        {
            alertCollection.Delete(alertId);
        }

        #region IxcCPAlertCollection Members

        int IxcCPAlertCollection.Count
        {
            get { return alertCollection.Count; }
        }

        /// <summary>
        /// Gets the <see cref="Belvovan.SPObjects.IxcCPAlert"/> with the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="Belvovan.SPObjects.IxcCPAlert"/>.
        /// </value>
        /// <param name="Index">The index.</param>
        /// <returns></returns>
        public IxcCPAlert this[Guid Index]
        {
            get
            {
                // A null alert from the collection is returned as null, not wrapped.
                SPAlert item = alertCollection[Index];
                if (item != null)
                {
                    return new CPAlert(item);
                }
                return null;
            }
        }

        #endregion IxcCPAlertCollection Members
    }

    /// <summary>
    /// Wraps a SharePoint content type.
    /// </summary>
    public class CPContentType : IxcCPContentType
    {
        private SPContentType spContentType = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPContentType"/> class.
        /// </summary>
        /// <param name="spContentType">Type of the sp content.</param>
        public CPContentType(SPContentType spContentType)
        {
            this.spContentType = spContentType;
        }

        #region IxcCPContentType Members

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return spContentType.Name; }
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <value>The fields.</value>
        public IxcCPFieldCollection Fields
        {
            get { return new CPFieldCollection(spContentType.Fields); }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public IxcCPContentType Parent
        {
            // Always wraps the parent, even when the parent is null.
            get { return new CPContentType(spContentType.Parent); }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IxcCPContentType"/> is sealed.
        /// </summary>
        /// <value><c>true</c> if sealed; otherwise, <c>false</c>.</value>
        public bool Sealed
        {
            get
            {
                return spContentType.Sealed;
            }
        }

        /// <summary>
        /// Gets the field link.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns></returns>
        public object GetFieldLink(Guid guid)
        {
            return spContentType.FieldLinks[guid];
        }

        /// <summary>
        /// Adds the field link.
        /// </summary>
        /// <param name="field">The field.</param>
        public void AddFieldLink(object field)
        {
            // A field that is not an SPField becomes null through the as cast, and that null goes
            // to the SPFieldLink constructor.
            SPFieldLink fieldLink = new SPFieldLink(field as SPField);
            spContentType.FieldLinks.Add(fieldLink);
        }

        /// <summary>
        /// Updates the specified update children.
        /// </summary>
        /// <param name="updateChildren">if set to <c>true</c> [update children].</param>
        public void Update(bool updateChildren)
        {
            spContentType.Update(updateChildren);
        }

        #endregion IxcCPContentType Members
    }

    /// <summary>
    /// Wraps a SharePoint content type collection.
    /// </summary>
    public class CPContentTypeCollection : IxcCPContentTypeCollection, IEnumerable<IxcCPContentType>, IEnumerable
    {
        private SPContentTypeCollection spContentTypeCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPContentTypeCollection"/> class.
        /// </summary>
        /// <param name="spContentTypeCollection">Type of the sp content type collection.</param>
        public CPContentTypeCollection(SPContentTypeCollection spContentTypeCollection)
        {
            this.spContentTypeCollection = spContentTypeCollection;
        }


        #region IxcCPContentTypeCollection Members

        /// <summary>
        /// Gets the <see cref="Belvovan.SPObjects.IxcCPContentType"/> with the specified index.
        /// </summary>
        /// <value></value>
        public IxcCPContentType this[int index]
        {
            get
            {
                return new CPContentType(spContentTypeCollection[index]);
            }
        }

        /// <summary>
        /// Gets the <see cref="Belvovan.SPObjects.IxcCPContentType"/> with the specified name.
        /// </summary>
        /// <value></value>
        public IxcCPContentType this[string name]
        {
            get
            {
                IxcCPContentType cpContentType = null;
                // Looks up the name twice, and returns null when no content type has that name.
                if (spContentTypeCollection[name] != null)
                {
                    cpContentType = new CPContentType(spContentTypeCollection[name]);
                }
                return cpContentType;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<IxcCPContentType> GetEnumerator()
        {
            foreach (SPContentType spContentType in spContentTypeCollection)
            {
                yield return new CPContentType(spContentType);
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/>  that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IxcCPContentType>)this).GetEnumerator();
        }

        /// <summary>
        /// Gets the content type by id.
        /// </summary>
        /// <param name="Id">The id.</param>
        /// <returns></returns>
        public IxcCPContentType GetById(object Id)
        {
            // Any failure, including an Id that is not an SPContentTypeId, gives null, the same as
            // not found.
            try
            {
                SPContentTypeId id = (SPContentTypeId)Id;
                SPContentType spContentType = spContentTypeCollection[id];
                if (spContentType != null)
                {
                    return new CPContentType(spContentType);
                }
            }
            catch (Exception)
            {
                // do nothing.
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Wraps the local SharePoint farm.
    /// </summary>
    public class CPFarmClassic : IxcCPFarm
    {
        private Guid id = Guid.Empty;
        private string name = string.Empty;
        private string displayName = string.Empty;
        private Dictionary<CPURLZone, string> caUrls = new Dictionary<CPURLZone, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CPFarmClassic"/> class.
        /// </summary>
        CPFarmClassic()
        {
            id = SPFarm.Local.Id;
            name = SPFarm.Local.Name;
            displayName = SPFarm.Local.DisplayName;
            // Walks zones 0 to 4. Every zone with no Central Administration URL of its own gets
            // the Default zone URL, so each of the five keys is always present.
            for (int zone = 0; zone < 5; zone++)
            {
                CPURLZone iUrlZone = (CPURLZone)zone;
                string caUrl = SPAccessC.GetCentralAdminURL(SPAccessC.GetSPUrlZone(iUrlZone));
                if (caUrl != "")
                {
                    caUrls.Add(iUrlZone, caUrl);
                }
                else
                {
                    caUrls.Add(iUrlZone, SPAccessC.GetCentralAdminURL(SPUrlZone.Default));
                }
            }
        }

        /// <summary>
        /// The web applications of the farm.
        /// </summary>
        public static List<SPWebApplication> waps = null;

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static readonly IxcCPFarm instance = new CPFarmClassic();

        /// <summary>
        /// Gets Gets the singleton instance of the class.
        /// </summary>
        public static IxcCPFarm Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the unique ID of the farm.
        /// </summary>
        public Guid Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the name of the farm.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the display name of the farm.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// Gets the dictionary of the CA URL based on the zone
        /// </summary>
        /// <value>
        /// The ca urls.
        /// </value>
        public Dictionary<CPURLZone, string> CAUrls
        {
            get { return caUrls; }
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <returns></returns>
        public object GetObject(Guid guid)
        {
            return SPFarm.Local.GetObject(guid);
        }

        /// <summary>
        /// Returns the different SharePoint Web applications that make up the farm
        /// </summary>
        public List<IxcCPWap> Waps
        {
            get
            {
                List<IxcCPWap> waps = new List<IxcCPWap>();

                // The working zone is read once and shared by every web application wrapper.
                var workingZone = SPAccessC.GetWorkingZone(false);

                // A new list is built on every access. This local list hides the static waps
                // field, which is never filled here.
                foreach (SPWebApplication spWAP in SPWebService.ContentService.WebApplications)
                {
                    waps.Add(new CPWapClassic(spWAP, workingZone));
                }
                return waps;
            }
        }
    }
}

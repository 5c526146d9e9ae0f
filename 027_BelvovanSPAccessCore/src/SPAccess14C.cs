/*
 * Resolves and compares SharePoint user identities across classic Windows logins and encoded
 * claims, and answers authentication, admin and permission questions about them. Many lookups go
 * through GetNormalizedNameFromClaim. In hosted modes it hands off to a shared normalizer. On a
 * farm it rejects system accounts, decodes the claim through TryDecodeClaim and caches each result
 * by login name. User searches such as FindSPUserInSPWeb, EnsureUserEx and the group and
 * site-admin checks compare these normalized names, falling back to the raw login when
 * normalization yields nothing. The path taken depends on shared SPAccessC flags (hosted, client
 * OM, online, ADFS provider) and on whether the web application uses claims authentication;
 * IsAdfsAccount answers false while SPAccessC.ADFSProvider is empty, which SetADFSProvider fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;



using Belvovan.SPObjects;
using Belvovan.CPCommon;

using galsaRio.Logic;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Holds only static members and declares no fields, so any state its methods depend on lives
    /// in SPAccessC, CoreCommon or SharePoint itself.
    /// </summary>
    public class SPAccess14C
    {
        /// <summary>
        /// Returns four site collection flags under fixed string keys, read from the SPSite
        /// properties at call time.
        /// </summary>
        public static Dictionary<string, bool> GetSPDesignerSettingsForSite(SPSite site)
        {

            Dictionary<string, bool> dict = new Dictionary<string, bool>()
            {
                { "EnableSPDesigner",site.AllowDesigner },
                { "EnableDetachingPages",site.AllowRevertFromTemplate },
                { "EnableCustomizingMasterPages",site.AllowMasterPageEditing },
                { "EnableManagingSiteURLStructure",site.ShowURLStructure }
            };
            return dict;
        }
        /// <summary>
        /// Returns the site's audit trimming state: whether trimming is on, the retention value,
        /// and the report storage URL from the records-management audit trimming callout. Values
        /// are boxed as object, so callers must cast each entry to its own type.
        /// </summary>
        public static Dictionary<string, object> GetSPAuditLogTrimmingSettingsForSite(SPSite site)
        {
           Dictionary<string, object> dict = new Dictionary<string, object>
            {
            {"TrimAuditLog",site.TrimAuditLog},
            {"TrimRetention",site.AuditLogTrimmingRetention},
            {"ReportStorageLocation",Microsoft.Office.RecordsManagement.Reporting.AuditLogTrimmingReportCallout.GetAuditReportStorageLocationUrl(site)}
            };
            return dict;
        }

        /// <summary>
        /// Forces SharePoint authentication for the current request, but only when the PureSP
        /// setting is on or the request URL belongs to a claims web application. A failing claims
        /// probe, including one caused by a null ctx, is swallowed and counts as not claims, so
        /// with a null ctx the parameterless EnsureAuthentication is reached only when PureSP is
        /// set.
        /// </summary>
        public static void CPEnsureAuth(HttpContext ctx)
        {
            bool isPureSP = SNames.IsTrue("PureSP");
            bool isClaims = false;

            try
            {
                isClaims = CoreSPCompatible.IsClaimsEnabled(ctx.Request.Url.AbsoluteUri);
            }
            catch { }
            if (isPureSP || isClaims)
            {

                // Access-denied catching is switched off so that access-denied failures surface as
                // exceptions reaching the catch below; the saved value is restored in finally so
                // the rest of the request sees the original setting.
                bool oldcatch = SPSecurity.CatchAccessDeniedException;
                SPSecurity.CatchAccessDeniedException = false;
                try
                {
                    if (ctx != null)
                    {
                        // Before SPV15 authentication is enforced for every request; from SPV15
                        // on, only for POSTs whose lower-cased URL does not contain xcmain.aspx
                        // and for GETs with no pending error. Other HTTP methods skip enforcement
                        // on those versions.
                        if ((SPVersion.Version < SPVersion.SPV15) ||
                            ((ctx.Request.HttpMethod == "POST") && (ctx.Request.Url.ToString().ToLower().IndexOf("xcmain.aspx") == -1)) ||
                            ((ctx.Request.HttpMethod == "GET") && (ctx.Error == null)))
                        {
                            SPWeb contextWeb = SPControl.GetContextWeb(ctx);
                            // Without a context web, the configured root site is used as the
                            // authentication target instead.
                            if (contextWeb == null)
                                contextWeb = SPAccessC.GetCPConfigurationRootSite();
                            SPUtility.EnsureAuthentication(contextWeb);
                        }
                    }
                    else
                        SPUtility.EnsureAuthentication();
                }
                catch (Exception e)
                {
                    // Every exception from the block above, not only access denied, is passed to
                    // SPUtility.HandleAccessDenied.
                    SPUtility.HandleAccessDenied(e);
                }
                finally
                {
                    SPSecurity.CatchAccessDeniedException = oldcatch;
                }
            }
        }

        /// <summary>
        /// Normalizes the login of an SPUser; a null user becomes a null login. Hosted and
        /// client-OM modes go to the hosted normalizer, everything else takes the classic path that
        /// filters system accounts before decoding. Unlike the string overloads, this one tests
        /// isHosted or isClientOM rather than isOnline.
        /// </summary>
        private static string GetNormalizedNameFromClaim(SPWeb spweb, SPUser user)
        {
            string loginName = user == null ? null : user.LoginName;

            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, (" In GetNormalizedNameFromClaim:" + spweb + " " + user), SPAccessC.SPAccessSwitch);
            
            if (SPAccessC.isHosted || SPAccessC.isClientOM)
            {
                return GetNormalizedName4Hosted(loginName);
            }
            else
            {
                return GetNormalizedNameForClassic(spweb, loginName);
            }
        }
        /// <summary>
        /// String variant that switches on SPAccessC.isOnline. Every caller of it in this class
        /// passes a null web, which skips the per-web claims test in ContinueProcessingUserName.
        /// </summary>
        internal static string GetNormalizedNameFromClaim(SPWeb spweb, string loginName)
        {

            if (SPAccessC.isOnline)
            {
                return GetNormalizedName4Hosted(loginName);
            }
            else
            {
                return GetNormalizedNameForClassic(spweb, loginName);
            }
        }

        /// <summary>
        /// Only a CPWeb can be unwrapped to an SPWeb; any other IxcCPWeb implementation reaches the
        /// classic path with a null web.
        /// </summary>
        internal static string GetNormalizedNameFromClaim(IxcCPWeb iWeb, string loginName)
        {

            if (SPAccessC.isOnline)
            {
                return GetNormalizedName4Hosted(loginName);
            }
            else
            {
                SPWeb web = null;
                CPWeb cpweb = iWeb as CPWeb;
                if (cpweb != null)
                    web = cpweb.GetWeb();
                return GetNormalizedNameForClassic(web, loginName);
            }
        }

        /// <summary>
        /// Returns null when ContinueProcessingUserName rejects the login, so system and local
        /// machine accounts never reach the decoder or the cache.
        /// </summary>
        private static string GetNormalizedNameForClassic(SPWeb spweb, string loginName)
        {
            if (ContinueProcessingUserName(spweb, loginName))
            {
                return GetNormalizedName(spweb, loginName);
            }
            return null;
        }

        /// <summary>
        /// Delegates to the shared normalizer in CoreCommon; no system-account filtering or local
        /// caching happens on this path.
        /// </summary>
        public static string GetNormalizedName4Hosted( string loginName)
        {
            return CoreCommon.GetNormalizedNameFromClaim(loginName);
        }

        /// <summary>
        /// Checks SPAccessC's normalized-name cache first. On a miss it keeps a name whose issuer
        /// matches a registered claim provider, otherwise takes whatever TryDecodeClaim left in its
        /// out value, turns an empty string into null and stores the result. Any exception returns
        /// null without caching. IsUserInSiteAdminGroup calls this directly, so its callers bypass
        /// the system-account filter.
        /// </summary>
        private static string GetNormalizedName(SPWeb spweb, string loginName)
        {
            try
            {
                #region Get From Cache

                bool bFoundInCache = false;
                string cachedValue = SPAccessC.GetCachedNormalizedName(loginName, ref bFoundInCache);
                if (bFoundInCache)
                {
                    return cachedValue;
                }
                
                #endregion

                string user = string.Empty;
                if (IsUserAClaim(loginName))
                {
                    // A name whose issuer matches a registered claim provider is kept unchanged
                    // rather than decoded.
                    user = loginName;
                }
                else
                {
                    // The boolean result is ignored: the out value is used even when
                    // TryDecodeClaim returns false, and it may then be null, the input itself or
                    // an intermediate decoded value. Example: 'z.f|prov|alice' yields
                    // 'prov:alice'.
                    TryDecodeClaim(loginName, out user);
                }

                // An empty out value is stored and returned as null, so callers only need to test
                // for null.
                if (user == string.Empty) user = null;

                #region Store in Cache

                // The result is passed to the cache even when it is null.
                SPAccessC.SetCachedNormalizedName(loginName, user);
                
                #endregion

                return user;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// True only on non-hosted farms when the name decodes to an issuer identifier that
        /// matches, case-insensitively, the name of a registered claim provider. Plain Windows
        /// names, undecodable strings and a null or empty provider list all give false.
        /// </summary>
        public static bool IsUserAClaim(string user)
        {
            if (SPAccessC.isHosted)
                return false;

            List<string> prov = GetClaimProviders();
            if (prov != null && prov.Count > 0)
            {
                string issuerIdentifier = GetIssuerOfClaim(user);
                if (string.IsNullOrEmpty(issuerIdentifier))
                {
                    return false;
                }

                return prov.Exists(i => i.ToLower() == issuerIdentifier.ToLower());
            }
            return false;
        }

        /// <summary>
        /// Stores in SPAccessC.ADFSProvider the lower-cased configured ADFS provider name, or a
        /// built-in default when none is configured, and blanks it when the farm lists trusted
        /// providers and none matches. If the trusted list is null or empty the name is kept
        /// unchecked. Client-OM mode leaves the stored value untouched.
        /// </summary>
        public static void SetADFSProvider()
        {
            if(SPAccessC.isClientOM)
                return;
            string adfs = CoreCommon.ADFSProvider.ToLower();
            if (adfs == string.Empty) adfs = "adfs provider";
            List<string> prov = GetTrustedClaimProviders();
            if (prov != null && prov.Count > 0)
            {
                // Case-insensitive match against the trusted provider names; no match empties
                // adfs, which later makes IsAdfsAccount return false.
                if (string.IsNullOrEmpty(prov.Cast<string>().Where(provider => { return provider.ToLower() == adfs; }).FirstOrDefault()))
                    adfs = string.Empty;
            }

            SPAccessC.ADFSProvider = adfs;
        }

        /// <summary>
        /// Treats a name as Windows when it has no colon, or when 'w|' appears after the first
        /// character. Examples: 'CORP\bob' and 'i:0#.w|corp\bob' give true; 'i:0#.f|prov|alice'
        /// gives false. A null name throws.
        /// </summary>
        public static bool IsWindowsAccount(string user)
        {
            if (user.IndexOf(":") == -1 || user.IndexOf("w|") > 0)
                return true;
            return false;
        }

        /// <summary>
        /// True only when an ADFS provider name is set, that name is among the trusted claim
        /// providers, and it equals the issuer identifier decoded from the user name, all compared
        /// case-insensitively.
        /// </summary>
        public static bool IsAdfsAccount(string user)
        {
            if (SPAccessC.ADFSProvider == string.Empty)
                return false;
            string issuerIdentifier = GetIssuerOfClaim(user);
            if (string.IsNullOrEmpty(issuerIdentifier))
            {
                return false;
            }
            return GetTrustedClaimProviders().Exists(i => { return i.ToLower() == SPAccessC.ADFSProvider.ToLower(); }) && SPAccessC.ADFSProvider.ToLower() == issuerIdentifier.ToLower();
        }

        /// <summary>
        /// Returns the issuer identifier of an encoded claim through the local claim provider
        /// manager. Empty names and Windows-looking names that are not encoded claims give null, as
        /// do a missing manager and any decoding exception.
        /// </summary>
        public static string GetIssuerOfClaim(string user)
        {
            try
            {
                SPClaimProviderManager cpm = SPClaimProviderManager.Local;
                if (cpm != null)
                {
                    if (string.IsNullOrEmpty(user) || (IsWindowsAccount(user) && !SPClaimProviderManager.IsEncodedClaim(user)))
                    {
                        return null;
                    }
                    else //encoded claim
                    {
                        return SPOriginalIssuers.GetIssuerIdentifier(cpm.DecodeClaim(user).OriginalIssuer);
                    }
                }
                else
                    return null;

            }
            catch (Exception) { return null; }
        }


        /// <summary>
        /// Finds the web application that owns the URL; an unmatched URL raises
        /// ArgumentNullException, and a malformed one raises UriFormatException from the Uri
        /// constructor.
        /// </summary>
        public static bool IsClaimsEnabled(string url)
        {
            var wap = SPWebApplication.Lookup(new Uri(url));
            if (wap == null)
                throw new ArgumentNullException("Must pass a valid Web Application to method.");

            return IsClaimsEnabled(wap);
        }

        public static bool IsClaimsEnabled(SPSite site)
        {
            return IsClaimsEnabled(site.WebApplication);
        }

        /// <summary>
        /// Claims is reported only on SPV14 or later and when the web application uses claims
        /// authentication; a null web application throws instead of answering false.
        /// </summary>
        public static bool IsClaimsEnabled(SPWebApplication wap)
        {
            if (wap == null)
                throw new ArgumentNullException("Must pass a valid Web Application to method.");

            return (CoreSPCompatible.VersionNumber >= SPVersion.SPV14 && wap.UseClaimsAuthentication);
        }

        /// <summary>
        /// Same rule for the IxcCPWap abstraction, reading its own UseClaimsAuthentication flag.
        /// </summary>
        public static bool IsClaimsEnabled(IxcCPWap wap)
        {
            if (wap == null)
                throw new ArgumentNullException("Must pass a valid Web Application to method.");

            return CoreSPCompatible.VersionNumber >= SPVersion.SPV14 && wap.UseClaimsAuthentication;
        }

        /// <summary>
        /// Lists the names of all registered claim providers. Null means no local manager or a
        /// failure while reading; an empty list means the manager has none.
        /// </summary>
        public static List<string> GetClaimProviders()
        {
            try
            {

                List<string> prov = null;
                SPClaimProviderManager cpm = SPClaimProviderManager.Local;

                if (cpm != null)
                {
                    prov = new List<string>();
                    foreach (SPClaimProviderDefinition cp in cpm.ClaimProviders)
                    {
                        prov.Add(cp.ClaimProvider.Name);
                    }
                }
                return prov;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Same as GetClaimProviders but over the trusted claim providers, returning their names;
        /// null on a missing manager or any exception.
        /// </summary>
        public static List<string> GetTrustedClaimProviders()
        {
            try
            {

                List<string> prov = null;
                SPClaimProviderManager cpm = SPClaimProviderManager.Local;
                if (cpm != null)
                {
                    prov = new List<string>();
                    foreach (SPTrustedClaimProvider cp in cpm.TrustedClaimProviders)
                    {
                        prov.Add(cp.Name);
                    }
                }
                return prov;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Finds a group member by comparing names case-insensitively. The search name is
        /// normalized with no web and falls back to the raw input; each member is normalized only
        /// in claims web applications, otherwise its LoginName is used, with the raw login again as
        /// fallback. Returns the first match or null.
        /// </summary>
        public static SPUser FindSPUserInSPGroup(SPGroup spgroup, string user)
        {


            bool isClaims = IsClaimsEnabled(spgroup.ParentWeb.Site.WebApplication);

            SPUser u_found = null;

            // The lambda records the hit in u_found through the closure; its boolean result is not
            // read by the caller.
            Func<SPUserCollection, string, bool> checkGroup = (col, u_search) =>
            {
                foreach (var u in col.Cast<SPUser>())
                {
                    string compareVal = isClaims ? GetNormalizedNameFromClaim(null, u) : u.LoginName;
                    compareVal = string.IsNullOrEmpty(compareVal) ? u.LoginName : compareVal;
                    if (u_search.ToLower() == compareVal.ToLower())
                    {
                        u_found = u;
                        return true;
                    }
                }
                return false;
            };

            string user_search = GetNormalizedNameFromClaim((SPWeb)null, user);
            user_search = string.IsNullOrEmpty(user_search) ? user : user_search;
            checkGroup(spgroup.Users, user_search);
            return u_found;

        }

        /// <summary>
        /// Builds the encoded claim strings a plain user name would take under each Windows or
        /// forms provider of the site's zone. Windows providers use the Windows issuer; forms
        /// providers use the forms issuer carrying the membership provider name. Returns null for a
        /// null site or empty user, no local manager, or any exception.
        /// </summary>
        public static List<string> GetSPClaimsFromUserName(SPSite site, string user)
        {
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "in GetSPClaimsFromUserName 1 ", SPAccessC.SPAccessSwitch);
            if (site == null || string.IsNullOrEmpty(user)) return null;
            try
            {
                List<string> claimsUsers = null;
                SPClaimProviderManager cpm = SPClaimProviderManager.Local;
                if (cpm != null)
                {
                    claimsUsers = new List<string>();
                    SPUrlZone zone = site.Zone;
                    // Providers come from the IIS settings of the site's own zone, with the API's
                    // fallback, so each zone can produce a different claim list.
                    SPIisSettings settings = site.WebApplication.GetIisSettingsWithFallback(zone);
                    string type = string.Empty;
                    string value = string.Empty;
                    string valueType = string.Empty;
                    string originalIssuer = string.Empty;

                    // reset clears all four fields at the start of each provider, so a provider
                    // that is neither Windows nor forms leaves them empty instead of inheriting
                    // the previous provider's values.
                    Func<bool> reset = () =>
                        {
                            type = string.Empty;
                            value = string.Empty;
                            valueType = string.Empty;
                            originalIssuer = string.Empty;
                            return true;
                        };

                    // check returns true while any field is empty, in which case no claim is built
                    // for that provider.
                    Func<bool> check = () =>
                        {
                            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(value) ||
                                string.IsNullOrEmpty(valueType) || string.IsNullOrEmpty(originalIssuer))
                            {
                                return true;
                            }
                            return false;
                        };

                    foreach (SPAuthenticationProvider authProvider in settings.ClaimsAuthenticationProviders)
                    {
                        reset();
                        // For Windows authenticaion providers, use the Windows claim type
                        if (authProvider is SPWindowsAuthenticationProvider)
                        {
                            type = SPClaimTypes.UserLogonName;
                            value = user;
                            valueType = Microsoft.SharePoint.Utilities.SPClaimValueTypes.String;
                            originalIssuer = SPOriginalIssuers.Format(SPOriginalIssuerType.Windows);
                        }
                        // For forms authentication, get the membership provider name.
                        // Use the memership provider as the original issuer
                        else if (authProvider is SPFormsAuthenticationProvider)
                        {
                            SPFormsAuthenticationProvider formsClaimsProvider = (SPFormsAuthenticationProvider)authProvider;
                            string memberShipProviderName = formsClaimsProvider.MembershipProvider;
                            type = SPClaimTypes.UserLogonName;
                            value = user;
                            valueType = Microsoft.SharePoint.Utilities.SPClaimValueTypes.String;
                            originalIssuer = SPOriginalIssuers.Format(SPOriginalIssuerType.Forms, memberShipProviderName);
                        }
                        if (!check())
                        {
                            // Example: for 'CORP\bob' in a zone with one Windows provider, the
                            // list holds one encoded logon-name claim for 'CORP\bob'; a zone with
                            // one Windows and one forms provider gives two entries.
                            SPClaim claim = new SPClaim(type, value, valueType, originalIssuer);
                            claimsUsers.Add(cpm.EncodeClaim(claim));
                        }
                    }
                }

                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "in GetSPClaimsFromUserName 2 ", SPAccessC.SPAccessSwitch);
                return claimsUsers;
            }
            catch (Exception) { Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "in GetSPClaimsFromUserName 3 ", SPAccessC.SPAccessSwitch); return null; }
        }

        /// <summary>
        /// Routes through the IxcCPWeb overload with a new CPWeb and unwraps the result; a found
        /// user of any type other than CPUser also yields null.
        /// </summary>
        public static SPUser FindSPUserInSPWeb(SPWeb spweb, string user)
        {
            CPUser cpUser = FindSPUserInSPWeb(new CPWeb(spweb), user) as CPUser;
            if (cpUser == null)
                return null;
            return cpUser.GetUser();
        }

        /// <summary>
        /// Chooses which name to match from two facts: whether the web application uses claims and
        /// whether the login normalizes. Claims with no normalized name goes to the slow
        /// claim-variant search. Otherwise the raw login is matched, except in a non-claims web
        /// application with a normalizable login, where the normalized classic name is used. Any
        /// exception is traced and returns null.
        /// </summary>
        public static IxcCPUser FindSPUserInSPWeb(IxcCPWeb iWeb, string user)
        {
            try
            {
                IxcCPUser foundUser = null;

                bool isClaims = CoreSPCompatible.IsClaimsEnabled(iWeb.Site);

                string userToMatch = string.Empty;
                // Normalization runs before the client-OM rewrite below, so it sees the login as
                // passed in, while matching and the slow search use the rewritten cloud name.
                string normalizedName = GetNormalizedNameFromClaim(iWeb, user);

                CPWeb cpWeb = iWeb as CPWeb;

                if (SPAccessC.isClientOM)
                    user = CoreCommon.GetCloudUserName(user);

                if (isClaims && normalizedName == null)
                {
                    if (cpWeb != null)
                    {
                        // Only a CPWeb can reach the slow search because it needs the underlying
                        // SPWeb; other implementations return null here.
                        var slowSearchUser = FindUserInSPWebSlow(cpWeb.GetWeb(), user);
                        if (slowSearchUser == null)
                            return null;
                        return new CPUser(slowSearchUser);
                    }
                    else
                        return null;
                }
                else if (isClaims && normalizedName != null)
                {
                    //COMPAT: This is useful when a SharePoint Admin has 
                    //allowed window auth in a condition sensitive form
                    //Scen: Finding normalized name from bot in a claims aware environment
                    //with the user found in SPWeb.SiteAdministrators
                    userToMatch = user;
                }
                else if (!isClaims && normalizedName == null)
                {
                    //Scen: Not Claims environment. Claims users can't possibly be found
                    userToMatch = user;
                }
                else if (!isClaims && normalizedName != null)
                {
                    //COMPAT: This is useful when a SharePoint Admin has
                    //configured claims aware WAP, uncheked it, and retained the old users
                    //Its trickier a situation there can be many matches.
                    userToMatch = normalizedName;
                }

                try
                {
                    if (cpWeb != null)
                    {
                        SPWeb spWeb = cpWeb.GetWeb();
                        if (spWeb != null)
                        {
                            // The SiteUsers indexer throws when the login is absent; that is
                            // swallowed so the linear search below runs instead.
                            foundUser = new CPUser(spWeb.SiteUsers[userToMatch]);
                        }
                    } 
                }
                catch { }
                if (foundUser == null)
                {
                    try
                    {

                        // Case-insensitive scan of the web's site users; if enumerating them
                        // throws, the same comparison runs over GetAllUsers. Example: a stored
                        // login 'CORP\Bob' matches a search for 'corp\bob'.
                        foundUser = iWeb.SiteUsers.FirstOrDefault(u => { return u.Login.ToLower() == userToMatch.ToLower(); });
                    }
                    catch
                    {
                        foundUser = iWeb.GetAllUsers().FirstOrDefault(u => { return u.Login.ToLower() == userToMatch.ToLower(); });
                    }
                }

                return foundUser;
            }
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("{0} was not found in {1} : {2}", user, SPAccessC.GetDisplayName(iWeb), ex.ToString()), SPAccessC.SPAccessSwitch);
                return null;
            }
        }

        /// <summary>
        /// Each encoded claim variant from GetSPClaimsFromUserName is tried against SiteUsers and
        /// then AllUsers, stopping at the first hit. With no variants, every user of the web is
        /// normalized and compared to the given name with ==, so this fallback is case-sensitive.
        /// </summary>
        private static SPUser FindUserInSPWebSlow(SPWeb spweb, string user)
        {
            SPUser foundUser = null;
            //Try to find all claims versions of UPN
            List<string> claimsVersions = SPAccess14C.GetSPClaimsFromUserName(spweb.Site, user);
            if (claimsVersions != null && claimsVersions.Count > 0)
            {
                foreach (string u in claimsVersions)
                {
                    try
                    {
                        // The indexers throw for unknown logins; a miss in both collections is
                        // only traced and the loop moves on to the next variant.
                        foundUser = spweb.SiteUsers[u];
                    }
                    catch
                    {
                        try
                        {
                            foundUser = spweb.AllUsers[u];
                        }
                        catch
                        {
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "in FindUserInSPWebSlow catch, user just cant be found in this web ", SPAccessC.SPAccessSwitch);
                        }
                    }
                    if (foundUser != null) break;
                }
            }
            else
            {
                try
                {

                    // A null list from GetAllUsersInSPWeb makes Select throw inside this try,
                    // which ends in the trace below and a null result.
                    IEnumerable<SPUser> matchedUsers = GetAllUsersInSPWeb(spweb).Select(u => { return new { u = u, clean = GetNormalizedNameFromClaim(spweb, u) }; })
                        .Where(c => { return c.clean != null && c.clean == user; })
                        .Select(c2 => { return c2.u; });

                    // Count() and First() each enumerate the lazy query, so users are normalized
                    // again during First up to the first match.
                    if (matchedUsers != null && matchedUsers.Count() > 0)
                    {
                        foundUser = matchedUsers.First();
                    }
                }
                catch
                {
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "in FindUserInSPWebSlow later catch, user just cant be found in this web ", SPAccessC.SPAccessSwitch);
                }
            }
            return foundUser;
        }

        /// <summary>
        /// Combines AllUsers and SiteUsers through a Union extension keyed on LoginName; any
        /// exception returns null.
        /// </summary>
        public static List<SPUser> GetAllUsersInSPWeb(SPWeb web)
        {
            try
            {
                var users = web.AllUsers.Cast<SPUser>().Union(web.SiteUsers.Cast<SPUser>(), i => i.LoginName);
                if (users != null) return users.ToList();
                return null;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Same merge for the IxcCPWeb abstraction, keyed on Login, over GetAllUsers and SiteUsers;
        /// any exception returns null.
        /// </summary>
        public static List<IxcCPUser> GetAllUsersInSPWeb(IxcCPWeb web)
        {
            try
            {
                var users = web.GetAllUsers().Cast<IxcCPUser>().Union(web.SiteUsers.Cast<IxcCPUser>(), i => i.Login);
                if (users != null) return users.ToList();
                return null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Compares two users by normalized name where one exists, otherwise by raw login, always
        /// case-insensitively. Example: if A normalizes to 'corp\bob' and B does not normalize, the
        /// result is whether B's LoginName lower-cases to 'corp\bob'.
        /// </summary>
        public static bool AreUsersEqual(SPUser userA, SPUser userB)
        {
            string normalizedA = GetNormalizedNameFromClaim(null, userA);
            string normalizedB = GetNormalizedNameFromClaim(null, userB);

            if (normalizedA == null && normalizedB != null)
                return userA.LoginName.ToLower() == normalizedB.ToLower();

            else if (normalizedA != null && normalizedB == null)
                return normalizedA.ToLower() == userB.LoginName.ToLower();

            else if (normalizedA != null && normalizedB != null)
                return normalizedA.ToLower() == normalizedB.ToLower();

            else
                return userA.LoginName.ToLower() == userB.LoginName.ToLower();
        }
        /// <summary>
        /// String version of the same four-way rule, normalizing with no web; the raw fallback
        /// lower-cases the inputs, so a null input throws when it is reached.
        /// </summary>
        public static bool AreUsersEqual(string userA, string userB)
        {
            string normalizedA = GetNormalizedNameFromClaim((SPWeb)null, userA);
            string normalizedB = GetNormalizedNameFromClaim((SPWeb)null, userB);

            if (normalizedA == null && normalizedB != null)
                return userA.ToLower() == normalizedB.ToLower();

            else if (normalizedA != null && normalizedB == null)
                return normalizedA.ToLower() == userB.ToLower();

            else if (normalizedA != null && normalizedB != null)
                return normalizedA.ToLower() == normalizedB.ToLower();

            else
                return userA.ToLower() == userB.ToLower();
        }

        /// <summary>
        /// Extends userlist in place with the form each user takes in each target web application,
        /// then removes duplicates. In claims web applications a name is resolved to a principal or
        /// looked up in the first site collection's root web, falling back to the name itself; in
        /// classic ones the normalized name is added only when it is not itself a claim. Example:
        /// ['CORP\bob'] whose resolved login is X becomes ['CORP\bob', X].
        /// </summary>
        public static void GetClaimsAwareUserList(List<PTTreeNode> selection, List<string> userlist)
        {
            Dictionary<Guid, SPWebApplication> wapCache = new Dictionary<Guid, SPWebApplication>();
            Dictionary<Guid, Dictionary<string, string>> claimsCache = new Dictionary<Guid, Dictionary<string, string>>();
            // originalList is a snapshot, so names appended to userlist during the loops are not
            // reprocessed, and userlist is never enumerated while it grows.
            List<string> originalList = new List<string>();


            if (userlist == null || userlist.Count <= 0) return;
            userlist.ForEach(i =>
            {
                originalList.Add(i);
            }
                );
            // Targets are the web applications of selected nodes in the local farm, excluding
            // farm-level nodes; several nodes can share one web application, which the caches
            // below absorb.
            var wapids = selection.Where(node =>
            {
                return node.FARMGUID == SPFarm.Local.Id
                    && node.type != "FARM";
            }).Select(node => node.WAPGUID);

            // With no such nodes, every non-administration web application that SPAccessC reports
            // as configured is used instead.
            if (wapids == null || wapids.Count() <= 0)
            {
                wapids = SPWebService.ContentService.WebApplications.Cast<SPWebApplication>().Where
                    (spwa => { return !spwa.IsAdministrationWebApplication && SPAccessC.IsWebAppConfigured(spwa); }).Select(spwa => { return spwa.Id; });
            }
            foreach (var wapid in wapids)
            {
                if (!wapCache.ContainsKey(wapid))
                {
                    // Each web application is fetched from the farm once and reused for later
                    // nodes with the same id.
                    SPWebApplication wap = (SPWebApplication)SPFarm.Local.GetObject(wapid);
                    wapCache.Add(wapid, wap);
                }
                bool isClaimsEnabled = IsClaimsEnabled(wapCache[wapid]);

                foreach (var u in originalList)
                {
                    if (!claimsCache.ContainsKey(wapid))
                    {
                        claimsCache.Add(wapid, new Dictionary<string, string>());
                    }
                    // claimsCache keeps one map per web application, so a name already resolved
                    // for it is not resolved or appended again.
                    if (!claimsCache[wapid].ContainsKey(u))
                    {
                        if (isClaimsEnabled)
                        {
                            string clName = null;
                            var principal = ResolveClaimsPrincipal(wapCache[wapid], u);
                            if (principal != null)
                            {
                                clName = principal.LoginName;

                            }
                            else
                            {
                                // The first site collection is opened and disposed by the using
                                // block; its root web is searched only when the principal did not
                                // resolve, and a user not found there falls back to the input
                                // name.
                                if (wapCache[wapid].Sites != null && wapCache[wapid].Sites.Count > 0)
                                {
                                    using (SPSite site = wapCache[wapid].Sites[0])
                                    {
                                        if (site != null)
                                        {
                                            var foundUsr = SPAccess14C.FindSPUserInSPWeb(site.RootWeb, u);
                                            clName = foundUsr == null ? u : foundUsr.LoginName;
                                        }
                                    }
                                }
                            }
                            // Empty results add nothing; in the claims branch clName stays null
                            // only when resolution failed and no site collection was searched.
                            if(!string.IsNullOrEmpty(clName))
                            {
                                claimsCache[wapid].Add(u, clName);
                                userlist.Add(clName);
                            }
                        }
                        else
                        {
                            string clName = SPAccess14C.GetNormalizedNameFromClaim((SPWeb)null, u);
                            // A normalized name that still decodes to an issuer is itself a claim
                            // and is not added for a classic web application.
                            if (!string.IsNullOrEmpty(clName) && SPAccess14C.GetIssuerOfClaim(clName) == null)
                            {
                                claimsCache[wapid].Add(u, clName);
                                userlist.Add(clName);
                            }
                        }
                    }
                }
            }
            // Deduplication uses a Distinct overload with an identity key, and the same list
            // object is refilled so the caller's reference sees the result.
            List<string> distinctUsers = userlist.Distinct(i => i).ToList();
            userlist.Clear();
            userlist.AddRange(distinctUsers);
        }

        /// <summary>
        /// Returns the form of a user suited to the web's web application. In claims web
        /// applications a user whose login does not normalize is resolved and ensured, falling back
        /// to ensuring its own login; one that normalizes is returned unchanged. In classic ones a
        /// normalizable login that is not itself a claim is ensured under its classic name,
        /// otherwise the input is returned. EnsureUser can add the user to the site.
        /// </summary>
        public static SPUser GetClaimsBasedSPUserFromSPWeb(SPWeb web, SPUser user)
        {
            if (IsClaimsEnabled(web.Site.WebApplication))
            {
                if (string.IsNullOrEmpty(SPAccess14C.GetNormalizedNameFromClaim(web, user)))
                {
                    var principal = SPAccess14C.ResolveClaimsPrincipal(web.Site.WebApplication, user.LoginName);
                    if (principal != null)
                        return web.EnsureUser(principal.LoginName);
                    return web.EnsureUser(user.LoginName);
                }
                else
                    return user;
            }
            else
            {
                string normalized = SPAccess14C.GetNormalizedNameFromClaim(null, user);
                if (!string.IsNullOrEmpty(normalized) && SPAccess14C.GetIssuerOfClaim(normalized) == null)
                {
                    return web.EnsureUser(normalized);
                }
            }
            return user;
        }

        /// <summary>
        /// The claims branch works on a field-by-field copy of ent and, when the login does not
        /// normalize, overwrites the copy's Login and DisplayName with the user EnsureUserEx
        /// returns for the raw login. The classic branch edits and returns the caller's ent
        /// instead. The casts require web to be a CPWeb whose Site is a CPSite.
        /// </summary>
        public static CPUserEntity GetClaimsBasedCPUserEntityFromSPWeb(IxcCPWeb web, CPUserEntity ent)
        {
            CPUserEntity entclaims = new CPUserEntity();
            entclaims.Login = ent.Login;
            entclaims.DisplayName = ent.DisplayName;
            entclaims.Description = ent.Description;
            entclaims.Email = ent.Email;
            entclaims.EntityType = ent.EntityType;
            entclaims.IsResolved = ent.IsResolved;
            entclaims.PrincipalType = ent.PrincipalType;
            if (CoreSPCompatible.IsClaimsEnabled(web.Site))
            {
                if (string.IsNullOrEmpty(SPAccess14C.GetNormalizedNameFromClaim(web, ent.Login)))
                {
                    SPPrincipalInfo principal = SPAccessC.ResolvePrincipal(((CPSite)web.Site).GetSPSite().WebApplication, ent.Login, false);
                    string resolvedLoginName = principal == null ? ent.Login : principal.LoginName;
                    SPUser resolvedUser = SPAccess14C.EnsureUserEx(((CPWeb)web).GetWeb(), ent.Login);
                    if (resolvedUser != null)
                    {
                        entclaims.Login = resolvedUser.LoginName;
                        entclaims.DisplayName = resolvedUser.Name;
                    }
                }
                return entclaims;
            }
            else
            {
                string normalized = SPAccess14C.GetNormalizedNameFromClaim((SPWeb)null, ent.Login);
                IxcCPUser resolvedUser = null;
                // A normalizable login that is not itself a claim is ensured under its classic
                // name and copied back into ent; otherwise the raw login is ensured and ent keeps
                // its values.
                if (!string.IsNullOrEmpty(normalized) && SPAccess14C.GetIssuerOfClaim(normalized) == null)
                {
                    resolvedUser = web.EnsureUser(normalized);
                    ent.Login = resolvedUser.Login;
                    ent.DisplayName = resolvedUser.Name;
                }
                else
                {
                    resolvedUser = web.EnsureUser(ent.Login);
                }
            }
            return ent;
        }

        /// <summary>
        /// Returns an existing user when FindSPUserInSPWeb finds one; otherwise ensures the user
        /// under a chosen name and returns null if that fails. Claims web applications ensure an
        /// encoded claim, converting plain identifiers first; classic ones prefer the normalized
        /// name when it is not itself a claim. Example: classic web application, login normalizes
        /// to 'CORP\bob' with no issuer, so 'CORP\bob' is ensured.
        /// </summary>
        public static SPUser EnsureUserEx(SPWeb spweb, string user)
        {
            bool isClaims = IsClaimsEnabled(spweb.Site.WebApplication);


            SPUser spuser = SPAccess14C.FindSPUserInSPWeb(spweb, user);
            if (spuser != null)
            {
                return spuser;
            }
            string userToEnsure = null;
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "EnsureUserEx: spuser is NULL.", SPAccessC.SPAccessSwitch);
            if (isClaims)
            {
                userToEnsure = user;
                try
                {
                    // Plain identifiers are converted to an encoded claim string using a fixed
                    // identifier type; if the conversion throws, the raw login is ensured
                    // unchanged.
                    if (!SPClaimProviderManager.IsEncodedClaim(user))
                        userToEnsure = SPClaimProviderManager.Local.ConvertIdentifierToClaim(user, (SPIdentifierTypes)6).ToEncodedString();
                }
                catch
                {
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "EnsureUserEx: trying to convertidentifier caught " + userToEnsure, SPAccessC.SPAccessSwitch);
                }

            }
            else
            {
                string normalized = SPAccess14C.GetNormalizedNameFromClaim((SPWeb)null, user);
                userToEnsure = (!string.IsNullOrEmpty(normalized) && SPAccess14C.GetIssuerOfClaim(normalized) == null) ? normalized : user;
            }
            try
            {
                spuser = string.IsNullOrEmpty(userToEnsure) ? null : spweb.EnsureUser(userToEnsure);
            }
            catch
            {
                spuser = null;
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning, "EnsureUserEx: spuser is found to be NULL.", SPAccessC.SPAccessSwitch);
            }
            return spuser;
        }

        /// <summary>
        /// Reports whether a name is an encoded Windows group-SID claim and, if so, outputs the
        /// identifier converted from it, left empty when conversion gives nothing. For classic or
        /// null web applications, as TryDecodeClaim passes, the name must contain 'w|s' to be
        /// examined. Names that IsUserAClaim accepts, and any exception, give false.
        /// </summary>
        public static bool IsUserNameADGroup(SPWebApplication wap, string userName, out string adName)
        {
            adName = string.Empty;
            if (string.IsNullOrEmpty(userName))
                return false;
            if (wap == null || !IsClaimsEnabled(wap))
            {
                if (!userName.Contains("w|s"))
                    return false;
            }
            try
            {
                if (!IsUserAClaim(userName))
                {
                    SPClaimProviderManager cpm = SPClaimProviderManager.Local;
                    if (cpm != null)
                    {
                        SPClaim cl = cpm.DecodeClaim(userName);
                        if (cl != null)
                        {
                            string groupSidClaimType = "http://schemas.microsoft.com/ws/2008/06/identity/claims/groupsid";
                            if (!string.IsNullOrEmpty(cl.OriginalIssuer))
                            {
                                // The original issuer must equal the Windows issuer type name and
                                // the claim type must be the group SID type; true is returned even
                                // when the identifier conversion below yields nothing.
                                if (cl.OriginalIssuer == SPOriginalIssuerType.Windows.ToString() && cl.ClaimType == groupSidClaimType)
                                {
                                    string adNameTemp = cpm.ConvertClaimToIdentifier(cl.ToEncodedString());
                                    if (!string.IsNullOrEmpty(adNameTemp))
                                    {
                                        adName = adNameTemp;
                                    }
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Decides site collection admin rights in three stages: the SPUser flag, a direct name
        /// match against SiteAdministrators, and, when SITEADMINAD is on and the version is above
        /// SPV12, a check through Active Directory groups. The matched name is the normalized
        /// spuser, or sUser when spuser is null, falling back to spuser's raw login.
        /// </summary>
        public static bool IsUserInSiteAdminGroup(SPUser spuser, SPWeb spweb, string sUser)
        {
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "InSiteAdminEx Function: Start", SPAccessC.SPAccessSwitch);
            bool isClaims = IsClaimsEnabled(spweb.Site.WebApplication);

            if (spuser != null && spuser.IsSiteAdmin)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "User is SiteAdmin", SPAccessC.SPAccessSwitch);
                return true;
            }
            // sUser is normalized through GetNormalizedName directly, so the system-account filter
            // of ContinueProcessingUserName does not apply; an empty result keeps the original.
            string user = GetNormalizedName(spweb, sUser);
            if (!string.IsNullOrEmpty(user))
            {
                sUser = user;
            }
            string u_norm = (spuser != null) ? GetNormalizedNameFromClaim(null, spuser) : sUser;
            u_norm = (string.IsNullOrEmpty(u_norm) && spuser != null) ? spuser.LoginName : u_norm;
            // Matches a name against a user collection case-insensitively, normalizing members
            // only in claims web applications and using LoginName when normalization yields
            // nothing.
            Func<SPUserCollection, string, bool> checkGroup = (col, u_search) =>
            {
                bool isFound = false;
                foreach (var groupUser in col.Cast<SPUser>())
                {
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "In Local Search User:" + groupUser.LoginName + " " + groupUser.Name, SPAccessC.SPAccessSwitch);
                    string compareVal = isClaims ? GetNormalizedNameFromClaim(null, groupUser) : groupUser.LoginName;
                    compareVal = string.IsNullOrEmpty(compareVal) ? groupUser.LoginName : compareVal;
                    if (u_search.ToLower() == compareVal.ToLower())
                    {
                        isFound = true;
                        break;
                    }
                }
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "IsUserFound:" + isFound.ToString(), SPAccessC.SPAccessSwitch);
                return isFound;
            };

            bool isAdminLocally = checkGroup(spweb.SiteAdministrators, u_norm);
            if (isAdminLocally)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "LocalSearch:", SPAccessC.SPAccessSwitch);
                return true;
            }
            else if ((CoreSPCompatible.VersionNumber > SPVersion.SPV12 && SNames.IsTrue("SITEADMINAD")))
            {
                // Group names come from cached user values when present, otherwise from
                // CoreCommon.GetUserGroups for the normalized name, with the
                // ProcessAllADGroupNames setting passed through.
                List<string> usersGroups = new List<string>();
                CPUserValues oUser = null;
                bool processAllGroups = SNames.IsTrue(SNames.ProcessAllADGroupNames);

                if (spuser != null)
                {
                    oUser = SPAccessC.GetCPUserValues(spuser.LoginName.ToLower());
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "SPUser Not null Ouser:" + oUser, SPAccessC.SPAccessSwitch);
                }
                else
                {
                    oUser = SPAccessC.GetCPUserValues(sUser.ToLower());
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "SPUser is null Ouser:" + oUser, SPAccessC.SPAccessSwitch);
                }

                if (oUser != null)
                {
                    usersGroups = oUser.ADGroups;
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "OUser not null UsersGroups:" + usersGroups, SPAccessC.SPAccessSwitch);
                }
                else
                {
                    usersGroups = galsaRio.Logic.CoreCommon.GetUserGroups(u_norm, CoreCommon.NavigationSwitch, false, processAllGroups);
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "OUser is null UsersGroups:" + usersGroups, SPAccessC.SPAccessSwitch);
                }

                // With groups known, each group name is decoded and matched against the
                // administrators; with none, every domain-group administrator is decoded and the
                // user's membership is tested through SPAccessC.IsUserInADGroup.
                if (usersGroups.Count > 0)
                {

                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "UserGroups>0:", SPAccessC.SPAccessSwitch);
                    foreach (string adgroup in usersGroups)
                    {
                        string domainGroup = adgroup;
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "DomainGroup" + domainGroup, SPAccessC.SPAccessSwitch);
                        bool IsClaimsDecoded = DetermineDomainGroupName(isClaims: isClaims, domainGroup: ref domainGroup);
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Is Claims Decoded" + IsClaimsDecoded.ToString(), SPAccessC.SPAccessSwitch);
                        if (checkGroup(spweb.SiteAdministrators, domainGroup))
                        {
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Group Name found in SiteAdmins", SPAccessC.SPAccessSwitch);
                            return true;
                        }
                    }
                }
                else
                {
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "UserGroups=0:", SPAccessC.SPAccessSwitch);
                    foreach (SPUser aduser in spweb.SiteAdministrators)
                    {
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "In the loop to evaluate SCAdmins" + aduser.LoginName, SPAccessC.SPAccessSwitch);
                        if (aduser.IsDomainGroup)
                        {
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "This line is printed if user is a part of DomainGroup", SPAccessC.SPAccessSwitch);
                            string domainGroup = aduser.LoginName;
                            bool IsClaimsDecoded = DetermineDomainGroupName(isClaims: isClaims, domainGroup: ref domainGroup);
                            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "Is Claims Decoded" + IsClaimsDecoded.ToString(), SPAccessC.SPAccessSwitch);
                            if (SPAccessC.IsUserInADGroup(domainGroup, u_norm))
                            {
                                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "UserinADGroup: user " + u_norm + " is in " + domainGroup, SPAccessC.SPAccessSwitch);
                                return true;
                            }
                        }
                    }
                }
            }
            Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "InSiteAdminEx Function: End", SPAccessC.SPAccessSwitch);
            return false;
        }

        /// <summary>
        /// Only claims web applications decode the name; otherwise it is left unchanged and true is
        /// returned. When decoding yields null, the raw group name is kept for the lookup.
        /// </summary>
        private static bool DetermineDomainGroupName(bool isClaims, ref string domainGroup)
        {
            bool IsClaimsDecoded = true;
            string decoded = domainGroup;
            if (isClaims)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "WebApp is claims " + isClaims.ToString(), SPAccessC.SPAccessSwitch);
                // TryDecodeClaim sets decoded to null before trying, so a decode that assigns
                // nothing leaves null and the check below keeps the original name.
                IsClaimsDecoded = TryDecodeClaim(domainGroup, out decoded);
            }
            if (decoded == null)
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "This line is printed if domain group is null", SPAccessC.SPAccessSwitch);
            else
                domainGroup = decoded;
            return IsClaimsDecoded;
        }

        /// <summary>
        /// Checks permissions under the stored login of a matching user, so a normalized or
        /// differently cased login still reaches the right principal; without a match the raw login
        /// is checked. Any exception returns false.
        /// </summary>
        public static bool DoesUserHavePermissionsEx(SPWeb spweb, string login, SPBasePermissions permissionMask)
        {
            try
            {
                SPUser user = FindSPUserInSPWeb(spweb, login);
                string userToEnsure = (user == null) ? login : user.LoginName;
                return spweb.DoesUserHavePermissions(userToEnsure, permissionMask);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Encodes a login as a Windows logon-name claim through the local manager, encoding the
        /// input as given. Online mode returns null; without a local manager the input comes back
        /// unchanged.
        /// </summary>
        public static string GetEncodedClaimUser(string userLogin)
        {
            if (SPAccessC.isOnline)
                return null;

            SPClaimProviderManager cpm = SPClaimProviderManager.Local;
            SPClaim cl;
            if (cpm != null)
            {
                cl = new SPClaim(SPClaimTypes.UserLogonName, userLogin, Microsoft.SharePoint.Utilities.SPClaimValueTypes.String, SPOriginalIssuers.Format(SPOriginalIssuerType.Windows));
                userLogin = cpm.EncodeClaim(cl);
            }

            return userLogin;
        }

        /// <summary>
        /// Returns the role assignments behind the user's effective permissions on the collection's
        /// parent securable object, or null when the lookup throws.
        /// </summary>
        public static ICollection<SPRoleAssignment> GetSPRoleAssignments(SPRoleAssignmentCollection coll, SPUser user)
        {
            SPSecurableObject parentSecurableObject = coll.ParentSecurableObject;
            try
            {
                return parentSecurableObject.GetUserEffectivePermissionInfo(user.LoginName).RoleAssignments;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Same lookup on a web; a null web returns null before the permission call.
        /// </summary>
        public static ICollection<SPRoleAssignment> GetSPRoleAssignments(SPWeb web, SPUser user)
        {
            SPSecurableObject parentSecurableObject = web;
            if (web == null) return null;
            try
            {
                return parentSecurableObject.GetUserEffectivePermissionInfo(user.LoginName).RoleAssignments;
            }
            catch (Exception) { return null; }
        }


        #region Utility Functions

        /// <summary>
        /// Before SPV14, for a given classic web application, or for a null login, processing
        /// continues only when CoreCommon.IsBelvovanWAPClaimsEnabled is true, and a null login is
        /// still rejected afterwards. Names starting with NT AUTHORITY, ALL AUTHENTICATED, BUILTIN,
        /// SHAREPOINT\SYSTEM or the machine name plus a backslash are rejected. Example: on machine
        /// SRV1, 'srv1\admin' upper-cases to 'SRV1\ADMIN' and gives false.
        /// </summary>
        private static bool ContinueProcessingUserName(SPWeb spweb, string loginName)
        {
            if ((CoreSPCompatible.VersionNumber < SPVersion.SPV14) || (spweb != null && !IsClaimsEnabled(spweb.Site.WebApplication))
                || ((loginName == null)))
            {
                if (!CoreCommon.IsBelvovanWAPClaimsEnabled())
                    return false;
            }
            if (loginName == null)
                return false;
            string nameUpperCase = loginName.ToUpper();
            if (nameUpperCase.StartsWith("NT AUTHORITY") || nameUpperCase.StartsWith("ALL AUTHENTICATED") ||
                nameUpperCase.StartsWith("BUILTIN") || nameUpperCase.StartsWith(@"SHAREPOINT\SYSTEM")
                || nameUpperCase.StartsWith(Environment.MachineName.ToUpper() + @"\"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves a name through SPAccessC.ResolvePrincipal only in claims web applications and
        /// only when the name does not already normalize; every other case, and a failed
        /// resolution, returns null.
        /// </summary>
        public static SPPrincipalInfo ResolveClaimsPrincipal(SPWebApplication wap, string userName)
        {
            if (IsClaimsEnabled(wap) && string.IsNullOrEmpty(SPAccess14C.GetNormalizedNameFromClaim((SPWeb)null, userName)))
            {
                SPPrincipalInfo pInfo = SPAccessC.ResolvePrincipal(wap, userName, false);
                if (pInfo != null)
                    return pInfo;

            }
            return null;
        }

        /// <summary>
        /// Tries to turn a claim-encoded or prefixed name into a readable login. True means result
        /// holds a recognised form: a Windows group identifier, a value with a backslash, an ADFS
        /// account value, or 'provider:member' for forms claims. False can still leave result set
        /// to the input or an intermediate decoded value, which GetNormalizedName uses. Null or
        /// empty input, or no local manager, gives false with null.
        /// </summary>
        public static bool TryDecodeClaim(string value, out string result)
        {
            result = null;
            SPClaimProviderManager cpm = SPClaimProviderManager.Local;
            if (string.IsNullOrEmpty(value) || cpm == null)
                return false;

            try
            {
                // Group-SID claims are tried first; a name that is not a group falls through to
                // the other decoders.
                if (value.Contains("w|s"))
                {
                    string adName = string.Empty;
                    if (IsUserNameADGroup(null, value, out adName))
                    {
                        result = adName;
                        return true;
                    }
                }
                // Names with a colon are decoded as full claims; the value is accepted when it
                // contains a backslash or the name is an ADFS account, otherwise later steps still
                // run and may overwrite result.
                if (value.IndexOf(':') != -1)
                {
                    result = cpm.DecodeClaim(value).Value;
                    if (result.IndexOf(@"\") != -1)
                    {
                        return true;
                    }
                    else
                    {
                        if (IsAdfsAccount(value))
                        {
                            return true;
                        }
                    }
                }
                // A name whose fifth character is '|' is decoded with 'i:' added in front. A name
                // shorter than five characters throws here; the catch swallows it and the string
                // parsing below still runs.
                if (value[4] == '|')
                {
                    string prefixedValue = string.Format("i:{0}", value);
                    result = cpm.DecodeClaim(prefixedValue).Value;
                    if (result.IndexOf(@"\") != -1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception) { }

            //FBA Claims user will start with i:06t or i:05t or i:07t or i:08t
            //Also try for those who dont have a prefix at all
            int idx = value.IndexOf(@"|");
            // Splits on up to two '|' separators by hand. Example: 'z.f|prov|alice' splits into
            // 'prov' and 'alice' and, because it contains '.f|', returns true with 'prov:alice';
            // the same shape without '.f|' returns false with the input as result. Example:
            // 'dom|CORP\bob' has one separator and a backslash, so it returns true with
            // 'CORP\bob'.
            if (idx != -1)
            {
                string usernameclaim = value.Substring(idx + 1);
                if (string.IsNullOrEmpty(usernameclaim)) return false;
                var providerEnd = usernameclaim.IndexOf("|");
                if (providerEnd != -1)
                {
                    string membershipProvider = usernameclaim.Substring(0, providerEnd);
                    if (string.IsNullOrEmpty(membershipProvider))
                    {
                        return false;
                    }
                    string memberName = usernameclaim.Substring(providerEnd + 1);
                    if (string.IsNullOrEmpty(memberName))
                    {
                        return false;
                    }
                    if (value.Contains(".f|"))
                    {
                        result = string.Format("{0}:{1}", membershipProvider, memberName);
                        return true;
                    }
                    else
                    {
                        result = value;
                        return false;
                    }
                }
                else if (usernameclaim.IndexOf(@"\") != -1)
                {
                    result = usernameclaim;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the web application by URL, throwing when none matches, and reports whether any
        /// claims authentication provider in any zone has a display name other than 'Windows
        /// Authentication'. No providers gives false.
        /// </summary>
        public static bool DoesWebAppUseCustomAuthenticationProvider(string url)
        {
            var wap = SPWebApplication.Lookup(new Uri(url));
            if (wap == null)
                throw new ArgumentNullException("Must pass a valid Web Application to method.");

            List<string> authList = GetWebAppClaimsAuthenticationProviders(wap);
            if (authList != null && authList.Count > 0)
            {
                return !authList.All(c => { return c == "Windows Authentication"; });
            }
            return false;
        }

        /// <summary>
        /// Same test for a web application that is already resolved.
        /// </summary>
        public static bool DoesWebAppUseCustomAuthenticationProvider(SPWebApplication wap)
        {
            List<string> authList = GetWebAppClaimsAuthenticationProviders(wap);
            if (authList != null && authList.Count > 0)
            {
                return !authList.All(c => { return c == "Windows Authentication"; });
            }
            return false;
        }

        /// <summary>
        /// Collects the distinct display names of claims authentication providers over every zone's
        /// IIS settings, in first-seen order; zones without claims providers add nothing, so the
        /// list can be empty.
        /// </summary>
        public static List<string> GetWebAppClaimsAuthenticationProviders(SPWebApplication wap)
        {
            List<string> ret = new List<string>();
            foreach (KeyValuePair<SPUrlZone, SPIisSettings> pair in wap.IisSettings)
            {
                SPIisSettings iis = pair.Value;
                if (iis.ClaimsAuthenticationProviders != null)
                {
                    foreach (SPAuthenticationProvider ap in iis.ClaimsAuthenticationProviders)
                    {
                        if (!ret.Contains(ap.DisplayName))
                        {
                            ret.Add(ap.DisplayName);
                        }
                    }
                }
            }

            return ret;
        }
        #endregion
    }
}

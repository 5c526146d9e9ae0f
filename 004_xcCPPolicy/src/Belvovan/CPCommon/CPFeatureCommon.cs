/*
 * Provides static helpers for SharePoint features: some normalise slash-delimited URL fragments,
 * others inspect a web application to find its configuration site and service URL.
 * GetCPServiceUrlFromWebApplication builds its result from the default-zone URI returned by
 * GetDefaultZoneUriFromWebApplication, adds any path found by GetCPManagedPathFromWebApplication,
 * and then joins the caller's service path using the slash helpers. IsBelvovanWAP decides
 * membership in one of three ways: from the web application and pool names, from the same
 * managed-path search, or by opening candidate webs. IsControlPointWAPInPropertyBag compares the
 * farm property "CPWAP" against each alternate URL. No member keeps state between calls, and
 * several failures are logged and turned into null, an empty string or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.Win32;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;

namespace Belvovan.CPCommon
{
    /// <summary>
    /// Common Feature functions used in several ControlPoint Features.
    /// </summary>
    public class CPFeatureCommon
    {
        #region Statics
        /// <summary>
        /// Adds a slash at either end only where one is missing, so "sites" becomes "/sites/" and
        /// "/sites" becomes "/sites/", while "/" is returned unchanged.
        /// </summary>
        public static string WrapInSlashes(string input)
        {
            string wrapStart = string.Empty;
            string wrapEnd = string.Empty;
            string wrapChar = "/";

            // Null and empty input both give an empty string, so a caller can prepend the result
            // without getting a stray "/".
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            if (!input.StartsWith(wrapChar))
            {
                wrapStart = wrapChar;
            }

            if (!input.EndsWith(wrapChar))
            {
                wrapEnd = wrapChar;
            }

            return string.Format("{0}{1}{2}", wrapStart, input, wrapEnd);
        }
        /// <summary>
        /// Removes at most one trailing slash, so "a//" becomes "a/"; a null path throws because
        /// EndsWith is called on it.
        /// </summary>
        public static string RemoveEndSlashIfNeeded(string path)
        {
            string wrapChar = "/";
            if (!path.EndsWith(wrapChar))
            {                
                return path;
            }
            return path.Remove(path.Length - wrapChar.Length);
        }

        /// <summary>
        /// The counterpart for the start of the path: "/x/y" becomes "x/y", and only one leading
        /// slash is stripped.
        /// </summary>
        public static string RemoveBeginSlashIfNeeded(string path)
        {
            string wrapChar = "/";
            if (!path.StartsWith(wrapChar))
            {                
                return path;
            }
            return path.Remove(0, wrapChar.Length);
        }

        /// <summary>
        /// Appends one slash only when the path does not already end in one; the assignment to the
        /// parameter has no effect outside this method.
        /// </summary>
        public static string AddEndSlashIfNeeded(string path)
        {
            string wrapChar = "/";
            if (!path.EndsWith(wrapChar))
            {
                return path = path + wrapChar;
            }
            return path;
        }
        /// <summary>
        /// Gets the default zone uri associated with the Web Application.
        /// </summary>
        /// <param name="oWap">The Web Application to determine the URI for.</param>
        /// <returns>The associated URI.</returns>
        public static Uri GetDefaultZoneUriFromWebApplication(SPWebApplication oWap)
        {
            try
            {
                // Falls back to the first alternate URL if the loop below finds no Default-zone
                // entry.
                SPAlternateUrl defaultUrl = oWap.AlternateUrls[0];

                foreach (SPAlternateUrl altUrl in oWap.AlternateUrls)
                {
                    TalvoNex.SharePoint.Diagnostics.Logging.LogMessage("CPFeatureLog", "Warning", "Checking url  " + altUrl.ToString() + ", zone: " + altUrl.UrlZone.ToString());
                    // Stops at the first Default-zone URL, so later Default entries are ignored.
                    if (altUrl.UrlZone == SPUrlZone.Default)
                    {
                        defaultUrl = altUrl;
                        break;
                    }
                }

                return defaultUrl.Uri;
            }
            catch (Exception exc)
            {
                TalvoNex.SharePoint.Diagnostics.Logging.LogException("CPFeatureLog", new Exception("Could not determine Default Zone url for Web Application.  Reason: " + exc.Message));
            }
            // Reached only after an exception, which has already been logged with its message.
            return null;
        }

        /// <summary>
        /// Gets the Belvovan managed path from the WAP.
        /// </summary>
        /// <param name="oWap">The Web Application to get the managed path from</param>
        /// <returns></returns>
        public static string GetCPManagedPathFromWebApplication(SPWebApplication oWap)
        {
            try
            {
                string cpManagedPath = string.Empty;
                
                //Get the list of managed paths to check for the services site.                
                List<string> managedPathPrefixes = new List<string>();
                // Each candidate is a managed path wrapped in slashes followed by one of these
                // site names, for example prefix "sites" gives "/sites/cpconfig" and
                // "/sites/belvovancpconfig".
                string[] prefixes = new string[] { "cpconfig", "belvovancpconfig" };                
                                
                foreach (SPPrefix managedPath in oWap.Prefixes)
                {                    
                    foreach (string prefix in prefixes)
                    {
                        // The list is ordered by managed path first and then by this array, so
                        // "cpconfig" comes before "belvovancpconfig" for the same prefix.
                        managedPathPrefixes.Add(WrapInSlashes(managedPath.Name) + prefix);                        
                    }
                }

                //Get list of sites on the Web Application                
                var joinedManagedPathAndSites = managedPathPrefixes.Join(
                    oWap.Sites.Cast<SPSite>().Select(site => { using (site) { return site.ServerRelativeUrl; } }), //Inner, each site disposed once its URL is read
                    prefix => prefix, //OuterKeySelector
                    siteUrl => siteUrl, //InnerKeySelector
                    (prefix, siteUrl) => siteUrl //ResultSelector
                );

                //We know the site name is correct.  Now, we need to look at whether the ManagedPath exists on the Web App.                                                
                if (joinedManagedPathAndSites != null && joinedManagedPathAndSites.Count() > 0)
                {
                    // The join uses case-sensitive string equality between candidate paths and
                    // site server-relative URLs; FirstOrDefault takes the first match in candidate
                    // order, which is the site's URL such as "/sites/cpconfig".
                    cpManagedPath = joinedManagedPathAndSites.FirstOrDefault();
                }

                // Empty string means that no site collection sits at any candidate path, while
                // null below means the lookup itself failed.
                return cpManagedPath;

            }
            catch (Exception exc)
            {
                TalvoNex.SharePoint.Diagnostics.Logging.LogException("CPFeatureLog", new Exception("Could not get managed path for Web Application.  Reason: " + exc.Message));
            }
            return null;
        }

        /// <summary>
        /// Gets the service URL from the WAP and the serviceUrl.  Checks Default, Nothing, and possible managed paths to determine the CPServiceUrl
        /// </summary>
        /// <param name="oWap">The Web Application to use to determine the service URL.</param>
        /// <returns></returns>
        public static string GetCPServiceUrlFromWebApplication(SPWebApplication oWap, string serviceUrl)
        {
            // Declared outside the try so that the catch block can still build a URL without the
            // managed path.
            Uri additionalLocation = null;
            try
            {                
                string additionalLocationAbsoluteUriString = null;
                //1.  Determine if ManagedPath added to Web Application
                string managedPath = null;

               //2.  Determine the AdditionalLocation from the Default Zone associated with the Web Application
                additionalLocation = GetDefaultZoneUriFromWebApplication(oWap);                

                //3.  Get Managed Path
                managedPath = GetCPManagedPathFromWebApplication(oWap);

                // If the default-zone lookup returned null, this line throws and control passes to
                // the catch block.
                additionalLocationAbsoluteUriString = RemoveEndSlashIfNeeded(additionalLocation.AbsoluteUri.ToString());
                
                if (!string.IsNullOrEmpty(managedPath))
                {
                    additionalLocationAbsoluteUriString += managedPath;
                }

                return AddEndSlashIfNeeded(additionalLocationAbsoluteUriString) + RemoveBeginSlashIfNeeded(serviceUrl);

            }
            catch (Exception)
            {
                string CPServiceUrl = null;
                TalvoNex.SharePoint.Diagnostics.Logging.LogException("CPFeatureLog", new Exception("Could not determine service url, will use default instead."));
                
                // The fallback is the default-zone root plus the service path; it is null if even
                // the default-zone URI was not obtained.
                if (additionalLocation != null)
                {
                    CPServiceUrl = AddEndSlashIfNeeded(additionalLocation.AbsoluteUri.ToString()) + RemoveBeginSlashIfNeeded(serviceUrl);
                }

                return CPServiceUrl;
            }
        }

        /// <summary>
        /// Determines if ControlPoint Managed Path added
        /// </summary>
        /// <param name="oWap">The SPWebApplication to check for a Managed Path.</param>
        /// <returns></returns>
        public static bool IsBelvovanWAP(SPWebApplication oWap)
        {
            // WebApp Check for ControlPoint WAPs
            bool controlPointWAP = false;

            // Names are lower-cased, so "Belvovan" and "ControlPoint Apps" match the checks below.
            string waName = oWap.Name.ToLower();
            string apName = oWap.ApplicationPool.Name.ToLower();
            // This default-zone response URL is used only to open a site for the direct web checks
            // further down.
            string url = oWap.GetResponseUri(SPUrlZone.Default).ToString();

            if (!controlPointWAP)
            {
                //Web Application or applicatePond identified by its name "Belvovan" 
                if (waName == "belvovan" || waName.Contains("controlpoint"))
                {
                    // The name test passes only when both the web application and its application
                    // pool match.
                    if (apName == "belvovan" || apName.Contains("controlpoint"))
                    {
                        controlPointWAP = true;
                    }
                }

                if (!controlPointWAP)
                {
                    // This second test reuses the managed-path search; any non-empty match is
                    // enough.
                    controlPointWAP = !string.IsNullOrEmpty(GetCPManagedPathFromWebApplication(oWap));

                    if (!controlPointWAP)
                    {
                        // The third test tries each web name in turn and stops at the first one
                        // that exists.
                        foreach (string item in new string[] { "belvovancpconfig", "cpconfig" })
                        {
                            //WAP identified by any site collection with URL /belvovancpconfig/ or /cpconfig/
                            try
                            {
                                // Both the site and the web are disposed by the using blocks, even
                                // when the check fails.
                                using (SPSite site = new SPSite(url))
                                {
                                    using (SPWeb web = site.OpenWeb(item))
                                    {
                                        TalvoNex.SharePoint.Diagnostics.Logging.LogMessage(
                                                "BelvovanLog",
                                                System.Diagnostics.TraceEventType.Error.ToString(),
                                                "This is an Belvovan WAP : " + web.Url);
                                        // The log entry above is written before Exists is read, so
                                        // it appears for every web that opens, whether or not that
                                        // web exists.
                                        controlPointWAP = web.Exists;
                                    }
                                }
                                if (controlPointWAP)
                                {
                                    break;
                                }
                            }
                            catch
                            {
                                // An exception for one name is swallowed and the loop continues
                                // with the next name.
                                controlPointWAP = false;
                            }
                        }
                    }
                }
            }

            return controlPointWAP;

        }

        /// <summary>
        /// Checks whether any alternate URL of the web application equals the URL stored in the
        /// farm property bag under "CPWAP".
        /// </summary>
        public static bool IsControlPointWAPInPropertyBag(SPWebApplication oWap)
        {
            TalvoNex.SharePoint.Diagnostics.Logging.LogMessage
                                            ("CPFeatureLog",
                                            System.Diagnostics.TraceEventType.Warning.ToString(),
                                            "ControlPoint Web Application check for : " + oWap.GetResponseUri(SPUrlZone.Default).ToString());
            bool isCPWeb = false;
            string cpwap = string.Empty;

            // The farm properties are read with elevated privileges; the only value passed out of
            // the delegate is the captured cpwap string.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                SPFarm farm = SPFarm.Local;
                // The stored CPWAP value is the web application url      <=====Note the trailing slash
                if (farm != null && farm.Properties != null)
                {
                    // A missing key leaves cpwap empty, and the method then returns false without
                    // scanning any URLs.
                    if (farm.Properties.ContainsKey("CPWAP"))
                    {
                        cpwap = farm.Properties["CPWAP"].ToString();
                    }
                    if (string.IsNullOrEmpty(cpwap))
                    {
                        TalvoNex.SharePoint.Diagnostics.Logging.LogMessage
                                            ("CPFeatureLog",
                                            System.Diagnostics.TraceEventType.Warning.ToString(),
                                            "ControlPoint Web application is null");
                        // This return leaves only the delegate, and the empty cpwap then skips the
                        // URL loop.
                        return;
                    }
                    TalvoNex.SharePoint.Diagnostics.Logging.LogMessage
                                            ("CPFeatureLog",
                                            System.Diagnostics.TraceEventType.Warning.ToString(),
                                            "ControlPoint Web application is " + cpwap);
                }
            });
            if (!string.IsNullOrEmpty(cpwap))
            {
                foreach (SPAlternateUrl alternateUrl in oWap.AlternateUrls)
                {
                    string url = alternateUrl.Uri.AbsoluteUri.ToString();
                    //To compare with user string remove any trailing slashes
                    url = RemoveEndSlashIfNeeded(url);

                    if (cpwap.Trim() == url.Trim())
                    {
                        TalvoNex.SharePoint.Diagnostics.Logging.LogMessage
                                                ("CPFeatureLog",
                                                System.Diagnostics.TraceEventType.Warning.ToString(),
                                                "ControlPoint Web Application in Property Bag");
                        isCPWeb = true;
                        break;
                    }
                }
            }


            // The result is true on the first matching alternate URL; otherwise it is false,
            // including when the property is absent or empty.
            return isCPWeb;
        }

        #endregion
    }
}

/*
 * Runs the ControlPoint full discovery from a SharePoint timer job by calling the xcActionSvc SOAP
 * service. Execute takes the owning web application, builds the proxy with GetService and calls
 * FullDiscoveryAuto synchronously. GetService reads the farm property ControlPointSiteURL through
 * GetFarmProperty and falls back to the web application's own URL when the property is unset.
 * ReplaceNativeURL then adds a version segment depending on the application pool name. Logging is
 * redirected to the web application before any message is written.
 */
using System;
using System.Security.Principal;
using System.Net;
using Microsoft.SharePoint.Administration;
using Belvovan.CPCommon;
using Belvovan.evdeRel.Properties;
using Belvovan.evdeRel.xcActionSvc;
using TalvoNex.SharePoint.Diagnostics;

namespace Belvovan.evdeRel
{
    class DiscoveryJob : SPJobDefinition
    {
        public DiscoveryJob()
            : base()
        {
        }

        public DiscoveryJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
        }

        /// <summary>
        /// Constructor used by the feature receiver. It fixes the ContentDatabase lock type and no
        /// server binding, and takes the title from the resources.
        /// </summary>
        public DiscoveryJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.ContentDatabase)
        {
            this.Title = Belvovan.evdeRel.Properties.Resources.Title;
        }

        /// <summary>
        /// Exceptions from GetService or the service call propagate to the timer service, so the
        /// success message is written only after FullDiscoveryAuto returns.
        /// </summary>
        public override void Execute(Guid contentDbId)
        {
            var webApp = this.Parent as SPWebApplication;
            var svc = GetService(webApp, "DiscoveryLog");

            svc.FullDiscoveryAuto();
            Logging.LogMessage("DiscoveryLog", "Verbose", "Discovery completed successfully");
        }

        /// <summary>
        /// Get ControlPoint web service for the specified web application
        /// </summary>
        /// <param name="logFile"></param>
        public static xcActionSvc.xcActionSvc GetService(SPWebApplication webApplication, string logFile)
        {
            Logging.SetLogLocation(webApplication);

            var svc = new xcActionSvc.xcActionSvc();
            xcSoapHeader hdr = new xcSoapHeader();
            // The SOAP header key is the full type name string of SPWebApplication. It is attached
            // to the proxy, so every call made through it carries the key.
            hdr.xcHdrKy = typeof(SPWebApplication).ToString();
            svc.xcSoapHeaderValue = hdr;

            // Construct web service
            try
            {
                var baseUrl = GetFarmProperty("ControlPointSiteURL");
                // GetFarmProperty appends "/" to whatever it finds, so a missing property arrives
                // as "/" rather than empty. Both cases fall back to the web application's URL.
                if (String.IsNullOrEmpty(baseUrl) || baseUrl == "/")
                {
                    // Starts from the first alternate URL and replaces it with the first one in
                    // the Default zone, if any. The isReady flag keeps later Default-zone entries
                    // from overriding that choice, while the loop still logs each URL.
                    var alternateUrl = webApplication.AlternateUrls[0];
                    var isReady = false;

                    foreach (SPAlternateUrl deflt in webApplication.AlternateUrls)
                    {
                        Logging.LogMessage(logFile, "Verbose", "Checking url  " + deflt.ToString() + ", zone: " + deflt.UrlZone);
                        if (!isReady)
                        {
                            if (deflt.UrlZone == SPUrlZone.Default)
                            {
                                isReady = true;
                                alternateUrl = deflt;
                            }
                        }
                    }
                    baseUrl = (alternateUrl.Uri.AbsoluteUri).ToString();
                }

                svc.Url = ReplaceNativeURL(webApplication, baseUrl + "_layouts/Belvovan/xcActionSvc.asmx");

                Logging.LogMessage(logFile, "Verbose", "Calling service  " + svc.Url + ", credentials: " + WindowsIdentity.GetCurrent().Name);
                svc.Credentials = CredentialCache.DefaultCredentials;
                // The timeout is in milliseconds, so 36,000,000 ms lets a single call run for up
                // to ten hours.
                svc.Timeout = 36000000;
            }
            catch (Exception ex)
            {
                var msg = "Cannot run service " + webApplication.AlternateUrls[0].Uri.AbsoluteUri + "_layouts/Belvovan/xcActionSvc.asmx";
                Logging.LogException(logFile, ex);
                throw new Exception(msg, ex);
            }

            return svc;
        }

        /// <summary>
        /// Application pools not named belvovan or controlpoint (ignoring case) get "15/" after
        /// _layouts, for example "_layouts/Belvovan/x.asmx" becomes "_layouts/15/Belvovan/x.asmx".
        /// Every occurrence of "_layouts/" in the URL is rewritten.
        /// </summary>
        public static string ReplaceNativeURL(SPWebApplication webApplication, string url)
        {
            var path = "";
            var lowerAppPool = webApplication.ApplicationPool.Name.ToLower();
            if (lowerAppPool != "belvovan" && lowerAppPool != "controlpoint")
            {
                path = "15/";
            }
            return url.Replace("_layouts/", "_layouts/" + path);
        }

        /// <summary>
        /// Returns the farm property as a string with a trailing "/", or just "/" when the key is
        /// empty, when the key is absent, or when the property bag is empty.
        /// </summary>
        public static string GetFarmProperty(string PropertyKey)
        {
            var _xcSrvURL = string.Empty;

            SPFarm farm = SPFarm.Local;

            if (farm.Properties != null && !string.IsNullOrEmpty(PropertyKey))
                if (farm.Properties.Count > 0)
                    if (farm.Properties.Contains(PropertyKey))
                        _xcSrvURL = farm.Properties[PropertyKey].ToString();

            if (!_xcSrvURL.EndsWith("/"))
                _xcSrvURL += "/";

            return _xcSrvURL;
        }
    }
}

/*
 * Holds what the policy classes share: the refusal message, and GetService, which builds a
 * configured proxy for the policy web service. The service URL is resolved on every call, first
 * from a farm property and otherwise by scanning the farm's web applications.
 */
using System;
using System.Net;
using Belvovan.CPCommon;
using Microsoft.SharePoint;

using Microsoft.SharePoint.Administration;
using TalvoNex.SharePoint.Diagnostics;

namespace xcCPPolicy
{ 
	public class PolicyCommonBase
	{
		#region Policy Forbidden Return Message

		/// <summary>
		/// Shown to the user whenever a policy check cancels an action.
		/// </summary>
		protected static string ErrorMessage = string.Format("Existing ControlPoint policy prevents you from performing this action. If you want to perform this action please contact your SharePoint administrator.");

		#endregion
        /// <summary>
        /// Checks if a given web app contains the ControlPoint configuration (the managed path is created)
        /// </summary>
        private static bool WebAppContainsBelvovanCPConfig(SPWebApplication webApp)
        {
            try
            {
                // Any failure reading the managed path counts as not configured, so one failing
                // web app does not stop the scan in GetCPWebServiceUrl.
                return (!string.IsNullOrEmpty(VersionCompatible.GetCPManagedPathFromWebApplication(webApp)));
            }
            catch (Exception ex)
            {
                Logging.LogMessage("PolicyLog", "Verbose", "Could not determine managed path : " + ex.Message);
                return false;
            }
        }
        
		private static string GetCPWebServiceUrl()
		{
			SPWebService oWebService = SPFarm.Local.Services.GetValue<SPWebService>("");
			string cpUrl = GetFarmProperty("ControlPointSiteURL");
			// Without the farm property, the first web app with one of the two names (compared
			// lower-cased) or with the managed path wins; if none matches, the empty string is
			// returned as the URL.
			if (string.IsNullOrEmpty(cpUrl))
			{
			    foreach (SPWebApplication webApp in oWebService.WebApplications)
			    {
                    if (webApp.Name.ToLower() == "belvovan" || webApp.Name.ToLower() == "controlpoint" || WebAppContainsBelvovanCPConfig(webApp))
                    {
                        cpUrl = VersionCompatible.GetCPServiceUrlFromWebApplication(webApp, "_layouts/belvovan/xcActionSvc.asmx");
                        break;
                    }
			    }
			}
			else
			{
				int spVersion = SPFarm.Local.BuildVersion.Major;
				SPWebApplication spApp = null;
				string binFolder = "";

				if (spVersion >= 15)
				{
					spVersion = 15;
					spApp = SPWebApplication.Lookup(new Uri(cpUrl));
				}

				if (spApp != null)
				{
					string appName = spApp.Name.ToLower();
					if (spVersion >= 15 && appName != "belvovan" && appName != "controlpoint")
						binFolder = spVersion + "/";
				}

				// Example: on a build-16 farm, a property URL in a web app with neither name
				// becomes that URL + "_layouts/15/" + the service path, since the version is
				// clamped to 15; below 15 no folder is added.
				cpUrl = cpUrl + "_layouts/" + binFolder + "belvovan/xcActionSvc.asmx";
			}
			return cpUrl;
		}
		
		private static string GetFarmProperty(string PropertyKey)
		{
			string value = string.Empty;
			SPFarm oFarm = SPFarm.Local;
			if (oFarm.Properties != null && !string.IsNullOrEmpty(PropertyKey) && oFarm.Properties.Count > 0 &&
			    oFarm.Properties.Contains(PropertyKey))
			{
				value = oFarm.Properties[PropertyKey].ToString();
			}
			// The trailing slash lets callers append paths directly; a missing key yields an empty
			// string, which GetCPWebServiceUrl treats as unset.
			if (!string.IsNullOrEmpty(value) && !value.EndsWith("/"))
				value += "/";

			return value;
		}

		protected static SPWeb GetSPWebDependingOnTheVersion(SPItemEventProperties properties)
		{
			return properties.Web;

		}

		protected static xcActionSvc.xcActionSvc GetService()
		{
			// Each call creates a new proxy that the caller must Dispose; the header key is the
			// full type name string of SPWebApplication.
			var oService = new xcCPPolicy.xcActionSvc.xcActionSvc();
			var oHdrClass = new xcActionSvc.xcSoapHeader();
			oHdrClass.xcHdrKy = typeof(SPWebApplication).ToString();
			oService.xcSoapHeaderValue = oHdrClass;
			oService.Url = GetCPWebServiceUrl();
			// DefaultCredentials uses the thread's current Windows identity, which is why the
			// security receiver reverts impersonation before calling.
			oService.Credentials = CredentialCache.DefaultCredentials;
			// Timeout is in milliseconds, so 600000 allows ten minutes per call.
			oService.Timeout = 600000;
			return oService;
		}
	}
}

using System;
using System.Data;
using quaveRex.Logic.CommonProcessing;
using System.Collections.Generic;
using Microsoft.SharePoint;
using galsaRio.Logic;
using galsaRio.Reports;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.Lib;
using Belvovan.Services;
using System.Xml;
using System.IO;
using System.ServiceModel;
using System.Web;
using System.Net.Security;
using Microsoft.SharePoint.Administration;
using System.Diagnostics;
using Microsoft.SharePoint.Taxonomy;
using Belvovan.Core.Logic.Selection;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;
using Microsoft.SharePoint.Security;
using Belvovan.Core.Logic.Details;
using System.Linq;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Scheduling;

namespace Belvovan.Core.OuterModel.CommonProcessing
{
    public class CPCommonA
    {
		/// <summary>This function returns the design and publishing control setting</summary>
		public static bool GetSPDesignerSettingForControl(string id, SPObjects.IxcCPSite site)
		{
            Dictionary<string, bool> ListWSettings = site.GetSPDesignerSettings();
			bool settingValue = false;
			foreach(string key in ListWSettings.Keys)
			{
				// Case-insensitive match; returns false when no key matches.
				if (key.ToLower() == id.ToLower() )
				{
					settingValue = ListWSettings[key];
					break;
				}
			}
			return settingValue;
		}

		/// <summary>This function returns the audit log trimming setting for the control</summary>
		public static object GetSPAuditLogTrimmingSettingForControl(string id, SPObjects.IxcCPSite site)
		{
			Dictionary<string, object> ListWSettings = site.GetSPAuditLogTrimmingSettings();
			// Returns boolean false when no key matches, not null.
			object settingValue = false;
			foreach (string key in ListWSettings.Keys)
			{
				if (key.ToLower() == id.ToLower())
				{
					settingValue = ListWSettings[key];
					break;
				}
			}
			return settingValue;
		}
		
		/// <summary>Determines whether the user has the permission on the CP site</summary>
		public static bool DoesUserHavePermissionsOnCPSite(string user, string url, string permission)
		{
			return Common.DoesUserHavePermissionsOnCPSite(user, url, permission);
		}

		/// <summary>It returns site administration node: Root web site in this form.</summary>
		public static PTTreeNode GetSiteAdminNode(string siteAdminSITEGUID, 
			string siteAdminWEBGUID, CPURLZone zone, out string SiteAdminURL)
		{
			string _siteAdminURL = String.Empty;
			PTTreeNode _siteAdmNode = null;

			String user = SPAccessC.GetUserName();
			// The permission check uses the caller's name captured before elevation, so elevation
			// only opens the objects.
			xcSecurity.RunWithElevatedPrivileges(delegate()
			{
				using (SPSite spSite = new SPSite(new Guid(siteAdminSITEGUID), SPAccessC.GetSPUrlZone(zone)))
				{
					using (SPWeb spWeb = spSite.OpenWeb(new Guid(siteAdminWEBGUID)))
					{
						if (SPAccess.DoesUserHavePermissions(new CPSecurableObject(spWeb), user, SPBasePermissions.ManageWeb))
						{
							_siteAdmNode = SelectionCommon.CreateNodeFromObject(spWeb, false);

							_siteAdminURL = spSite.Url;
						}
					}
				}
			});

			SiteAdminURL = _siteAdminURL;
			// Returns null and an empty URL when the user lacks ManageWeb on the web.
			return _siteAdmNode;
		}

		/// <summary>Retrieves SPFeatures in the farm</summary>
		public static DataTable GetFarmFeatures(bool isSiteScope, bool ShowHidden, System.Globalization.CultureInfo culture)
		{
			using (Traverse trav = new Traverse(false, false, ""))
			{
				SPFeatureScope scope = isSiteScope ? SPFeatureScope.Site : SPFeatureScope.Web;
				DataTable featuresTable = new DataTable("Features");
				ReportsCommon.GetFarmFeatureDefinitions(scope, culture, ShowHidden, ref featuresTable, trav);
				return featuresTable;
			}
		}

		/// <summary>Checks that the model group exists and refreshes its stored name</summary>
		public static bool GetModelName(string selectedModelGroupMgmtId, GroupData modelGroupData, string oldModelGroupName)
		{
			try
			{
				SPGroup modelGroup = null;
				Guid siteId = new Guid(modelGroupData.SiteGuid);
				Guid webId = new Guid(modelGroupData.WebGuid);
				// check whether model group with the same ID exists
				modelGroup = GroupMgmtSupport.GetSPGroupById(siteId, webId, modelGroupData.GroupId);
				if (modelGroup != null)
				{
					// find group with the same name
					SPGroup newModelGroup = GroupMgmtSupport.GetSPGroupByName(siteId, webId, modelGroupData.GroupName);
					// group's name has been changed and group with a new name doesn't exist
					if(newModelGroup == null)
					{
						// The stored name is refreshed only when no group carries the old name any
						// more.
						GroupMgmtSupport.UpdateGroupName(selectedModelGroupMgmtId,  modelGroup.Name, false);
						modelGroupData.GroupName = modelGroup.Name;
					}
					return true;
				}
			}
			catch(Exception ex)
			{
				LoggingUtil.WriteTrace(TraceLevel.Warning, 
					"Checking the settings for the model group " + oldModelGroupName + ": \n" + ex.ToString(), 
					GroupMgmtSupport.SPGroupManagementSwitch);
			}
			// False covers both a missing group and any error, which is only traced.
			return false;
		}

		/// <summary>Determines if we need to do it in the background</summary>
		public static bool canRunAsync()
		{
			string asyncNeeded = LibCommon.getAppSettings("RUNASYNC");
			if (asyncNeeded != "")
			{
				// Any non-empty value other than true or false throws FormatException.
				return bool.Parse(asyncNeeded);
			}
			return true; // default run async
		}

		/// <summary>Returns URL of the CP configuration root site</summary>
		public static string GetCPBaseURL()
		{
			if (SPAccessC.isClientOM)
			{
				return "";
			}
			return SPAccessC.GetCPConfigurationRootSite().Url;
		}

        /// <summary>Retrieves Url of cpAdmin website with respect to the farm guid</summary>
        public static string GetBelvovanBaseUrl(string farmGuid)
        {
            string url = "";

            // retrieve cpAdmin url using navigation service
            Core.Logic.DataContract.FarmDataContract farm = null;
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                Core.Logic.WCFClient wcfClient = Common.GetWCFClient(farmGuid, "NavigationService");
                wcfClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
                wcfClient.UseServiceClient<Belvovan.Services.INavigationService>(delegate(Belvovan.Services.INavigationService client)
                {
                    farm = client.GetFarm(farmGuid);
                });
            });

            if (farm != null)
            {
                // retrieve server url from farm url, like this http://server/cpAdmin => http://server
                url = farm.URL.TrimEnd(new char[] { '/', '\\' });
                // Cuts the URL at the first occurrence of the layouts path, case-insensitively,
                // then appends it once, so it is never doubled.
                int idx = url.ToLower().IndexOf(CoreCommon.LayoutsBelvovan().ToLower());
                if (idx > -1)
                {
                    url = url.Remove(idx);
                }
                url = url + "/" + CoreCommon.LayoutsBelvovan();
            }
            // Empty when the navigation service returns no farm.
            return url;
        }

        /// <summary>Retrieves WCF url of the farm</summary>
        public static string GetFarmUrl(string farmGuid)
        {
            return Common.GetWCFUrl(farmGuid, "");
        }


		/// <summary>Supplies control with user-specific settings</summary>
		public static void StoreConfigurationSettings(bool useFreshWeb = false)
		{
            // Settings are stored only the first time; later calls leave existing settings
            // untouched.
            if (Core.Logic.ConfSetMethods.GetConfigSettings() == null)
            {
                SPACompatible.StoreConfigSettings(useFreshWeb);
            }
		}

		/// <summary>Returns current version of the solution</summary>
		public static Version GetCPCurrentVersion(bool useFileVersion)
		{
			return Common.GetCPCurrentVersion(useFileVersion);
		}

		/// <summary>Initializes application</summary>
        public static void InitializeApplication()
        {
            // initialize delegates
            InitializeDelegates();
            
            // initialize common variables
            InitializeCPOnline();

            // SP-dependent calls
            if (!SPAccessC.isClientOM)
            {
                SPACompatible.StoreConfigSettings(false);
                Core.Logic.ConfSetMethods.LogConfigSettings();

                SPAccessC.InitializeClaimsSettings();

                // fill in dashboard cache - default
                if (!CoreCommon.isPureSP && !SNames.IsTrue(SNames.NoDashboard))
                {
                    Dashboard.GetDashboardData();
                }
            }

            // Update in farm site cache
            new Core.Logic.WCFClient(Common.GetWCFUrl(SPAccessC.GetFarmId().ToString(), "NavigationService"), null)
            {
                OperationTimeout = CoreCommon.GetNavigationTimeOut(),
                enforceREST = CoreCommon.isMVC
            }.UseServiceClient<Belvovan.Services.INavigationService>(delegate(Belvovan.Services.INavigationService client)
            {
                client.UpdateFarmCache();
            });

            LoggingUtil.WriteTrace(TraceLevel.Info, "PreloadCache:" + Core.Logic.Navigation.Navigation.PreloadSiteCache().ToString(), LoggingUtil.GeneralTraceSwitch);
            InitiateCaching();

			// Set last, so it is true only after every step above finished without throwing.
			xcSecurity.IsInitialized = true;
        }

        /// <summary>All logic that involves delegates creation is here</summary>
        private static void InitializeDelegates()
        {
            SPAccessC.IsUserInADGroup = ActDirGroupUser.IsUserInADGroup;
            CoreCommon.GetAnyGroupsForUser = Core.Logic.ActDirGroupUserSupport.GetAnyGroupsForUser;

            Core.Logic.WCFClient.RESTFactory = new AdminBridge.Logic.ServiceContract.REST.RESTClientFactory();
        }

		/// <summary>Initializes CP Online flags</summary>
		public static void InitializeCPOnline()
		{
			SPAccessC.InitializeCPOnline();
		}

		/// <summary>Converts xml string to XmlNode</summary>
		public static XmlNode String2XmlNode(string xmlString)
		{
			if (xmlString == null)
				return null;

			using (XmlTextReader reader = new XmlTextReader(new StringReader(xmlString)))
			{
				// Prohibiting DTDs makes documents that carry a DTD fail instead of being
				// processed.
				reader.DtdProcessing = DtdProcessing.Prohibit;
				XmlDocument doc = new XmlDocument();
				// Only the first node of the string is read.
				return doc.ReadNode(reader);
			}
		}

		/// <summary>This function converts tree objects to readable strings</summary>
		public static string GetDisplayName(object o, bool bAddCount)
		{
            return Common.GetDisplayName(o, bAddCount);
		}

		/// <summary>Populates PTFarm information from SPFarm</summary>
		public static PTFarm getFarmObject()
		{
			return Common.getFarmObject();
		}

		/// <summary>Logs out the session</summary>
		public static void LogoutSession(String SessionId)
		{
			Session.LogoutSesion(SessionId);
		}

        /// <summary>Invokes cache population methods with respect to their cache policies</summary>
        public static void InitiateCaching()
        {
            if (Core.Logic.Navigation.Navigation.PreloadSiteCache())
            {
                Core.Logic.Navigation.Navigation.PopulateSiteCache4Nav();
            }
        }

		/// <summary>Adjusts the job account when the job runs on a farm other than the home farm</summary>
		public static void AdjustJobUser(xcJobDataContract job, Guid FarmId)
		{
			// Only jobs for another farm have their account and credential remapped.
			if (!SPAccessC.IsHomeFarm(FarmId))
			{
                string user = job.sUser;
                string chruken = job.Chruken;
                Core.Logic.Navigation.Navigation.AdjustContractAccount(ref user, ref chruken, FarmId.ToString(), job.sOtherUser);
				job.sUser = user;
				job.Chruken = chruken;
			}
		}

		/// <summary>Ensures security ticket</summary>
		public static void CPEnsureAuthentication(HttpContext ctx)
		{
			VersionCompatible.CPEnsureAuthentication(ctx);
		}

		/// <summary>Determines whether selected web apps or site colls are claims enabled</summary>
		public static bool IsMemberOfSelectionClaimsEnabled(List<PTTreeNode> selection)
		{
			try
			{
				bool isClaimsEnabled = false;

				var sameFarmURLs = selection.Where(node => node.FARMGUID == SPAccess.getFarmGuid()).Select(node => node.url);
				var differentFarmURLs = selection.Where(node => node.FARMGUID != SPAccess.getFarmGuid()).Select(node => new { url = node.url, farmguid = node.FARMGUID, wapguid = node.WAPGUID });

				// Home-farm nodes are checked locally first, so remote services are called only
				// when none is claims enabled.
				if (sameFarmURLs.Any(i => VersionCompatible.IsClaimsEnabled(i)))
				{
					isClaimsEnabled = true;
				}

				// Check other farms if The Home Farm didn't already find it True
				if (!isClaimsEnabled)
				{
					List<Guid> wapsFound = new List<Guid>();
					foreach (var item in differentFarmURLs)
					{
						if (isClaimsEnabled)
						{
							break;
						}
						// Each remote web application is queried only once, however many of its
						// nodes are selected.
						if (!wapsFound.Contains(item.wapguid))
						{

							wapsFound.Add(item.wapguid);
							Core.Logic.WCFClient wcfClient = Common.GetWCFClient(item.farmguid.ToString(), "ClaimsUtilityService");
							wcfClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
							wcfClient.UseServiceClient<Belvovan.Services.IClaimsUtilityService>(delegate(Belvovan.Services.IClaimsUtilityService client)
							{
								if (client.IsWebApplicationClaimsEnabled(item.url))
								{
									isClaimsEnabled = true;
								}
							});

						}
					}
				}

				return isClaimsEnabled;
			}
			catch (Exception ex)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, "Error Determining if Web Application is Claims Enabled.  " + ex.ToString(), SchedulingCommon.SchedulingSwitch, 107);
				// Any error is traced and reported as not claims enabled.
				return false;
			}
		}

		/// <summary>Determines whether selected web apps or site colls has recycle bin disabled</summary>
		public static List<String> WebApplicationsWithRecycleBinDisabled(List<PTTreeNode> selection)
		{
			try
			{
				List<string> results = new List<string>();
				var sameFarm = selection.Where(node => node.FARMGUID == SPAccess.getFarmGuid()).Select(node => new { Id = node.WAPGUID, FarmGuid = node.FARMGUID, Name = node.WAPNAME, siteid = node.SITEGUID });
				var differentFarm = selection.Where(node => node.FARMGUID != SPAccess.getFarmGuid()).Select(node => new { Id = node.WAPGUID, FarmGuid = node.FARMGUID, Name = node.WAPNAME, Url = node.url });


				// The query is never null, so this test always passes and an empty selection
				// simply adds nothing.
				if (sameFarm != null || sameFarm.Count() > 0)
				{
					foreach (var item in sameFarm)
					{
						// Local nodes are not deduplicated, so a web application may be listed
						// once per selected node.
						if (Common.IsRecycleBinEnabled(item.Id, item.siteid) == false)
						{
							results.Add(item.Name);
						}
					}
				}

				if (differentFarm != null || differentFarm.Count() > 0)
				{
					List<Guid> wapsFound = new List<Guid>();
					foreach (var wap in differentFarm )
					{
						if (!wapsFound.Contains(wap.Id))
						{

							wapsFound.Add(wap.Id);
							Core.Logic.WCFClient wcfClient = Common.GetWCFClient(wap.FarmGuid.ToString(), "ClaimsUtilityService");
							wcfClient.OperationTimeout = CoreCommon.GetNavigationTimeOut();
							wcfClient.UseServiceClient<Belvovan.Services.IClaimsUtilityService>(delegate(Belvovan.Services.IClaimsUtilityService client)
							{
								if (client.IsRecycleBinEnabled(wap.Url) == false)
								{
									results.Add(wap.Name);
								}
							});

						}
					}					
				}

				return results;
			}
			catch (Exception ex)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, "Error Determining if Web Application is Claims Enabled.  " + ex.ToString(), SchedulingCommon.SchedulingSwitch, 108);
				// Null on error, as opposed to an empty list when every web application has the
				// recycle bin on.
				return null;
			}
		}

		/// <summary>Retrieves list of SPGroups in the web</summary>
		public static List<string> GetSPGroups(string url, bool removeIncrementalGroups)
		{
			return Common.GetSPGroups(url, removeIncrementalGroups);
		}

		/// <summary>Validates form digest</summary>
		public static bool ValidateFormDigest()
		{
			return VersionCompatible.ValidateFormDigest();
		}

		/// <summary>Test internal logging switches</summary>
		public static void TestLoggingSwitches(string value)
		{
			bool bvalue = false;
			if (!string.IsNullOrEmpty(value))
			{
				if (bool.TryParse(value, out bvalue))
				{
					LoggingUtil.TestAllSwitches(bvalue);
				}
			}
		}

		/// <summary>Retrieves user that is running request for the session id</summary>
		public static string GetCallerBySession(string SessionId)
		{
			bool isGuid = false;
			// The literal "<null>" is treated as no session.
			if (SessionId == "<null>")
			{
				SessionId = null;
			}
			if (!string.IsNullOrEmpty(SessionId))
			{
				try
				{
					new Guid(SessionId);
					isGuid = true; // it is guid indeed
				}
				catch { }
			}
			// Rejects a missing or non-GUID id before any lookup.
			if (string.IsNullOrEmpty(SessionId) || !isGuid)
			{
				// safeguard to prevent awful things later
				throw new Exception("Session info is not provided");
			}

			string OtherUser = "";
			xcSecurity.RunWithElevatedPrivileges(delegate()
			{
				OtherUser = Session.GetUser(SessionId);
				if (string.IsNullOrEmpty(OtherUser))
				{
					// Thrown inside the elevated delegate, so an unknown session reaches the
					// caller as an exception.
					throw new Exception("Session  " + SessionId + " is not valid");
				}
			});
			return OtherUser;
		}
	}
}

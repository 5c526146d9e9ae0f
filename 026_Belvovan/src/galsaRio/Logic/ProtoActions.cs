/*
 * Two static helper classes serve the site-action and alert code. ProtoActions builds Traverse
 * objects for background tasks and records their task info and warnings. It also rewrites job
 * parameter XML so user fields carry the job's user, and gathers alert items from the change and
 * audit logs of a site collection. It reads Operations.xml once into two cached lookups, by Name
 * and by Action, and builds farm properties and the auxiliary dictionaries used for navigation.
 * RelaxedS works out a user's administrator and override flags from app settings and group
 * membership, then caches them per user for a configurable number of minutes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Xml;
using Microsoft.SharePoint;
using Belvovan.Datalayer;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessAdmin;
using Belvovan.SPObjects;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.DataContract;
using Belvovan.Core.Logic.Details;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Selection;

namespace galsaRio.Logic
{
	/// <summary>
	/// Stateless; shared state lives in xcCache entries and in HttpContext.Current, which
	/// InitAsyncProcessing may replace.
	/// </summary>
	public class ProtoActions
	{
		public static bool InitAsyncProcessing(bool isDiscovery, string taskID, ref Traverse trv, HttpContext context)
		{
			// Installs the caller's context on the current thread so code that reads
			// HttpContext.Current works from a background thread; with no context the existing
			// value is left alone.
			if (context != null)
				HttpContext.Current = context;
			trv = TraverseFactory.CreateTraverse(isDiscovery, true, taskID, null);
			if (context == null)
			{
				// Without a context, progress is flagged as not web-based so the monitor does not
				// rely on a request.
				trv.progressMonitor.isWeb = false;
			}
			// The Traverse is created and returned through ref even when taskID is empty; the
			// result only tells the caller whether a task ID was supplied.
			return !string.IsNullOrEmpty(taskID);
		}

		// stubbed function. Will allow to make changes on this for all related site actions with one code line change
		public static bool isDev()
		{
			// Constant true, so every caller that branches on this takes its true branch.
			return true;
		}

		public static string SetTaskInfo(string taskID, string admin, DataTable dtTopInfo, DataRow drow, string TaskName, Traverse trv)
		{
			// The row must have been created from dtTopInfo; ADO.NET rejects a row that belongs to
			// another table.
			dtTopInfo.Rows.Add(drow);
			// The dataset name becomes the XML root element. A DataTable can belong to only one
			// DataSet, so passing a table already held by another dataset throws.
			DataSet topinfoDataSet = new DataSet("UserData") { Tables = { dtTopInfo } };
			var dataXml = topinfoDataSet.GetXml();
			// The same XML is stored with the task and returned, so the caller sees exactly what
			// was written.
			OperationBase.TaskWriter.WriteTaskInfo(taskID, dataXml, admin, TaskName, trv);
            return dataXml;
		}

		public static void AdminReconnectAsNeeded(xcDataManager dbman, string ConnectionName)
		{
			// Only when the named connection cannot be obtained is an admin connection opened. Any
			// exception from that attempt is swallowed, so the connection may still be missing
			// afterwards.
			if (!dbman.GetConnection(ConnectionName, false))
			{
				try
				{
					quaveRex.Logic.CommonProcessing.CommonC.OpenAdminConnection(ConnectionName, dbman);
				}
				catch
				{
				}
			}
		}

		public static Traverse InitializeTraverse(ActionDataHolder data, string sTaskId, bool isFromScheduler)
		{
			// An empty farm list string is passed, unlike InitAsyncProcessing, which passes null.
			string xcFarmsLst = "";
			Traverse lTrv = TraverseFactory.CreateTraverse(false, true, sTaskId, xcFarmsLst);
			lTrv.taskID = sTaskId;
			lTrv.ActionData = data;
			lTrv.selection = data.selection;
			lTrv.blnRunFromWebService = isFromScheduler;
			// A scheduled run carries its own current user. The override applies only when the run
			// comes from the scheduler and that user is set, otherwise the Traverse keeps the user
			// it was created with.
			if (isFromScheduler && data.sScheduledCurrentUser != "")
				lTrv.sCurrentUser = data.sScheduledCurrentUser;
			return lTrv;
		}


		/// <summary>
		/// msg goes to the user-visible places (the action's warnings and a task detail flagged
		/// true), while logMessage goes only to the Info trace.
		/// </summary>
		public static void ProcessActionException(Traverse trv, string msg, string logMessage, object host)
		{
			ActionDataHolder data = trv.ActionData;
			data.addWarning(msg);
			OperationBase.TaskWriter.WriteTaskDetail(trv.taskID, trv, host, msg, true, null);
			LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, logMessage, Traverse.TraverseTimingSwitch);
		}


		public static void AdjustParameters(xcJobDataContract job)
		{
			// Each branch deserializes the job's parameter XML into the type for that job code,
			// stamps job.sUser into the user fields, and serializes it back. Job codes not listed
			// leave sParmXml untouched.
			if (job.sJobCode == "RestorePermissions" || job.sJobCode == "DuplicateSitePermissions")
			{
				var parms = CoreCommon.DeserializeXMLToObject<DupOrRestorePermParameters>(job.sParmXml);
				parms.sUser = job.sUser;
				job.sParmXml = CoreCommon.SerializeObjectToXML(parms, typeof(DupOrRestorePermParameters));
            }
			if(job.sJobCode == "MoveSite" || job.sJobCode == "CopySite" || job.sJobCode== "CopyList" || job.sJobCode == "MoveList")
			{
                // These four codes carry a list of parameters, so every element gets the user as
                // SPUserName and as site owner login and name.
                var parms = CoreCommon.DeserializeXMLToObject<List<SiteActions.MovingSiteParameters>>(job.sParmXml);
				foreach(var parm in parms)
				{
					parm.SPUserName = job.sUser;
					parm.SiteOwnerLogin = job.sUser;
					parm.SiteOwnerName = job.sUser;
				}
				job.sParmXml = CoreCommon.SerializeObjectToXML(parms, typeof(List<SiteActions.MovingSiteParameters>));
            }
			if(job.sJobCode == "CopyListItem" || job.sJobCode == "MoveListItem")
			{
				// The item-level copy and move jobs carry a single MovingSiteParameters object
				// rather than a list, and only SPUserName is set.
				var parms = CoreCommon.DeserializeXMLToObject<SiteActions.MovingSiteParameters>(job.sParmXml);
				parms.SPUserName = job.sUser;
				job.sParmXml = CoreCommon.SerializeObjectToXML(parms, typeof(SiteActions.MovingSiteParameters));
            }
			if(job.sJobCode == "SetListProperties")
			{
				var parms = CoreCommon.DeserializeXMLToObject<ListPropertySettings>(job.sParmXml);
				parms.UserName = job.sUser;
				job.sParmXml = CoreCommon.SerializeObjectToXML(parms, typeof(ListPropertySettings));
            }
		}

		public static List<xcAlertItem> GetAlerts(Microsoft.SharePoint.SPSite spsite, xcCPAlertsMgrData data, DateTime startTime, DateTime endTime)
		{
			List<xcAlertItem> listAlts = new List<xcAlertItem>();
			List<xcAlertItem> listChangeAlts = new List<xcAlertItem>();
			// The change log is queried when either list updates or task additions are selected,
			// because GetChangeAlerts yields both kinds.
			if (data.EventTypes.Contains(xcAlertType.ListUpdatesAlert) || data.EventTypes.Contains(xcAlertType.TaskAddedAlert))
			{
				listChangeAlts = GetChangeAlerts(spsite, data, startTime, endTime);
			}
			// The audit log is skipped only when list updates is the sole selection. With
			// {ListUpdatesAlert} only change alerts are fetched; with {TaskAddedAlert} both logs
			// are queried; with an empty selection neither is.
			if ((data.EventTypes.Count > 1) || (data.EventTypes.Count == 1 && !data.EventTypes.Contains(xcAlertType.ListUpdatesAlert)))
			{
				listAlts = GetAuditAlerts(spsite, data, startTime, endTime);
			}
			if (listChangeAlts.Count > 0)
			{
				listAlts.AddRange(listChangeAlts);
			}
			// Both sources are merged and then ordered by xcAlertItem's own comparison.
			listAlts.Sort();
			return listAlts;
		}

		public static List<xcAlertItem> GetChangeAlerts(Microsoft.SharePoint.SPSite spsite, xcCPAlertsMgrData data, DateTime startTime, DateTime endTime)
		{
			System.Collections.Generic.List<xcAlertItem> cal = new System.Collections.Generic.List<xcAlertItem>();

			string tableName = "CHANGELOG";
			// The table name is passed again as the last column entry, together with the location
			// columns and the raw event column.
			string[] columns = new string[]{"FARMGUID", "SERVER", "WAP", "WAPGUID",
                                            "SITE", "WEB", "SITEURL", "WEBURL",
												    "SITEGUID", "WEBGUID",
                                            "EventRaw", tableName};
			string[] relationRestricts = new string[4];
			// Positional restrictions for the CHANGELOG query: start and end of the window, then
			// two fixed values.
			relationRestricts[0] = startTime.ToString();
			relationRestricts[1] = endTime.ToString();
			relationRestricts[2] = "0";
			relationRestricts[3] = "";

			// Each call builds and disposes its own Traverse over the alert settings.
			using (Traverse trv = new Traverse(data))
			{
				DataTable dt = trv.TraverseFarmbyTypeGuid(SPLevel.SITE, tableName, columns, relationRestricts, spsite.ID.ToString(), "SITE", false);

				if (dt.Rows.Count > 0)
				{
					foreach (DataRow r in dt.Rows)
					{
						// Row mapping: an "AssignmentAdd" event becomes a TaskAddedAlert and any
						// other event a ListUpdatesAlert, so a row whose Event is "Update" is
						// reported as a list update.
						cal.Add(new xcAlertItem(r, "Event", "ModifiedBy", "URL", r["Event"].ToString() == "AssignmentAdd" ? xcAlertType.TaskAddedAlert : xcAlertType.ListUpdatesAlert));
					}
				}
			}
			return cal;
		}

		public static List<xcAlertItem> GetAuditAlerts(Microsoft.SharePoint.SPSite spsite, xcCPAlertsMgrData data, DateTime startTime, DateTime endTime)
		{
			List<xcAlertItem> cal = new System.Collections.Generic.List<xcAlertItem>();

			string tableName = "AUDITLOG";
			string[] columns = new string[]{"FARMGUID", "SERVER", "WAP", "WAPGUID",
												"SITE", "WEB", "SITEURL", "WEBURL",
												    "SITEGUID", "WEBGUID", "LOGIN",
                                            "EventTypeRaw", "Description", tableName};
			// The AUDITLOG query takes eight restrictions: the time window followed by six empty
			// values.
			string[] relationRestricts = new string[8];
			relationRestricts[0] = startTime.ToString();
			relationRestricts[1] = endTime.ToString();
			relationRestricts[2] = "";
			relationRestricts[3] = "";
			relationRestricts[4] = "";
			relationRestricts[5] = "";
			relationRestricts[6] = "";
			relationRestricts[7] = "";

			using (Traverse trv = new Traverse(data))
			{
				DataTable dt = trv.TraverseFarmbyTypeGuid(SPLevel.SITE, tableName, columns, relationRestricts, spsite.ID.ToString(), "SITE", false);

				if (dt.Rows.Count > 0)
				{
					foreach (DataRow r in dt.Rows)
					{
						// Every audit row is reported as an Auditable alert, with its event type,
						// user and document URL columns.
						cal.Add(new xcAlertItem( r, "EventType", "User", "DOCURL", xcAlertType.Auditable ));
					}
				}
			}
			return cal;
		}

		public static void AddQueryAlertRestrictions(Microsoft.SharePoint.SPAuditQuery query, xcCPAlertsMgrData data)
		{
			// build event restrictions based on what's selected
			foreach (xcAlertType ent in data.EventTypes)
			{
				// List updates come from the change log, not the audit log, so they add no audit
				// event types.
				if (ent != xcAlertType.ListUpdatesAlert)
				{
					foreach (Microsoft.SharePoint.SPAuditEventType ev in Common.GetAuditEventTypesFromAlertType(ent))
					{
						query.AddEventRestriction(ev);
					}
				}
			}
			// Custom is added whenever anything is selected. With only {ListUpdatesAlert} the
			// query is restricted to Custom alone; with no selection no restriction is added.
			if (data.EventTypes.Count > 0)
			{
				query.AddEventRestriction(Microsoft.SharePoint.SPAuditEventType.Custom);
			}
		}

		// File read and caching of CPOperations object
		public static Dictionary<string, CPOperation> StoreOperations()
		{
			Dictionary<string, CPOperation> dict = new Dictionary<string, CPOperation>();
			Dictionary<string, CPOperation> dictAction = new Dictionary<string, CPOperation>();

			string FilePath = CoreCommon.getDefaultPath("Operations.xml", HttpContext.Current);
			string FileName = "";
			XmlDocument xdoc = null;
			// The file is read under elevated privileges; the read fills xdoc and FileName from
			// inside the delegate.
			xcSecurity.RunWithElevatedPrivileges(() =>
			{
				xdoc = CoreCommon.ReadXMLFile(FilePath, ref FileName);
			});
			if (xdoc != null)
			{
				foreach (object o in xdoc.GetElementsByTagName("Item"))
				{
					// Each Item element becomes one CPOperation. When several items share a Name
					// or an Action, the first one in document order wins in that lookup and later
					// ones are dropped from it.
					CPOperation oper = new CPOperation((XmlElement)(XmlNode)o);
					if (!(dict.ContainsKey(oper.Name)))
					{
						dict.Add(oper.Name, oper);
					}
					if (!(dictAction.ContainsKey(oper.Action)))
					{
						dictAction.Add(oper.Action, oper);
					}
				}

				// Both lookups are stored from the same read so they never disagree;
				// GetOperationsByAction relies on this, since it calls StoreOperations and then
				// reads the by-Action entry.
				xcCache.StoreCacheObject(dict, "CPOperations", -1);
				xcCache.StoreCacheObject(dictAction, "CPOperationsByAction", -1);
			}
			else
			{
				// An unreadable or missing file produces a DatalayerException and nothing is
				// cached, so later calls retry the read.
				throw new DatalayerException("File " + FilePath + " does not exist");
			}
			return dict;
		}

		public static Dictionary<string, CPOperation> GetOperations()
		{
			Dictionary<string, CPOperation> dict = (Dictionary<string, CPOperation>)xcCache.getStoredCacheObject("CPOperations", false);
			// A cache hit returns the shared cached dictionary; callers that modify it affect
			// every other reader.
			if (dict != null) return dict;
			return StoreOperations();
		}

		public static Dictionary<string, CPOperation> GetOperationsByAction()
		{
			Dictionary<string, CPOperation> dict = (Dictionary<string, CPOperation>)xcCache.getStoredCacheObject("CPOperationsByAction", false);
			if (dict != null) return dict;
			// On a miss the file is read again and the freshly cached by-Action dictionary is
			// returned.
			StoreOperations();
			return (Dictionary<string, CPOperation>)xcCache.getStoredCacheObject("CPOperationsByAction", false);
		}

		// Get CPOperation by OperationCode / OperationId
		public static CPOperation GetOperation(string OperationCode)
		{
			Dictionary<string, CPOperation> dict = GetOperations();
			// Lookup is by Name; an unknown code yields null rather than an exception.
			if (dict.ContainsKey(OperationCode)) return dict[OperationCode];
			return null;
		}

		// Get CPOperation by Matching StagingId with Action
		public static CPOperation GetOperationByAction(string ActionId)
		{
			// Only the text after the last dash is used as the key: "stage-7-12" becomes "12". A
			// leading dash at position 0 is not stripped, and an ID without a dash is used whole.
			int iPos = ActionId.LastIndexOf("-");
			if (iPos > 0)
			{
				ActionId = ActionId.Substring(iPos + 1).Trim();
			}

			Dictionary<string, CPOperation> dict = GetOperationsByAction();
			// Get CPOperation by StagingId with Action
			if (dict.ContainsKey(ActionId)) return dict[ActionId];
			return null;
		}

		public static FarmPropertiesDataContract GetFarmProperties(string farmGuid)
		{
			// When the farm list is non-empty the answer comes only from it, matched
			// case-insensitively; an unknown GUID then gives null and the home-farm fallback is
			// never tried.
			List<FarmPropertiesDataContract> allFarmProps = SPAccessC.GetAllFarmProperties();

			if (farmGuid != null && allFarmProps != null && allFarmProps.Count>0)
			{
				return allFarmProps.Where(farm => farm.FarmGuid.ToLower() == farmGuid.ToLower()).FirstOrDefault();
			}

			// Only when no farm list is available and the GUID is this farm's own ID is a
			// home-farm entry built and cached.
			if (farmGuid != null && farmGuid.ToLower() == SPAccessC.GetFarmId().ToString().ToLower())
			{
				LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "GetFarmProperties: Added home farm", CoreCommon.NavigationSwitch);
				return AddHomeFarmToFarmToCache();
			}
			return null;
		}

		public static FarmPropertiesDataContract AddHomeFarmToFarmToCache()
		{
			List<FarmDataContract> farms = new List<FarmDataContract>();
			List<FarmPropertiesDataContract> farmProperties = new List<FarmPropertiesDataContract>();
			FarmPropertiesDataContract fpdc = new FarmPropertiesDataContract();
			try
			{
				Microsoft.SharePoint.Administration.SPUrlZone zone = SPAccessC.GetWorkingZone(false);
			
				// The SharePoint zone is converted to CPURLZone by its name; a name with no
				// counterpart throws and lands in the catch below.
				CPURLZone czone = (CPURLZone)System.Enum.Parse(typeof(CPURLZone), zone.ToString());

				farms = new List<FarmDataContract>();
				Guid currFarmGuid = SPAccess.getFarmGuid();
				LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "AddHomeFarmToFarmToCache: zone: " + czone.ToString(), CoreCommon.NavigationSwitch);
				fpdc.isREST = CoreCommon.isMVC;
				xcSecurity.RunWithElevatedPrivileges(() =>
				{
					using (xcAdminDB dbManager = Linq.createXcAdminDB())
					{
						// The farm record is read from the admin database under elevated
						// privileges. When no record exists, the returned contract keeps only
						// isREST and both cached lists stay empty.
						xcFarm farm = Linq.GetFarm(currFarmGuid.ToString(), dbManager);
						if (farm != null)
						{
							fpdc.FarmGuid = farm.FARMGUID.ToString();

							fpdc.Zone = czone;
							// The farm is placed first in the list that is cached below.
							farms.Insert(0, Common.XCFarm2FarmDataContract(farm));

							fpdc.Zone = czone;
							fpdc.UserHasAccess = true;
							fpdc.CentralAdminUrl = SPAccessC.getCentralAdminURL(fpdc.Zone);

							PopulateContractAux(fpdc);

							farmProperties.Add(fpdc);
						}

						// Both cache entries are written whether or not the farm record was found,
						// replacing any previous farm lists.
						xcCache.StoreCacheObject(farms, "FARMLISTCACHEKEY", 0, 0);
						xcCache.StoreCacheObject(farmProperties, "FARMLISTPROPERTIESCACHEKEY2", 0, 0);
					}
				});
			}
			catch (Exception exc)
			{
				// Failures are only traced, and the contract is returned as far as it was filled,
				// never null.
				LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Exception in Navigation.AddHomeFarmToFarmToCache(). " + exc.Message, CoreCommon.NavigationSwitch, 137);
			}
			return fpdc;
		}

		public static Dictionary<string, string> populateAuxRes(object passedObject)
		{
			LoggingUtil.WriteMethodBeginTrace("PopulateAuxRes", string.Empty, SPAccessC.SPAccessSwitch);
			try
			{
				Dictionary<string, string> dict = new Dictionary<string, string>();
				IxcCPFarm cpfarm = SPAccessC.GetCPFarm();
				if (cpfarm != null)
				{
					// A farm entry is added first whenever the farm can be resolved, whatever
					// object is passed.
					NavAccess.SetAux("FARM", cpfarm, dict, cpfarm.Id);
					SelectionCommon.populateFarmNameInAux(dict);
				}
				IxcCPSite site;
				site = passedObject as IxcCPSite;
				if (site != null)
				{
					var wap = site.GetWap();
					NavAccess.SetAux("WAP", wap, dict, wap.Id);
					NavAccess.SetAux("SITE", site, dict, site.ID);
				}
				else
				{
					IxcCPWeb web = passedObject as IxcCPWeb;
					if (web != null)
					{
						// For a web, the dictionary is rebuilt from its parent site, which adds
						// farm, WAP and site entries; the WEB entry is then added on top.
						dict = populateAuxRes(web.ParentSite);
						NavAccess.SetAux("WEB", web, dict, web.ID);
					}
					else
					{
						// Objects that are neither site nor web are delegated entirely, so the
						// farm entry built above is not part of that result.
						return SelectionCommon.populateAuxRes(passedObject);
					}
				}

				return dict;
			}
			finally
			{
				// The end trace runs on every exit, including early returns and exceptions.
				LoggingUtil.WriteMethodEndTrace("PopulateAuxRes", string.Empty, SPAccessC.SPAccessSwitch);
			}
		}

		public static void PopulateContractAux(FarmPropertiesDataContract contract)
		{
			// Fills the version and environment flags that do not depend on a specific farm
			// record.
			contract.Version = SPVersion.Version;
			contract.IsOnline = SPAccessC.isClientOM;
			contract.isLowerEnd = SPAccessC.IsFoundationOnly();
			contract.RestrictContent = SNames.IsThisSetting("RestrictContent", "true");
		}

	}

	// internal session (task security, relaxed) storage
	public class RelaxedS
	{

		public static CPUserValues SetCPUserValues(string sUserName)
		{
			// Computes and caches the flags for one user. Under the client object model, only the
			// user name is set and every flag keeps its default.
			CPUserValues usrVal = new CPUserValues();
			usrVal.sUser = sUserName;
			if (!SPAccessC.isClientOM)
			{
				// The farm-admin flag is computed first because isUserBA needs it to decide
				// whether to check business-admin groups.
				usrVal.isUserFarmAdministrator = SPAccessC.IsUserFarmAdministrator(sUserName);
				usrVal.isUserBusinessAdministrator = isUserBA(sUserName, usrVal.isUserFarmAdministrator);
				LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "after Set CPUser values, is BA?: " + usrVal.isUserBusinessAdministrator.ToString(), ActDirGroupUser.SPActDirGroupUserSwitch);
				SPWeb cpWeb = SPAccessC.GetCPConfigurationRootSite();
				// Action override never applies to business administrators, and report override is
				// implied by action override. The perm-checked variants follow the same
				// implication but ignore the BA status.
				usrVal.isActionSecurityOverride = !usrVal.isUserBusinessAdministrator && isSecSettingApplicable("ACTSECOVRW", sUserName, cpWeb);
				usrVal.isASOverrideWithPermChecked = isSecSettingApplicable("ACTSECOVRW-R", sUserName, cpWeb);
				usrVal.isReportSecurityOverride = usrVal.isActionSecurityOverride || (!usrVal.isUserBusinessAdministrator && isSecSettingApplicable("RPTSECOVRW", sUserName, cpWeb));
				usrVal.isRSOverrideWithPermChecked = usrVal.isASOverrideWithPermChecked || isSecSettingApplicable("RPTSECOVRW-R", sUserName, cpWeb);
				// GetPermLevel and isNavAffectedByRSO write static members of CPUserValues, so
				// each call changes values shared by all users.
				GetPermLevel();
				// A missing or unparsable setting leaves navigation affected by report security
				// override (true).
				if (!bool.TryParse(CoreCommon.getAppSettings("RPTSECOVRW-BROWSE"), out CPUserValues.isNavAffectedByRSO))
				{
					CPUserValues.isNavAffectedByRSO = true;
				}
			}
			int minutes = 0;
			// The cache lifetime defaults to 600 minutes when STIMEOUT is missing or not an
			// integer.
			if (!int.TryParse(CoreCommon.getAppSettings("STIMEOUT"), out minutes))
			{ minutes = 600; }

			string cUN = CoreSPCompatible.DeClaimName((SPWeb)null, sUserName);

			// The cache key uses the claim-stripped name, so claim and plain forms of the same
			// login share one entry.
			xcCache.StoreCacheObject(usrVal, "CPUserValues" + cUN, minutes);
			LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "User values: " + usrVal.ToString(), ActDirGroupUser.SPActDirGroupUserSwitch);

			return usrVal;
		}

		public static void GetPermLevel()
		{
			string sPer = CoreCommon.getAppSettings("RPTSECOVRW-LEVEL");
			SPBasePermissions p = SPBasePermissions.ManageWeb;
			try
			{
				// Enum.Parse throws on a null or unknown name, and the catch keeps ManageWeb.
				// Because SPBasePermissions is a flags enum, a comma-separated list of names
				// parses into a combination.
				p = (SPBasePermissions)System.Enum.Parse(typeof(SPBasePermissions), sPer);
			}
			catch
			{
			}
			finally
			{
				// The finally assigns the permission on both paths, so it is always refreshed from
				// the setting.
				CPUserValues.permission = p.ToString();
			}
		}

		public static bool isSecSettingApplicable(string settingName, string sCurrentUser, SPWeb web)
		{
			if (string.IsNullOrEmpty(settingName))
			{
				return false;
			}
			string names = CoreCommon.getAppSettings(settingName);
			if (string.IsNullOrEmpty(names))
			{
				return false;
			}
			// The exact value "ALL" grants the setting to everyone without any membership check.
			if (names == "ALL")
			{
				return true;
			}
			// The setting is a comma-separated list of user or group names. Each name is expanded
			// through GetIncrementalSPGroupsByName, and matches are added alongside the original
			// names.
			string[] individualNames = names.Split(',');

			List<string> l = new List<string>(individualNames);
			//break up in case there is more than one
			foreach (string group in individualNames)
			{
				List<string> ret = Common.GetIncrementalSPGroupsByName(web.Url, group);
				if (ret != null && ret.Count > 0)
				{
					l.AddRange(ret);
				}
			}
			List<string> allLowerGroupNames = l == null || l.Count <= 0 ? null
						: l.Distinct(s => s.ToLower()).ToList();
			bool foundUser = false;
			if (allLowerGroupNames != null && allLowerGroupNames.Count > 0)
			{
				allLowerGroupNames.AddRange(individualNames);

				// The check stops at the first name the user matches. For "Owners,Readers", a
				// member of Owners returns true without Readers being checked.
				foreach (string g in allLowerGroupNames)
				{
					//this is to match both users and groups
					if (Details1.isUserAGroupMember(sCurrentUser, g, web))
					{
						foundUser = true;
						break;
					}
				}
			}
			return foundUser;
		}

		public static CPUserValues GetCPUserValues(string sUserName)
		{
			return GetCPUserValues(sUserName, false);
		}

		public static CPUserValues GetCPUserValues(string sUserName, bool renewValues)
		{
			// A blank name returns null, while a non-blank name with no cached values returns an
			// empty CPUserValues, never null.
			CoreSPCompatible.DeClaimName((SPWeb)null, sUserName);
			CPUserValues usrVal = null;
			if (!string.IsNullOrEmpty(sUserName))
			{
				usrVal = GetCPUserValuesFromCache(sUserName);
				LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,"in GetCPUserValues, sUserName: " + sUserName, SPAccess.SPAccessSwitch);
				if (usrVal == null)
				{
					if (renewValues)
					{
						// On renewal the values are computed and cached, then read back through
						// the cache with renewal off, so this recursion runs at most once.
						SetCPUserValues(sUserName);
						return GetCPUserValues(sUserName, false);
					}
					return new CPUserValues();
				}
				else
				{
					return usrVal;
				}
			}
			else
			{
				return usrVal;
			}
		}

		public static CPUserValues GetCPUserValuesFromCache(string sUserName)
		{
			return SPAccessC.GetCPUserValuesFromCache(sUserName);
		}

		public static bool isUserBA(string sCurrentUser, bool isUserFarmAdmin)
		{
			bool ret = false;
			//this check is the opposite.  If business administration is added to farm administrator, we want the Business Admin to take precedence
			bool bABaDrivesFA = SNames.IsTrue("BAoverFA");
			// A farm administrator is not treated as a business administrator unless the BAoverFA
			// setting is true; under the client object model the answer is false.
			if (!isUserFarmAdmin || bABaDrivesFA)
			{
				if (SPAccessC.isClientOM)
					return false;

				SPWeb cw = SPAccessC.GetCPConfigurationRootSite();
				string lstName = CoreCommon.getAppSettings("BADMIN");
				// The BADMIN setting names the group; the incremental group list is checked in
				// order and the first membership returns true.
				List<string> baGroupNames = Common.GetIncrementalSPGroupsByName(cw.Url, lstName);
				if (baGroupNames != null)
				{
					foreach (string caGroupName in baGroupNames)
					{
						ret = Details1.isUserAGroupMember(sCurrentUser, caGroupName, cw);
						LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,"After isUserAGroupMember - in isUserBA: " + ret.ToString(), ActDirGroupUser.SPActDirGroupUserSwitch);
						if (ret)
						{
							break;
						}
					}
				}
			}
			return ret;
		}

		public static List<string> GetCPBAUserList()
		{
			string lstName = CoreCommon.getAppSettings("BADMIN");
			List<string> userList = new List<string>();
			using (IxcCPWeb cw = SPAccessC.GetCPConfigurationSite())
			{
				IxcCPGroup caGroup = cw.GetGroupByName(lstName);
				if (caGroup != null)
				{
					IxcCPUserCollection users = caGroup.GetUsers();
					if (users != null)
					{
						foreach (IxcCPUser user in users)
						{
							// Each member's de-claimed login is added, so a domain group
							// contributes its own name as well as its expanded AD users. Only the
							// expanded users are checked for duplicates before being added.
							string loginName = CoreSPCompatible.DeClaimName(cw, user.Login);
							userList.Add(loginName);
							if (user.IsDomainGroup)
							{
								bool success = false;
								List<string> adGroupUsers = ActDirGroupUser.GetADGroupUsers(loginName, false, ref success);
								foreach (string adGroupUser in adGroupUsers)
								{
									if (!userList.Contains(adGroupUser))
									{
										userList.Add(adGroupUser);
									}
								}
							}
						}
					}

				}
			}
			return userList;
		}

		public static Dictionary<string, List<string>> GetCPBAADGroupUserList()
		{
			string lstName = CoreCommon.getAppSettings("BADMIN");
			Dictionary<string, List<string>> groups = new Dictionary<string, List<string>>();
			using (IxcCPWeb cw = SPAccessC.GetCPConfigurationSite())
			{
				// When the BADMIN group is absent the result is empty. The configuration site is
				// disposed by the using block.
				IxcCPGroup caGroup = cw.GetGroupByName(lstName);
				if (caGroup != null)
				{
					IxcCPUserCollection users = caGroup.GetUsers();
					if (users != null)
					{
						foreach (IxcCPUser user in users)
						{
							if (user.IsDomainGroup)
							{
								string loginName = CoreSPCompatible.DeClaimName(cw, user.Login);
								bool success = false;
								List<string> adGroupUsers = ActDirGroupUser.GetADGroupUsers(loginName, false, ref success);
								// Keyed by de-claimed login; two domain groups that de-claim to
								// the same login make Dictionary.Add throw ArgumentException.
								groups.Add(loginName, adGroupUsers);
							}
						}
					}

				}
			}
			return groups;
		}

	}
}

/*
 * Collects the users of the ControlPoint site, records them in the discovery database, and creates
 * admin-access rows for them. ProcessTask calls PreProcessTask, then ProcessControlPointUsers,
 * which fills the shared UserIds and group maps, then ProcessCPusersForAdminAccess, which hands
 * the collected ids to the data layer. ProcessTaskOld takes a longer path after the same user
 * pass: it reads web application policies, walks every discovered site collection and its webs to
 * compute per-user flags into mirror rows, and then PostProcessTask moves those rows into
 * xcAdminAccess. Every dictionary is keyed by lowercased, de-claimed login or group names, so each
 * later step depends on the earlier ones having filled them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using DiscoveryService.Common;
using DiscoveryService.DataLayer;
using DiscoveryService.Framework;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace DiscoveryService.Logic
{
	/// <summary>
	/// Dispose disposes _DAO, so _DAO must have been set first, normally by PreProcessTask.
	/// </summary>
	class CPUsers : IDiscoveryTask, IDisposable
	{
		/// <summary>
		/// Maps a lowercased AD group name to the lowercased logins in it. It is filled both by
		/// expanding domain groups and, in reverse, from each user's own AD groups.
		/// </summary>
		Dictionary<string, List<string>> GroupsUsers4CPAdmins = new Dictionary<string, List<string>>();
		/// <summary>
		/// Maps each kept login to its lowercased AD groups. Domain groups and users without groups
		/// keep an empty list.
		/// </summary>
		Dictionary<string, List<string>> UsersGroups4CPAdmins = new Dictionary<string, List<string>>();
		/// <summary>
		/// Rights keyed by login or group name. UpdateAdminSecurity4Site reads it only when
		/// calculateCPRights is set, and ProcessSiteCollections resets it.
		/// </summary>
		Dictionary<string, CPAdminRights> CPAdmins = new Dictionary<string, CPAdminRights>();
		/// <summary>
		/// Maps a web application id to the logins that hold a site-admin or full-control policy
		/// binding there.
		/// </summary>
		Dictionary<Guid, List<string>> WAPUsers4CPAdmin = new Dictionary<Guid, List<string>>();

		public string DatabaseConnectionString { get; set; }

		public DataAccessObject _DAO { get; set; }

		public Guid TaskId { get; set; }

		public int QueueId { get; set; }

		/// <summary>
		/// Null until PreProcessTask runs, then a new empty list on each run. GetTaskResults
		/// returns this same list.
		/// </summary>
		private List<string> JobResults { get; set; }

		private bool processADGroupBAdmins { get; set; }

		private bool processSiteAdminInAD { get; set; }

		private HierarchySummary summary { get; set; }

		/// <summary>
		/// Maps a lowercased login to its discovery user id. Only ids above zero are stored.
		/// </summary>
		private Dictionary<string, int> UserIds { get; set; }

		private bool calculateCPRights { get; set; }

		private CPAdminRights CPAdmin { get; set; }

		public List<string> GetTaskResults()
		{
			return JobResults;
		}

		public void Dispose()
		{
			_DAO.Dispose();
		}

		/// <summary>
		/// Each run creates a fresh data access object and rereads the three boolean settings that
		/// steer group expansion, how rights are calculated, and AD expansion of site admins.
		/// </summary>
		public void PreProcessTask()
		{
			JobResults = new List<string>();
			_DAO = new DataAccessObject(DatabaseConnectionString);
			summary = new HierarchySummary();
			processADGroupBAdmins = Conversions.xc2Bool(SharePointHelper.getAppSettings("PROCESSADGROUPBADMINS"));
			calculateCPRights = Conversions.xc2Bool(SharePointHelper.getAppSettings("CALCCPRIGHTS"));
			processSiteAdminInAD = Conversions.xc2Bool(SharePointHelper.getAppSettings("SITEADMINAD"));
		}

		/// <summary>
		/// Any exception from either step is logged and swallowed, so the caller never sees it. If
		/// the user pass throws, the admin-access step is skipped.
		/// </summary>
		public void ProcessTask()
		{
			Log.Instance.WriteTrace(TraceLevel.Verbose, "Start of Process ControlPoint Users", TraceSwitches.CPUsers);
			PreProcessTask();
			try
			{
				ProcessControlPointUsers();
				ProcessCPusersForAdminAccess();
			}
			catch (Exception ex)
			{
				Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Error occurred during Process ControlPoint Users: {0}", ex.Message), TraceSwitches.CPUsers);
			}

			Log.Instance.WriteTrace(TraceLevel.Verbose, "End of Process ControlPoint Users", TraceSwitches.CPUsers);
		}

		private void ProcessControlPointUsers()
		{
			int Totalrecords = 0;
			GroupsUsers4CPAdmins = new Dictionary<string, List<string>>();
			UsersGroups4CPAdmins = new Dictionary<string, List<string>>();
			UserIds = new Dictionary<string, int>();
			// The URL is resolved before elevation. Only the site access runs with elevated
			// privileges.
			string ControlPointUrl = SharePointHelper.GetControlPointSiteUrl();
			SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				using (SPSite CPsite = new SPSite(ControlPointUrl))
				{
					SPWeb CPWeb = CPsite.OpenWeb();
					Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Traversing Web: {0}", CPWeb.Title), TraceSwitches.CPUsers);
					_DAO.UpdateQueueMessage(QueueId, "Updating ControlPoint Users to xcUser Table");
					Log.Instance.WriteTrace(TraceLevel.Verbose, "Populating xcUser Table for CP All Users Table", TraceSwitches.CPUsers);
					List<string> names = new List<string>();
					foreach (SPUser user in CPWeb.AllUsers)
					{
						bool keepUser = true;
						// A user whose only group is Business Administrators is skipped. The group
						// indexer throws when the group is absent, and the empty catch leaves BA
						// null, so users with no such group are kept. A user in that group and in
						// others is also kept.
						if (user.Groups.Count == 1)
						{ 
							//remove Business Administrators GROUP from control point
							SPGroup BA = null;
							try { BA = user.Groups["Business Administrators"]; }
							catch { }
							if (BA != null) keepUser = false;
						}

						if (keepUser)
						{
							string loginName = "";
							// Domain groups are keyed by display name and other users by login
							// name. Lowercasing makes the later dictionary and list lookups match
							// regardless of case.
							if (user.IsDomainGroup) loginName = AccessableObjects.DeClaimName(user.Name).ToLower();
							else
							{
								loginName = AccessableObjects.DeClaimName(user.LoginName).ToLower();
								if (loginName == "sharepoint\\system")
									loginName = SharePointHelper.getControlPointAppPoolAccount().ToLower();
							}
							// The permission check uses the raw login, not the normalized name. A
							// user must hold ViewPages on the ControlPoint web and pass the prefix
							// filter to be kept.
							bool keepMember = CPWeb.DoesUserHavePermissions(user.LoginName, SPBasePermissions.ViewPages);
							if (keepMember) keepMember = IncludeCPAdmin(loginName);
							if (keepMember)
							{
								if (!UsersGroups4CPAdmins.ContainsKey(loginName))
									UsersGroups4CPAdmins.Add(loginName, new List<string>());

								if (user.IsDomainGroup)
								{
									// Groups are expanded only when processADGroupBAdmins is set.
									// The group name itself still goes into names further down.
									if (processADGroupBAdmins)
									{
										Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Populating xcUser Table with memebers of A Group {0}", loginName), TraceSwitches.CPUsers);
										if (!GroupsUsers4CPAdmins.ContainsKey(loginName))
											GroupsUsers4CPAdmins.Add(loginName, new List<string>());

										List<string> members = ActiveDirectoryHelper.GetMembersOfAdGroup(loginName, null);
										if (members.Count > 0) members = members.ConvertAll<string>(d => d.ToLower());
										// Assigning replaces any earlier list for this group with
										// the fresh AD membership.
										GroupsUsers4CPAdmins[loginName] = members;
										foreach (string n in members)
										{
											if (!names.Contains(n)) names.Add(n);
										}
									}
								}
								else
								{
									// For a single user, each of their AD groups gets the user
									// appended. This builds GroupsUsers4CPAdmins in reverse from
									// user to group.
									List<string> groups = ActiveDirectoryHelper.GetAdGroupsForUser2(loginName);
									if (groups.Count > 0)
									{
										groups = groups.ConvertAll<string>(d => d.ToLower());
										UsersGroups4CPAdmins[loginName] = groups;
										foreach (string ug in groups)
										{
											List<string> groupUsers = new List<string>();
											if (!GroupsUsers4CPAdmins.ContainsKey(ug))
												GroupsUsers4CPAdmins.Add(ug, groupUsers);

											// The stored list is fetched back so that several
											// users append to the same list for a shared group.
											// Without this, each user would only add to a
											// throwaway list.
											groupUsers = GroupsUsers4CPAdmins[ug];
											if (!groupUsers.Contains(loginName))
												groupUsers.Add(loginName);

											GroupsUsers4CPAdmins[ug] = groupUsers;
										}
									}
								}

								// names keeps first-seen order without duplicates, so each login
								// reaches AddUserId once in the pass below.
								if (!names.Contains(loginName)) names.Add(loginName);
							}
						}
					}

					// Ids are resolved only after the whole web has been read. Totalrecords counts
					// only rows newly created in the database, not users that already existed.
					foreach (string logonName in names)
					{
						bool bNewUser = AddUserId(logonName);
						if (bNewUser) Totalrecords ++;
					}

					// The web from OpenWeb is not covered by the using block, so it is disposed
					// here.
					CPWeb.Dispose();
				}
			});

			Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total users added: {0}", Totalrecords), TraceSwitches.CPUsers);
		}

		/// <summary>
		/// Returns true only when a new database user was created. For example, "Domain\Bob"
		/// becomes "domain\bob"; if the lookup returns -1 and the insert succeeds, the id is
		/// fetched again, cached, and true is returned. If an existing id such as 42 is found, it
		/// is cached and false is returned. If the insert fails, nothing is cached.
		/// </summary>
		private bool AddUserId(string loginName)
		{
			bool isNewUser = false;
			string lLogin = loginName.ToLower();
			// The system account is swapped for the ControlPoint app pool account here too,
			// because callers may pass names that were not normalized.
			if (lLogin == "sharepoint\\system")
			{
				loginName = SharePointHelper.getControlPointAppPoolAccount();
				lLogin = loginName.ToLower();
			}

			Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("ProcessControlPointUsers- AddUserId: User {0}", lLogin), TraceSwitches.CPUsers);

			if (IncludeCPAdmin(lLogin))
			{
				// A login already in UserIds is neither looked up nor counted again.
				if (!UserIds.ContainsKey(lLogin))
				{
					_DAO.UpdateQueueMessage(QueueId, string.Format("Processing user {0}", lLogin));
					int UserId = _DAO.GetDiscoverdUserId(lLogin);
					if (UserId < 0)
					{
						if (_DAO.CreateDiscoveryUser(lLogin) > 0)
						{
							isNewUser = true;
							UserId = _DAO.GetDiscoverdUserId(lLogin);
						}
						else
							Log.Instance.WriteTrace(TraceLevel.Error, "Cannot insert a new user:" + lLogin, TraceSwitches.CPUsers);
					}

					// Ids of zero or below are not cached, so every later step ignores that login.
					if (UserId > 0 ) UserIds.Add(lLogin, UserId);
				}
			}

			return isNewUser;
		}

		/// <summary>
		/// Returns false for logins starting with "sharepoint\", "nt authority\" or "all
		/// authenticated". For example, "nt authority\authenticated users" gives false and
		/// "domain\bob" gives true. StartsWith is case-sensitive here, so callers pass lowercased
		/// names.
		/// </summary>
		private bool IncludeCPAdmin(string lower)
		{
			return !(lower.StartsWith("sharepoint\\") || lower.StartsWith("nt authority\\") || lower.StartsWith("all authenticated"));
		}
		
		/// <summary>
		/// Joins the cached ids into a comma list, for example ids 5 and 9 give "5,9". The list is
		/// passed three times with levels 1, 2 and 3, which are logged as site admins, admins and
		/// readers. Nothing happens when UserIds is empty, and errors are logged here instead of
		/// reaching ProcessTask.
		/// </summary>
		private void ProcessCPusersForAdminAccess()
		{
			try
			{
				if (UserIds.Count > 0)
				{
					List<string> CPUsers = UserIds.Values.Select(i => i.ToString()).ToList();
					string UserIdList = string.Join(",", CPUsers.ToArray());
					_DAO.UpdateQueueMessage(QueueId, "Processing xcAdminAccess Records for CP Users Site Admins");
					int Totalrecords = _DAO.AddAdminAcessForCPUsers(SharePointHelper.FarmId, UserIdList, 1);
					Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access rights created for CP Site Admin users: {0}", Totalrecords), TraceSwitches.CPUsers);

					_DAO.UpdateQueueMessage(QueueId, "Processing xcAdminAccess Records for CP Users Admins");
					Totalrecords = _DAO.AddAdminAcessForCPUsers(SharePointHelper.FarmId, UserIdList, 2);
					Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access rights created for CP Admin users: {0}", Totalrecords), TraceSwitches.CPUsers);

					_DAO.UpdateQueueMessage(QueueId, "Processing xcAdminAccess Records for CP Users Reads");
					Totalrecords = _DAO.AddAdminAcessForCPUsers(SharePointHelper.FarmId, UserIdList, 3);
					Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Admin access rights created for CP Read users: {0}", Totalrecords), TraceSwitches.CPUsers);

				}
			}
			catch (Exception ex)
			{
				Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Error occurred during Post Process of CPUsers: {0}", ex.Message), TraceSwitches.CPUsers);
			}
		}


		/// <summary>
		/// With no discovered sites, only the user pass runs.
		/// </summary>
		public void ProcessTaskOld()
		{
			Log.Instance.WriteTrace(TraceLevel.Verbose, "Start of Process ControlPoint Users", TraceSwitches.CPUsers);
			PreProcessTask();
			try
			{
				ProcessControlPointUsers();
				List<Guid> sites = _DAO.GetDiscoveredSites(SharePointHelper.FarmId);

				if (sites.Count > 0)
				{
					// Order matters here. GetSiteAdminsFromUserList reads WAPUsers4CPAdmin, so the
					// policies must be read before the site collections. PostProcessTask consumes
					// the mirror rows that the site pass inserts.
					ProcessWAPPolicyPerms();
					ProcessSiteCollections(sites);
					PostProcessTask();
				}
			}
			catch (Exception ex)
			{
				Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Error occurred during Process ControlPoint Users: {0}", ex.Message), TraceSwitches.CPUsers);
			}
			Log.Instance.WriteTrace(TraceLevel.Verbose, "End of Process ControlPoint Users", TraceSwitches.CPUsers);
		}

		private void PostProcessTask()
		{
			try
			{
				DeltaTableParameters deltaParams = new DeltaTableParameters
				{
					FarmId = SharePointHelper.FarmId,
					SiteId = Guid.Empty,
					TaskId = TaskId
				};
				// This runs in three steps: history rows for this task and farm are deleted, the
				// mirror table is inserted into xcAdminAccess, and then the mirror is cleared. The
				// Guid.Empty SiteId scopes the segmented insert to the whole farm.
				int Totalrecords = _DAO.DeletexcAdminAccessHistory(TaskId, SharePointHelper.FarmId, new List<string>());
				Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Deleted {0} records from xcAdminAccess", Totalrecords), TraceSwitches.CPUsers);
				Totalrecords = _DAO.SegmentedInsert(deltaParams, "xcAdminAccess");
				Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Inserted {0} records into xcAdminAccess", Totalrecords), TraceSwitches.CPUsers);
				Totalrecords = _DAO.ClearMirrorTable("xcAdminAccess", SharePointHelper.FarmId);
				Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Deleted {0} records from xcAdminAccess_Mirror", Totalrecords), TraceSwitches.CPUsers);
			}
			catch (Exception ex)
			{
				Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Error occurred during Post Process of CPUsers: {0}", ex.Message), TraceSwitches.CPUsers);
			}
		}

		private void ProcessWAPPolicyPerms()
		{
			WAPUsers4CPAdmin = new Dictionary<Guid, List<string>>();
			// The second argument to GetDiscoveredWAPs is passed as true.
			List<Guid> waps = _DAO.GetDiscoveredWAPs(SharePointHelper.FarmId, true);
			SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				foreach (Guid wapGuid in waps)
				{
					try
					{
						SPWebApplication wap = SharePointHelper.GetWebApplication(wapGuid);
						Log.Instance.WriteTrace(TraceLevel.Verbose, String.Format("Traversing CP User Rights for WAP: {0}", wap.Name), TraceSwitches.CPUsers);
						_DAO.UpdateQueueMessage(QueueId, string.Format("Processing CP User Rights for WAP: {0}", wap.Name));
						
						List<string> users = new List<string>();
						// The list for an existing key is reused, so entries accumulate per web
						// application.
						if (!WAPUsers4CPAdmin.ContainsKey(wap.Id)) WAPUsers4CPAdmin.Add(wap.Id, users);

						users = WAPUsers4CPAdmin[wap.Id];
						foreach (SPPolicy policy in wap.Policies)
						{
							string loginName = AccessableObjects.DeClaimName(policy.UserName).ToLower();

							foreach (SPPolicyRole rule in policy.PolicyRoleBindings)
							{
								// A binding that is either site admin or full control counts.
								if (rule.IsSiteAdmin || rule.Type == SPPolicyRoleType.FullControl)
								{
									Log.Instance.WriteTrace(TraceLevel.Verbose, "Is Site Admin user on policy:  user = " + loginName, TraceSwitches.CPUsers);
									// A policy holder that has a discovery id is added directly.
									// Otherwise, if it is a known group, its collected members are
									// added instead.
									if (UserIds.ContainsKey(loginName))
									{
										if (!users.Contains(loginName))
											users.Add(loginName);
									}
									else if (GroupsUsers4CPAdmins.Count > 0 && GroupsUsers4CPAdmins.ContainsKey(loginName))
									{
										foreach ( string DotName in  GroupsUsers4CPAdmins[loginName])
										{
											if (!users.Contains(DotName))
											{ 
												users.Add(DotName);
												Log.Instance.WriteTrace(TraceLevel.Verbose, "Is Site Admin user on policy:  user = " + DotName + ", policy group or user = " + loginName, TraceSwitches.CPUsers);
											}
										}
									}
								}
							}
						}
						WAPUsers4CPAdmin[wap.Id] = users;

					}
					catch (Exception)
					{
						Log.Instance.WriteTrace(TraceLevel.Error, String.Format("ProcessWAPPolicyPerms for WAPID: {0}", wapGuid), TraceSwitches.CPUsers);
					}
				}
			});
		}

		private void ProcessSiteCollections(List<Guid> sites)
		{
			CPAdmins = new Dictionary<string, CPAdminRights>();
			// TotalPerms is reused as the running count of site collections, giving progress
			// messages such as "Processing 3 of 10 <url>".
			summary.TotalPerms = 0;
			summary.TotalSites = sites.Count;
			SPSecurity.RunWithElevatedPrivileges(delegate()
			{
				foreach (Guid siteId in sites)
				{
					using (SPSite site = new SPSite(siteId))
					{
						Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Traversing User Rights for Site: {0}", site.RootWeb.Title), TraceSwitches.CPUsers);
						summary.TotalPerms++;
						_DAO.UpdateQueueMessage(QueueId, string.Format("Processing {0} of {1} {2} ", summary.TotalPerms, summary.TotalSites, site.Url));
						string AppPoolAcount = site.WebApplication.ApplicationPool.Username.ToLower();
						// The site-collection admin list is worked out once per site collection
						// and applied to every web in it.
						List<string> CPSiteCollAdmins = GetSiteAdminsFromUserList(site.RootWeb.SiteAdministrators, UserIds, AppPoolAcount, site.WebApplication.Id);

						Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Total Site admins: {0}", CPSiteCollAdmins.Count), TraceSwitches.CPUsers);
						List<xcAdminAccessMirrorData> admin2Insert = ProcessWebSites(site.AllWebs, CPSiteCollAdmins);
						if (admin2Insert.Count > 0)
						{
							Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Inserting {0} records into xcAdminAccessMirror for {1}", admin2Insert.Count, site.Url), TraceSwitches.CPUsers);
							// Mirror rows are written in one batch per site collection, and only
							// if any exist.
							_DAO.InsertAdminAccessMirrorBatch(admin2Insert);
						}
						site.Dispose();
					}
				}
			});
		}
		
		/// <summary>
		/// Only webs with unique role assignments produce rows. Webs that inherit permissions are
		/// skipped, and every web is disposed after use.
		/// </summary>
		private List<xcAdminAccessMirrorData> ProcessWebSites(SPWebCollection websites, List<string> CPSiteCollAdmins)
		{
			List<xcAdminAccessMirrorData> admin2Insert = new List<xcAdminAccessMirrorData>();
			int nWeb = 0;
			foreach (SPWeb iWeb in websites)
			{
				Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Traversing Web: {0}", iWeb.Title), TraceSwitches.CPUsers);
				nWeb ++;
				_DAO.UpdateQueueMessage(QueueId, string.Format("Processing sites {0} of {1}, webs {2} of {3} - {4}", summary.TotalPerms, summary.TotalSites, nWeb, websites.Count, iWeb.Url));
				if (iWeb.HasUniqueRoleAssignments)
				{
					List<xcAdminAccessMirrorData> mirror = UpdateAdminSecurity4Site(iWeb, CPSiteCollAdmins);
					if (mirror.Count > 0)
						admin2Insert.AddRange(mirror);
				}
				iWeb.Dispose();
			}
			return admin2Insert;
		}

		/// <summary>
		/// The result is built in two passes. First, explicit site-collection admins that have
		/// discovery ids are added; domain groups count only when processSiteAdminInAD is set, and
		/// are expanded to those of their members that have ids. Second, any remaining known user
		/// is added if it is the app pool account, "sharepoint\system", or in the policy list for
		/// WapId. For example, with users a, b and pool, admin a, and policy b, the result is [a,
		/// b, pool] in dictionary order.
		/// </summary>
		private List<string> GetSiteAdminsFromUserList(SPUserCollection siteadmins, Dictionary<string, int> userList, string AppPoolAcount, Guid WapId)
		{
			List<string> CPSiteCollAdmins = new List<string>();
			foreach (SPUser user in siteadmins)
			{
				string loginName = "";
				if (user.IsDomainGroup)
				{
					if (processSiteAdminInAD)
					{
						loginName = AccessableObjects.DeClaimName(user.Name).ToLower();
						if (GroupsUsers4CPAdmins.ContainsKey(loginName))
						{
							foreach (string m in GroupsUsers4CPAdmins[loginName])
							{
								if (userList.ContainsKey(m))
									CPSiteCollAdmins.Add(m);
							}
						}
					}

				}
				else
				{
					loginName = AccessableObjects.DeClaimName(user.LoginName).ToLower();
					if (userList.ContainsKey(loginName))
						CPSiteCollAdmins.Add(loginName);
				}
			}

			foreach (KeyValuePair<string, int> kp in userList)
			{
				if (!CPSiteCollAdmins.Contains(kp.Key))
				{
					bool keepAdmin = (AppPoolAcount.ToLower() == kp.Key || kp.Key == "sharepoint\\system");
					if (!keepAdmin)
					{
						List<string> CPWebAppAdmins = new List<string>();
						if (WAPUsers4CPAdmin.ContainsKey(WapId)) CPWebAppAdmins = WAPUsers4CPAdmin[WapId];
						keepAdmin = CPWebAppAdmins.Contains(kp.Key);
					}


					if (keepAdmin) CPSiteCollAdmins.Add(kp.Key);
				}
			}
			return CPSiteCollAdmins;
		}

		/// <summary>
		/// Builds one mirror row per known user for this web. A site-collection admin gets all
		/// three flags set to 1. Otherwise, the flags come either from live checks (ManageWeb gives
		/// IsSiteAdmin and ViewPages gives IsReader) or, when calculateCPRights is set, from
		/// CPAdmins.
		/// </summary>
		private List<xcAdminAccessMirrorData> UpdateAdminSecurity4Site(SPWeb iWeb, List<string> CPSiteCollAdmins)
		{
			List<xcAdminAccessMirrorData> lAdminAccessMirroData = new List<xcAdminAccessMirrorData>();
			try
			{
				bool UseClaims = iWeb.Site.WebApplication.UseClaimsAuthentication;
				foreach (string loginName in UserIds.Keys)
				{
					int UserId = UserIds[loginName];
					// The try around each user means one failure drops only that user's row. The
					// outer catch returns the rows collected before the failure.
					try
					{
						int IsAdmin = Conversions.xcBool2Int(CPSiteCollAdmins.Contains(loginName)); ;
						int IsSiteAdmin = IsAdmin;
						int IsReader = IsAdmin;
						if (IsAdmin == 0)
						{
							string UserIdentifier = loginName;
							// On claims web applications, the permission check needs the encoded
							// claim and not the plain login.
							if (UseClaims)
							{
								UserIdentifier = SharePointHelper.EncodeClaim(loginName);
								Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("User {0} encoded to {1}",loginName, UserIdentifier), TraceSwitches.CPUsers);
							}

							if (!calculateCPRights)
							{
								Log.Instance.WriteTrace(TraceLevel.Verbose, String.Format("Checking Writes for {0} on {1}", UserIdentifier, iWeb.Title), TraceSwitches.CPUsers);
								IsSiteAdmin = Conversions.xcBool2Int(iWeb.DoesUserHavePermissions(UserIdentifier, (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), "ManageWeb")));
								IsReader = Conversions.xcBool2Int(iWeb.DoesUserHavePermissions(UserIdentifier, SPBasePermissions.ViewPages));
							}
							else
							{
								Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Calculating rights {0} on {1}", loginName, iWeb.Title), TraceSwitches.CPUsers);
								if (CPAdmins.ContainsKey(loginName))
								{
									CPAdminRights cp = CPAdmins[loginName];
									IsSiteAdmin = Conversions.xcBool2Int(cp.isAdmin);
									IsReader = Conversions.xcBool2Int(cp.isReader);
								}

								// A sum below 2 means at least one flag is still 0. Group rights
								// only fill flags that are 0, and the loop stops filling once both
								// flags are 1.
								if ((IsSiteAdmin + IsReader) < 2)
								{
									foreach (string lNkey in GroupsUsers4CPAdmins.Keys)
									{
										if ((IsSiteAdmin + IsReader) < 2)
										{
											if ((CPAdmins.ContainsKey(lNkey)) && (GroupsUsers4CPAdmins[lNkey].Contains(loginName)) && (CPAdmins.ContainsKey(lNkey)))
											{
												CPAdminRights cp = CPAdmins[lNkey];
												if (IsSiteAdmin == 0) IsSiteAdmin = Conversions.xcBool2Int(cp.isAdmin);
												if (IsReader == 0) IsReader = Conversions.xcBool2Int(cp.isReader);

											}
										}
									}
								}

							}
						}
						xcAdminAccessMirrorData am = new xcAdminAccessMirrorData();
						am.FarmGuid = SharePointHelper.FarmId;
						am.SiteGuid = iWeb.Site.ID;
						am.WebGuid = iWeb.ID;
						am.UserId = UserId;
						am.IsAdmin = IsAdmin;
						am.IsSiteAdmin = IsSiteAdmin;
						am.IsReader = IsReader;
						am.TaskId = TaskId;
						lAdminAccessMirroData.Add(am);
						Log.Instance.WriteTrace(TraceLevel.Verbose, string.Format("Admin Access Added with IsAdmin={0}, IsSiteAdmin={1}, IsReader={2} for User {3} on Web {4}", IsAdmin, IsSiteAdmin, IsReader, loginName, iWeb.Title), TraceSwitches.CPUsers);
					}
					catch (Exception ex)
					{
						Log.Instance.WriteTrace(TraceLevel.Warning, string.Format("User {0} cannot be processed: {1}", loginName, ex.Message), TraceSwitches.CPUsers);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Instance.WriteTrace(TraceLevel.Error, string.Format("Error Updating Administrative security for site {0}: {1}", iWeb.ServerRelativeUrl, ex.Message), TraceSwitches.CPUsers);
			}
			return lAdminAccessMirroData;
		}

	}

}

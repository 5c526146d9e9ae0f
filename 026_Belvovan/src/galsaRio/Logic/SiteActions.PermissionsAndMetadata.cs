/*
 * Copies list permissions, item and folder permissions, item metadata and managed-metadata field
 * defaults from a source SharePoint list or web to a destination. The Get methods open the source
 * by URL and turn role assignments, Created and Modified values, and taxonomy field defaults into
 * plain transfer objects. The Insert and Set methods write those objects back at the destination.
 * Most helpers open their own SPSite and SPWeb from a URL and dispose them, so callers pass URLs
 * and titles rather than live objects. Permission data is gathered into MovingSiteParameters
 * before it is written, and SetTaskDetail records the outcome of a task in the TASKLOG database.
 */
namespace galsaRio.Logic
{
	#region Namespaces

	using Belvovan.CPCommon;
	using Belvovan.CommonCore;
	using Belvovan.Datalayer;
	using Belvovan.Lib;
	using Belvovan.SPAccessAdmin;
	using Belvovan.SPAccessCore;
	using Belvovan.Core.Logic.CommonProcessing;
	using Belvovan.Core.Logic.Operations;

	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
	using Microsoft.SharePoint.Deployment;
	using Microsoft.SharePoint.Security;


	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Web;
    using System.Web.UI.WebControls;
	using System.Xml;

	
	#endregion

	public partial class SiteActions : IDisposable
	{
		#region Methods

		/// <summary>
		/// Writes the source item's Created, Modified, Author and Editor values onto the
		/// destination item, and its document ID when asked. A user that cannot be resolved is
		/// logged and left unset, so the item keeps its current Author or Editor. Dates come in as
		/// UTC and are converted with the destination web's time zone before they are stored.
		/// </summary>
		private void InsertMetadataCore(SPWeb web, SPListItem item, xcMetadata sItem, bool copyDocId)
		{
			web.AllowUnsafeUpdates = true;
			SPUser CreatedBy = null;
			SPUser ModifiedBy = null;
			try
			{
				// Each user is resolved in its own try block, so a failure on CreatedBy does not
				// stop ModifiedBy from being resolved.
				CreatedBy = VersionCompatible.EnsureUserEx(web, sItem.CreatedBy);
			}
			catch (Exception ex)
			{
                LoggingUtil.WriteTrace(TraceLevel.Error, "EnsureUserEx Failed on CreatedBy: " + item.Name + "::User " + sItem.CreatedBy + " Error stack trace: " + ex.ToString(), SiteActionsSwitch, 735);
			}
			try
			{
				ModifiedBy = VersionCompatible.EnsureUserEx(web, sItem.ModifiedBy);
			}
			catch (Exception ex)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, "EnsureUserEx Failed on ModifiedBy: " + item.Name + "::User " + sItem.ModifiedBy + " Error stack trace: " + ex.ToString(), SiteActionsSwitch, 736);
			}

			item["Modified"] = web.RegionalSettings.TimeZone.UTCToLocalTime(sItem.ModifiedDate);
			item["Created"] = web.RegionalSettings.TimeZone.UTCToLocalTime(sItem.CreatedDate);

			if (CreatedBy != null)
			{
				SPFieldUserValue user = new SPFieldUserValue(web, CreatedBy.ID, CreatedBy.Name);
				item["Author"] = user;
            }

			if (ModifiedBy != null)
			{
				SPFieldUserValue user = new SPFieldUserValue(web, ModifiedBy.ID, ModifiedBy.Name);
				item["Editor"] = user;
            }

			// The document ID is copied only for files, only when copyDocId is set and the source
			// ID is non-empty, and only if the item already has a _dlc_DocId property; items
			// without that property are left unchanged.
			if (sItem.ListItemType == SPDeploymentObjectType.File && copyDocId && !String.IsNullOrEmpty(sItem.DocumentID))
			{
				try
				{
					if (item.Properties["_dlc_DocId"] != null)
						item.Properties["_dlc_DocId"] = sItem.DocumentID;
				}
				catch (Exception ex)
				{
					LoggingUtil.WriteTrace(TraceLevel.Error, "DocumentID is not copied correctly. " + "Item name: " + item.Name + " Error stack trace: " + ex.ToString(), SiteActionsSwitch, 727);
				}
			}

			// UpdateOverwriteVersion saves over the current version without adding a new one, so
			// the copied dates and users are what the version history shows.
			item.UpdateOverwriteVersion();
			web.AllowUnsafeUpdates = false;
        }

		/// <summary>
		/// Adds an entry for every folder below the given folder, at any depth, each typed as
		/// Folder and keyed by its UniqueId. The starting folder itself is not added. Because the
		/// call recurses before adding, a folder's descendants come before the folder in the list.
		/// </summary>
		protected static void GetAllSubFolders(SPFolder folder, List<xcListItems> folderList)
		{
			if (folder.SubFolders != null)
			{
				foreach (SPFolder f in folder.SubFolders)
				{
					GetAllSubFolders(f, folderList);

					//to handle the case when a folder is selected which doesn't contains a list item

					xcListItems item = new xcListItems();
					item.ItemId = f.UniqueId;
					item.ListItemType = SPDeploymentObjectType.Folder;
					folderList.Add(item);
				}
			}
		}

		/// <summary>
		/// Walks up from the folder and returns true when a folder on the path has the given id.
		/// The walk stops and returns false when the string form of the current folder's
		/// grandparent is empty, so the top levels of the hierarchy are never compared.
		/// </summary>
		protected static bool AnyParentFolderSelected(string folderId, SPFolder folder)
		{
			if (folderId == folder.UniqueId.ToString())
			{
				return true;
			}
			else
			{
				if (folder.ParentFolder.ParentFolder.ToString() != "")
					return AnyParentFolderSelected(folderId, folder.ParentFolder);
				else
					return false;
			}
        }

		/// <summary>
		/// Fills param with list-level, item-level and folder-level permissions for the source
		/// list, plus Assigned To owners. The per-item list is then extended with items found under
		/// each folder, and ListItemPerms is set a second time so that it includes them.
		/// </summary>
		public static void GetListItemPermissions(MovingSiteParameters param)
		{
			List<ListPermissions> listPerms = GetListPermissions(param.SourceSiteURL, param.SourceTitle);
			xcListPerms perms = new xcListPerms();
			perms.ListPerms = listPerms.ToArray();
			param.ListPerm = perms;
            List<ListItemPermissions> listItemPermissions = GetListItemPermsCollection(param.SourceSiteURL, param.SourceTitle, param.ListItems);
			xcListItemPerms itemPerms = new xcListItemPerms();
			itemPerms.ListItemPerms = listItemPermissions.ToArray();
			param.ListItemPerm = itemPerms;
            List<ListItemPermissions> listFolderPermissions = GetListFolderPermsCollection(param.SourceSiteURL, param.SourceTitle, param.ListItems);
			xcListFolderPerms fPerms = new xcListFolderPerms();
			fPerms.ListFolderPerms = listFolderPermissions.ToArray();
			param.ListFolderPerm = fPerms;
			List<xcAssignedItems> assignedItems = new List<xcAssignedItems>();
			using (SPSite siteCollection = new SPSite(param.SourceSiteURL))
			{
				using (SPWeb web = siteCollection.OpenWeb(param.SourceSiteURL.Replace(siteCollection.Url, "").TrimStart('/')))
				{
					SPList list = web.Lists[param.SourceTitle];
					foreach (ListItemPermissions li in listFolderPermissions)
					{
						// listItemPermissions and assignedItems are passed by ref and grow in
						// place as each folder is processed.
						GetListItemPermissionsByFolder(web, list, li, ref listItemPermissions, ref assignedItems, param.SourceSiteURL, param.SourceTitle);
					}
					param.SourceAssignedItems = assignedItems.ToArray();
					itemPerms.ListItemPerms = listItemPermissions.ToArray();
				}
			}
		}

		/// <summary>
		/// For each direct child of the folder (see the existing comment on the query scope), it
		/// records the item's permissions when the item has its own role assignments and is not a
		/// folder. It also records the login of its Assigned To user. li.ListItemName must parse as
		/// a Guid.
		/// </summary>
		public static void GetListItemPermissionsByFolder(SPWeb web, SPList list, ListItemPermissions li, ref List<ListItemPermissions> listItemPerm, ref List<xcAssignedItems> assignedItems, string SourceSiteUrl, string SourceTitle)
		{
			SPQuery query = new SPQuery();
			SPFolder folder = web.GetFolder(new Guid(li.ListItemName));
			query.Folder = folder;
			// Setting Folder without a recursive scope returns only the folder's direct children.
			// The row limit is the page size; every page is read.
			query.RowLimit = CoreSPCompatible.GetQueryLimit();

			if (AnyParentFolderSelected(li.ListItemName.ToString(), folder))
			{
				do
				{
					SPListItemCollection lic = list.GetItems(query);
					for (int i = 0; i < lic.Count; i++)
					{
						SPListItem temp = lic[i];
						// Folders are skipped here; their permissions are gathered separately
						// through the folder permissions list.
						if (temp.HasUniqueRoleAssignments && temp.Folder == null)
						{
							ListItemPermissions itemPerm = GetListItemPermissions(SourceSiteUrl, SourceTitle, temp.UniqueId);
							listItemPerm.Add(itemPerm);
						}

						try
						{
							// Assigned To holds a lookup value such as "12;#Name"; splitting on
							// ";#" gives "12", which is the user ID looked up in AllUsers.
							if (temp["Assigned To"] != null)
							{
								xcAssignedItems ai = new xcAssignedItems();
								ai.ItemId = temp.UniqueId;
								SPUser assignedTo = web.AllUsers.GetByID(Convert.ToInt32(temp["Assigned To"].ToString().Split(new string[] { ";#" }, StringSplitOptions.None)[0]));
								ai.AssignedTo = assignedTo.LoginName;
								assignedItems.Add(ai);
							}
						}
						catch
						{
						}
					}
					// Paging: the position returned by one page is fed into the next query, and
					// the loop ends when SharePoint returns a null position after the last page.
					query.ListItemCollectionPosition = lic.ListItemCollectionPosition;
				} while (query.ListItemCollectionPosition != null);
			}
		}

		/// <summary>
		/// Applies stored per-item permissions to the destination list. Items are found by
		/// DestListItemName, which must be a Guid string; an entry with a null or empty name is
		/// only reported. The method returns a report of messages, with no success entries.
		/// </summary>
		public string[] InsertListItemPermissions(ListItemPermissions[] perms, string destinationURL, string listName, string user)
		{
			List<string> report = new List<string>();
			using (SPSite siteCollection = new SPSite(destinationURL))
			{
				using (SPWeb web = siteCollection.OpenWeb(GetDestRelativeUrl(destinationURL, siteCollection.ServerRelativeUrl)))
				{
					SPList list = web.Lists[listName];

					foreach (ListItemPermissions perm in perms)
					{
						Guid itemGuid = Guid.Empty;
						if (perm.DestListItemName != null && perm.DestListItemName != "")
						{
							itemGuid = new Guid(perm.DestListItemName);

						}
						if (itemGuid == Guid.Empty)
						{
							report.Add("Permissions were not added for " + perm.ListItemName);
						}
						else
						{

							ISecurableObject itemObj = list.GetItemByUniqueId(itemGuid);
							// Passing false breaks inheritance without copying the parent's
							// assignments, so the item ends up with only the permissions added
							// below.
							itemObj.BreakRoleInheritance(false);
							foreach (string itemReport in InsertPermissions(perm.ItemPermissions, destinationURL, itemObj, user))
							{
								report.Add(itemReport);
							}
						}

					}
					list.Update();
				}
			}
			return report.ToArray();
        }

		/// <summary>
		/// Gives the destination list its own permissions, drops the inherited ones, and adds the
		/// stored assignments. It returns InsertPermissions' report unchanged.
		/// </summary>
		public string[] InsertListPermissions(ListPermissions[] perms, string destinationURL, string listName, string user)
		{
			string[] permsStr;
			using (SPSite siteCollection = new SPSite(destinationURL))
			{
				using (SPWeb web = siteCollection.OpenWeb(GetDestRelativeUrl(destinationURL, siteCollection.ServerRelativeUrl)))
				{
					SPList list = web.Lists[listName];
					list.BreakRoleInheritance(false);
					permsStr = InsertPermissions(perms, destinationURL, list, user);
					list.Update();

				}
			}
			return permsStr;
        }

		/// <summary>
		/// For each stored member and permission level, it resolves or creates the user or group at
		/// the destination and binds that level to secObj. Problems are added to the returned
		/// report and processing continues with the next level. "Limited Access" levels are
		/// skipped.
		/// </summary>
		public string[] InsertPermissions(ListPermissions[] perms, string destinationURL, ISecurableObject secObj, string ownerLogin)
		{
			List<string> report = new List<string>();
			using (SPSite siteCollection = new SPSite(destinationURL))
			{
				using (SPWeb web = siteCollection.OpenWeb(GetDestRelativeUrl(destinationURL, siteCollection.ServerRelativeUrl)))
				{
					foreach (ListPermissions perm in perms)
					{
						foreach (string s in perm.PermsName)
						{
							if (s != "Limited Access")
							{
								try
								{
									// A missing level can show up either as null or as an
									// exception from the indexer, so both paths add the same
									// report line and skip this level.
									if (web.RoleDefinitions[s] == null)
									{
										report.Add(xcAdminResources.PermissionLevel + " \"" + s + "\" " + xcAdminResources.isnotexistatthedestinationsite);
										continue;
									}
								}
								catch (Exception)
								{
									report.Add(xcAdminResources.PermissionLevel + " \"" + s + "\" " + xcAdminResources.isnotexistatthedestinationsite);
									continue;
								}
								try
								{

									SPPrincipal user = null;
									if (perm.IsMemberUser)
									{
										try
										{
											// The user is added to the site users first so that
											// the lookup on the next line can find it.
											web.SiteUsers.Add(perm.MemberName, null, null, null);
											user = web.SiteUsers[perm.MemberName];
										}
										catch (Exception ex)
										{
											LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 728);
											report.Add(perm.MemberName + " - " + ex.Message);
											continue;
										}

									}
									else
									{
										try
										{
											// If the group is missing, the SiteGroups indexer
											// throws, and the catch block creates the group.
											SPGroup temp = web.SiteGroups[perm.MemberName];
											user = web.SiteGroups[perm.MemberName];
										}
										catch (Exception)
										{
											// Group owner is the site user whose login equals
											// ownerLogin, compared case-insensitively. If no such user
											// exists, the first site administrator is used.
											SPUser owner = null;
											for (int i = 0; i < web.SiteUsers.Count; i++)
											{
												SPUser sUser = web.SiteUsers[i];
												if (ownerLogin.ToLower() == sUser.LoginName.ToLower())
												{
													owner = sUser;
													break;
												}
											}
											if (owner == null)
											{
												owner = web.SiteAdministrators[0];
											}
											// The new group gets the chosen owner as both owner
											// and default user, an empty description, and then
											// each stored member login.
											web.SiteGroups.Add(perm.MemberName, owner, owner, "");
											user = web.SiteGroups[perm.MemberName];

											foreach (string groupUser in perm.GroupUsers)
											{
												web.SiteGroups[perm.MemberName].AddUser(groupUser, null, null, null);
											}
										}

									}

									SPRoleAssignment roleAssignment = new SPRoleAssignment(user);
									SPRoleDefinition roleDef = new SPRoleDefinition();
									try
									{
										// Binding and adding are in their own try block, so a
										// failure here is reported without stopping later levels
										// or members.
										roleAssignment.RoleDefinitionBindings.Add(web.RoleDefinitions[s]);
										secObj.RoleAssignments.Add(roleAssignment);
									}
									catch (Exception ex)
									{
										LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 729);
										report.Add(ex.Message);
									}
								}
								catch (Exception ex)
								{
									LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 730);
									report.Add(ex.Message);
								}
							}
						}
					}
				}
			}
			return report.ToArray();
        }

		/// <summary>
		/// Returns the permissions of one source item, or null when the item inherits its
		/// permissions. ListItemName is set to the item's UniqueId string.
		/// </summary>
		public static ListItemPermissions GetListItemPermissions(string sourceURL, string listName, Guid listItemGuid)
		{
			ListItemPermissions listItemPerms = null;
			using (SPSite siteCollection = new SPSite(sourceURL))
			{
				using (SPWeb web = siteCollection.OpenWeb(GetDestRelativeUrl(sourceURL, siteCollection.ServerRelativeUrl)))
				{
					SPList list = web.Lists[listName];
					SPListItem item = list.GetItemByUniqueId(listItemGuid);
					if (item.HasUniqueRoleAssignments)
					{
						listItemPerms = new ListItemPermissions();
						listItemPerms.ListItemName = item.UniqueId.ToString();
						listItemPerms.ItemPermissions = GetPermissions(sourceURL, item).ToArray();
					}
				}
			}
			return listItemPerms;
		}

		/// <summary>
		/// Adds an entry for the folder and, recursively, for each subfolder that has a list item.
		/// Each entry records whether the folder breaks inheritance. ItemPermissions is filled only
		/// when the folder has its own role assignments.
		/// </summary>
		public static void GetListFolderPermissions(string sourceURL, SPFolder folder, List<ListItemPermissions> folderPerms)
		{
			SPListItem item = folder.Item;
			ListItemPermissions listItemPerms = new ListItemPermissions();
            listItemPerms.ListItemName = item.UniqueId.ToString();
            if (item.HasUniqueRoleAssignments)
			{
				listItemPerms.ItemPermissions = GetPermissions(sourceURL, item).ToArray();
				listItemPerms.HasUniquePermissions = true;
			}
			else
			{
				listItemPerms.HasUniquePermissions = false;
			}

			folderPerms.Add(listItemPerms);
			foreach (SPFolder subFolder in folder.SubFolders)
			{
				// A subfolder whose Item is null is skipped together with everything beneath it.
				if (subFolder.Item != null)
				{
					GetListFolderPermissions(sourceURL, subFolder, folderPerms);
				}
			}
		}

		/// <summary>
		/// Reads the list's role assignments and stamps the list-wide flags (unique permissions,
		/// read and write security) onto every returned entry. If the list has no assignments, the
		/// result is empty.
		/// </summary>
		public static List<ListPermissions> GetListPermissions(string sourceURL, string listName)
		{
			List<ListPermissions> retPerms = new List<ListPermissions>();
			using (SPSite siteCollection = new SPSite(sourceURL))
			{
				using (SPWeb web = siteCollection.OpenWeb(GetDestRelativeUrl(sourceURL, siteCollection.ServerRelativeUrl)))
				{
					SPList list = web.Lists[listName];
					bool hasUniquePerms = list.HasUniqueRoleAssignments;
					int readSecurity = list.ReadSecurity;
					int writeSecurity = list.WriteSecurity;
					retPerms = GetPermissions(sourceURL, list);
					foreach (ListPermissions li in retPerms)
					{
						li.HasUniquePermissions = hasUniquePerms;
						li.ReadSecurity = readSecurity;
						li.WriteSecurity = writeSecurity;
					}
				}
			}
			return retPerms;
		}

		/// <summary>
		/// Builds one ListPermissions entry per role assignment on secObj, holding the member's
		/// string form, whether it is a user, the bound level names, their base permission masks
		/// and, for groups, the members' logins.
		/// </summary>
		public static List<ListPermissions> GetPermissions(string sourceURL, ISecurableObject secObj)
		{
			List<ListPermissions> perms = new List<ListPermissions>();
			using (SPSite siteCollection = new SPSite(sourceURL))
			{
				using (SPWeb web = siteCollection.OpenWeb(GetDestRelativeUrl(sourceURL, siteCollection.ServerRelativeUrl)))
				{
					foreach (SPRoleAssignment roleAssignment in secObj.RoleAssignments)
					{
						bool isUser = false;
						if (roleAssignment.Member is SPUser)
						{
							isUser = true;
						}
						List<string> groupUsers = new List<string>();
						if (!isUser)
						{
							SPGroup src = null;
							// Groups are read from the site collection at the root web, and also
							// at a subweb that inherits permissions; a subweb with unique
							// permissions reads from its own Groups collection.
							if (web.IsRootWeb)
							{
								src = web.SiteGroups[roleAssignment.Member.Name];
							}
							else
							{
								if (web.HasUniquePerm)
									src = web.Groups[roleAssignment.Member.Name];
								else
									src = web.SiteGroups[roleAssignment.Member.Name];
							}

							foreach (SPUser user in src.Users)
							{
								groupUsers.Add(user.LoginName);
							}
						}

						long[] roleDefIds = new long[roleAssignment.RoleDefinitionBindings.Count];
						int j = 0;
						string[] roleDefNames = new string[roleAssignment.RoleDefinitionBindings.Count];
						string roleDefDescription = "";
						// roleDefIds holds each level's SPBasePermissions flag mask as a long, at
						// the same index as its name in roleDefNames. Only the last binding's
						// description survives the loop.
						foreach (SPRoleDefinition roleDef in roleAssignment.RoleDefinitionBindings)
						{
							roleDefNames[j] = roleDef.Name;
							roleDefDescription = roleDef.Description;
							SPBasePermissions basePerms = roleDef.BasePermissions;
							roleDefIds[j] = Convert.ToInt64(basePerms);
							j++;
						}

						perms.Add(new ListPermissions(roleAssignment.Member.ToString(), isUser, roleDefIds, roleDefNames, roleDefDescription, groupUsers.ToArray()));

					}

				}

			}
			return perms;
		}

		/// <summary>
		/// With elevated privileges, opens the TASKLOG connection and writes errMsg as task detail,
		/// using a context object that depends on the source type. Object types other than Site,
		/// Web, List and File write nothing. Errors are logged, not thrown, and the connection is
		/// closed in every case.
		/// </summary>
		public static void SetTaskDetail(MovingSiteParameters param, string errMsg)
		{
            xcSecurity.RunWithElevatedPrivileges(delegate()
            {
                WebDataManager workDb = new WebDataManager();
                try
                {
                    workDb.OpenConnection("TASKLOG", Common.GetConnectionString(Common.xcAdminConn));
                    if (param.SourceObjectType == SPDeploymentObjectType.Site)
                    {
                        try
                        {
                            using (SPSite sSite = new SPSite(param.SourceSiteURL))
                            {
                                OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), workDb, sSite, errMsg, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // If the site collection cannot be opened, the detail is written
                            // against the web application resolved from the same URL instead.
                            SPWebApplication webApp = SPWebApplication.Lookup(new Uri(param.SourceSiteURL));
                            OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), workDb, webApp, errMsg, true);
                            LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 731);
                        }

                    }
                    else if (param.SourceObjectType == SPDeploymentObjectType.Web)
                    {
                        using (SPSite site = new SPSite(param.SourceSiteURL))
                        {
                            using (SPWeb sWeb = site.OpenWeb(param.SourceObjectGuid))
                            {
                                OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), workDb, sWeb, errMsg, true);
                            }
                        }
                    }
                    else if ((param.SourceObjectType == SPDeploymentObjectType.List) || (param.SourceObjectType == SPDeploymentObjectType.File))
                    {
                        using (SPSite site = new SPSite(param.SourceSiteURL))
                        {
                            using (SPWeb sWeb = site.OpenWeb(GetDestRelativeUrl(param.SourceSiteURL, site.ServerRelativeUrl)))
                            {
                                OperationBase.TaskWriter.WriteTaskDetail(param.TaskID.ToString(), workDb, sWeb, errMsg, true);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, ex.ToString(), SiteActionsSwitch, 732);
                }
                finally
                {
                    workDb.CloseConnection("TASKLOG");
                }
            }
            );
		}

		/// <summary>
		/// With no items, the non-recursive path is taken, which reads every item and folder in the
		/// list.
		/// </summary>
		public static xcMetadata[] GetMetadata(string siteColUrl, string relativeWebUrl, string listName, bool collectDocumentId)
		{
			return GetMetadata(null, siteColUrl, relativeWebUrl, listName, collectDocumentId, false);
		}

		/// <summary>
		/// With items, the recursive path is taken, which reads only the given items and folders.
		/// </summary>
		public static xcMetadata[] GetMetadata(xcListItems[] items, string siteColUrl, string relativeWebUrl, string listName, bool collectDocumentId)
		{
			return GetMetadata(items, siteColUrl, relativeWebUrl, listName, collectDocumentId, true);
		}

		/// <summary>
		/// Collects metadata with elevated privileges into one shared list, which the per-item
		/// GetMetadata overload fills. When recursive is true, items must not be null. Files are
		/// looked up by UniqueId and anything else by folder id.
		/// </summary>
		public static xcMetadata[] GetMetadata(xcListItems[] items, string siteColUrl, string relativeWebUrl, string listName, bool collectDocumentId, bool recursive)
		{
			List<xcMetadata> listMetadata = new List<xcMetadata>();
			xcSecurity.RunWithElevatedPrivileges(delegate()
			{
				using (SPSite site = new SPSite(siteColUrl))
				{
					using (SPWeb spweb = site.OpenWeb(relativeWebUrl))
					{
						SPListItem spitem;
						SPList list = spweb.Lists[listName];
                        if (recursive)
						{
							foreach (xcListItems xitem in items)
							{
								if (xitem.ListItemType == SPDeploymentObjectType.File)
									spitem = list.GetItemByUniqueId(xitem.ItemId);
								else
									spitem = spweb.GetFolder(xitem.ItemId).Item;
								
								GetMetadata(listMetadata, spweb, spitem, collectDocumentId, recursive);
							}
							// This return only leaves the delegate; the gathered metadata is still
							// returned below.
							return;
						}
						
						SPListItemCollection listItems = SPAccess.GetListItemsWithSPQuery(list);
						foreach (SPListItem item in listItems)
						{
							GetMetadata(listMetadata, spweb, item, collectDocumentId, recursive);
						}
						foreach (SPListItem item in list.Folders)
						{
							GetMetadata(listMetadata, spweb, item, collectDocumentId, recursive);
						}
                    }
                }
			});
			return listMetadata.ToArray();
        }

		/// <summary>
		/// Collects taxonomy field defaults for the web at the given URL and all its lists and
		/// subwebs.
		/// </summary>
		public static List<xcMetadataDefaults> GetSiteMetadataDefaults(string sourcesiteUrl)
		{
			List<xcMetadataDefaults> mmdDefaults = new List<xcMetadataDefaults>();

			using (SPSite site = new SPSite(sourcesiteUrl))
			{
				using (SPWeb web = site.OpenWeb())
				{
					GetMMDDefaultsForSite(web, mmdDefaults);
				}
			}

			return mmdDefaults;
		}

		/// <summary>
		/// Records each taxonomy field on the web, then walks the web's lists and subwebs
		/// depth-first. For a web-level entry, the parent and level are both the web, named by its
		/// title and typed RootWeb or Web.
		/// </summary>
		public static void GetMMDDefaultsForSite(SPWeb spweb, List<xcMetadataDefaults> mmdDefaults)
		{
			string currentWebTitle = spweb.Site != null ? spweb.Title : spweb.Name;
			string webType = spweb.IsRootWeb == true ? "RootWeb" : "Web";

			foreach (SPField field in spweb.Fields)
			{
				if (field.TypeAsString == "TaxonomyFieldType")
				{
					xcMetadataDefaults mmdDefault = new xcMetadataDefaults();
					mmdDefault.parentObjectName = currentWebTitle;
					mmdDefault.parentObjectType = webType;
					mmdDefault.levelObjectName = currentWebTitle;
					mmdDefault.levelObjectType = webType;
					mmdDefault.fieldTitle = field.Title;
					mmdDefault.fieldDefaultValue = field.DefaultValue;

					mmdDefaults.Add(mmdDefault);
				}
			}

			foreach (SPList list in spweb.Lists)
			{
				GetMMDDefaultsForList(list, mmdDefaults, currentWebTitle, webType);
			}

			foreach (SPWeb subweb in spweb.Webs)
			{
				GetMMDDefaultsForSite(subweb, mmdDefaults);
			}
		}

		/// <summary>
		/// Records each taxonomy field of the list, with the list as the level object and the given
		/// web as its parent.
		/// </summary>
		public static void GetMMDDefaultsForList(SPList list, List<xcMetadataDefaults> mmdDefaults, string ParentName, string ParentType)
		{
			foreach (SPField field in list.Fields)
			{
				if (field.TypeAsString == "TaxonomyFieldType")
				{
					xcMetadataDefaults mmdDefault = new xcMetadataDefaults();
					mmdDefault.parentObjectName = ParentName;
					mmdDefault.parentObjectType = ParentType;
					mmdDefault.levelObjectName = list.Title;
					mmdDefault.levelObjectType = "List";
					mmdDefault.fieldTitle = field.Title;
					mmdDefault.fieldDefaultValue = field.DefaultValue;

					mmdDefaults.Add(mmdDefault);
				}
			}
		}

		/// <summary>
		/// Applies only the entries whose parent web name and type and whose list title match.
		/// Fields are found by title, and entries whose field title is not on the list are skipped.
		/// </summary>
		public static void SetMMDDefaultsForList(SPList list, List<xcMetadataDefaults> mmdDefaults, string webName, string webType)
		{
			IEnumerable<xcMetadataDefaults> filteredMMDs = mmdDefaults.Where(m => m.parentObjectName == webName && m.parentObjectType == webType && m.levelObjectName == list.Title && m.levelObjectType == "List");
			if (filteredMMDs != null && filteredMMDs.Count() > 0)
			{
				foreach (xcMetadataDefaults mmdDefault in filteredMMDs)
				{
					if (list.Fields.ContainsField(mmdDefault.fieldTitle))
					{
						SPField field = list.Fields[mmdDefault.fieldTitle];
						field.DefaultValue = mmdDefault.fieldDefaultValue;
						field.Update();
					}
				}
			}
		}

		/// <summary>
		/// Applies web-level entries matched by level name and type, then the list entries of each
		/// list, then recurses into each subweb as type "Web" named by its title. Matching is by
		/// title alone, so two subwebs with the same title receive the same entries.
		/// </summary>
		public static void SetMMDDefaultsForWeb(SPWeb web, List<xcMetadataDefaults> mmdDefaults, string webName, string webType)
		{
			IEnumerable<xcMetadataDefaults> filteredMMDs = mmdDefaults.Where(m => m.levelObjectName == webName && m.levelObjectType == webType);
			if (filteredMMDs != null && filteredMMDs.Count() > 0)
			{
				foreach (xcMetadataDefaults mmdDefault in filteredMMDs)
				{
					if (web.Fields.ContainsField(mmdDefault.fieldTitle))
					{
						SPField field = web.Fields[mmdDefault.fieldTitle];
						field.DefaultValue = mmdDefault.fieldDefaultValue;
						field.Update();
					}
				}
			}
			for (int i = 0; i < web.Lists.Count; i++)
			{
				SetMMDDefaultsForList(web.Lists[i], mmdDefaults, webName, webType);
			}
			for (int i = 0; i < web.Webs.Count; i++)
			{
				SPWeb subWeb = web.Webs[i];
				string subWebName = subWeb.Title;
				string subWebType = "Web";
				// Unsafe updates are enabled on each subweb only while its fields are changed.
				subWeb.AllowUnsafeUpdates = true;
				SetMMDDefaultsForWeb(subWeb, mmdDefaults, subWebName, subWebType);
				subWeb.AllowUnsafeUpdates = false;

			}
		}

		/// <summary>
		/// Copies the taxonomy field defaults of one source list onto the list with the same title
		/// at the destination. The source and destination must use the same term store, and nothing
		/// is written if the source list has no taxonomy fields.
		/// </summary>
		public static void SetMetadataDefaultsForList(MovingSiteParameters param)
		{
			// MMD v7.2 Only copy if the sites are using same term store .
			if (!VersionCompatible.SitesAreUsingSameTermStore(param.SourceSiteURL, param.DestionationSiteFullURL))
			{
				return;
			}
			List<xcMetadataDefaults> mmdDefaults = new List<xcMetadataDefaults>();
			using (SPSite site = new SPSite(param.SourceSiteURL))
			{
				using (SPWeb web = site.OpenWeb(param.SourceWebURL))
				{
					string webName = web.Site != null ? web.Title : web.Name;
					string webType = web.IsRootWeb == true ? "RootWeb" : "Web";

					SPList list = web.Lists[param.SourceTitle];
					GetMMDDefaultsForList(list, mmdDefaults, webName, webType);
				}
			}

			// No taxonomy fields were found, so the destination is never opened.
			if (mmdDefaults.Count == 0)
			{
				return;
			}
			using (SPSite site = new SPSite(param.DestionationSiteFullURL))
			{
				using (SPWeb web = site.OpenWeb(param.DestinationRelativeURL))
				{
					// Entries were recorded under the source web's title and type, so they are
					// only applied when the destination web has the same title and the same root
					// or subweb type.
					string webName = web.Site != null ? web.Title : web.Name;
					string webType = web.IsRootWeb == true ? "RootWeb" : "Web";

					SPList list = web.Lists[param.SourceTitle];

					web.AllowUnsafeUpdates = true;
					SetMMDDefaultsForList(list, mmdDefaults, webName, webType);
					web.AllowUnsafeUpdates = false;
				}
			}
		}

		#endregion
	}
}

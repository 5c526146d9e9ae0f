/*
 * Restores or deletes quarantined PII documents in SharePoint, and supports the related notices
 * and compliance tokens. GetItemPermissions turns an item's role assignments into ItemPermissions
 * XML. DeQuarantineDocuments reads XML of that shape from each PIIQuarantineDocument to reset
 * inheritance or re-grant each recorded role, while DeleteQuarantineDocuments deletes the items
 * instead. Both look up site, web, list and item ids from the database by submission id, give each
 * document its own try block, then remove the collected ids from quarantine and write task
 * entries. Other methods find the quarantine administrators and their addresses, resolve outbound
 * mail settings, attach an approval workflow, and read, refresh and store compliance tokens keyed
 * by farm id and a de-claimed, lower-cased user name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

using Belvovan.Datalayer;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Belvovan.SPObjects;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Workflow;


using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using System.Diagnostics;
using System.Data.SqlClient;
using Belvovan.Core.Logic.Operations;

using Brabefen.Cloud.Client;
using Brabefen.Cloud.Core.Interfaces;

namespace Belvovan.Core.Logic.CommonProcessing
{
	public partial class PIICommon
	{
		#region Quarantine 

		/// <summary>
		/// Restores each document's permissions from its PermissionList XML, then removes the
		/// collected ids from quarantine in one call. The returned count is the number of ids
		/// collected: every document whose site and web opened, including any whose later
		/// permission steps threw.
		/// </summary>
		public static string DeQuarantineDocuments(List<PIIQuarantineDocument> documents, string taskId)
		{
			IxcCPList ixcClientList = null;
			IxcCPListItem ixcClientListItem = null;
			XmlNodeList oAssignments = null;
			// Connection key shared by every dbMan call in this method; the same key opens,
			// queries, deletes and closes the connection.
			string dbConn = "TASKLOG";
			WebDataManager dbMan = new WebDataManager();
			IxcPrincipal _principal = null;
			IxcCPGroup _group = null;
			IxcCPUser _user = null;
			List<string> deleteDocuments = new List<string>();
			string successMessage = string.Empty;

			bool writeToLog = false;

			// Prepare to open CP DB Connection
			xcSecurity.RunWithElevatedPrivileges(() =>
			{
				// Opened inside the elevated delegate; it is closed after the delegate returns,
				// near the end of the method.
				dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));

				// Guid objects to collect Site, Web, List and Item Ids to be passed 
				// to Open* methods
				Guid SiteId, WebId, ListId, DocPiiId, SubmissionId;
				int ItemId, attachmentType;
				string title, fileName;

				// Check dequarantine doc list and proceed with each doc
				foreach (PIIQuarantineDocument document in documents)
				{
					try
					{
						// Get Site, Web, List and Item IDs for the document
						fileName = string.Empty;
						// Finds the SharePoint location of the quarantined document from its
						// submission id. If this throws, the id is never added to deleteDocuments,
						// so the document stays in quarantine.
						CommonC.GetCPPiiDocDetailsBySubmissionId(out SiteId, out WebId, out ListId, 
							out ItemId, out DocPiiId, out SubmissionId, out attachmentType, 
							out title, out fileName, document.cpDocPiiSubmissionId, 
							dbMan, dbConn);

						// Open Site, Web, List and get hold of Item object
						using (IxcCPSite site = SPAccessC.GetSite(SiteId))
						{
							using (IxcCPWeb web = site.OpenWeb(WebId))
							{								
								// The previous AllowUnsafeUpdates value is kept so it can be put
								// back before web.Update at the end of this block.
								var AllowUnsafeUpdates =  web.AllowUnsafeUpdates; 
								web.AllowUnsafeUpdates = true;

								// Each id is wrapped in single quotes, so ids A and B later join
								// into "'A', 'B'". Because this runs before the item is fetched or
								// the XML is parsed, the document is removed from quarantine even
								// if those steps throw.
								deleteDocuments.Add("'" + document.cpPiiQuarantineDocumentId + "'");

								ixcClientList = web.Lists[ListId];
								ixcClientListItem = ixcClientList.GetItemById(ItemId);
								
								// Determine if item object is retrived as a list item or a document
								var itemName = (attachmentType == 2) ? fileName : title;

								// Recreate inheritance or _roleAssignment if the document or folder was orignally inheriting from list
								XmlDocument permissionDoc = new XmlDocument();
								// PermissionList must be well-formed XML with an
								// /ItemPermissions/Unique node. Otherwise LoadXml throws, or the
								// null node throws, and the per-document catch only traces the
								// error.
								permissionDoc.LoadXml(document.PermissionList);

								// Unique holds bool.ToString output ("True" or "False"), which
								// bool.Parse accepts. False means the item used to inherit, so
								// inheritance is simply reset and no assignments are read.
								if (!bool.Parse(permissionDoc.SelectSingleNode("/ItemPermissions/Unique").InnerText))
								{
									ixcClientListItem.ResetRoleInheritance();
									OperationBase.TaskWriter.WriteTaskDetail(taskId, dbMan, "PII Quarantine : Inheritance reset for the document/item '" + itemName + "' located at " + document.DocumentUrl + " were restored.");
								}
								else
								{
									// Reset for each document, so the restored-permissions entry
									// is written only when at least one Assignment node of this
									// document was processed.
									writeToLog = false;
									// If item had unique permissions, assign users and stop letting it inherit from list
									oAssignments = permissionDoc.SelectNodes("/ItemPermissions/Assignment");
									_principal = null;
									_group = null;
									_user = null;

									foreach (XmlNode oAssignment in oAssignments)
									{
										_group = null;
										_user = null;

										// Takes the first Role element of the assignment. If the
										// assignment has none, SelectSingleNode returns null and
										// this line throws, ending the work on this document.
										SPRoleType roleType = (SPRoleType)Enum.Parse(typeof(SPRoleType), oAssignment.SelectSingleNode("Role").InnerText);

										// Need RoleDefinition to optain date, which is data type not compatiable with SP 2007 data type.
										// So we need to used SPRoleType
										IxcRoleDefinition roleDef = web.RoleDefinitions.Find(i => i.Type == roleType);

										// Add the inheritance roleAssignments to the item
										if (oAssignment.SelectSingleNode("Member").InnerText == "Group")
										{
											// Groups are found by the name stored in MemberName; a
											// group that no longer exists on the web makes this
											// step fail for the document.
											_group = web.GetGroupByName(oAssignment.SelectSingleNode("MemberName").InnerText);
											_principal = _group;
										}
										else
										{
											// Any member not marked Group is treated as a user and
											// ensured on the web by the MemberName value.
											_user = web.EnsureUser(oAssignment.SelectSingleNode("MemberName").InnerText, SPLevel.spLevel_ReadOnly);
											_principal = _user;
										}

										// Add the permission level with the former principal
										foreach (XmlNode oRole in oAssignment.SelectNodes("Role"))
										{
											// Each Role text must be an SPRoleType member name as
											// written by Type.ToString(), e.g. "Contributor";
											// Enum.Parse throws on anything else.
											SPRoleType assignedRole = (SPRoleType)Enum.Parse(typeof(SPRoleType), oRole.InnerText);
											galsaRio.Logic.PermissionsCommon.AddPermissionsForPrincipalByRoleType(ixcClientListItem, _principal, assignedRole, string.Empty, false);
										}
									    writeToLog = true;
									}
									
									if (writeToLog)
									{
										OperationBase.TaskWriter.WriteTaskDetail(taskId, dbMan, "PII Quarantine : Permissions for the document/item '" + itemName + "' located at " + document.DocumentUrl + " were restored.");
									}
								}

								// Update object by restoring permission to the web to previous state
								web.AllowUnsafeUpdates = AllowUnsafeUpdates;
								// Update runs after the flag is restored, so the saved
								// AllowUnsafeUpdates value is what gets persisted.
								web.Update();
							}
						}
					}
					catch (Exception ex)
					{
						// The error is traced and the loop goes on to the next document.
						LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while performing dequarantine " + ex.ToString(), PIICommon.SDASwitch);
					}
				}
				// deleteDocuments is never null here, so this checks for emptiness. The summary
				// detail and audit record are written only when at least one id was collected.
				if (deleteDocuments != null && deleteDocuments.Count > 0)
				{
					// For ids A and B the argument is "'A', 'B'".
					CommonC.DeleteQuarantineDocument(string.Join(", ", deleteDocuments.ToArray()), dbMan, dbConn);

					OperationBase.TaskWriter.WriteTaskDetail(taskId, dbMan, "PII Quarantine : the document(s) were removed from quarantine ");

					//audit log..
					WebDataManager dbManAudit = CommonC.OpenAdminConnection("TASKLOG");
					// The audit record uses its own admin connection, opened just above and closed
					// right after the write.
					string loginName = SPAccessC.GetUserName();
					string opname = "Manage Quarantined Items";
					string info = "Manage Quarantined Items: Quarantine Documents";

                    string taskinfo = "<UserData><TopInfo><operation>" + info + "</operation></TopInfo></UserData>";
                    OperationBase.TaskWriter.WriteTaskInfo(taskId, taskinfo, loginName, dbManAudit, opname);
					dbManAudit.CloseAll();
				}
			});

			// Close CP Db connection

			dbMan.CloseConnection(dbConn);

			return "Permissions for " + deleteDocuments.Count + " were successfully restored.";
		}
	
		/// <summary>
		/// Deletes each quarantined item from its list instead of restoring it. Unlike
		/// DeQuarantineDocuments, the audit entry is written even when no ids were collected, and
		/// dbMan is closed inside the elevated block.
		/// </summary>
		public static string DeleteQuarantineDocuments(List<PIIQuarantineDocument> documents, string taskId)
		{
			List<string> deleteDocuments = new List<string>();
			string successMessage = string.Empty;

			xcSecurity.RunWithElevatedPrivileges(() =>
			{
				// This method uses the "PII" connection key, unlike the "TASKLOG" key used by
				// DeQuarantineDocuments.
				string dbConn = "PII";
				WebDataManager dbMan = new WebDataManager();
				dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));

				// Collect Guid objects for Site, Web and List whick would be 
				// passed to the Open* methods
				Guid SiteId, WebId, ListId, DocPiiId, SubmissionId;
				int ItemId, attachmentType;
				string title, fileName;

				// Check dequarantine doc list and proceed with each doc
				foreach (PIIQuarantineDocument document in documents)
				{
					try
					{
						fileName = string.Empty;
						CommonC.GetCPPiiDocDetailsBySubmissionId(out SiteId, out WebId, out ListId, 
							out ItemId, out DocPiiId, out SubmissionId, out attachmentType, 
							out title, out fileName, document.cpDocPiiSubmissionId, dbMan, dbConn);

						// Open Site, Web and List and perform deletion as per the docs
						using (IxcCPSite site = SPAccessC.GetSite(SiteId))
						using (IxcCPWeb web = site.OpenWeb(WebId))
						{
							// Saved so unsafe updates can be enabled for the delete and then set
							// back before web.Update.
							var AllowUnsafeUpdates = web.AllowUnsafeUpdates;
							web.AllowUnsafeUpdates = true;

							// The id is recorded before the item lookup, so a document whose
							// lookup or delete throws is still passed to DeleteQuarantineDocument.
							deleteDocuments.Add("'" + document.cpPiiQuarantineDocumentId + "'");
							IxcCPList list = web.Lists[ListId];
							IxcCPListItem item = list.GetItemById(ItemId);

							var itemName = (attachmentType == 2) ? fileName : title;

							// The detail entry is written before DeleteObject runs, so it is
							// recorded whether or not the delete succeeds.
							OperationBase.TaskWriter.WriteTaskDetail(taskId, dbMan, "PII Quarantine : Document/Item '" + itemName + "' located at " + document.DocumentUrl + " was deleted.");
                            
							item.DeleteObject();

							// The list is updated after the item is deleted, and the web flag is
							// restored afterwards.
							list.Update();

							web.AllowUnsafeUpdates = AllowUnsafeUpdates;
							web.Update();
						}
					}
					catch (Exception ex)
					{
						LoggingUtil.WriteTrace(TraceLevel.Error, "PIIOperation: Exception while deleting quarantine document " + ex.ToString(), PIICommon.SDASwitch);
					}
				}

				if (deleteDocuments != null && deleteDocuments.Count > 0)
				{
					CommonC.DeleteQuarantineDocument(string.Join(", ", deleteDocuments.ToArray()), dbMan, dbConn);
				}
				// CloseAll runs before the audit connection is opened, and it runs whether or not
				// any ids were collected.
				dbMan.CloseAll();

				//audit log..
				WebDataManager dbManAudit = CommonC.OpenAdminConnection("TASKLOG");
				string loginName = SPAccessC.GetUserName();
				string opname = "Manage Quarantined Items";
				string info = "Manage Quarantined Items: Delete Files";

                string taskinfo = "<UserData><TopInfo><operation>" + info + "</operation></TopInfo></UserData>";
                OperationBase.TaskWriter.WriteTaskInfo(taskId, taskinfo, loginName, dbManAudit, opname);
				dbManAudit.CloseAll();

			});
			// Counts collected ids, as described for deleteDocuments above.
			return deleteDocuments.Count + " were successfully deleted.";
		}

		/// <summary>
		/// Builds ItemPermissions XML by string concatenation. For example, a unique item where the
		/// group "Members" holds Contributor and Guest yields
		/// &lt;ItemPermissions&gt;&lt;Unique&gt;True&lt;/Unique&gt;&lt;Assignment&gt;&lt;Member&gt;Group&lt;/Member&gt;&lt;MemberName&gt;Members&lt;/MemberName&gt;&lt;Role&gt;Contributor&lt;/Role&gt;&lt;/Assignment&gt;&lt;/ItemPermissions&gt;.
		/// An inheriting item yields only the Unique element with False.
		/// </summary>
		public static string GetItemPermissions(IxcCPListItem item)
		{
			string itemPermissions = "<ItemPermissions>" + "<Unique>" + item.HasUniqueRoleAssignments.ToString() + "</Unique>";

			if (item.HasUniqueRoleAssignments)
			{
				foreach (IxcRoleAssignment _roleAssignment in item.RoleAssignments)
				{
					// Skips an assignment whose only binding is Guest, SharePoint's limited-access
					// role. Other assignments are kept, but their Guest bindings are dropped
					// below.
					if (_roleAssignment.RoleDefinitionBindings.Count() != 1 || _roleAssignment.RoleDefinitionBindings[0].Type != SPRoleType.Guest)
					{
						itemPermissions = itemPermissions + "<Assignment>";

						// Members that are not a group are recorded as User, which decides whether
						// the XML is read back by group name or by EnsureUser.
						IxcCPGroup group = _roleAssignment.Member as IxcCPGroup;
						if (group != null)
						{
							itemPermissions = itemPermissions + "<Member>Group</Member>";
						}
						else
						{
							itemPermissions = itemPermissions + "<Member>User</Member>";
						}

						// Replace _roleAssignment.Member.Login with _roleAssignment.Member.Name
						// which will be the userlogin but wouldnot fail if it's a group set but 
						// the enum is still user.
						itemPermissions = itemPermissions + "<MemberName>" + System.Security.SecurityElement.Escape(_roleAssignment.Member.Name) + "</MemberName>";

						// Only non-Guest roles are written, so every written Role parses back to
						// an SPRoleType that can be granted.
						foreach (IxcRoleDefinition roleType in _roleAssignment.RoleDefinitionBindings)
						{
							if (roleType.Type != SPRoleType.Guest)
							{
								itemPermissions = itemPermissions + "<Role>" + roleType.Type + "</Role>";
							}
						}
						itemPermissions = itemPermissions + "</Assignment>";
					}
				}

			}
			itemPermissions = itemPermissions + "</ItemPermissions>";

            return itemPermissions;
		}

		/// <summary>
		/// Gets the quarantine administrators group from the configuration site. If that throws
		/// under the server object model, it falls back to the SPWeb Groups indexer wrapped in
		/// CPGroup. Under the client object model the original exception is rethrown.
		/// </summary>
		public static IxcCPGroup GetQuarantineGroup()
		{
			try
			{
				using (IxcCPWeb web = SPAccessC.GetCPConfigurationSite())
				{
					return web.GetGroupByName("ControlPoint Quarantine Administrators");
				}
			}
			catch
			{
				if (!SPAccessC.isClientOM)
					using (SPWeb cpWeb = SPAccessC.GetCPWebIfAllElse(false))
					{
						return new CPGroup(cpWeb.Groups["ControlPoint Quarantine Administrators"]);
					}
				// Reached only under the client object model, because the server branch either
				// returns or throws from the fallback.
				throw;
			}
		}

		/// <summary>
		/// Returns display names when propertyRequired is exactly "Username", otherwise emails, and
		/// only for group members who have an email. error lists non-internal members who have
		/// none; it stays empty when all have one.
		/// </summary>
		public static List<string> GetQuarantineGroupUsers(string propertyRequired, out string error)
		{
			List<string> userEmails = new List<string>();
			error = string.Empty;
			string emailValue = string.Empty;
			string usersWithoutEmails = string.Empty;

			// As this function is being used by ACL operation and there are practical 
			// situations where a normal user performing ACL changes may not have sufficient permissions
			xcSecurity.RunWithElevatedPrivileges(() =>
			{
				using (IxcCPWeb web = SPAccessC.GetCPConfigurationSite())
				{
					var AllowUnsafeUpdates = web.AllowUnsafeUpdates;
					web.AllowUnsafeUpdates = true;

					IxcCPGroup quarantineAdminGroup = web.GetGroupByName("ControlPoint Quarantine Administrators");
					foreach (IxcCPUser user in quarantineAdminGroup.Users)
					{
						// Each member is ensured on the configuration site so its Email and Name
						// come from the ensured user object.
						IxcCPUser quarantineAdmin = web.EnsureUser(user.Login, SPLevel.spLevel_ReadOnly);
						if (!string.IsNullOrEmpty(quarantineAdmin.Email))
						{
							emailValue = (propertyRequired == "Username") ? quarantineAdmin.Name : quarantineAdmin.Email;
							userEmails.Add(emailValue);
						}
						else if (!CoreCommon.IsItInternalUser(quarantineAdmin.Login))
						{
							// Members without an email are never added to the result, even when
							// names are requested. Internal users are skipped without being
							// reported.
							usersWithoutEmails = usersWithoutEmails + quarantineAdmin.Name + ", ";
						}
					}

					web.AllowUnsafeUpdates = AllowUnsafeUpdates;
				}
			});

			if (!string.IsNullOrEmpty(usersWithoutEmails))
			{
				// Removes the trailing ", ", e.g. "A, B, " becomes "A, B".
				usersWithoutEmails = usersWithoutEmails.Substring(0, usersWithoutEmails.Length - 2);
				error = string.Format(xcAdminResources.MissingQuarantineGroupUserEmail, usersWithoutEmails);
			}

			return userEmails;
		}

		#endregion Quarantine

		#region PII Data Quarantine

		// CP 2013 - Explicit Support for PII Data Quarantine
		private static string AssociateApprovalWorkflowsToLists(string workflowAssociationData,
			PIIProfileRules rules, XmlDocument doc, IxcCPSite site,
			IxcCPWeb web, IxcCPList list, IxcCPListItem item)
		{
			// AssociationName gets a random non-negative int appended, e.g. rule "R1" and 4821
			// give "R14821". That name is also the cache key read after the association.
			Random randomnumber = new Random();
			string listTitle = list.Title;
			string itemName = item.Name;
			string errorMessage = string.Empty;

			// The doc must have an Action/ApprovalUsers/WorkflowStarter node, or this throws
			// before any association is attempted.
			var startWFUser = doc.SelectSingleNode(@"Action/ApprovalUsers/WorkflowStarter").InnerText;
			string _workflowName = string.Empty;

			string errorQueryString = string.Empty;
            

            WorkflowAssociationMigrationData workflowAssociation = new WorkflowAssociationMigrationData();
			workflowAssociation.AssociationData = workflowAssociationData;
			workflowAssociation.AssociationName = rules.RuleName + randomnumber.Next();
			workflowAssociation.AllowManual = true;
			workflowAssociation.Enabled = true;
			// 4339 - PII - Quarantine item is generating workflow history and task lists 
			workflowAssociation.HistoryListTitle = "Workflow History";
			workflowAssociation.TaskListTitle = "Tasks";
			// Under the server object model, this id is looked up in spWeb.WorkflowTemplates. If
			// no template has it, the error text names the site.
			workflowAssociation.BaseId = new Guid("8AD4D8F0-93A7-4941-9657-CF3706F00409");
   

			// The server path opens a new SPSite and SPWeb from web.Url inside the elevated
			// delegate. The client path casts the wrappers to their client types to reach the
			// underlying client objects.
			if (!SPAccessC.isClientOM)
			{
				xcSecurity.RunWithElevatedPrivileges(() =>
				{
					using (SPSite spSite = new SPSite(web.Url))
					using (SPWeb spWeb = spSite.OpenWeb())
					{
						var oldAllowUnsafeUpdatesValue = spWeb.AllowUnsafeUpdates;

                        // CPF flag to enable/disable REST based web app security validation
                        bool isWAPDigestDisabled = Details.Details1.DisableWebAppDigest(spSite);
						// The digest setting is read before the try so the finally block can put
						// it back even if the association throws.
						try
						{

						spWeb.AllowUnsafeUpdates = true;
						// 4139 : SharePoint 2013 : Site Migration : Approval workflows not copying Approvers in Intranet 1 set up.
						var wfTemplate = spWeb.WorkflowTemplates[workflowAssociation.BaseId];
						if (wfTemplate != null)
						{
							workflowAssociation.TemplateName = wfTemplate.Name;
							errorMessage = WorkflowAssociationMigration.AssociateOOTBWorkflows(spWeb, list.Title, new List<WorkflowAssociationMigrationData>() { workflowAssociation }, true);
						}
						else
						{
							errorMessage = "Approval workflow template was not available at the site " + web.Url;
						}
						spWeb.AllowUnsafeUpdates = oldAllowUnsafeUpdatesValue;
						}
						finally
						{
                        // Restore web app digest
                         Details.Details1.RestoreWAPDigest(spSite, isWAPDigestDisabled);
						}
					}
				});
			}
			else
			{
				errorMessage = WorkflowAssociationMigration.AssociateClientApprovalWorkflow(((CPSiteClient)site).GetSite,
														((CPWebClient)web).GetWeb(),
														((CPListClient)list).GetList(),
														((CPListItemClient)item).GetItem(),
														workflowAssociation);
			}

			// An empty result, or one starting with "Warning:", counts as success, and the name is
			// then read from the cache. Any other text is returned as is, so callers get either a
			// workflow name or an error message in the same string.
			if (string.IsNullOrEmpty(errorMessage) || (!string.IsNullOrEmpty(errorMessage) && errorMessage.StartsWith("Warning:")))
			{
				_workflowName = (string)Belvovan.CommonCore.xcCache.getStoredCacheObject(workflowAssociation.AssociationName, true);
			}
			else
			{
				_workflowName = errorMessage;
			}

			return _workflowName;
		}

		//Added since its used at different places
		public static List<string> GetPIIHierarchyBySubmissionId(Guid cpDocSubmissionId)
		{
			// The ids start at default values because they are assigned through out arguments
			// inside a lambda. The compiler cannot see that the lambda runs, so they need definite
			// assignment before they are read below.
			Guid SiteId;
			Guid WebId;
			Guid ListId;
			Guid cpDocPiiID;
			Guid cpPiiSubmissionId;
			string dbConn = "PII";
			WebDataManager dbMan = new WebDataManager();
			SiteId = default(Guid);
			WebId = default(Guid);
			ListId = default(Guid);
			cpDocPiiID = default(Guid);
			cpPiiSubmissionId = default(Guid);
			int ItemId = 0;
			int attachmentType = 0;
			string fileName = string.Empty;
			string title = string.Empty;
			// Set only in the catch; it makes the method return null instead of the list.
			bool _error = false;

			xcSecurity.RunWithElevatedPrivileges(() =>
			{
				try
				{
					dbMan.OpenConnection(dbConn, CommonC.GetConnectionString("xcAdminConnectionString"));
					CommonC.GetCPPiiDocDetailsBySubmissionId(out SiteId, out WebId, out ListId, 
						out ItemId, out cpDocPiiID, out cpPiiSubmissionId, out attachmentType, 
						out fileName, out title, cpDocSubmissionId, dbMan, dbConn);
				}
				catch (Exception ex)
				{
					_error = true;
					LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + ": Problem encountered When fetching details for cpDocsubmissionid " + cpDocSubmissionId + " Error" + ex.ToString(), PIICommon.SDASwitch);
				}
				finally
				{
					// The connection is closed whether or not the lookup threw.
					dbMan.CloseConnection(dbConn);
				}
			});

			if (!_error)
			{
				// A positional list that callers must read by index: 0 document PII id, 1
				// submission id, 2 site, 3 web, 4 list, 5 item id, 6 the literal "Success", 7
				// attachment type, 8 fileName.
				return new List<string>() { cpDocPiiID.ToString(), cpPiiSubmissionId.ToString(), SiteId.ToString(), WebId.ToString(), ListId.ToString(), ItemId.ToString(), "Success", attachmentType.ToString(), fileName };
			}
			return null;

		}

		/// <summary>
		/// Under the server object model, reads the sender address and SMTP server from the web
		/// application of the configuration root site. If that fails, it retries elevated with a
		/// new SPSite. Under the client object model it uses the HOSTEDSMTP and HOSTEDEMAILFROM app
		/// settings. Outputs start empty and stay empty when nothing is found.
		/// </summary>
		public static void GetSmtpAddress(out string smtp, out string mailSenderAddress)
		{
			smtp = string.Empty;
			mailSenderAddress = string.Empty;
			bool isSMTPServerMissing = false;
			if (!SPAccessC.isClientOM)
			{
				try
				{
					// The first attempt uses the current context; any exception leads to the
					// elevated retry.
					try
					{
						mailSenderAddress = SPAccessC.GetCPConfigurationRootSite().Site.WebApplication.OutboundMailSenderAddress;
						smtp = SPAccessC.GetCPConfigurationRootSite().Site.WebApplication.OutboundMailServiceInstance.Server.Address;
					}
					catch
					{
						{
							SPWeb belvovanWeb = SPAccessC.GetCPConfigurationRootSite();

							string _smtp = string.Empty;
							string _mailSenderAddress = string.Empty;
							// Results pass through the captured locals _smtp and
							// _mailSenderAddress, because C# does not let a lambda use out
							// parameters.
							xcSecurity.RunWithElevatedPrivileges(() =>
							{
								using (SPSite spSite = new SPSite(belvovanWeb.Url))
								
								{
									_mailSenderAddress = spSite.WebApplication.OutboundMailSenderAddress;
									_smtp = spSite.WebApplication.OutboundMailServiceInstance.Server.Address;
								}		
							}, false);
							smtp = _smtp;
							mailSenderAddress = _mailSenderAddress;

						}
					}
                    // Reached only when one attempt finished without throwing. If the retry
                    // throws, the outer catch traces the error and the missing-server trace below
                    // is not added.
                    isSMTPServerMissing = String.IsNullOrEmpty(smtp) || String.IsNullOrEmpty(mailSenderAddress);
				}
				catch (Exception ex)
				{
                    LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + " SMTP server and/or Sender address could not be found for PII alerts. Error : " + ex.ToString(), SDASwitch);
				}
			}
			else
			{
				smtp = CoreCommon.getAppSettings("HOSTEDSMTP");
				mailSenderAddress = CoreCommon.getAppSettings("HOSTEDEMAILFROM");
                isSMTPServerMissing = String.IsNullOrEmpty(smtp) || String.IsNullOrEmpty(mailSenderAddress);
			}

			if (isSMTPServerMissing)
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + " SMTP server and/or Sender address could not be found for PII alerts", SDASwitch);
			}
		}

		/// <summary>
		/// Skips with a trace when body is empty. It also skips without sending when GetSmtpAddress
		/// leaves either value empty, in which case that method has already traced the problem.
		/// emails is passed on unchanged.
		/// </summary>
		private static void SendPiiEmailNotifications(string emails, string subject, string body)
		{
			if (String.IsNullOrEmpty(body))
			{
				LoggingUtil.WriteTrace(TraceLevel.Error, DateTime.Now.ToString() + " : No email body found.", SDASwitch);
				return;
			}

			string smtp;
			string mailSenderAddress;

			GetSmtpAddress(out smtp, out mailSenderAddress);
			if (!String.IsNullOrEmpty(smtp) && !String.IsNullOrEmpty(mailSenderAddress))
			{
				CoreCommon.sendMail(mailSenderAddress,
									emails,
									subject,
									body,
									smtp);
			}
		}

		/// <summary>
		/// Returns the application pool account of the configuration site's web application, or an
		/// empty string under the client object model.
		/// </summary>
		public static string GetControlPointServiceAccount()
		{
			string apppoolaccount = "";
			if (!SPAccessC.isClientOM)
			{
				xcSecurity.RunWithElevatedPrivileges(() =>
				{
					apppoolaccount = CoreSPCompatible.GetCPConfigSite().Site.WebApplication.ApplicationPoolUserName;
				});
			}
			return apppoolaccount;
		}

		#region Compliance Info API
        /// <summary>
        /// True when GET_COMPLIANCE_INFO returns at least one row for the de-claimed, lower-cased
        /// name and the farm id. On an exception it returns false, unless a row had already been
        /// read.
        /// </summary>
        public static bool IsUserRegisteredForSCM(string cpusername)
        {
            bool userRegistered = false;
            Dictionary<string, object> params_obj = new Dictionary<string, object>();
            string userName = CoreSPCompatible.DeClaimName(cpusername).ToLower();
            string farmguid = SPAccessC.GetFarmId().ToString();
            params_obj.Add("@USERNAME", userName);
            params_obj.Add("@FARMGUID", farmguid);
            LoggingUtil.WriteTrace(TraceLevel.Verbose,
                string.Format("Getting compliance information for user: {0}", userName), SDASwitch);

            // Get new data with SQL Query
            WebDataManager dbMan = CommonC.OpenAdminConnection("xcAdminConn");
            try
            {
                // Rows are only counted for existence; no column is read.
                CPSqlDataReader reader = dbMan.GetDatareader("xcAdminConn", "SQL", "GET_COMPLIANCE_INFO", params_obj);
                while (reader.Read())
                {
                     userRegistered = true;
                }
                reader.Close();
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(TraceLevel.Warning,
                    string.Format("Error in GetComplianceUser: {0}", e.Message), SDASwitch);
                return userRegistered;
            }
            finally
            {
                // Runs even after the early return in the catch, so the admin connection is closed
                // on every path.
                dbMan.CloseAll();
            }

            return userRegistered;
        }

        public static bool RegisterUserForSCM(string cloudusername, string password, string cpuserName)
        {
           // Passes the three arguments through; the fourth argument is always an empty string.
           return ComplianceInfo.Save(cloudusername, password, cpuserName, "");
        }

        /// <summary>
        /// Refreshes tokens for every compliance row whose UserId equals userId, using the
        /// app-setting client id and auth URL. Rows whose refresh returns null keep their stored
        /// tokens. New tokens are stored under the row's UserName.
        /// </summary>
        public static void RefreshUserTokens(string userId)
        {
            String clientId = CoreCommon.getAppSettings("ComplianceClientId");
            String authendpoint = CoreCommon.getAppSettings("ComplianceAuthUrl");
            DataTable userInfo = GetComplianceUsers();
            
            if (userInfo == null || userInfo.Rows.Count == 0)
            {
                return;
            }

            // UserId is compared as text through xc2string, so userId must match that string form.
            List<DataRow> users = userInfo.AsEnumerable().Where(row => CoreCommon.xc2string(row["UserId"]) == userId ).ToList();
           
            if(users.Count == 0)
            {
                return;
            }

            foreach (DataRow dr in users)
            {
                string refreshToken = dr.Field<string>("ComplianceRefreshToken");
                string userName = dr.Field<string>("UserName");
                ComplianceAccessToken newToken = GetRefreshToken(clientId, refreshToken, authendpoint);

                if (newToken != null)
                {
                    SetComplianceDBInfo(newToken.Token, newToken.RefreshToken, newToken.ExpireDate, userName);
                }

            }
            
        }

        /// <summary>
        /// Waits synchronously on the async call; GetAwaiter().GetResult() rethrows the original
        /// exception rather than an AggregateException. On any failure it returns null and only
        /// traces the message.
        /// </summary>
        public static ComplianceAccessToken GetAuthenticationToken(string clientId, string userName, string password, string authEndPoint)
        {
            ComplianceAccessToken complianceToken = null;
            try
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose,
                        string.Format("Getting authentication token for User : {0}", userName), SDASwitch);

                IAccessToken complianceAccessToken = new AuthenticationServiceClient(clientId, new Uri(authEndPoint)).AuthenticateAsync(userName, password).GetAwaiter().GetResult();
                complianceToken = new ComplianceAccessToken();
                complianceToken.Token = complianceAccessToken.Token;
                complianceToken.RefreshToken = complianceAccessToken.RefreshToken;
                complianceToken.ExpireDate = complianceAccessToken.Expiry;
                complianceToken.CliendId = complianceAccessToken.ClientId;
                LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Get authentication token successfully"),
                                                SDASwitch);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error,
                    string.Format("Error in GetAuthComplianceToken: {0}", ex.Message), SDASwitch);
            }


            return complianceToken;
        }

        /// <summary>
        /// Same pattern as GetAuthenticationToken, but exchanges a refresh token. The caller stores
        /// both the new access token and the new refresh token returned here.
        /// </summary>
        public static ComplianceAccessToken GetRefreshToken(String clientId, string refreshToken, string authendpoint)
        {
            ComplianceAccessToken complianceToken = null;
            try
            {
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Refreshing compliance expired Token", SDASwitch);
                IAccessToken complianceAccessToken = new AuthenticationServiceClient(clientId, new Uri(authendpoint)).RefreshAsync(refreshToken).GetAwaiter().GetResult();
                complianceToken = new ComplianceAccessToken();
                complianceToken.Token = complianceAccessToken.Token;
                complianceToken.RefreshToken = complianceAccessToken.RefreshToken;
                complianceToken.ExpireDate = complianceAccessToken.Expiry;
                complianceToken.CliendId = complianceAccessToken.ClientId;
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Refresh token successfully", SDASwitch);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error in refresh compliance Token: {0}", ex.Message),
                    SDASwitch);
            }
            return complianceToken;
        }

        /// <summary>
        /// Returns true only when the update executed without an exception. The user name is
        /// de-claimed and lower-cased the same way as in IsUserRegisteredForSCM.
        /// </summary>
        public static bool SetComplianceDBInfo(string token, string refreshToken, DateTime expiry,
            string userName)
        {
            bool ok = false;
            WebDataManager dbMan = new WebDataManager();
            
            string farmguid = SPAccessC.GetFarmId().ToString();
            string declaimeduserName = CoreSPCompatible.DeClaimName(userName).ToLower();
                        
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                try
                {
                    dbMan.OpenConnection("PII", CommonC.GetConnectionString("xcAdminConnectionString"));

                    Dictionary<string, object> params_obj = new Dictionary<string, object>();
                    params_obj.Add("@COMPLIANCETOKEN", token);
                    params_obj.Add("@COMPLIANCEREFRESHTOKEN", refreshToken);
                    params_obj.Add("@COMPLIANCEEXPIRY", expiry);
                    params_obj.Add("@USERNAME", declaimeduserName);
                    params_obj.Add("@FARMGUID", farmguid);

                    // getSQL builds the command text from the named query and the parameters, and
                    // it is run on the "PII" connection opened above.
                    string sqlcmd = dbMan.getSQL("SQL", "UPDATE_USER_COMPLIANCE", params_obj);
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, string.Format("Registering compliance information for user: {0}", declaimeduserName), SDASwitch);
                    dbMan.ExecuteSQL("PII", sqlcmd);
                    ok = true;
                }
                catch (Exception eeeex)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, "UpdateComplianceInfoDB: Exception while updating ComplianceInfo for Farm: '" + farmguid + "'. " + eeeex.ToString(), PIICommon.SDASwitch);
                }
                finally
                {
                    // The connection is closed whether or not the update threw.
                    dbMan.CloseConnection("PII");
                }
            });
            
            return ok;
        }

		#endregion

		#endregion PII Data Quarantine
    }
}

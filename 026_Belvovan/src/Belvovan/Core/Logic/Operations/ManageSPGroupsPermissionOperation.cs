/*
 * Grants a permission level to, or removes all permissions of, a set of SharePoint groups on webs,
 * lists and list items reached by a traversal. ProcessJob turns the job's XML parameters into
 * UsrMgrData and hands them to the action manager, which drives the traversal back into the web,
 * list and item callbacks here. Each callback loads the shared data field from trv.ActionData,
 * skips objects that inherit permissions, resolves the role definition and dispatches on the
 * operation code: "SETGROUPPERMISSION" grants, any other code deletes. Web processing can cascade
 * into lists and items when the propagate flags are set.
 */
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using galsaRio.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.CPCommon;
using Belvovan.CommonCore;
using Microsoft.SharePoint;


using PT = galsaRio.Logic.Traverse;
using Microsoft.SharePoint.Administration;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    public class ManageSPGroupsPermissionOperation : PermissionsOperationBase
    {
		/// <summary>
		/// Shared by the helpers below; each entry callback must set it from trv.ActionData before
		/// GetRoleDefinition or the grant and delete methods read it.
		/// </summary>
		UsrMgrData data;
		public ManageSPGroupsPermissionOperation()
            : base()
        {
            this.ProcessItemsPermissions = true;
            // Items that inherit from their list are not meant to be changed;
            // ProcessListItemAction also checks this itself.
            this.ProcessOnlyItemsWithUniquePermissions = true;
        }

		public override void ProcessListItemAction(IxcCPListItem iItem, IxcCPUser iUser, PT trv, List<object> Additions)
		{
			data = trv.ActionData as UsrMgrData;
			if (!iItem.HasUniqueRoleAssignments)
			{
				// When propagating to items, inherited items are skipped without a log line; the
				// method returns either way.
				if (!data.blnPropagate2Items)
                TaskWriter.WriteTaskDetail(trv.taskID, trv, iItem, "This list item inherits permissions from the parent list, no changes have been made", false);
				return;
			}
            // Only on-premises document libraries that require check-out go through the status
            // check; other items are updated directly.
            if (!SPAccessC.isOnline && iItem.ParentList.BaseType == SPBaseType.DocumentLibrary && iItem.File.IsCheckOutRequired)
            {
                string subject = iItem.File.CheckOutStatus;
                // A status of "None" means nobody has the file checked out, so the change is
                // skipped and logged.
                if (!string.IsNullOrEmpty(subject) && subject == "None")
                {
                    //No Checked Out so we cant do the changes
                    TaskWriter.WriteTaskDetail(trv.taskID, trv, iItem, "This list item  required Check out  to be modified, no changes have been made", false);
                    return;
                }
                UpdateListItem(ref iItem);
            }
            else
            {
                UpdateListItem(ref iItem);
            }
		}
		private void UpdateListItem(ref IxcCPListItem iItem)
		{
			IxcRoleDefinition roleDef = GetRoleDefinition(iItem);
			CallActualAction(iItem, roleDef);
			// SystemUpdate(false) saves the item without a new version or changing its modified
			// fields.
			iItem.SystemUpdate(false);
		}

		public override void ProcessListItemPermissionsDelegate(IxcCPListItem iItem, IxcCPUser spuser, PT trv, List<object> Additions)
		{
			ProcessListItemAction(iItem, spuser, trv, Additions);
		}

		public override void ProcessJob(string TaskID, xcJobDataContract job, List<PTTreeNode> selection, galsaRio.Logic.PTTreeNode common)
		{

            UsrMgrData param = null;
            // Parameters stored in the older UsrMgrDataMirror shape are converted to UsrMgrData;
            // anything else is deserialized directly.
            if (job.sParmXml.Contains("UsrMgrDataMirror"))
                param = CoreCommon.PreProcessPreviousDataFormat<UsrMgrDataMirror, UsrMgrData>(job);
            else
                param = CoreCommon.DeserializeXMLToObject<UsrMgrData>(job.sParmXml);
            SchedulingCommon.UpdateActionData(job, selection, param);
            Belvovan.Core.Logic.Operations.Actions.ActionManager ut = new Belvovan.Core.Logic.Operations.Actions.ActionManager();
			ut.ManageGroupPermissions(job.sJobCode, TaskID, common.guid.ToString(), common.type, job.sUser, param, true);
		}
		#region Override ProcessorBase Abstract Methods

		public override void ProcessWebAction(IxcCPWeb iWeb, ref bool blnContinue)
		{
			data = trv.ActionData as UsrMgrData;
			// A non-root web that inherits and is not propagating stops here; a root web without
			// unique assignments falls through to the else branch and still propagates if asked.
			if (!iWeb.IsRootWeb && !iWeb.HasUniqueRoleAssignments && !data.blnPropagate2Lists)
			{
				TaskWriter.WriteTaskDetail(trv.taskID, trv, iWeb, "This site inherits permissions from the parent site, no changes have been made", false);
				return;
			}
			if (iWeb.HasUniqueRoleAssignments)
			{
				IxcRoleDefinition roleDef = GetRoleDefinition(iWeb);
				CallActualAction(iWeb, roleDef);
				iWeb.Update();
			}
			else
			{
				TaskWriter.WriteTaskDetail(trv.taskID, trv, iWeb, "This site inherits permissions from the parent site, no changes have been made", false);
			}
			// Hidden lists are skipped; inheriting lists are not updated but their items can still
			// be walked, and each item goes through ProcessListItemAction and its own inheritance
			// check.
			if (data.blnPropagate2Lists)
			{				
				foreach (IxcCPList iList in iWeb.Lists)
				{
					if (iList.Hidden) continue;
					if (iList.HasUniqueRoleAssignments)
					{
						ProcessListAction(iList);
					}
					if (data.blnPropagate2Items)
					{
                        SPAccess.GetFolderItems(iList, iList.RootFolder, itemsCol => Belvovan.Core.Logic.CommonProcessing.ListItemsCommon.ProcessListFolderItems(itemsCol, null, trv, null, true, true, ProcessListItemAction));	
						
					}
				}
				
			}
		}
		public override void ProcessListAction(IxcCPList iList)
		{
			if (!iList.HasUniqueRoleAssignments)
			{
                TaskWriter.WriteTaskDetail(trv.taskID, trv, iList, "This list inherits permissions from the parent site, no changes have been made", false);
				return;
			}
			data = trv.ActionData as UsrMgrData;
			IxcRoleDefinition roleDef = GetRoleDefinition(iList);
			CallActualAction(iList, roleDef);
			iList.Update();
		}

		#endregion

		private IxcRoleDefinition GetRoleDefinition(IxcSecurableObject host)
		{
			// Only the grant path needs a role definition; the delete path gets null.
			if (trv.sGOperationCode != "SETGROUPPERMISSION") return null;
			IxcRoleDefinition roleDef = null;
			try
			{
				IxcCPWeb web = GetWeb(host);
				if (web == null) throw new ControlPointException("Invalid host object.");
				roleDef = SPAccess.PermissionExists(web, CoreCommon.ConvertSPCP<SPRoleType, CPRoleType>(data.role), data.sPermission, trv, host);
				// This ControlPointException, like the one for a missing web, is not caught by the
				// SPException handler and propagates to the calling callback.
				if (roleDef == null) throw new ControlPointException("Permission " + data.sPermission + " doesn't exist");
			}
			catch (SPException ex)
			{
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.StackTrace, PT.TraverseDetailsSwitch, 360);
				TaskWriter.WriteTaskDetail(trv.taskID, trv, host, Common.GetExceptionString(ex), true);
			}
			return roleDef;
		}

		private IxcCPWeb GetWeb(IxcSecurableObject host)
			{ 
			IxcCPWeb web = null;

			// Resolves the web for a web, list or list item host; any other host type gives null.
			web = host as IxcCPWeb;
			if (web == null)
			{
				IxcCPList list = host as IxcCPList;

				if (list != null)
				{
                    web = list.ParentWeb;
				}
				else
				{
					IxcCPListItem item = host as IxcCPListItem;

					if (item != null)
						web = item.GetParentWeb();
				}
			}
			return web;
		}

		private void CallActualAction(IxcSecurableObject host, IxcRoleDefinition iRoleDef)
		{
			// Any failure in granting or deleting is traced with event id 361 and logged as an
			// error against the host, so the traversal can continue to the next object.
			try
			{
				if (trv.sGOperationCode == "SETGROUPPERMISSION")
				{
					SetGroupsPermission(host, iRoleDef);
				}
				else
				{
					DeleteGroupsPermission(host);
				}
			}
			catch (Exception ex)
			{
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.StackTrace, PT.TraverseDetailsSwitch, 361);
				TaskWriter.WriteTaskDetail(trv.taskID, trv, host, Common.GetExceptionString(ex), true);
			}
		}

		private void DeleteGroupsPermission(IxcSecurableObject host)
		{
			foreach (int groupID in data.spGroups)
			{
				IxcCPGroup group = GetGroup(host, groupID);
				IxcRoleAssignment roleAssignment = GetRoleAssignment(host, group);
				string ptName = SPAccessC.GetDisplayName(group, false, false, host);
				// A group with no assignment, or an assignment with no bindings, is reported and
				// skipped; otherwise every binding is removed, e.g. Read and Contribute both go.
				if (roleAssignment == null || (roleAssignment != null && !roleAssignment.RoleDefinitionBindings.Any()))
				{
					TaskWriter.WriteTaskDetail(trv.taskID, trv, host, ptName + " has no permissions, no changes have been made", false);
					continue;
				}
				roleAssignment.RoleDefinitionBindings.RemoveAll();
				roleAssignment.Update();
				TaskWriter.WriteTaskDetail(trv.taskID, trv, host, "Deleted all permissions of " + ptName, false, "SecRoleBindUpdate");
			}
		}

		private void SetGroupsPermission(IxcSecurableObject host, IxcRoleDefinition iRoleDef)
		{
			foreach (int groupID in data.spGroups)
			{
				IxcCPGroup group = GetGroup(host, groupID);
				IxcRoleAssignment roleAssignment = GetRoleAssignment(host, group);
				string ptName = SPAccessC.GetDisplayName(group, false, false, host);
				if (roleAssignment == null)
				{
					host.AddRoleAssignment(group, iRoleDef);
				}
				else
				{
					// A binding with the same name as the target level means nothing to do; the
					// match is by name only.
					if (roleAssignment.RoleDefinitionBindings.SingleOrDefault(r => r.Name == iRoleDef.Name) != null)
					{
						TaskWriter.WriteTaskDetail(trv.taskID, trv, host, ptName + " has permissions of " + data.sPermission + " permission level already, no changes have been made", false);
						continue;
					}
					host.AddRoleAssignment(group, iRoleDef);
				}
				// The assignment is fetched again after AddRoleAssignment so the newly added
				// binding is the one saved by Update.
				roleAssignment = GetRoleAssignment(host, group);
				if (roleAssignment != null) 
					roleAssignment.Update();
				TaskWriter.WriteTaskDetail(trv.taskID, trv, host, ptName + " has been granted " + data.sPermission + " permission level", false, "SecRoleBindUpdate");
			}
		}

		private IxcCPGroup GetGroup(IxcSecurableObject host, int grpID)
		{
			// Throws when the host resolves to no web; an unknown group ID is left to
			// GetGroupById.
			IxcCPWeb web = GetWeb(host);

			if (web != null)
				return web.GetGroupById(grpID);
			else
				throw new ControlPointException("Cound not find group with the ID:" + grpID);
		}

		private IxcRoleAssignment GetRoleAssignment(IxcSecurableObject host, IxcCPGroup iGroup)
		{
			try
			{
				// Any lookup failure counts as no assignment, so callers treat it like a group
				// without permissions.
				return host.GetAssignmentByPrincipal(iGroup);
			}
			catch
			{
				return null;
			}
		}
	}

}

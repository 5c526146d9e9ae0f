/*
 * Receives SharePoint security events (role assignments, role definitions, permission inheritance,
 * groups and group members) and hands each one to PolicyCommon2013.CPPolicySecurityEventReceiver
 * together with the name of the web service method that judges it. Each override only picks that
 * name. The shared private method runs the check under the process identity and restores the
 * caller's identity afterwards, so the thread is never left with the wrong identity. Any exception
 * that escapes the check is logged and the operation is allowed to continue.
 */
using System;
using Microsoft.SharePoint;
using System.Security.Principal;
using TalvoNex.SharePoint.Diagnostics;

namespace xcCPPolicy
{
	public class ControlPointPolicySecurityEventReceiver : SPSecurityEventReceiver
	{
		private delegate void PolicyAction<T>(ref T properties);

		/// <summary>
		/// The string each override passes is resolved by reflection to a public method of the
		/// service proxy, so it must match a proxy method name exactly; an unknown name makes the
		/// lookup fail inside the check, which logs it and lets the event proceed.
		/// </summary>
		public override void RoleAssignmentAdding(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyRoleAssignmentAddingEventReceiver");
		}

		public override void RoleAssignmentDeleting(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyRoleAssignmentDeletingEventReceiver");
		}

		public override void RoleDefinitionAdding(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyRoleDefinitionAddingEventReceiver");
		}

		public override void RoleDefinitionDeleting(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyRoleDefinitionDeletingEventReceiver");
		}

		public override void RoleDefinitionUpdating(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyRoleDefinitionUpdatingEventReceiver");
		}

		public override void InheritanceBreaking(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyInheritanceBreakingEventReceiver");
		}

		public override void InheritanceResetting(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyInheritanceResettingEventReceiver");
		}

		public override void GroupAdding(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyGroupAddingEventReceiver");
		}

		public override void GroupDeleting(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyGroupDeletingEventReceiver");
		}

		public override void GroupUpdating(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyGroupUpdatingEventReceiver");
		}

		public override void GroupUserAdding(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyGroupUserAddingEventReceiver");
		}

		public override void GroupUserDeleting(SPSecurityEventProperties properties)
		{
			SecurityEventReceiver(ref properties, "CPPolicyGroupUserDeletingEventReceiver");
		}

		private void SecurityEventReceiver(ref SPSecurityEventProperties properties, string serviceMethodName)
		{
			WindowsImpersonationContext oldUser = null;
			try
			{
				///////// Fix to the issue of a Web Service session using DefaultCredentials when under a Session Impersonation ///////////////
				oldUser = WindowsIdentity.Impersonate(IntPtr.Zero);
				PolicyCommon2013.CPPolicySecurityEventReceiver(properties, serviceMethodName);
			}
			catch (Exception e)
			{
				// An exception reaching here means the check could not complete, so the event is
				// allowed rather than blocked, and the error goes to the policy log.
				properties.Cancel = false;
				Logging.LogException("PolicyLog", e);
			}
			finally
			{
				if (oldUser != null)
				{
					// Undo only runs when Impersonate returned a context, putting the thread back
					// on the identity it had before the call.
					oldUser.Undo();
				}
			}
		}
	}
}

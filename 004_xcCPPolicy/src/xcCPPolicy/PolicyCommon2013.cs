/*
 * Runs the policy check for every SharePoint security event through one path. The service method
 * is looked up by name with reflection and called with the user, site and web IDs, plus the scope
 * URL when needed. Its boolean result decides whether the event is cancelled with the shared error
 * message. Group updates whose entry was created within the last ten seconds are let through
 * regardless.
 */
using System;
using Microsoft.SharePoint;
using System.Linq;
using TalvoNex.SharePoint.Diagnostics;

namespace xcCPPolicy
{
	public class PolicyCommon2013 : PolicyCommonBase
	{
		public static void CPPolicySecurityEventReceiver(SPSecurityEventProperties properties, string serviceMethodName)
		{
			xcActionSvc.xcActionSvc oService = null;
			try
			{
				oService = GetService();
				Logging.LogMessage("PolicyLog", "Verbose",
				                   "Calling service  " + oService.Url + ", credentials: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

				///////// Get the method within the Service that we are calling  ///////////////
				var ServiceMethod = oService.GetType().GetMethod(serviceMethodName);

				///////// Get the amount of parameters in the method ///////////////
				int numberOfParameters = ServiceMethod.GetParameters().Count();

				///////// Build the parameter object ///////////////
				object[] parametersForSite = new object[] {properties.UserLoginName, properties.SiteId, properties.WebId};

				// Web-scoped events and four-parameter methods get ScopeUrl as a fourth argument;
				// if the array still does not match the method's signature, Invoke throws and the
				// catch only logs it.
				if (properties.ObjectType == SPObjectType.Web || numberOfParameters == 4)
				{
					parametersForSite = new object[] {properties.UserLoginName, properties.SiteId, properties.WebId, properties.ScopeUrl};
				}

				// The invoked service method must return bool, or the cast throws.
				properties.Cancel = (bool)ServiceMethod.Invoke(oService, parametersForSite);

				/////////  Only do further processing if the EventType is GroupUpdating ///////////////

				if (properties.EventType == SPEventReceiverType.GroupUpdating)
				{
					/////////  Check if the user is being created or updated in order to trigger a 'vital' event ///////////////
					SPListItem UserItem = properties.Web.SiteUserInfoList.GetItemById(properties.GroupId);
					DateTime Created = DateTime.Parse(UserItem["Created"].ToString());
					DateTime Modified = DateTime.Parse(UserItem["Modified"].ToString());
					DateTime CurrentDateTime = DateTime.Now;

					// Creation time and modified time can be very close to each other when a user is created.
					// The modified time may be a fraction greater than the created time, so a 10 seconds window is used.
					if ((Modified - Created).Seconds < 10 &&
						CurrentDateTime <= Created.AddSeconds(10))
					{
						// Example: Created 10:00:00, Modified 10:00:03 and now 10:00:06 fall
						// inside both windows, so the event continues even when the service asked
						// to cancel.
						properties.Status = SPEventReceiverStatus.Continue;
					}
					else if (properties.Cancel)
					{
						properties.Status = SPEventReceiverStatus.CancelWithError;
						properties.ErrorMessage = PolicyCommonBase.ErrorMessage;
					}
				}
				else
				{
					if (properties.Cancel)
					{
						properties.Status = SPEventReceiverStatus.CancelWithError;
						properties.ErrorMessage = PolicyCommonBase.ErrorMessage;
					}
				}

			}
			catch (Exception e)
			{
				// Errors are only logged; Cancel keeps whatever value it already had, which is
				// false unless the service call had returned true.
				Logging.LogMessage("PolicyLog", "Error", e.Message);
			}
			finally
			{
				if (oService != null)
				{
					oService.Dispose();
				}
			}
		}
	}
}

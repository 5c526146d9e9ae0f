/*
 * Forwards SharePoint web, list, item and attachment events to the policy web service and applies
 * its verdict. Every method gets a fresh proxy from GetService, calls one service method with the
 * user login, site, web and list IDs plus any item-specific value, and disposes the proxy in a
 * finally block. For the before-events, the boolean the service returns becomes properties.Cancel,
 * and a true result also sets the shared ErrorMessage for SharePoint to show. The after-events
 * only report, except WebProvisioned, which returns a string. Only the three ItemAdding variants
 * catch and log exceptions; the rest let them propagate to their caller.
 */
using System;
using Belvovan.CPCommon;
using Microsoft.SharePoint;

using Microsoft.SharePoint.Administration;
using TalvoNex.SharePoint.Diagnostics;

namespace xcCPPolicy
{
	public class PolicyCommon2010 : PolicyCommonBase
	{
		#region Web Event Handling
		public static void CPPolicyEventReceiverWebAdding(ref SPWebEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = null;
			try
			{
				oService = GetService();
				Logging.LogMessage("PolicyLog", "Verbose",
				                   "Calling service  " + oService.Url + ", credentials: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

				// The service is given the parent web's ID as the scope for this check.
				Guid parentWebId = VersionCompatible.GetParentWebId(properties);
				properties.Cancel = oService.CPPolicyEventReceiverWebAdding(properties.UserLoginName, properties.SiteId, parentWebId);

				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			finally
			{
				oService.Dispose();
			}
		}

		public static void CPPolicyEventReceiverItemAdding(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				// A missing vti_filesize entry makes ToString throw; the catch below logs it and
				// leaves Cancel unchanged, so the item is added.
				string ItemSize = properties.AfterProperties["vti_filesize"].ToString();
				// Convert.ToDecimal throws on a non-numeric size string, which likewise ends in
				// the catch without cancelling.
				decimal lngItemSize = Convert.ToDecimal(ItemSize);
				properties.Cancel = oService.CPPolicyEventReceiverItemAdding(properties.UserLoginName, properties.SiteId, oWeb.ID, properties.ListId, ItemSize);
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;

			}
			catch (Exception ex)
			{
				// Only the message is logged; the stack trace is dropped and the add goes ahead.
				Logging.LogMessage("PolicyLog", "Error", ex.Message);
			}
			finally
			{
				oService.Dispose();
			}
		}

		public static void CPPolicyEventReceiverItemAddingItemLimit(ref SPItemEventProperties properties)
		{
			// Unlike CPPolicyEventReceiverItemAdding, a missing or empty size returns before any
			// proxy is created, so such items are never sent to the service.
			if (properties.AfterProperties["vti_filesize"] == null)
				return;
			if (string.IsNullOrEmpty(properties.AfterProperties["vti_filesize"].ToString()))
				return;
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				string ItemSize = properties.AfterProperties["vti_filesize"].ToString();
				// Same service call as the size-based method, with the size string, such as
				// "2048", as the last argument.
				properties.Cancel = oService.CPPolicyEventReceiverItemAdding(properties.UserLoginName, properties.SiteId, oWeb.ID, properties.ListId, ItemSize);
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			catch (Exception ex)
			{
				Logging.LogMessage("PolicyLog", "Error", ex.Message);
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// Sends the file extension, not the size, to the same CPPolicyEventReceiverItemAdding
		/// service method, so what that last string argument means depends on which of these three
		/// methods the receiver calls.
		/// </summary>
		public static void CPPolicyEventReceiverItemAddingItemFileExtension(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				// The extension is the text after the last dot of the last URL segment: "Shared
				// Documents/report.v2.docx" gives segment "report.v2.docx" and extension "docx"; a
				// name with no dot, such as "README", is passed whole, and a null AfterUrl throws
				// and is logged without cancelling.
				string[] FileURL = properties.AfterUrl.Split('/');
				int FileURLListSize = FileURL.Length;
				string[] FileName = FileURL[FileURLListSize - 1].Split('.');
				int FileNameListSize = FileName.Length;
				string ExtensionName = FileName[FileNameListSize - 1];
				properties.Cancel = oService.CPPolicyEventReceiverItemAdding(properties.UserLoginName, properties.SiteId, oWeb.ID, properties.ListId, ExtensionName);
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			catch (Exception ex)
			{
				Logging.LogMessage("PolicyLog", "Error", ex.Message);
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// Notification only: the service result is ignored and Cancel is untouched; ListItem must
		/// be present, as its UniqueId and FileSystemObjectType (cast to int) are sent.
		/// </summary>
		public static void CPPolicyEventReceiverItemAdded(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				oService.CPPolicyEventReceiverItemAdded(properties.UserLoginName, properties.SiteId, oWeb.ID, properties.ListId,
				                                        properties.ListItem.UniqueId, ((int)properties.ListItem.FileSystemObjectType));
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// Cancel is never assigned here, so whatever the service returns cannot stop the update.
		/// </summary>
		public static void CPPolicyEventReceiverItemUpdating(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				oService.CPPolicyEventReceiverItemUpdating(properties.UserLoginName, properties.SiteId, oWeb.ID, properties.ListId,
				                                           properties.ListItem.UniqueId, ((int)properties.ListItem.FileSystemObjectType));
			}
			finally
			{
				oService.Dispose();
			}
		}

		public static void CPPolicyEventReceiverItemUpdated(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				oService.CPPolicyEventReceiverItemUpdated(properties.UserLoginName, properties.SiteId, oWeb.ID, properties.ListId,
				                                          properties.ListItem.UniqueId, ((int)properties.ListItem.FileSystemObjectType));
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// The service sees the item's identity before deletion, and its answer decides whether the
		/// delete is cancelled.
		/// </summary>
		public static void CPPolicyEventReceiverItemDeleting(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				properties.Cancel = oService.CPPolicyEventReceiverItemDeleting(properties.UserLoginName, properties.SiteId, oWeb.ID, properties.ListId,
				                                                               properties.ListItem.UniqueId, ((int)properties.ListItem.FileSystemObjectType));
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// Attachment checks pass only the parent item's UniqueId; nothing about the attachment
		/// file itself is sent.
		/// </summary>
		public static void CPPolicyEventReceiverItemAttachmentAdding(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				properties.Cancel = oService.CPPolicyEventReceiverItemAttachmentAdding(properties.UserLoginName, properties.SiteId,
				                                                                       oWeb.ID, properties.ListId, properties.ListItem.UniqueId);
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// properties.AfterUrl is forwarded as it is; nothing from the service is applied back.
		/// </summary>
		public static void CPPolicyEventReceiverItemAttachmentAdded(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				oService.CPPolicyEventReceiverItemAttachmentAdded(properties.UserLoginName, properties.SiteId, oWeb.ID, properties.ListId,
				                                                  properties.ListItem.UniqueId, properties.AfterUrl);
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// BeforeUrl is forwarded here instead of AfterUrl, and the result can cancel the delete.
		/// </summary>
		public static void CPPolicyEventReceiverItemAttachmentDeleting(ref SPItemEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				SPWeb oWeb = GetSPWebDependingOnTheVersion(properties);
				properties.Cancel = oService.CPPolicyEventReceiverItemAttachmentDeleting(properties.UserLoginName, properties.SiteId,
				                                                                         oWeb.ID, properties.ListId, properties.ListItem.UniqueId, properties.BeforeUrl);
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			finally
			{
				oService.Dispose();
			}
		}


		#endregion

		#region Site Event Receiver
		/// <summary>
		/// Returns the service's string result (held as themeUrl), sending the parent web's ID read
		/// through properties.Web.ParentWeb; on an exception the proxy is disposed and the
		/// exception propagates, so the empty default is never returned from a failed call.
		/// </summary>
		public static string CPPolicyEventReceiverWebProvisioned(SPWebEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			string themeUrl = "";
			try
			{
				themeUrl = oService.CPPolicyEventReceiverWebProvisioned(properties.UserLoginName, properties.SiteId,
				                                                        properties.Web.ParentWeb.ID, properties.WebId);
			}
			finally
			{
				oService.Dispose();
			}
			return themeUrl;
		}

		/// <summary>
		/// Logs the service URL and the Windows identity the call runs under before asking whether
		/// the web deletion must be cancelled.
		/// </summary>
		public static void CPPolicyEventReceiverWebDeleting(SPWebEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				Logging.LogMessage("PolicyLog", "Verbose",
				                   "Calling service  " + oService.Url + ", credentials: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);
				properties.Cancel = oService.CPPolicyEventReceiverWebDeleting(properties.UserLoginName, properties.SiteId, properties.WebId);
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			finally
			{
				oService.Dispose();
			}
		}

		#endregion

		#region List Event Receiver

		/// <summary>
		/// This and the two ListAdded variants below send only site, web and list IDs, without the
		/// user, and differ only in which service method they call.
		/// </summary>
		public static void CPPolicyListEventReceiverListAdded(SPListEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				oService.PolicyListEventReceiverListAdded(properties.SiteId, properties.WebId, properties.ListId);
			}
			finally
			{
				oService.Dispose();
			}
		}

		public static void CPPolicyListEventReceiverItemDeletionListAdded(SPListEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				oService.PolicyListEventReceiverItemDeletionListAdded(properties.SiteId, properties.WebId, properties.ListId);
			}
			finally
			{
				oService.Dispose();
			}
		}

		public static void CPPolicyListEventReceiverContentInsertionListAdded(SPListEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				oService.PolicyListEventReceiverContentInsertionListAdded(properties.SiteId, properties.WebId, properties.ListId);
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// The service gets the list template ID instead of a list ID and decides whether creation
		/// is cancelled.
		/// </summary>
		public static void CPPolicyEventReceiverListAdding(ref SPListEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				int TemplateID = VersionCompatible.GetTemplateId(properties);
				properties.Cancel = oService.CPPolicyEventReceiverListAdding(properties.UserLoginName, properties.SiteId, properties.WebId, TemplateID);
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// Unlike CPPolicyListEventReceiverListAdded above, this one also sends the user's login
		/// name.
		/// </summary>
		public static void CPPolicyEventReceiverListAdded(SPListEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				oService.CPPolicyEventReceiverListAdded(properties.UserLoginName, properties.SiteId, properties.WebId, properties.ListId);
			}
			finally
			{
				oService.Dispose();
			}
		}

		/// <summary>
		/// Deletion sends both the list ID and its template ID.
		/// </summary>
		public static void CPPolicyEventReceiverListDeleting(ref SPListEventProperties properties)
		{
			xcActionSvc.xcActionSvc oService = GetService();
			try
			{
				int TemplateID = VersionCompatible.GetTemplateId(properties);
				properties.Cancel = oService.CPPolicyEventReceiverListDeleting(properties.UserLoginName, properties.SiteId, properties.WebId, properties.ListId, TemplateID);
				if (properties.Cancel)
					properties.ErrorMessage = ErrorMessage;
			}
			finally
			{
				oService.Dispose();
			}
		}

		#endregion
	}
}

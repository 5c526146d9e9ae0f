/*
 * Holds three independent scheduling helpers. One reads under elevated privileges whether a web
 * has its own role assignments. One fills a job contract's SMTP server and sender and returns any
 * configuration problems as text. One adds a single collection's alert items to a shared
 * dictionary keyed by lowercased URL.
 */
using System;
using System.Collections.Generic;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using Belvovan.SPAccessAdmin;
using Microsoft.SharePoint;
using System.Web;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.Lib;
using galsaRio.Reports;
using System.Diagnostics;
using System.Net.Mail;
using Microsoft.SharePoint.Administration;
using xcStandardLib;
using quaveRex.Logic.CommonProcessing;
using Microsoft.SharePoint.Client;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Core.Logic.Details;

namespace Belvovan.Core.OuterModel.Scheduling
{
    public class CPScheduling
    {
		/// <summary>
		/// Trace switch named "Scheduling"; the trace call in this class writes through
		/// SchedulingCommon.SchedulingSwitch instead.
		/// </summary>
		public static TraceSwitch SchedulingSwitch = new TraceSwitch("Scheduling", "Scheduling switch");

		/// <summary>Determines if uniq role assignments are defined for this web</summary>
		public static bool HasWebUniqueRoleAssignments(Guid siteGuid, Guid webGuid)
		{
			bool ret = false;
			// The delegate cannot return a value, so it writes the flag into this captured local,
			// which is read after the elevated block ends.
			xcSecurity.RunWithElevatedPrivileges(delegate()
			{
				using (SPSite site = new SPSite(siteGuid))
				{
					using (SPWeb web = site.OpenWeb(webGuid))
					{
						ret = web.HasUniqueRoleAssignments;
					}
				}
			});
			return ret;
		}

		/// <summary>Initializes xcJobDataContract with mail settings</summary>
		public static string SetMailSettings(xcJobDataContract distjobdata)
		{
			// Collects configuration errors; an empty result means both server and sender were
			// found, and on-premises errors are joined with a leading space.
			string res = "";
			if (!SPAccessC.isClientOM)
			{
				using (SPSite spsite = new SPSite(SPAccessC.GetCPConfigurationRootSite().Site.ID))
				{
					try
					{
						distjobdata.smtpName = spsite.WebApplication.OutboundMailServiceInstance.Server.Address;
					}
					catch
					{
						res = xcAdminResources.EmailServerConfigError;
					}
					try
					{
						distjobdata.sEmailFrom = spsite.WebApplication.OutboundMailSenderAddress;
						if (string.IsNullOrEmpty(spsite.WebApplication.OutboundMailSenderAddress))
						{
							res += " " + xcAdminResources.EmailOutgoingAddressConfigError;
						}
					}
					catch
					{
						res += " " + xcAdminResources.EmailOutgoingAddressConfigError;
					}
				}
			}
			else // HOSTED! Use default SMTP
			{
				// Hosted mode reads both values from app settings; when the SMTP setting is empty,
				// the sender is never read and only the server error is returned.
				distjobdata.smtpName = CoreCommon.getAppSettings("HOSTEDSMTP");
				if (distjobdata.smtpName == "")
				{
					res = xcAdminResources.EmailServerConfigError;
				}
				else
				{
					distjobdata.sEmailFrom = CoreCommon.getAppSettings("HOSTEDEMAILFROM");
					if (distjobdata.sEmailFrom == "")
					{
						res = xcAdminResources.EmailOutgoingAddressConfigError;
					}
				}
			}

            return res;
		}

		/// <summary>Calls actual obtaining alert items</summary>
		public static void PopulateAlerts(DateTime EndTime, Dictionary<string, xcCPAlertsMgrData> alertsByCollection, Dictionary<string, DateTime> StartTimes, Dictionary<string, List<xcAlertItem>> CollectionAlerts, PTTreeNode coll)
		{
			using (SPSite site = new SPSite(coll.url))
			{
				// The lowercased URL keys all three dictionaries: a URL missing from
				// alertsByCollection or StartTimes throws KeyNotFoundException, and one already in
				// CollectionAlerts makes Add throw.
				string url = coll.url.ToLower();
				LoggingUtil.WriteTrace(TraceLevel.Verbose, "Getting Alerts for " + url, SchedulingCommon.SchedulingSwitch);

				List<xcAlertItem> alerts = ProtoActions.GetAlerts(site, alertsByCollection[url], StartTimes[url], EndTime);
				CollectionAlerts.Add(url, alerts);
			}
		}
	}
}

/*
 * Builds the About-page strings: version numbers from the product's file and assembly versions,
 * and a license summary and component list from the license stamp. An admin database connection is
 * opened first and closed in the finally block whatever happens. A LicenseException becomes the
 * License text, while LicensedComponents keeps the empty value set before the stamp is read.
 */
using System;
using System.Collections.Generic;
using galsaRio.Logic;
using quaveRex.Logic.CommonProcessing;
using quaveRex;
using Belvovan.Lib;
using xcStandardLib;
using Belvovan.CommonCore;
using Microsoft.SharePoint;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.Details;

namespace Belvovan.Core.OuterModel.Services
{
    public class CPServices
    {
		/// <summary>Pulls up information about the current version and licensing for the product</summary>
		public static void GetAboutInfo(out string installBuildVersion, out string currentVersion, out string buildVersion, out string License, out string LicensedComponents)
        {
            WebDataManager dtmgr = new WebDataManager();
			CommonC.OpenAdminConnection("DBCONN", dtmgr);
			try
			{
				dtmgr.GetConnection("DBCONN", false);
				LicensedComponents = "";
				// fileVersion feeds only the build number; version3 gives the install build and
				// the major.minor current version.
				Version fileVersion = Common.GetCPCurrentVersion(true);
				Version version3 = Common.GetCPCurrentVersion(false);
				installBuildVersion = version3.ToString();
				currentVersion = version3.Major + "." + version3.Minor;
				List<string> list = new List<string>(fileVersion.ToString().Split(new char[] { '.' }));
				if (list[2].Length < 4)
				{
					 list[2] = list[2].Insert(0, "0");
				}
				DateTime assemblyDateCreation = Common.GetCPAssemblyDateCreation();
				buildVersion = list[3] + list[2];
				try
				{
					BelvovanValue stamp = CPLicenseActivator.GetStamp("", version3, true);
					string str1 = stamp.limit.ToString();
					// Limits above 0x3e8 are shown as the UNLIMITED text instead of the number.
					if (stamp.limit > 0x3e8)
					{
						str1 = xcAdminResources.UNLIMITED;
					}
					string sExpires = "";
					// Only dates within ten years of today are shown. The maintenance check runs
					// second, so when both apply its text replaces the expiry text.
					if (stamp.ExpirationTime < DateTime.Today.AddYears(10))
					{
						sExpires = ", " + xcAdminResources.EXPIRES + ": " + stamp.ExpirationTime.ToShortDateString();
					}
					if (stamp.MaintenanceExpirationTime < DateTime.Today.AddYears(10))
					{
						sExpires = ", " + xcAdminResources.MaintExpires + ": " + stamp.MaintenanceExpirationTime.ToShortDateString();
					}
					string sUsers = "";
					// The user clause is added only for a positive people limit other than
					// int.MaxValue.
					if ((stamp.People > 0) && (stamp.People != 0x7fffffff))
					{
						sUsers = ", " + xcAdminResources.TotalUserPermissions + " " + stamp.Users.ToString() + ", " + xcAdminResources.UsersLimit + " " + stamp.People;
					}

					License = 
						xcAdminResources.LICENSE + ": " + stamp.type + ", " + xcAdminResources.WFELIMIT + ": " + str1 + ", " + xcAdminResources.WFESERVERS + ": " +
							SPAccessC.WFEs() + sUsers + sExpires;
					string str3 = "";
					// Each character of stamp.Features is matched to a component name. An
					// AuditOnly character discards anything collected so far and stops the loop.
					// Otherwise every character adds a ", " separator, and the final Trim strips
					// these from the ends.
					foreach (char ch in stamp.Features.ToCharArray())
					{
						if (ch.ToString() == BelvovanValue.getFeature("AuditOnly"))
						{
							str3 = xcAdminResources.AuditOnly;
							break;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("CPMove"))
						{
							str3 = str3 + xcAdminResources.CopyMove;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("CPAudit"))
						{
							str3 = str3 + xcAdminResources.Audit;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("CPAlerts"))
						{
							str3 = str3 + xcAdminResources.Alerts;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("Policies"))
						{
							str3 = str3 + xcAdminResources.Policies;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("Metadata"))
						{
							str3 = str3 + xcAdminResources.MetaData;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("ChangeManager"))
						{
							str3 = str3 + xcAdminResources.ChangeManager;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("CMReports"))
						{
							str3 = str3 + xcAdminResources.CMReports;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("Migration"))
						{
							str3 = str3 + xcAdminResources.Migration;
						}
						else if (ch.ToString() == BelvovanValue.getFeature("Provisioning"))
						{
							str3 = str3 + xcAdminResources.Provisioning;
						}
                        else if (ch.ToString() == BelvovanValue.getFeature("PII"))
                        {
                            str3 = str3 + xcAdminResources.SensitiveContentManager;
                        }
						str3 = str3 + ", ";
					}
					LicensedComponents = xcAdminResources.LicensedComponents + ": " + str3.Trim(new char[] { ',', ' ' });
				}
				catch (LicenseException exception)
				{
					License = CoreCommon.GetExceptionString(exception);
				}
			}
			finally
			{
				dtmgr.CloseAll();
			}
        }
    }
}

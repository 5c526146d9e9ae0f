/*
 * Applies the site collection settings of the action's CollectionData to each site collection in
 * the selection, and records one task detail per collection. ProcessSiteCollectionAction calls
 * ApplySettings, which works on the root web and the site in a fixed order: administrators, quota,
 * portal, audit, SharePoint Designer. As it goes, it builds a semicolon-separated summary of what
 * it set. An exception in any step skips the later steps for that collection, and its message is
 * written as an error detail in place of the summary.
 */
using System;
using System.Diagnostics;
using System.Text;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Belvovan.CommonCore;
using Belvovan.CPCommon;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// SETCOLLECTION: applies the site collection settings of the action's CollectionData to every
    /// site collection in the selection: site collection administrators, quota (limits in MB, -1
    /// leaves a limit as it is), portal link, audit settings and the SharePoint Designer settings.
    /// Each site collection gets one task detail line telling what was set or what failed.
    /// </summary>
    public class SetSiteCollectionPropertiesOperation : OperationBase
    {
        /// <summary>
        /// Limits arrive in MB; a limit of 100 becomes 100 × 1048576 = 104857600 bytes.
        /// </summary>
        private const decimal BytesPerMB = 1024m * 1024m;

        public SetSiteCollectionPropertiesOperation()
            : base()
        {
            ReqAllowUnsafeUpdates = true;
        }

        public override bool ProcessSiteCollectionAction(SPSite spSiteColl, bool blnIncludeChanged)
        {
            CollectionData data = (CollectionData)trv.ActionData;
            // Collections that proceedWithProcessing rejects are left untouched.
            if (!proceedWithProcessing(spSiteColl))
                return false;
            try
            {
                string done = ApplySettings(spSiteColl, data);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spSiteColl.RootWeb, done, false);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, "SetSiteCollectionPropertiesOperation: " + spSiteColl.Url + " " + ex, Traverse.TraverseTimingSwitch);
                TaskWriter.WriteTaskDetail(trv.taskID, trv.DBManager, spSiteColl.RootWeb, ex.Message, true);
            }
            // Returns false whether the settings succeeded or failed.
            return false;
        }

        /// <summary>Sets what the data asks for and returns a short description of it.</summary>
        public static string ApplySettings(SPSite site, CollectionData data)
        {
            StringBuilder done = new StringBuilder();
            SPWeb rootWeb = site.RootWeb;
            // Unsafe updates are allowed on the root web before the users are ensured and updated.
            rootWeb.AllowUnsafeUpdates = true;

            foreach (CPUserEntity entity in data.users)
            {
                // Entries without a login are skipped and do not appear in the summary.
                if (string.IsNullOrEmpty(entity.Login))
                    continue;
                SPUser user = rootWeb.EnsureUser(entity.Login);
                // A user who is already an administrator is not updated again, yet is still listed
                // in the summary.
                if (!user.IsSiteAdmin)
                {
                    user.IsSiteAdmin = true;
                    user.Update();
                }
                done.Append("Administrator: " + entity.Login + "; ");
            }

            // A negative limit means keep it, so the quota is touched only when at least one limit
            // is 0 or more. Example: Limit1 500 and Limit2 -1 set only the maximum, to 524288000
            // bytes. When the site has no quota, a new SPQuota is started.
            if (data.Limit1 >= 0 || data.Limit2 >= 0)
            {
                SPQuota quota = site.Quota ?? new SPQuota();
                if (data.Limit1 >= 0)
                    quota.StorageMaximumLevel = (long)(data.Limit1 * BytesPerMB);
                if (data.Limit2 >= 0)
                    quota.StorageWarningLevel = (long)(data.Limit2 * BytesPerMB);
                site.Quota = quota;
                // The summary shows both limits as given, including -1, after the quota template
                // name when there is one.
                done.Append("Quota: " + (string.IsNullOrEmpty(data.QuotaTemplate) ? "" : data.QuotaTemplate + " ") + data.Limit1 + "/" + data.Limit2 + " MB; ");
            }

            // clearPortal takes precedence over PortalAddress. With no clear flag and an empty
            // address, the portal is left unchanged.
            if (data.clearPortal)
            {
                site.PortalName = string.Empty;
                site.PortalUrl = string.Empty;
                done.Append("Portal cleared; ");
            }
            else if (!string.IsNullOrEmpty(data.PortalAddress))
            {
                site.PortalName = data.PortalName;
                site.PortalUrl = data.PortalAddress;
                done.Append("Portal: " + data.PortalName + " " + data.PortalAddress + "; ");
            }

            if (data.setAudit)
            {
                SetAuditOperation.SetAudit(site, data.AuditFlags, data.addAudit);
                // The description is read back from site.Audit after SetAudit, so it shows the
                // flags actually in place.
                done.Append("Audit: " + AuditLogOperation.GetAuditSettingsDescription((int)site.Audit.AuditFlags) + "; ");
            }

            if (data.IsModifySPDesignerSettings)
            {
                site.AllowDesigner = data.IsEnableSPDesigner;
                site.AllowRevertFromTemplate = data.IsEnableDetachingPages;
                site.AllowMasterPageEditing = data.IsEnableCustomizingMasterPages;
                site.ShowURLStructure = data.IsEnableManagingSiteURLStructure;
                done.Append("SharePoint Designer: " + (data.IsEnableSPDesigner ? xcAdminResources.yes : xcAdminResources.no) + "; ");
            }

            // With nothing set, the line is just the URL. Otherwise the trailing "; " is trimmed,
            // giving for example "url - Administrator: a; Portal cleared".
            return done.Length == 0 ? site.Url : site.Url + " - " + done.ToString().TrimEnd(' ', ';');
        }
    }
}

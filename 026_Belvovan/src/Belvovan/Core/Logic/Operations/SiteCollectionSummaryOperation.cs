/*
 * Builds report rows for each site collection with its owner, admins, quota, storage used, audit
 * flags and feature status. ProcessAuxilliary first stores the filter options from eight
 * positional auxiliary strings. ProcessFarmOperation loads the Site-scoped feature definitions
 * into dtFeatureDefs, and ProcessSiteCollectionReport then runs GetSiteCollectionSummary for each
 * site. That method collects audit, quota and admin data and applies the audit, quota, admin and
 * feature filters in that order. It passes the values to FillSCPropertiesTable, which calls
 * trv.RenewRow for each visible active feature and, unless only active features are wanted, for
 * each remaining definition marked Inactive; a site that fails a filter gets STORAGEMAXLEVEL
 * blanked, which isRowValuable treats as not worth keeping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Belvovan.CommonCore;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using galsaRio.Logic;
using galsaRio.Reports;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Extend OperationBase class to provide processing details of site collection summary
    /// </summary>
    public class SiteCollectionSummaryOperation : SummaryOperationBase
    {
        /// <summary>
        /// Minimum quota in MB as text, taken from the second auxiliary entry. It is parsed with
        /// long.Parse for every site, so a non-numeric value throws there, and the catch in
        /// GetSiteCollectionSummary leaves that site unfilled.
        /// </summary>
        internal string sQuotaMin;

        internal override bool isRowValuable(DataRow workRow)
        {
            // A row counts only when STORAGEMAXLEVEL is non-empty. GetSiteCollectionSummary writes
            // "" there to drop a site, while FillSCPropertiesTable writes the quota in MB, so a
            // site with no quota still gets "0" and is kept.
            return Common.xc2string(workRow["STORAGEMAXLEVEL"]) != "";
        }
        /// <summary>
        /// Processes auxilliary info from .Net to determine culture, quota, and feature criteria
        /// </summary>
        /// <param name="sAuxilliary">Info from .Net code</param>
        /// <returns>Returns a list of user logins for which to filter reports based upon site collection administrators.</returns>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            // Stays null unless the eighth entry names users, so a null return means no
            // admin-based filtering.
            List<string> users = null;
            // Expects at least eight entries in fixed positions: culture, minimum quota,
            // audit-only, active-only, show-hidden, feature limit, selected features and users. A
            // shorter array throws IndexOutOfRangeException.
            trv.resourceCulture = new CultureInfo(sAuxilliary[0]);
            sQuotaMin = sAuxilliary[1];
            // bool.Parse accepts only "true" or "false", ignoring case, so any other text throws
            // FormatException here.
            bAuditOnlyOn = bool.Parse(sAuxilliary[2].ToLower());
            bShowActiveFeaturesOnly = bool.Parse(sAuxilliary[3].ToLower());
            bShowHiddenFeatures = bool.Parse(sAuxilliary[4].ToLower());
            limitFeatures = sAuxilliary[5].ToLower();
            selectFeatures = sAuxilliary[6];
            if (!string.IsNullOrEmpty(selectFeatures))
            {
                // The comma-separated names are lowercased before splitting, so "Foo,Bar" adds
                // "foo" and "bar". AddRange appends, so repeated calls accumulate entries.
                lstSelectFeatures.AddRange(selectFeatures.ToLower().Split(','));
            }

            if (!string.IsNullOrEmpty(sAuxilliary[7]))
            {
                // Starts a fresh processed-user list on trv whenever a user filter is given.
                trv.lstProcessedUsers = new List<string>();
                users = new List<string>();
                // The semicolon-separated logins are lowercased and split. A trailing ";" leaves
                // an empty entry, e.g. "u1;u2;" gives "u1", "u2" and "".
                users.AddRange(sAuxilliary[7].ToLower().Split(';'));
            }

            return users;
        }
        /// <summary>
        /// Processes the Farm settings
        /// </summary>
        /// <param name="traverseTable">Farm report data table</param>
        /// <param name="type">Report type</param>
        /// <param name="guid">Report GUID</param>
        public override bool ProcessFarmOperation(DataTable traverseTable,string type, string guid)
        {
            // The table is created once and reused. GetFarmFeatureDefinitions fills it by ref with
            // Site-scoped definitions, honoring the show-hidden option, and FillSCPropertiesTable
            // copies it per site so this shared table is not altered.
            if (dtFeatureDefs == null) dtFeatureDefs = new DataTable();
            ReportsCommon.GetFarmFeatureDefinitions(SPFeatureScope.Site, trv.resourceCulture, bShowHiddenFeatures, ref dtFeatureDefs, trv);
            return true;
        }


        public override bool ProcessSiteCollectionReport(Microsoft.SharePoint.SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
           
            // CONTENTDB is written before the summary, so it stays set even when a later filter
            // blanks STORAGEMAXLEVEL. The method returns true whether or not proceedWithProcessing
            // let the site through.
            if (proceedWithProcessing(spSiteColl))
            {
                Traverse.SetData(workRow, "CONTENTDB",  spSiteColl.ContentDatabase.Name);
                GetSiteCollectionSummary(ref workRow, spSiteColl,level);
            }
            return true;
        }

        /// <summary>
        /// make trace 
        /// </summary>
        private void LogException(Exception ex, string message)
        {

            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "LogException SiteCollectionSummaryOperation: " + message + ": " + ex.ToString(),Traverse.TraverseTimingSwitch);
        }
        /// <summary>
        /// Get all the following info: 
        /// Site name, Site URL, Site Collection Owner, Primary/Secondary Admins, Administrators, Used Quota MB, Quota MB, Warning MB
        /// </summary>
        public void GetSiteCollectionSummary(ref DataRow workRow, SPSite site, SPLevel level)
        {
            string admins = "";
            string osize = "";
            string opercent = "";
            long maxMB = 0;
            long warningMB = 0;

            try
            {
                // Ten flags, matching the AUDITFLAG1 to AUDITFLAG10 columns that
                // FillSCPropertiesTable fills from indexes 0 to 9.
                bool[] AuditFlags = new bool[10];
                bool bAuditEnabled = false;

                // get Audit settings
                //
                bAuditEnabled = trv.IsAuditEnabled(ref AuditFlags, site.Audit);
                // Each filter that rejects the site blanks STORAGEMAXLEVEL and returns at once, so
                // later data such as admins and features is never collected for it.
                if (bAuditOnlyOn == true && bAuditEnabled == false)
                {
                    workRow["STORAGEMAXLEVEL"] = "";
                    return;
                }

                // get Quota settings
                //
                GetSiteCollectionQuotas(ref workRow, site, ref maxMB, ref warningMB, ref osize, ref opercent);
                long longQuotaMin = long.Parse(sQuotaMin);
                // A positive minimum excludes sites at or below it, including sites with no quota
                // (maxMB 0). With minimum "100", a 100 MB quota is excluded and a 101 MB quota
                // kept; a minimum of 0 turns the check off.
                if (longQuotaMin >0 && maxMB <= longQuotaMin)
                {
                    workRow["STORAGEMAXLEVEL"] = "";
                    return;
                }

                // get admins
                //
                GetSiteCollectionAdmins(ref workRow, site, ref admins);
                bool okayToProceed = true;
                // The admin filter applies only when trv.lstAux is set; otherwise the site passes
                // this step.
                if (trv.lstAux != null)
                    okayToProceed = IsAdministratorIncluded(ref admins);

                if (!okayToProceed)
                {
                    workRow["STORAGEMAXLEVEL"] = "";
                    return;
                }

                // get features
                //
                if (!limitFeatures.Contains("all") && !string.IsNullOrEmpty(selectFeatures))
                {
                    if (!IncludeSite(site.Features, SPFeatureScope.Site))
                    {
                        workRow["STORAGEMAXLEVEL"] = "";
                        return;
                    }
                } 
                FillSCPropertiesTable(ref workRow, site, level, AuditFlags, admins, osize, opercent, maxMB, warningMB);
            }
            catch (Exception ex)
            {
                // Any exception above leaves the row without the fields FillSCPropertiesTable
                // would write; it is only logged.
                LogException(ex, "GetSiteCollectionSummary Exception - site.Url: " + site.Url.ToString());
            }
        }

        /// <summary>
        /// Gets the maximum quota and site collection Warning levels, and site collection storage used (in MB)
        /// </summary>
        /// <param name="maxMB">Storage maximum quota levels, in MB.</param>
        /// <param name="warningMB">Storage (space) warning levels, in MB.</param>
        /// <param name="sSize">Storage (space) used, in MB</param>
        public void GetSiteCollectionQuotas(ref DataRow workRow, SPSite site, ref long maxMB, ref long warningMB, ref string sSize, ref string sPercent)
        {
            try
            {
                SPQuota siteQuota = site.Quota;
                // Quota levels are in bytes. Integer division by 1,048,576 truncates, e.g.
                // 104,857,600 bytes gives 100 MB, and a level of 0 stays 0.
                long MB = 1024 * 1024;
                long maxStorage = siteQuota.StorageMaximumLevel;
                long warningStorage = siteQuota.StorageWarningLevel;
                maxMB = maxStorage > 0 ? maxStorage / MB : 0;
                warningMB = warningStorage > 0 ? warningStorage / MB : 0;
                // Takes the second value of trv.getSiteSums for the root web, divides it by 1024
                // and rounds to two places, e.g. 51,200 gives 50.
                double dSize = Math.Round((double)trv.getSiteSums(site.RootWeb)[1] / 1024, 2);  // RootWeb size
                sSize = dSize.ToString();
                // Used size over the MB quota, times 100, formatted with two decimals, e.g. 50 of
                // 100 gives "50.00".
                double dPercent = dSize / maxMB * 100;
                sPercent = dPercent.ToString("F2");
            }
            catch (Exception ex)
            {
                // On error the ref outputs keep whatever was assigned before the failure, and the
                // caller carries on with them.
                LogException(ex, "GetSiteCollectionQuotas for site.url - " + site.Url.ToString());
            }
        }

        /// <summary>
        /// Get all the features of a site collection and fill each of them into a row of the final DataTable.
        /// </summary>
        public void FillSCPropertiesTable(ref DataRow workRow, SPSite site, SPLevel level, bool[] AuditFlags, string admins, string sSize, string sPercent, long maxMB, long warningMB)
        {
            string sExMess = "";
            string sCol = "";
            string sAF = "";
            string sDisplayName = "";
            // Writes "+" or "-" per audit flag, with index i going to column AUDITFLAG(i+1).
            for (int i = 0; i <= 9; i++)
            {
                sCol = "AUDITFLAG" + (i + 1).ToString();
                sAF = AuditFlags[i] ? "+" : "-";
                workRow[sCol] = sAF;
            }
            workRow["Owner"] = site.Owner;
            workRow["STORAGEMAXLEVEL"] = maxMB.ToString();
            workRow["STORAGEWARNINGLEVEL"] = warningMB.ToString();
            workRow["ADMINS"] = admins;
            workRow["STORAGEUSED"] = sSize;
            workRow["PERCENTAGEQUOTA"] = sPercent;
            workRow["DisplayName"] = "";
            // On version 14 and later each designer setting key is used directly as a column name,
            // so the row needs a column of that name. A missing one throws, and since this part is
            // outside the try, the exception reaches GetSiteCollectionSummary's catch.
            if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
            {
                Dictionary<string, bool> designerSettings = VersionCompatible.GetSPDesignerSettingsForSite(site);
                if (designerSettings != null)
                {
                    foreach (string key in designerSettings.Keys)
                    {
                        workRow[key] = designerSettings[key] ? "+" : "-";
                    }
                }
            }
            if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
            {
                Dictionary<string, object> trimmingSettings = VersionCompatible.GetSPAuditLogTrimmingSettingsForSite(site);
                if (trimmingSettings != null)
                {
                    foreach (string key in trimmingSettings.Keys)
                    {
                        // Only three trimming keys are written. TrimAuditLog becomes "+" or "-",
                        // TrimRetention becomes an int or null when its text is not an integer,
                        // ReportStorageLocation becomes a string, and other keys are ignored.
                        if ("TrimAuditLog" == key)
                        {
                            workRow[key] = (bool)trimmingSettings[key] ? "+" : "-";
                        }
                        else if ("TrimRetention" == key)
                        {
                            int v = 0;
                            if (int.TryParse(trimmingSettings[key].ToString(), out v))
                            {
                                workRow[key] = v;
                            }
                            else
                            {
                                workRow[key] = null;
                            }
                        }
                        else if ("ReportStorageLocation" == key)
                        {
                            workRow[key] = (string)trimmingSettings[key];
                        }
                    }
                }
            }

            try
            {
                DataTable dtCloneFeatureDefs = null;
                if (dtFeatureDefs != null) 
                { 
                    // Clone copies only the schema and ImportRow copies each row. This gives a
                    // per-site copy from which active features are removed without touching
                    // dtFeatureDefs.
                    dtCloneFeatureDefs = dtFeatureDefs.Clone();
                    for (int i = 0; i < dtFeatureDefs.Rows.Count; i++)
                        dtCloneFeatureDefs.ImportRow(dtFeatureDefs.Rows[i]);
                }

                if (site.Features.Count>0)
                {
                    DataRow workRowClone = workRow.Table.NewRow();
                    foreach (SPFeature feature in site.Features)
                    {
                        try
                        {
                            if (feature.Definition != null)
                            {
                                // Hidden definitions are listed only when the show-hidden option
                                // is on.
                                if (bShowHiddenFeatures || (!bShowHiddenFeatures && !feature.Definition.Hidden))
                                {
                                    sDisplayName = feature.Definition.DisplayName.ToString();
                                    workRow["DisplayName"] = sDisplayName;
                                    ReportsCommon.FeatureDefinitionNameDesc(feature.Definition, trv.resourceCulture, ref workRow);
                                    trv.RenewRow(workRow, level);

                                    // Removing the definition by display name leaves in the copy
                                    // only definitions not active on this site, for the inactive
                                    // pass below.
                                    trv.RemoveRow(ref dtCloneFeatureDefs, workRow["DisplayName"].ToString());
                                    // A fresh row from the same table is filled through
                                    // trv.CloneRow before the next feature is handled.
                                    workRowClone = workRow.Table.NewRow();
                                    trv.CloneRow(ref workRow, ref workRowClone);
                                }
                            }
                            else
                            {
                                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,"GetSiteCollectionSummary: Feature.Definition is null. Omit it.",Traverse.TraverseTimingSwitch);
                            }
                        }
                        catch (Exception fdex)
                        {
                            // When the failure came after this feature's name was written to the
                            // row, an error row is produced with the name prefixed by "*", the
                            // exception message as description, and "?" for status and hidden.
                            // Otherwise the failure is only logged and the feature skipped.
                            if (sDisplayName != "" && workRow["DisplayName"].ToString() == sDisplayName)
                            {
                                workRow["DisplayName"] = "*" + sDisplayName;
                                workRow["FeatureDescription"] = fdex.Message.ToString();
                                workRow["Status"] = "?";
                                workRow["Hidden"] = "?";
                                workRow["ID"] = "";
                                trv.RenewRow(workRow, level);
                                workRowClone = workRow.Table.NewRow();
                                trv.CloneRow(ref workRow, ref workRowClone);
                                LogException(fdex, "FillSCPropertiesTable Exception enumerate displayname=" + sDisplayName + "; site.url=" + site.Url.ToString());
                            }
                            else
                            {
                                LogException(fdex, "FillSCPropertiesTable Exception - loop features for " + site.Url.ToString());
                            }
                        }
                    }
                }
                else
                {
                    sExMess = "GetSiteCollectionSummary: No active features in this site collection. ";
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, sExMess, Traverse.TraverseTimingSwitch);
                }

                // Definitions left in the copy are added as Inactive rows unless only active
                // features are requested.
                if (dtCloneFeatureDefs != null && !bShowActiveFeaturesOnly)
                {
                    foreach (DataRow drRow in dtCloneFeatureDefs.Rows)
                    {
                        // && binds tighter than ||, so a definition whose fourth column reads
                        // "false" is included, and one reading "true" only when hidden features
                        // are shown.
                        if (bShowHiddenFeatures && drRow.ItemArray[3].ToString().ToLower() == "true" || drRow.ItemArray[3].ToString().ToLower() == "false")
                        {
                            DataRow workRowClone = workRow.Table.NewRow();
                            trv.CloneRow(ref workRow, ref workRowClone);
                            // Site-level columns are written again on each inactive row, together
                            // with that definition's name, description and hidden value.
                            for (int i = 0; i <= 9; i++)
                            {
                                sCol = "AUDITFLAG" + (i + 1).ToString();
                                sAF = AuditFlags[i] ? "+" : "-";
                                workRow[sCol] = sAF;
                            }
                            workRow["Owner"] = site.Owner;
                            workRow["STORAGEMAXLEVEL"] = maxMB.ToString();
                            workRow["STORAGEWARNINGLEVEL"] = warningMB.ToString();
                            workRow["ADMINS"] = admins;
                            workRow["STORAGEUSED"] = sSize;
                            workRow["PERCENTAGEQUOTA"] = sPercent;
                            workRow["DisplayName"] = drRow["DisplayName"];
                            workRow["Status"] = Belvovan.CommonCore.xcAdminResources.Inactive;
                            workRow["FeatureDescription"] = drRow["FeatureDescription"];
                            workRow["Hidden"] = drRow["Hidden"];
                            trv.RenewRow(workRow, level);
                        }
                    }
                    if (dtCloneFeatureDefs != null) dtCloneFeatureDefs.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "FillSCPropertiesTable Exception - site.Url: " + site.Url);
            }
        }

        /// <summary>
        /// Gets all the admins of a site collection and returns the aggregated result. First, set to string admins the contact information for primary and secondary admins (if they exist); then loop through site's users and add every admin to the admins string.
        /// </summary>
        public void GetSiteCollectionAdmins(ref DataRow workRow, SPSite site, ref string admins)
        {
            SPWeb spWeb = null;

            string otherAdmins = "";

            // For a domain group the display name is used instead of the login. The secondary
            // contact is optional and follows the same rule, but only its login goes through
            // CleanUserName.
            string sPrimaryUser = site.Owner.LoginName;
            if (site.Owner.IsDomainGroup)
                sPrimaryUser = site.Owner.Name;
            string sSecondaryUser = string.Empty;
            if (site.SecondaryContact != null)
            {
                if (site.SecondaryContact.IsDomainGroup)
                    sSecondaryUser = site.SecondaryContact.Name;
                else
                {
                    sSecondaryUser = site.SecondaryContact.LoginName;
                    CleanUserName(ref sSecondaryUser);
                }
            }
            // The primary value is cleaned whether it came from a login or a group name.
            CleanUserName(ref sPrimaryUser);
            // Result looks like "<AdminPrimary> u1;  <AdminSecondary> u2;  <AdminOthers> u3;
            // Group; ". Sections are joined by a semicolon and two spaces, and other admins end in
            // "; ".
            admins = Belvovan.CommonCore.xcAdminResources.AdminPrimary + " " + sPrimaryUser;
            if (sSecondaryUser != "")
                admins += ";  " + Belvovan.CommonCore.xcAdminResources.AdminSecondary + " " + sSecondaryUser;

            // The using block disposes the web opened here. A failure for one user is logged and
            // skipped; a failure enumerating the collection ends the loop, keeping the admins
            // found so far.
            using (spWeb = site.OpenWeb())
            {
                try
                {

                    foreach (SPUser user in spWeb.SiteUsers)
                    {
                        try
                        {
                            // Domain groups with site admin rights are added as they are.
                            // Individual admins are added after cleaning unless they equal the
                            // primary or secondary value, compared case-sensitively.
                            if (user.IsSiteAdmin)
                            {
                                string debugString = null;
                                if (user.IsDomainGroup)
                                {
                                    debugString = user.Name;
                                    otherAdmins += debugString + "; ";
                                }
                                else
                                {
                                    string alias;
                                    alias = user.LoginName;
                                    CleanUserName(ref alias);
                                    if (alias != sPrimaryUser && alias != sSecondaryUser)
                                    {
                                        debugString = alias;
                                        otherAdmins += debugString + "; ";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "GetSiteCollectionAdmins - enumerate user for " + site.Url.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "GetSiteCollectionAdmins exception - site.Url: " + site.Url.ToString());
                }
            }

            if (otherAdmins != "")
                admins += ";  " + Belvovan.CommonCore.xcAdminResources.AdminOthers + " " + otherAdmins;
        }

        private static bool IsCleanLoginNamesEnabled()
        {
            // The setting is read on every call. TryParse leaves false for a missing or
            // non-boolean value, and cleaning is on only when the setting is true and the version
            // is 14 or later.
            string sSetting = CoreCommon.getAppSettings("UseCleanedLoginNameInReports");
            bool cleanLoginNames = false;
            bool.TryParse(sSetting,out cleanLoginNames);
            if (cleanLoginNames && VersionCompatible.VersionNumber >= SPVersion.SPV14)
            {
                cleanLoginNames = true;
            }
            else
            {
                cleanLoginNames = false;
            }
            return cleanLoginNames;
        }

        private void CleanUserName(ref string name)
        {
            if (!IsCleanLoginNamesEnabled())
            {
                return;
            }
            // When cleaning is on, the name is replaced in place by the result of
            // CoreSPCompatible.DeClaimName.
            name = CoreSPCompatible.DeClaimName(name);
        }

        /// <summary>
        /// Empty override, so the table is left as traversal produced it.
        /// </summary>
        public override void PostProcessReportData(ref System.Data.DataTable dt)
        {
        }


    }  // SiteCollectionSummaryOperation
}

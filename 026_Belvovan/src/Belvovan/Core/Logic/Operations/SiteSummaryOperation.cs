/*
 * Builds the per-web rows of a site summary report from SharePoint webs: audit flags, last-access
 * activity, one row per feature and one row per custom property. ProcessAuxilliary parses the
 * report options into fields. ProcessFarmOperation loads the web-scoped feature definitions into
 * dtFeatureDefs. ProcessSiteCollectionReport records the site collection's audit state in
 * bSCAuditEnabled, and ProcessWebReports hands each web to GetSiteSummary, which reads that shared
 * state. A row counts as valuable only while its IncludeSite cell is non-empty, so every exclusion
 * path clears that cell, and PostProcessReportData then normalizes login names in the finished
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.Globalization;

using Microsoft.SharePoint;

using galsaRio.Reports;
using galsaRio.Logic;

using Belvovan;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using Belvovan.SPObjects;
using Belvovan.Lib;
using Belvovan.CommonCore;
using Belvovan.Core.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.Operations
{
    public class SiteSummaryOperation : SummaryOperationBase
    {
        /// <summary>
        /// Set from option index 6; when true, webs are filtered and flagged by their own audit
        /// settings instead of the site collection's, or in addition to them when bAuditOnlyOn is
        /// also set.
        /// </summary>
        private bool _auditOnlyWebs;
        private string sTemplateWork = string.Empty;
        /// <summary>
        /// Allowed "WebTemplate#Configuration" keys; an empty list means no template filtering,
        /// which is what "none", "all" or a failed parse leave behind.
        /// </summary>
        private List<string> lstTemplates = new List<string>();
        /// <summary>
        /// Holds the audit state of the last site collection passed to ProcessSiteCollectionReport;
        /// GetSiteSummary ORs it into both the web and the site collection audit checks.
        /// </summary>
        public bool bSCAuditEnabled;

        public SiteSummaryOperation()
            : base()
        {
            SiteLevelReport = true;
        }

        /// <summary>
        /// Rows whose IncludeSite is empty are not worth keeping: those filtered out, and those
        /// cleared at the start of GetSiteSummary and never refilled.
        /// </summary>
        internal override bool isRowValuable(DataRow workRow)
        {
            return (Common.xc2string(workRow["IncludeSite"]) != "");
        }

        /// <summary>
        /// Expects at least eight entries in a fixed order: culture name, audit-only flag,
        /// active-features-only, show-hidden, feature limit mode, comma-separated feature list,
        /// web-audit-only flag and comma-separated template list. The booleans go through
        /// bool.Parse after lower-casing, so anything other than true or false throws out of this
        /// method. The result is always null.
        /// </summary>
        public override List<string> ProcessAuxilliary(string[] sAuxilliary)
        {
            List<string> ret = null;

            trv.resourceCulture = new CultureInfo(sAuxilliary[0]);

            this.bAuditOnlyOn = bool.Parse(sAuxilliary[1].ToLower());
            this.bShowActiveFeaturesOnly = bool.Parse(sAuxilliary[2].ToLower());
            this.bShowHiddenFeatures = bool.Parse(sAuxilliary[3].ToLower());
            this.limitFeatures = sAuxilliary[4].ToLower();
            _auditOnlyWebs = bool.Parse(sAuxilliary[6].ToLower());
            selectFeatures = sAuxilliary[5];
            if (!string.IsNullOrEmpty(selectFeatures))
            {
                // Feature names are lower-cased so later matching can ignore case.
                this.lstSelectFeatures.AddRange(selectFeatures.ToLower().Split(','));
            }
            sTemplateWork = sAuxilliary[7];
            string[] arrTemplateTokens = sTemplateWork.Split(',');
            // Split always yields at least one token, so the count check only guards the indexing.
            // A first token of none or all leaves lstTemplates empty, which GetSiteSummary treats
            // as no limit, and any exception while parsing is swallowed with the same effect.
            if ((arrTemplateTokens.Count() > 0) && (arrTemplateTokens[0].ToLower() != "none"))
            {
                try
                {
                    if (arrTemplateTokens[0].ToLower() != "all")
                    {
                        lstTemplates = ProcessInputTemplates(arrTemplateTokens.ToList());
                    }
                }
                catch
                {
                }
            }

            return ret;

        }

        private List<string> ProcessInputTemplates(List<string> list)
        {
            List<string> lstOut = new List<string>();

            if (list.Count > 0)
            {
                foreach (string s in list)
                {
                    // Strips semicolons, quotes and percent signs and trims. For example, " ABC#1;
                    // " becomes "ABC#1", so it can equal GetSiteSummary's
                    // WebTemplate#Configuration key.
                    string w = s.Replace(";", "").Replace("'", "").Replace("%", "").Trim();
                    if (!string.IsNullOrEmpty(s))
                    {
                        lstOut.Add(w);
                    }
                }
            }
            return lstOut;
        }

        /// <summary>
        /// Loads the farm's web-scoped feature definitions into dtFeatureDefs, which
        /// FillFeaturesRows copies for each web to find inactive features; hidden definitions are
        /// loaded only when bShowHiddenFeatures is set.
        /// </summary>
        public override bool ProcessFarmOperation(DataTable traverseTable, string type, string guid)
        {
            if (dtFeatureDefs == null)
                dtFeatureDefs = new DataTable();
            ReportsCommon.GetFarmFeatureDefinitions(Microsoft.SharePoint.SPFeatureScope.Web, trv.resourceCulture, bShowHiddenFeatures, ref dtFeatureDefs, trv);
            return true;
        }

        public override bool ProcessSiteCollectionReport(SPSite spSiteColl, ref DataRow workRow, SPLevel level)
        {
            // The overall result goes to bSCAuditEnabled and the per-category flags go into
            // trv.SCAuditFlags by ref; both are read later when each web's AUDITFLAG columns are
            // written.
            bSCAuditEnabled = trv.IsAuditEnabled(ref trv.SCAuditFlags, spSiteColl.Audit);

            Traverse.SetData(workRow, "SITECOL", workRow["SITE"].ToString());
            Traverse.SetData(workRow, "SITECOLURL", spSiteColl.Url.ToString());
            return false;
        }

        public override void ProcessWebReports(ref DataRow workRow, SPWeb spweb, bool include, ref bool blnContinue)
        {
            // The include and blnContinue arguments are not consulted; all filtering happens
            // inside GetSiteSummary through IncludeSite.
            GetSiteSummary(ref workRow, spweb, SPLevel.WEB);
        }

        private void LogException(Exception ex, string message)
        {
            LoggingUtil.WriteTrace(TraceLevel.Info, "LogException SiteSummaryOperation: " + message + ": " + ex.ToString(), Traverse.TraverseTimingSwitch);
        }

        public void GetSiteSummary(ref DataRow workRow, SPWeb web, SPLevel level)
        {
            string sPanel = "";
            DateTime dtLastAccessed = DateTime.MinValue;
            DateTime dtToday = DateTime.Today;
            // Last-access activity is looked up for the 30 days ending today.
            DateTime dtMonthAgo = dtToday.AddDays(-30);
            SPFeatureScope scope = SPFeatureScope.Web;

            string wtCompoundTemplate = web.WebTemplate + "#" + web.Configuration;
            bool process = false;

            // Cleared first, so isRowValuable drops a web that the template filter skips, or one
            // that throws before IncludeSite is set to true.
            workRow["IncludeSite"] = "";

            // Check template limiting
            if (lstTemplates.Count > 0)
            {
                foreach (string s in lstTemplates)
                {
                    // The comparison is exact and case-sensitive, so input template tokens must
                    // match WebTemplate#Configuration in case as well.
                    if (s == wtCompoundTemplate)
                    {
                        process = true;
                        break;
                    }
                }
            }
            else
            {
                process = true;
            }

            if (process)
            {
                try
                {
                    List<decimal> rgCntrSize = trv.fillSiteDetails(ref workRow, web);
                    // Only the second element of the fillSiteDetails result is stored, as the
                    // web's size.
                    workRow["Size"] = rgCntrSize[1];

                    workRow["Owners"] = PermissionsCommon.GetFullControlUsersForSite(web.ID.ToString());

                    workRow["AllowAnonymousAccess"] = web.AllowAnonymousAccess.ToString();
                    workRow["AuthenticationMode"] = web.AuthenticationMode.ToString();
                    // Currently we silently ignore failures to access the CreatedBy field
                    // This is because we need to give rights for these fields to certain roles
                    // and can do so only in future versions
                    try
                    {
                        workRow["Author"] = web.Author == null ? null : web.Author.ToString();
                    }
                    catch (SPException)
                    {
                        workRow["Author"] = null;
                    }
                    workRow["Description"] = web.Description == null ? null : web.Description.ToString();
                    workRow["DateCreated"] = web.Created.ToLocalTime().ToString();
                    workRow["HasUniquePerm"] = web.HasUniqueRoleAssignments.ToString();
                    workRow["Language"] = ((web.Locale == null) || (web.Locale.DisplayName == null)) ? null : web.Locale.DisplayName.ToString();
                    workRow["LogoURL"] = web.SiteLogoUrl;
                    workRow["LogoURLDesc"] = web.SiteLogoDescription;
                    workRow["AllowRssFeeds"] = web.AllowRssFeeds.ToString();
                    workRow["LastModifiedDate"] = web.LastItemModifiedDate.ToLocalTime().ToString();
                    // Null when no activity was found or the lookup failed, so the column stays
                    // empty instead of showing DateTime.MinValue.
                    workRow["LastAccessed"] = TryGetLastAccessed(web, dtMonthAgo, dtToday, out dtLastAccessed) == true ? dtLastAccessed.ToLocalTime().ToString() : null;
                    // The web is marked included here; each audit or feature filter below resets
                    // IncludeSite to empty and returns.
                    workRow["IncludeSite"] = "true";
                    workRow["DisplayName"] = "";
                    workRow["FeatureDescription"] = "";
                    workRow["Status"] = "";
                    workRow["Hidden"] = "";
                    workRow["WEBTemplate"] = galsaRio.Logic.Common.getWebTemplate(web);
                    workRow["CustomProperties"] = SPAccess.IsFoundationOnly() ? "" : Common.GetCustomPropertiesRow(web);
                    string s = web.PortalMember.ToString();
                    workRow["PortalMember"] = s;
                    if (web.PortalMember)
                    {
                        workRow["PortalUrl"] = web.PortalUrl == null ? null : web.PortalUrl.ToString();
                    }
                    workRow["Theme"] = web.Theme == null ? null : web.Theme.ToString();

                    // Each array has ten slots, which IsAuditEnabled fills by ref; the AUDITFLAG
                    // loop below indexes them up to AuditMasks.Length, so that length must not
                    // exceed ten.
                    bool[] AuditFlagsWeb = new bool[10];
                    bool[] AuditFlags = new bool[10];
                    bool bAuditFlagsSC = false;
                    // Because bSCAuditEnabled is ORed into both results, an audited site
                    // collection makes every web in it pass both checks.
                    bool bAuditFlagsWeb = trv.IsAuditEnabled(ref AuditFlagsWeb, web.Audit) || bSCAuditEnabled;
                    bAuditFlagsSC = trv.IsAuditEnabled(ref AuditFlags, web.Site.Audit) || bSCAuditEnabled;

                    // Audit-only mode on its own requires site collection auditing and shows the
                    // site collection's flags.
                    if (bAuditOnlyOn && !_auditOnlyWebs)
                    {
                        if (bAuditFlagsSC == false)
                        {
                            workRow["DISPLAYNAME"] = "";
                            workRow["IncludeSite"] = "";
                            return;
                        }
                    }
                    else if (_auditOnlyWebs && !bAuditOnlyOn)
                    {
                        // Web-only mode requires the web's own auditing and shows the web's flags
                        // instead.
                        AuditFlags = AuditFlagsWeb;
                        if (bAuditFlagsWeb == false)
                        {
                            workRow["DISPLAYNAME"] = "";
                            workRow["IncludeSite"] = "";
                            return;
                        }
                    }
                    else if (bAuditOnlyOn && _auditOnlyWebs)
                    {
                        //combine
                        IEnumerable<bool> combine = AuditFlags.Select((b, i) => { return i < AuditFlagsWeb.Count() ? AuditFlagsWeb[i] ? AuditFlagsWeb[i] : AuditFlags[i] : AuditFlags[i]; });
                        // With both modes set, the flags are merged index by index as a logical OR
                        // (the web flag if set, else the site collection flag), and the web passes
                        // if either level is audited. With neither mode set, nothing is excluded
                        // and the site collection's flags are shown.
                        AuditFlags = combine.ToArray();
                        if (bAuditFlagsWeb == false && bAuditFlagsSC == false)
                        {
                            workRow["DISPLAYNAME"] = "";
                            workRow["IncludeSite"] = "";
                            return;
                        }
                    }
                    // Writes AUDITFLAG1 to AUDITFLAGn: "+" when the chosen flag is on, replaced by
                    // ">" when trv.SCAuditFlags has that category on. For example, a web flag of
                    // false with a site collection flag of true gives ">".
                    for (int i = 0; i < Core.Logic.CommonProcessing.ClassicCommon.AuditMasks.Length; i++)
                    {
                        sPanel = "AUDITFLAG" + (i + 1).ToString();
                        string flag = AuditFlags[i] ? "+" : "";
                        if (trv.SCAuditFlags[i])
                            flag = ">";
                        workRow[sPanel] = flag;
                    }

                    // Feature filtering applies only when a feature list was given and the limit
                    // mode does not contain "all"; IncludeSite decides from the web's activated
                    // features.
                    if (!limitFeatures.Contains("all") && !string.IsNullOrEmpty(selectFeatures))
                    {
                        if (!IncludeSite(web.Features, scope))
                        {
                            workRow["DISPLAYNAME"] = "";
                            workRow["IncludeSite"] = "";
                            return;
                        }
                    }
                    // When no feature row was emitted, the base row still goes through the same
                    // RenewRow, NewRow and CloneRow step that each emitted row gets.
                    if (!FillFeaturesRows(ref workRow, web, level, scope))
                    {
                        trv.RenewRow(workRow, level);
                        DataRow newRow = workRow.Table.NewRow();
                        trv.CloneRow(ref workRow, ref newRow);
                    }
                    // The same applies to custom properties, including on Foundation-only farms,
                    // where FillCustomPropertiesRows returns false at once.
                    if (!FillCustomPropertiesRows(ref workRow, web, level))
                    {
                        trv.RenewRow(workRow, level);
                        DataRow newRow = workRow.Table.NewRow();
                        trv.CloneRow(ref workRow, ref newRow);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged; IncludeSite keeps whatever value it had when the
                    // exception was thrown.
                    LogException(ex, "GetSiteSummary Exception - for site " + web.Url.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true and sets LastAccessed only when GetActivity reports a time. A missing
        /// connection string or any exception gives false, with LastAccessed left at MinValue.
        /// </summary>
        private bool TryGetLastAccessed(SPWeb spweb, DateTime dtStart, DateTime dtEnd, out DateTime LastAccessed)
        {
            WebDataManager dm;
            bool isPublishingSC = false;
            bool result = false;
            DateTime dtSiteCreated = spweb.Created;
            LastAccessed = DateTime.MinValue;

            // The creation date passed to GetActivity is raised to dtStart when it is older; for
            // example, a web created a year ago is treated as created 30 days ago.
            if (dtSiteCreated < dtStart)
                dtSiteCreated = dtStart;

            try
            {
                dm = new WebDataManager();

                // From SPV15 on, the connection is discovered through SQL only.
                bool isSqlOnlyDiscovery = VersionCompatible.VersionNumber >= SPVersion.SPV15;
                string connection = galsaRio.Logic.SPAccess.GetSSPConnectionString(spweb.Site, isSqlOnlyDiscovery, out isPublishingSC);
                // Publishing site collections read activity from the logging database and others
                // from the main one; the same mode string is used to close the connection.
                string mode = isPublishingSC ? "LOGDB" : "MAIN";
                if (!string.IsNullOrEmpty(connection))
                {
                    try
                    {
                        dm.OpenConnection(mode, connection);
                        galsaRio.Reports.ReportsCommon.GetActivity("WEB", dtStart.ToString(), dtEnd.ToString(), spweb.ID.ToString(), spweb.Site.ID.ToString(), dm, ref dtSiteCreated, ref LastAccessed, isPublishingSC);
                        result = (LastAccessed != DateTime.MinValue);
                    }
                    catch
                    {
                        result = false;
                    }
                    finally
                    {
                        // Closed in finally so that a failed GetActivity call does not leave the
                        // connection open.
                        dm.CloseConnectionIfExists(mode);
                    }
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Adds one report row per active feature of the given scope, then, unless only active
        /// features are requested, one row per farm definition not active on the web. Returns true
        /// when at least one row was emitted.
        /// </summary>
        public bool FillFeaturesRows(ref DataRow workRow,
            SPWeb site,
            SPLevel level,
            SPFeatureScope scope)
        {
            string sTraceMsg = "";
            bool bResult = false;
            string sDisplayName = "";
            string sInactive = Belvovan.CommonCore.xcAdminResources.Inactive;

            try
            {
                DataTable dtFeatureDecsript = null;
                if ((dtFeatureDefs != null) && (!bShowActiveFeaturesOnly))
                {
                    // A per-web copy (schema through Clone, rows through ImportRow), so removing
                    // active features does not alter dtFeatureDefs for later webs.
                    dtFeatureDecsript = dtFeatureDefs.Clone();
                    for (int idFeature = 0; idFeature < dtFeatureDefs.Rows.Count; idFeature++)
                    {
                        dtFeatureDecsript.ImportRow(dtFeatureDefs.Rows[idFeature]);
                    }
                }
                if (site.Features.Count > 0)
                {
                    foreach (SPFeature feature in site.Features)
                    {
                        try
                        {
                            sDisplayName = "";
                            if (feature.Definition != null)
                            {
                                sDisplayName = feature.Definition.DisplayName.ToString();
                                // The hidden test reduces to: hidden features are shown, or the
                                // definition is not hidden.
                                if (feature.Definition.Scope == scope &&
                                        (bShowHiddenFeatures ||
                                            (bShowHiddenFeatures == false && feature.Definition.Hidden == false)))
                                {
                                    ReportsCommon.FeatureDefinitionNameDesc(feature.Definition, trv.resourceCulture, ref workRow);
                                    trv.RenewRow(workRow, level);
                                    // Removes the matching definition from the copy by display
                                    // name, so what remains after the loop is the inactive set.
                                    trv.RemoveRow(ref dtFeatureDecsript, workRow["DisplayName"].ToString());
                                    DataRow newRow = workRow.Table.NewRow();
                                    trv.CloneRow(ref workRow, ref newRow);
                                    bResult = true;
                                }
                            }
                            else
                            {
                                LoggingUtil.WriteTrace(TraceLevel.Verbose, "FillFeaturesRows: Feature.Definition is null. Omit it.", Traverse.TraverseTimingSwitch);
                            }
                        }
                        catch (Exception ex)
                        {
                            // If the definition's name was read, the failure becomes its own row:
                            // the name prefixed with "*", the exception message as description,
                            // and "?" for status and hidden. Otherwise it is only logged.
                            if (sDisplayName != "")
                            {
                                workRow["DisplayName"] = "*" + sDisplayName;
                                workRow["FeatureDescription"] = ex.Message.ToString();
                                workRow["Status"] = "?";
                                workRow["Hidden"] = "?";
                                workRow["ID"] = "";
                                trv.RenewRow(workRow, level);
                                DataRow newRow = workRow.Table.NewRow();
                                trv.CloneRow(ref workRow, ref newRow);
                                bResult = true;
                                LogException(ex, "FillSCPropertiesTable Exception enumerate displayname=" + sDisplayName + "; site.url=" + site.Url.ToString());
                            }
                            else
                            {
                                LogException(ex, "FillSCPropertiesTable Exception - loop features for " + site.Url.ToString());
                            }
                        }
                    }
                }
                else
                {
                    sTraceMsg = "FillFeaturesRows: No active features in this site. ";
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, sTraceMsg, Traverse.TraverseTimingSwitch);
                }
                // Inactive features
                if ((dtFeatureDecsript != null) && (!bShowActiveFeaturesOnly))
                {
                    foreach (DataRow row in dtFeatureDecsript.Rows)
                    {
                        // Column index 3 of the definitions table holds the hidden flag as text; a
                        // "true" row is listed only when hidden features are shown, while "false"
                        // rows are always listed.
                        if ((bShowHiddenFeatures && row.ItemArray[3].ToString().ToLower() == "true") ||
                            (row.ItemArray[3].ToString().ToLower() == "false"))
                        {
                            workRow["DisplayName"] = row["DisplayName"];
                            workRow["Status"] = sInactive;
                            workRow["FeatureDescription"] = row["FeatureDescription"];
                            workRow["Hidden"] = row["Hidden"];
                            trv.RenewRow(workRow, level);
                            DataRow newRow = workRow.Table.NewRow();
                            trv.CloneRow(ref workRow, ref newRow);
                            bResult = true;
                        }
                    }
                    if (dtFeatureDecsript != null)
                        dtFeatureDecsript.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "FillFeaturesRows Exception for site " + site.Url.ToString());
            }
            return bResult;
        }

        public bool FillCustomPropertiesRows(ref DataRow workRow,
           SPWeb site,
           SPLevel level)
        {
            bool bResult = false;

            Guid farmId = SPAccess.getFarmGuid();

            // Custom properties are not read on Foundation-only farms, so no rows are added there.
            if (SPAccess.IsFoundationOnly())
                return false;

            List<CustomPropertiesData> cpData = VersionCompatible.GetCustomProperties(farmId, site.ID, site.Site.ID);
            if (cpData != null && cpData.Count > 0)
            {
                // One row per label and value pair, each emitted through the same RenewRow, NewRow
                // and CloneRow sequence as the feature rows.
                Dictionary<string, string> lstProperties = VersionCompatible.GetCustomPropertiesLabels(cpData);
                foreach (KeyValuePair<string, string> item in lstProperties)
                {
                    workRow["CustomPropertyName"] = item.Key;
                    workRow["CustomPropertyValue"] = item.Value;
                    trv.RenewRow(workRow, level);
                    DataRow newRow = workRow.Table.NewRow();
                    trv.CloneRow(ref workRow, ref newRow);
                    bResult = true;
                }
            }
            else
            {
                string sTraceMsg = "FillCustomPropertiesRows: No Custom Properties defined";
                LoggingUtil.WriteTrace(TraceLevel.Verbose, sTraceMsg, Traverse.TraverseTimingSwitch);
            }
            return bResult;
        }

        public override void PostProcessReportData(ref DataTable dt)
        {
            // Runs on the finished table and normalizes login names only in the Owners and Author
            // columns.
            UserNameCleaner.CleanLoginNames(ref dt, new List<string>() { "Owners", "Author" }, false);
        }
    }
}

/*
 * Runs one scheduled report job: it builds Telerik report parameters from the report data's
 * parameter values, fills the data sets, and then either stops for a data-set-only job or renders
 * the output and records the file name and bytes on the job. The job contract carries the format
 * and file-name settings in and the complete file name, bytes and format out. The report data
 * object supplies parameters, data filling, exports and limit or error flags. A progress monitor
 * check after data filling lets a cancelled task return early with no error. The return value is
 * an error message, or an empty string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Belvovan.CPCommon;
using Belvovan.Core.Logic.Scheduling;
using Belvovan.Lib;
using Telerik.Reporting;
using Telerik.Reporting.Processing;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;

namespace xcAdmin.Logic
{
    /// <summary>
    /// Base class for dynamic scheduled reports
    /// </summary>
    public class BackgroundReportPage : xcPage
    {
        /// <summary>
        /// Trace switch for scheduling
        /// </summary>
        public static System.Diagnostics.TraceSwitch SchedulingSwitch = new System.Diagnostics.TraceSwitch("Scheduling", "Scheduling switch");

        /// <summary>
        /// Renders the report of a given scheduled job passed as parameter 
        /// </summary>
        /// <param name="rpt">scheduled job to be executed</param>
        /// <returns>error message, or an empty string</returns>
        public string CreateScheduledTelerikReport(xcJobDataContract rpt, xcReportData me, List<PTTreeNode> selection)
        {
            // The setting matches case-insensitively, so "True" and "TRUE" also switch on the
            // out-of-process session-state handling below.
            bool outOfProcSSActive = LibCommon.getAppSettings("USEOUTOFPROCSESSIONSTATE").ToLower() == "true";

            string sFileType = rpt.sReportFormat;
            string outputFileName = rpt.sOutputFileName;
            bool bIncludeStamp = rpt.bIncludeStamp;

            bool bUseListVersioning = rpt.bUseListVersioning;

            string sExecuteError = "";
            // Kept on the page so later code in this class can reach the report data of the job
            // being run.
            this.parentRptObj = me;
            #region Process sub-report objects hierarchy

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Before ProcessReportObjects  - job # " + rpt.nScheduledJobId.ToString(), SchedulingSwitch);
            // Sub-report objects are processed before any parameter is built from htParmValues.
            xcSchedule.ProcessReportObjects(rpt, me, false);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "After ProcessReportObjects  - job # " + rpt.nScheduledJobId.ToString(), SchedulingSwitch);
            #endregion Process sub-report objects hierarchy

            CultureInfo myCIintl = CultureInfo.InvariantCulture;
            // Dots replace colons in the time part; this stamp is used both for file names and for
            // the CSV physical file.
            string sTS = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss", myCIintl);

            System.Collections.Generic.List<ReportParameter> lstReportParams = new System.Collections.Generic.List<ReportParameter>();
            ReportParameter rp;
            string sCriteria = "";

            string strKeyName = "";
            string strValue = "";
            string strConvertedValue = "";

            if (outOfProcSSActive)
            {
                // With out-of-process session state, the task id becomes the data key, and the
                // SessionId parameter below also gets the task id.
                me.sDTKey = rpt.TaskID;
            }
            foreach (KeyValuePair<string, object> kvp in me.htParmValues)
            {
                strKeyName = kvp.Key.ToString();

                if (kvp.Value != null)
                {
                    // && binds tighter than ||, so StartDate and EndDate are always converted,
                    // while AsOfDate is converted only when its value does not start with "LAST"
                    // or "NOW".
                    if (strKeyName == "StartDate" || strKeyName == "EndDate"
                        || strKeyName == "AsOfDate" && !kvp.Value.ToString().StartsWith("LAST")
                                               && !kvp.Value.ToString().StartsWith("NOW"))
                    {
                        strValue = kvp.Value.ToString();
                        strConvertedValue = me.ConvertStringDateToYYYYMMDD(strValue);
                        rp = new ReportParameter(strKeyName, ReportParameterType.String, strConvertedValue);
                        rp.Visible = true;
                        lstReportParams.Add(rp);
                    }
                    // This if/else chain is separate from the date branch, so for a date key
                    // strConvertedValue is overwritten here before the general parameter check
                    // below.
                    if (me.reportName == "xcrSearchResults" && strKeyName == "SearchCriteria")
                    {
                        strConvertedValue = System.Xml.XmlConvert.DecodeName(kvp.Value.ToString());
                        // Double spaces are removed, spaces become semicolons, backslashes become
                        // "@line@" and single quotes are doubled; for example "a  b c" becomes "ab
                        // c" and then "ab;c".
                        strConvertedValue = strConvertedValue.Replace("  ", "").Replace("  ", " ").Replace(" ", ";").Replace(@"\", "@line@").Replace("'", "''");
                        strConvertedValue = strConvertedValue.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;",
                                                                                                          ">");
                        sCriteria = strConvertedValue;
                    }
                    else if (strKeyName == "SessionId" & outOfProcSSActive)
                    {
                        strConvertedValue = rpt.TaskID;
                    }
                    else
                    {
                        strConvertedValue = kvp.Value.ToString();
                    }
                }
                else
                {
                    // A null value still reaches the check below as an empty string parameter.
                    strConvertedValue = "";
                }
                // StartDate and EndDate are excluded here because they were already added with
                // their converted dates.
                if (me.CheckNonParametersFromHT(strKeyName)
                    && strKeyName != "StartDate" && strKeyName != "EndDate")
                {
                    rp = new ReportParameter(strKeyName, ReportParameterType.String, strConvertedValue);
                    rp.Visible = true;
                    lstReportParams.Add(rp);
                }
            }
            if (me.reportName == "xcrSearchResults")
            {
                // Written back after the loop; if there was no SearchCriteria key, an empty string
                // is stored.
                me.htParmValues["SearchCriteria"] = sCriteria;
            }

            HttpContext hc = HttpContext.Current;
            string sReportPath = string.Empty;

            // Without a current HTTP context, the path stays relative to the process's working
            // directory.
            if (hc != null)
            {
                sReportPath = CoreCommon.getMappedPath(@"Reports\Telerik\" + me.reportFileName, hc);
            }
            else
            {
                sReportPath = @"Reports\Telerik\" + me.reportFileName;
            }

            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Before FillDataSetsMF  - job # " + rpt.nScheduledJobId.ToString() + " sFileName = ", SchedulingSwitch);
            // Any error text returned here is what the method returns, unless a render error or
            // the limit and error flags below replace it.
            sExecuteError = me.FillDataSetsMF(rpt, selection, sFileType);
            LoggingUtil.WriteTrace(TraceLevel.Verbose, "After FillDataSetsMF  - job # " + rpt.nScheduledJobId.ToString() + " sFileName = ", SchedulingSwitch);
            ProgressMonitor pm = new ProgressMonitor();
            // A cancelled task returns an empty string, the same result as a successful run,
            // without rendering.
            if (!String.IsNullOrEmpty(rpt.TaskID) && pm.CheckCancel(rpt.TaskID))
            {
                return "";
            }
            rpt.sReportFormat = sFileType;
            // A "DataSet" job only fills data; no file is named or rendered.
            if (sFileType != "DataSet")
            {
                string strFileName = "";
                // The physical CSV name always carries the timestamp, whatever bIncludeStamp says.
                string sFileNamePhy = outputFileName + "_phy_" + sTS + ".csv";
                if (sFileType == "PDF" || sFileType == "EXCEL" || sFileType == "CSV")
                {
                    // Example: output name "Sales_<TS>" with the stamp on gives "Sales_" plus the
                    // timestamp; without a "<TS>" marker the stamp is appended to the end. The
                    // extension follows, with EXCEL getting ".xls".
                    if (bIncludeStamp)
                    {
                        if (outputFileName.IndexOf("<TS>") != -1)
                        {
                            strFileName = outputFileName.Replace("<TS>", sTS);
                        }
                        else
                        {
                            strFileName = outputFileName + sTS;
                        }
                    }
                    else
                    {
                        strFileName = outputFileName;
                    }
                    if (sFileType == "PDF")
                    {
                        strFileName = strFileName + ".pdf";
                    }
                    else if (sFileType == "CSV")
                    {
                        strFileName = strFileName + ".csv";
                    }
                    else
                    {
                        strFileName = strFileName + ".xls";
                    }
                    // Only these three formats set the complete file name here; for other formats
                    // it keeps the value the job came with.
                    rpt.sCompleteFileName = strFileName;
                }

                if (me.reportName == "xcrGhostUsers")
                {
                    // For this report a delete-user job is scheduled before the output is
                    // produced.
                    me.CreateScheduledDeleteUserJob();
                }
                LoggingUtil.WriteTrace(TraceLevel.Verbose, "Before render/csv processing (p_r_objects)  - job # " + rpt.nScheduledJobId + " sFileName = " + strFileName + ", fileType = " + sFileType, SchedulingSwitch);
                try
                {
                    string strFormat = "";
                    switch (sFileType)
                    {
                        case "PDF":
                        case "EXCEL":
                            // The Telerik renderer name for EXCEL is "XLS".
                            strFormat = (sFileType == "EXCEL" ? "XLS" : "PDF");
                            Hashtable deviceInfo = new Hashtable();
                            ReportProcessor reportProcessor = new ReportProcessor();
                            InstanceReportSource irs = me.CreateReportInstanceSource(sReportPath, lstReportParams, true);

                            RenderingResult result = reportProcessor.RenderReport(strFormat, irs, deviceInfo);
                            rpt.bytes = result.DocumentBytes;
                            break;
                        case "CSV":
                            byte[] preamble = new byte[] { 0xEF, 0xBB, 0xBF };
                            // The array is passed by reference and its contents after the call are
                            // taken as the CSV file bytes.
                            me.ExportReport2CSV(ref preamble, null,sFileNamePhy);
                            rpt.bytes = preamble;
                            break;
                        case "SPLIST":

                            // Only the first distribution record of the job is used, and nothing
                            // is exported when the job has none.
                            System.Collections.Generic.List<Belvovan.Core.Logic.Scheduling.xcJobDistributionData> lst = CommonC.GetJobDistributionById(rpt.nScheduledJobId);
                            if (lst.Count > 0)
                            {
                                Belvovan.Core.Logic.Scheduling.xcJobDistributionData jdd = lst[0];

                                me.ExportReport2SPList(jdd.sFolderUrl, outputFileName, bIncludeStamp, bUseListVersioning);

                            }
                           
                            break;
                            
                    }

                    // Bytes are written to disk only when the complete file name contains a
                    // backslash, meaning it is a path; FileMode.Create overwrites an existing
                    // file.
                    if (rpt.sCompleteFileName.IndexOf(@"\")>=0)
                    {
                        using (FileStream fs = new FileStream(rpt.sCompleteFileName, FileMode.Create))
                        {
                            using (BinaryWriter wr = new BinaryWriter(fs))
                            {
                                wr.Write(rpt.bytes);
                            }
                        }
                    }
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "after successful  render/csv processing - job # " + rpt.nScheduledJobId, SchedulingSwitch);

                }
                catch (Exception ex)
                {
                    // Render and export errors are logged and their message is returned instead of
                    // being thrown; the limit checks below still run.
                    LoggingUtil.WriteTrace(TraceLevel.Error, "after render/csv processing - job #" + rpt.nScheduledJobId + ":" + ex.ToString(), SchedulingSwitch, 892);
                    CommonC.LogError(ex, "", "CreateScheduledReport");
                    sExecuteError = ex.Message;
                }
                // The row-limit message takes precedence over any earlier error; it is the
                // TOOMANYROWS resource in the report's culture, formatted with the SCHEDULEDREPCAP
                // limit.
                if (me.reportLimitError)
                    sExecuteError = string.Format(galsaRio.Logic.Traverse.ResourceManager.GetString("TOOMANYROWS",
                                                                                                   new CultureInfo(
                                                                                                       me.sCulture)),
                                                   CoreCommon.GetLimit("SCHEDULEDREPCAP").ToString());
                else if (me.reportProcessedWithErrors)
                    sExecuteError = Belvovan.CommonCore.xcAdminResources.ProcessCompletedWithSomeErrors;
            }
            return sExecuteError;
        }

        protected Dictionary<string, int> htSubReports = new Dictionary<string, int>();
        protected xcReportData parentRptObj;
        private xcReportData[] reports;
        private xcParameterInfo srpi = new xcParameterInfo();
    }
}

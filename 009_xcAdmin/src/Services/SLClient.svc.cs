/*
 * Serves a Silverlight report client over WCF. It looks up a report object stored under a page
 * guid and returns its data set names and the contents of one data set as plain strings. It also
 * serves cached per-user menus, turns a node selection into URL query text, and records
 * client-side errors. It reads and writes grid settings and the per-user animation flag. Every
 * operation sends failures through HandleException, which logs and always throws a
 * FaultException<CPException>. So a method's normal return is reached only when its work
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Belvovan.CPCommon;
using xcAdmin.Logic;
using System.Diagnostics;
using Telerik.Web.UI;
using Belvovan.Core.Logic.DataContract;
using Belvovan.SPAccessCore;
using Belvovan.CommonCore;
using Belvovan.Core.OuterModel.Scheduling;
using System.ServiceModel.Description;
using System.ServiceModel.Activation;
using System.ServiceModel;
using AXcommon = quaveRex.Logic.CommonProcessing;
namespace xcAdmin.Services
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ServiceBehavior(IncludeExceptionDetailInFaults=true)]
    public class SLClient : ISLClient
    {
        /// <summary>
        /// Trace switch named "Silverlight"; it decides which trace messages from this service get
        /// written, and every LoggingUtil.WriteTrace call in this class passes it.
        /// </summary>
        public static TraceSwitch SilverlightSwitch = new TraceSwitch("Silverlight", "Tracing Silverlight Events");

        /// <summary>
        /// Get list of names of data sets of a report
        /// </summary>
        /// <param name="UniqueId">guid of a report</param>
        /// <returns>List of DS names</returns>
        List<string> ISLClient.GetDSNames(string UniqueId)
        {
            // The list returned is the report's data set names followed by two extra entries: the
            // suppress-animation flag, then the central admin URL. For a report with data sets "A"
            // and "B" the client gets ["A", "B", "false", url] when no flag is stored, so the
            // client must treat the last two items as settings and not as names.
            List<string> DSNames = new List<string>();

            try
            {
                xcReportData ReportObject = GetReportObject(UniqueId);
                if (ReportObject != null)
                {
                    DSNames = ReportObject.GetDSNames();
                    string suppress = AXcommon.CommonC.GetPersonalValue(IASuppressAnimation);
                    // An unset personal value falls back to "false", so the flag entry is never
                    // empty and the list always has exactly two trailing items.
                    if (string.IsNullOrEmpty(suppress))
                    {
                        suppress = "false";
                    }
                    DSNames.Add(suppress);
                    DSNames.Add(SPAccessC.GetCentralAdminURL(SPAccessC.GetWorkingZone(false)));
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.GetDSNames.");
            }
            // When no report object is found, the list comes back empty, with no trailing entries.
            // On an exception this return is not reached, because HandleException throws.
            return DSNames;
        }

        /// <summary>
        /// Fetches the property dictionary for the page guid and returns its "rptObjInitial" entry.
        /// It returns null when the key is absent or the stored value is not an xcReportData, and
        /// callers then skip their work.
        /// </summary>
        private static xcReportData GetReportObject(string UniqueId)
        {
            galsaRio.Logic.PropertyDict Dic = Belvovan.Lib.xcPageProto.GetProperties(UniqueId);
            xcReportData ReportObject = null;
            if (Dic.ContainsKey("rptObjInitial"))
            {
                ReportObject = Dic["rptObjInitial"] as xcReportData;
            }
            return ReportObject;
        }

        /// <summary>
        /// Get DataSet
        /// </summary>
        /// <param name="UniqueId">Report guid</param>
        /// <param name="DSName">Name of data set to get</param>
        /// <returns>Data Set</returns>
        DataSetDataContract ISLClient.GetDataSet(string UniqueId, string DSName)
        {
            // The contract carries the requested name even if the report or data set is missing,
            // so the client can still match the reply to its request.
            DataSetDataContract DSDC = new DataSetDataContract();
            DSDC.Name = DSName;
            try
            {
                xcReportData ReportObject = GetReportObject(UniqueId);
                if (ReportObject != null)
                {
                    DataSet ds = ReportObject.GetDSByName(DSName);
                    // Only the first table of the data set is sent; any further tables are
                    // ignored.
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        DataTable table = ds.Tables[0];
                        // ColumnNames and ColumnTypes are filled in the same loop, so index i in
                        // both refers to the same column. Types are sent as full CLR names such as
                        // "System.Int32".
                        for (int i = 0; i < table.Columns.Count; i++)
                        {
                            DSDC.ColumnNames.Add(table.Columns[i].ColumnName);
                            DSDC.ColumnTypes.Add(table.Columns[i].DataType.ToString());
                        }
                        foreach (DataRow row in table.Rows)
                        {
                            List<string> l = new List<string>();
                            for (int i = 0; i < table.Columns.Count; i++)
                            {
                                // Every cell is sent as its ToString() text in column order. A
                                // DBNull cell becomes an empty string, so the client relies on
                                // ColumnTypes to interpret values.
                                l.Add(row[i].ToString());
                            }
                            DSDC.data.Add(l);
                        }
                    }
                    //Read settings
                    DSDC.Settings = Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.GetGridSettings(ReportObject.reportName, DSName, ReportObject.sCurrentUser, "");
                    // Settings are read whenever the report exists, even if the named data set was
                    // absent or had no tables.
                    DSDC.AvailableNamedSettings = Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.GetAvailableSavedsettings(ReportObject.reportName, DSName);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.GetDataSet.");
            }
            return DSDC;
        }
        /// <summary>
        /// Key of the personal value shared by GetDSNames, which reads it, and
        /// SaveSuppressAnimationSettings, which writes it.
        /// </summary>
        public const string IASuppressAnimation = "IASuppressAnimation";

        /// <summary>
        /// Get menus
        /// </summary>
        /// <param name="sCurrentUser">Current user</param>
        /// <param name="sCurrentCulture">Current culture</param>
        /// <returns>Menu items</returns>
        public Dictionary<string, Dictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>>>
            GetMenus(string sCurrentUser, string sCurrentCulture)
        {
            // The cache holds each type's menus in SortedDictionary form. The loop below copies
            // them into plain Dictionary instances matching the return type, adding keys in sorted
            // order.
            Dictionary<string, SortedDictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>>> menus = null;
            Dictionary<string, Dictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>>> ret = new Dictionary<string, Dictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>>>();
            try
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose,
                    "Getting GetMenus for: TypeActions" + sCurrentUser + sCurrentCulture, SilverlightSwitch);
                // The cache key is "TypeActions" + user + lower-cased culture, so culture case in
                // the request does not matter. If nothing is cached, the null cast makes the loop
                // throw, and the caller receives a fault.
                menus = (Dictionary<string, SortedDictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>>>)
                    xcCache.getStoredCacheObject("TypeActions" + sCurrentUser + sCurrentCulture.ToLower(), false);

                foreach (var ttype in menus.Keys)
                {
                    SortedDictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>> tmenu = menus[ttype];
                    Dictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>> men = new Dictionary<string, Dictionary<string, Belvovan.AdminBridge.Logic.Data.PTAction>>();
                    foreach (var key in tmenu.Keys)
                    {
                        men.Add(key, tmenu[key]);
                    }
                    ret.Add(ttype, men);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.GetMenus.");
            }
            return ret;
        }

        /// <summary>
        /// Cache passed node list and return URL.
        /// </summary>
        /// <param name="selection">Selected nodes</param>
        /// <param name="type">Node type</param>
        /// <returns>Url with caching key</returns>
        public string SetChachedSelection(string selection, string type)
        {
            try
            {

                // The selection string is deserialized into nodes and rendered as URL query text
                // prefixed with "?". Substring(1) then drops that leading separator so the caller
                // can append the result itself.
                var pureUrl = Logic.MenuCommon.PassSelectionInURL(Logic.xcSchedule.DeserializeSelection(selection), "?");
                return pureUrl.Substring(1);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.SetChachedSelection");
            }
            return "";
        }

        /// <summary>
        /// Log error
        /// </summary>
        /// <param name="source">Class and method name where the error occurs</param>
        /// <param name="message">error message</param>
        /// <param name="stackTrace">Stack Trace</param>
        /// <param name="user">Current user</param>
        void ISLClient.LogError(string SessionId, string source, string message, string stackTrace, string user)
        {
            try
            {
                // The client's error is written to the trace with event id 1020 and also passed to
                // the common error log with the same session, source, message, stack trace and
                // user.
                LoggingUtil.WriteTrace(TraceLevel.Error, "Error in Silverlight application - " + source +
                    ", user: " + user + ". " + message + Environment.NewLine + stackTrace, SilverlightSwitch, 1020);
                AXcommon.CommonC.LogError(SessionId, source, message, stackTrace, user);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.LogError");
            }

        }

        string ISLClient.SaveGridSettings(ReportSettingsDataContract settings, string user)
        {
            try
            {
                // Returns whatever CPReportsCommon.SaveGridSettings returns. If it fails,
                // HandleException throws, so the trailing empty-string return is not reached.
                return Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.SaveGridSettings(settings, user);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.SaveGridSettings");
            }
            return "";
        }
        ReportSettingsDataContract ISLClient.GetGridSettings(string reportName, string dataSetName, string name)
        {
            try
            {
                // Calls the shared reader with an empty user argument and the requested setting
                // name. GetDataSet instead passes the report's current user and an empty name.
                return Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.GetGridSettings(reportName, dataSetName, "", name);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.GetGridSettings");
            }
            return null;
        }
        string ISLClient.DeleteGridSettings(string reportName, string dataSetName, string settingName, string user)
        {
            try
            {
                // The shared delete takes the user before the setting name, which is the reverse
                // of this method's parameter order.
                return Belvovan.Core.OuterModel.CommonProcessing.CPReportsCommon.DeleteGridSettings(reportName, dataSetName, user, settingName);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.DeleteGridSettings");
            }
            return null;
        }

        void ISLClient.SaveSuppressAnimationSettings(bool suppress, string user)
        {
            try
            {
                // Stores "true" or "false" in lower case, matching the "false" default that
                // GetDSNames supplies when nothing is stored.
                AXcommon.CommonC.SetPersonalValue(IASuppressAnimation, suppress.ToString().ToLower());
            }
            catch (Exception ex)
            {
                HandleException(ex, "Exception in ISLClient.SaveSuppressAnimationSettings");
            }
        }

        private static void HandleException(Exception ex, string sMessage)
        {
            // Logs the context message plus the full exception text with event id 1030 before
            // converting the error into a fault.
            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, sMessage + " " + galsaRio.Logic.CoreCommon.GetExceptionString(ex), SilverlightSwitch, 1030);
            string err = "";
            // The exception's own message is added to the fault text only when it has an inner
            // exception. Otherwise the client sees just the context message, for example
            // "Exception in ISLClient.GetMenus. ".
            if (ex.InnerException != null)
            {
                err = ex.Message;
            }
            CPException f = new CPException();
            f.ErrorMessage = sMessage + " " + err;
            // Always throws, so every catch block that calls this method ends here rather than
            // falling through to its default return.
            throw new FaultException<CPException>(f, new FaultReason(sMessage + " " + err));
        }
    }
}

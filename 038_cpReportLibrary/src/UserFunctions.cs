/*
 * Static helpers for Telerik report expressions. They read per-report heading values from an
 * "xcHeadings" table in a DataSet wrapped by an ObjectDataSource, and fall back to the
 * "cpReportLibrary.Reports" resources when no heading value is found. Those headings (SPVERSION,
 * ROOTURL, NATIVE, ISFROMSCHEDULER) decide how image URLs are built. Other helpers aggregate
 * columns of named tables in the same DataSet, or format dates, permissions and drill-through
 * links. Cached data comes from HttpRuntime.Cache under keys made by joining the report name, item
 * name and session id. The moving-average state is per thread and is reset inside GetHeaderNameDs,
 * so the trend report's "nositecount" heading lookup must run on a thread before MovingQueue is
 * called there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Web;
using System.Data;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using System.Resources;
using System.Reflection;
using System.Threading;


namespace cpReportLibrary
{
    /// <summary>
    /// Every member is static. The shared state is the lazily built resource manager, the weekday
    /// offset table and the thread-static moving-average lists.
    /// </summary>
    public static class UserFunctions
    {
        /// <summary>
        /// Holds the manager once ResourceManager has built it. Until the first read of that
        /// property it is null.
        /// </summary>
        internal static System.Resources.ResourceManager resourceMan;
        
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Built on first read. Resource names are looked up under the base name
                // "cpReportLibrary.Reports" in the assembly that holds this class.
                if ((object.ReferenceEquals(resourceMan, null)))
                {
                    resourceMan = new ResourceManager("cpReportLibrary.Reports", Assembly.GetExecutingAssembly());
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Returns valid url that can be appended to Query String
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static string EncodeField(string field)
        {
            // Percent-encodes reserved characters and turns spaces into "+". For example, "a b&c"
            // becomes "a+b%26c".
            field = HttpUtility.UrlEncode(field);
            return field;
        }

        /// <summary>
        /// Returns a wrapper even on a cache miss. In that case its DataSource is null, which
        /// GetHeaderNameDs and the table helpers treat as "no data".
        /// </summary>
        public static Telerik.Reporting.ObjectDataSource GetReportDataSource(string ReportName, string SessionId)
        {
            
            DataSet ds = null;

            // The parts are joined with no separator. For example, report "xcrTrend" with session
            // "abc" reads the key "xcrTrendabc".
            string cacheKey = ReportName + SessionId;            
            object cachedData = HttpRuntime.Cache.Get(cacheKey);
            if (cachedData != null)
            {
                // The cache entry must be a DataSet. An object of another type stored under the
                // same key makes this cast throw.
                ds = (DataSet)cachedData;
            }

            // "xcHeadings" is the same table that GetHeaderNameDs reads its heading values from.
            ObjectDataSource source = new ObjectDataSource() { DataSource = ds, DataMember = "xcHeadings" };

            return source;
        }


        /// <summary>
        /// Same cache scheme as GetReportDataSource, with the item name placed between the report
        /// name and session id. A miss returns null.
        /// </summary>
        public static DataTable GetReportItemDataSource(string ReportName, string ItemName, string SessionId)
        {

            DataTable dtb = null;

            string cacheKey = ReportName + ItemName + SessionId;
            object cachedTable = HttpRuntime.Cache.Get(cacheKey);
            if (cachedTable != null)
            {
                dtb = (DataTable)cachedTable;
            }

            return dtb;
        }
        /// <summary>
        /// Returns the header value followed by the image name
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="tableName"></param>
        /// <param name="fieldName"></param>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public static string GetUrl(object ds, string tableName, string fieldName, string imageName)
        {
            string strUrl;
            string strTmpUrl;
            
            // tableName is passed as GetHeaderNameDs's report name. It therefore only picks the
            // "<tablename>_<fieldName>" fallback column and resource key, not a table. A null
            // heading leaves just imageName.
            strTmpUrl = GetHeaderNameDs(ds, tableName, fieldName);
            strUrl = strTmpUrl + imageName; 
                         
            return strUrl;
        }

        /// <summary>
        /// Builds an image URL from the heading rules below and downloads it. It returns null
        /// whenever the URL is unusable or the download or decoding fails.
        /// </summary>
        public static Image GetReportImage(object reportItem, string field)
        {
            string strUrl = field;            
            // reportItem must be a processing ReportItemBase. For anything else the "as" yields
            // null and reading Report throws.
            Telerik.Reporting.Processing.Report report = (reportItem as Telerik.Reporting.Processing.ReportItemBase).Report;

            Telerik.Reporting.Report reportDefinition = report.ItemDefinition as Telerik.Reporting.Report;

            object ds = null;
            // Headings come from the definition's data source first. The processed report's data
            // source is used only when the definition has none.
            if (reportDefinition.DataSource != null)
            {
                ds = reportDefinition.DataSource;
            }
            if ((ds == null) && (report.DataSource != null))
            {
                ds = report.DataSource;
            }
            // A null SPVERSION heading converts to 0. Empty or non-numeric text throws
            // FormatException before any URL is built.
            int nSPVersion = Convert.ToInt32(GetHeaderNameDs(ds,reportDefinition.Name, "SPVERSION"));
            string strRootURL = GetHeaderNameDs(ds,reportDefinition.Name, "ROOTURL");

            string sNative = GetHeaderNameDs(ds, reportDefinition.Name, "NATIVE");
            string sO365 = GetHeaderNameDs(ds, reportDefinition.Name, "O365");

            string sScheduler = GetHeaderNameDs(ds,reportDefinition.Name, "ISFROMSCHEDULER");

            // Any NATIVE value other than "N" or "Y" leaves the field unchanged as the URL.
            switch (sNative)
            {
                case "N":
                    if (nSPVersion > 14)
                    {
                        // The check is on the lowercased text, so "https" and "HTTP" both count as
                        // absolute.
                        if (!field.ToLower().StartsWith("http"))
                        {
                            strUrl = strRootURL + field;
                        }
                        else
                        {
                            strUrl = field;
                        }
                    }
                    else if (sScheduler == "Y")
                    {
                        strUrl = "../" + field;

                    }
                    break;
                // The absolute URL is computed first. With SPVERSION 14, the block below then
                // replaces it.
                case "Y":
                    if (field.ToLower().StartsWith("http"))
                    {
                        strUrl = field;
                    }
                    else
                    {
                        strUrl = strRootURL + field;
                    }
                       
                    // For a relative field not already under "_layouts", the result is the literal
                    // "_layouts/Belvovan/" prefix plus the field. For example, "logo.png" becomes
                    // "_layouts/Belvovan/logo.png". A relative field that already starts with
                    // "_layouts" keeps ROOTURL plus the field from above.
                    if (nSPVersion == 14)
                    {
                        if (field.ToLower().StartsWith("http"))
                        {

                            // The absolute URL is cut at "_layouts". If it has none, the field
                            // is kept as is.
                            int sTrim = field.ToLower().IndexOf(@"_layouts");

                            strUrl = (sTrim >= 0) ? field.Substring(sTrim) : field;


                        }
                        else
                        {
                            if (!field.ToLower().StartsWith("_layouts"))
                            {
                                strUrl = "_layouts/Belvovan/" + field;
                            }

                        }
                        
                    }
                    break;
            }
            Image img = null;

            // Every exception, from URL parsing, the network or image decoding, is swallowed. img
            // then stays null.
            try
            {
                // Uri(string) accepts only absolute URLs. A relative result from the branches
                // above throws here, which ends in a null image.
                Uri uri = new Uri(strUrl);
                var client = new System.Net.WebClient();
                // The request is sent with the default credentials of the current security
                // context.
                client.UseDefaultCredentials = true;
                img = Image.FromStream( client.OpenRead(uri));
            }
            catch
            {
            }
            
            return img;
        }


        /// <summary>
        /// Applies the same URL rules as GetReportImage but returns the string without downloading
        /// it. It reads headings only from the definition's data source.
        /// </summary>
        public static string GetReportImageUrl(object reportItem, string field)
        {
            string strUrl = field;

            Telerik.Reporting.Processing.Report report = (reportItem as Telerik.Reporting.Processing.ReportItemBase).Report;
            Telerik.Reporting.Report reportDefinition = report.ItemDefinition as Telerik.Reporting.Report;
            
            // SPVERSION converts as in GetReportImage: null gives 0, non-numeric text throws.
            int nSPVersion = Convert.ToInt32(GetHeaderNameDs(reportDefinition.DataSource,reportDefinition.Name, "SPVERSION"));
            string strRootURL = GetHeaderNameDs(reportDefinition.DataSource,reportDefinition.Name, "ROOTURL");

            string sNative = GetHeaderNameDs(reportDefinition.DataSource, reportDefinition.Name, "NATIVE");
            string sO365 = GetHeaderNameDs(reportDefinition.DataSource, reportDefinition.Name, "O365");

            string sScheduler = GetHeaderNameDs(reportDefinition.DataSource,reportDefinition.Name, "ISFROMSCHEDULER");

            switch (sNative)
            {
                case "N":
                    if (nSPVersion > 14)
                    {
                        if (!field.ToLower().StartsWith("http"))
                        {
                            strUrl = strRootURL + field;
                        }
                        else
                        {
                            strUrl = field;
                        }
                    }
                    else if (sScheduler == "Y")
                    {
                        strUrl = "../" + field;

                    }
                    break;
                case "Y":
                    if (field.ToLower().StartsWith("http"))
                    {
                        strUrl = field;
                    }
                    else
                    {
                        strUrl = strRootURL + field;
                    }

                    if (nSPVersion == 14)
                    {
                        if (field.ToLower().StartsWith("http"))
                        {

                            // As in GetReportImage, a URL without "_layouts" is kept as is.
                            int sTrim = field.ToLower().IndexOf(@"_layouts");

                            strUrl = (sTrim >= 0) ? field.Substring(sTrim) : field;


                        }
                        else
                        {
                            if (!field.ToLower().StartsWith("_layouts"))
                            {
                                strUrl = "_layouts/Belvovan/" + field;
                            }

                        }
                        // This check runs last and replaces whatever the version-14 rules
                        // produced, including a trimmed absolute URL. For example, NATIVE "Y",
                        // SPVERSION 14, scheduler "Y" and field "logo.png" give "../logo.png".
                        if (sScheduler == "Y")
                        {
                            strUrl = "../" + field;

                        }
                    }
                    break;
            }

            return strUrl; ;
        }
        /// <summary>
        /// Returns dates as m/d/YYYY instead of m/d/YYYY hh:mm:ss PM
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetStringDate(string value)
        {
            string strDate = string.Empty;
            bool bValid = false;
            DateTime dtDate = DateTime.MinValue;
            if (!string.IsNullOrEmpty(value))
            {
                // Parsing uses the current culture. Null, empty or unparsable input leaves bValid
                // false, and the result is "" rather than the input.
                bValid = DateTime.TryParse(value, out dtDate);
            }
            if (bValid)
            {
                // ToShortDateString uses the current culture's pattern, so the month/day/year
                // shape holds only in cultures that use it.
                strDate = dtDate.Date.ToShortDateString();
            }
            return strDate;
        }

        /// <summary>
        /// Converts strings to blank ("") if no value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string NullStringToBlank(string value)
        {
            string strRet = value;
            // Only null changes the result. An empty string already equals "", and whitespace-only
            // text is returned as is.
            if (string.IsNullOrEmpty(strRet))
            {
                strRet = "";
            }
                return strRet;
        }

        /// <summary>
        /// Resolves a heading value in up to three steps. First the column named headername in the
        /// first xcHeadings row, then the column "&lt;lowercased
        /// reportname&gt;_&lt;headername&gt;", then the resources through GetHeaderName. A step is
        /// tried only when the previous one gave null or "".
        /// </summary>
        public static string GetHeaderNameDs(object ds, string reportname, string headername)
        {
            //We reset queueSum, queueFull and queue before we run the report in case we rerun the report 

            string strRet = "";

            // Resets the moving-average state of this thread. It runs only when the trend
            // report asks for its "nositecount" heading, so MovingQueue sees three empty slots on
            // every rerun. The state is per thread, so concurrent trend reports keep their own.
            if (reportname.ToLower() == "xcrtrendreport" && headername.ToLower() == "nositecount")
            {
                // Three slots are created, so MovingQueue's Index must be 0, 1 or 2.
                queueSum = new List<double> { 0, 0, 0 }; 
                queueFull = new List<bool> { false, false, false };
                queue = new List<Queue<double>>();
                for (int i = 0; i < 3; i++)
                {
                    queue.Add(new Queue<double>());
                }
            }

            // A null ds skips both column lookups and goes straight to the resources.
            if (ds != null)
            {
                // ds must wrap a DataSet that holds an xcHeadings table. Any other object makes
                // headingsSet or dt null here and throws.
                var headingsSet = (ds as ObjectDataSource).DataSource as System.Data.DataSet;
                DataTable dt = headingsSet.Tables["xcHeadings"];
                if (dt.Columns.Contains(headername))
                {
                    // Field<string> throws when the column holds non-string values. The catch
                    // leaves strRet empty, so the next lookup step runs.
                    try
                    {
                        //This will return the first header with the name header name - there should just be 1
                        strRet = (from row in dt.AsEnumerable() select row.Field<string>(headername)).FirstOrDefault();
                    }
                    catch 
                    {
                    }
                }
                // Only the report name is lowercased. For example, report "xcrTrendReport" with
                // heading "SPVERSION" looks for the column "xcrtrendreport_SPVERSION".
                if (string.IsNullOrEmpty(strRet))
                {
                    if (dt.Columns.Contains(reportname.ToLower() + "_" + headername))
                    {
                        try
                        {
                            //This will return the first header with the name header name - there should just be 1
                            strRet = (from row in dt.AsEnumerable() select row.Field<string>(reportname.ToLower() + "_" + headername)).FirstOrDefault();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Also reached when the table has no rows, because FirstOrDefault then returns null.
            if (string.IsNullOrEmpty(strRet))
            {
                strRet = GetHeaderName(reportname, headername);
            }
            return strRet;

        }

        /// <summary>
        /// Looks up the key headername, then "&lt;lowercased reportname&gt;_&lt;headername&gt;", in
        /// the current thread's culture. ResourceManager falls back through parent cultures to the
        /// neutral resources. The result is null when neither key exists.
        /// </summary>
        public static string GetHeaderName(string reportname, string headername)
        {

            string strRet = null;
                        

            strRet = ResourceManager.GetString(headername, System.Threading.Thread.CurrentThread.CurrentCulture);
            if (string.IsNullOrEmpty(strRet))
            {
                strRet = ResourceManager.GetString(reportname.ToLower() + "_" + headername, System.Threading.Thread.CurrentThread.CurrentCulture);
            }
                        
            return strRet;
            
        }

        /// <summary>
        /// Maps a comma-separated list of permission levels to display labels and rejoins them with
        /// "," and no spaces. For example, "Reader, Editor" with sRead "Read" and sEdit "Edit"
        /// gives "Read,Edit". Null or empty input gives "".
        /// </summary>
        public static string GetPermissions(string sPermissions,string sAdmin, string sAny, string sDesign, string sContribute, string sRead, string sEdit)
        {
            List<string> sList = new List<string>();
            if (string.IsNullOrEmpty(sPermissions))
            {
                return "";
            }
            // Split always returns at least one element, so sList is never empty and sList[0]
            // below always exists.
            List<string> sPerms = sPermissions.Split(',').ToList();
            foreach (string sPerm in sPerms)
            {
                string sNewPerm = ConvertPerms(sPerm, sAdmin, sAny, sDesign, sContribute, sRead, sEdit);
                sList.Add(sNewPerm);
            }

            string sRes = "";

            if (sList.Count > 1)
            {
                sRes = string.Join(",", sList.ToArray());
            }
            else
            {
                sRes = sList[0];
            }

            return sRes;
        }

        /// <summary>
        /// Matches the trimmed level ignoring case. An unmatched level is returned trimmed. A
        /// matched level whose label argument is null makes the final Trim throw.
        /// </summary>
        public static string ConvertPerms(string sLevel,string sAdmin, string sAny, string sDesign, string sContribute, string sRead, string sEdit)
        {
            

            string permissionLabel = sLevel.Trim();
            switch (permissionLabel.ToLower())
            {         
                case "administrator":
                    permissionLabel = sAdmin;
                    break;
                case "any":
                    permissionLabel = sAny;
                    break;
                case "webdesigner":
                    permissionLabel = sDesign;
                    break;
                case "contributor":
                    permissionLabel = sContribute;
                    break;
                case "reader":
                    permissionLabel = sRead;
                    break;
                case "editor":
                    permissionLabel = sEdit;
                    break;                    
            }
                       
            return permissionLabel.Trim();
        }
        
        /// <summary>
        /// Returns the first row's value of the column as text. A DBNull cell gives "". A missing
        /// table, an empty table or a missing column also give "". A non-null argument that does
        /// not wrap a DataSet makes the table check throw.
        /// </summary>
        public static string GetFieldValueinTable(object reportDataSource, string tableName, string fieldName)
        {
            string strVal = string.Empty;

            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    System.Data.DataTable dt = ds.Tables[tableName];
                    if (dt.Rows.Count > 0)
                    {
                        System.Data.DataRow row = dt.Rows[0];
                        strVal = (dt.Columns.Contains(fieldName)) ? row[fieldName].ToString() : string.Empty;
                    }
                }
            }

            return strVal;
        }

        /// <summary>
        /// Adds the column as Int32 values, with DBNull counted as 0. For example, 2, DBNull and 5
        /// give "7". The result is "-1" when there is no data source, table or column, and "0" for
        /// an empty table.
        /// </summary>
        public static string SumFieldInTable(object reportDataSource, string tableName, string fieldName)
        {
            object objSummedValue = -1;

            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    System.Data.DataTable dt = ds.Tables[tableName];
                    if (dt.Columns.Contains(fieldName))
                    {
                        // Convert.ToInt32 rounds fractional values to the nearest even integer and
                        // throws on non-numeric text. Enumerable.Sum over Int32 uses checked
                        // arithmetic, so a total beyond Int32 throws OverflowException.
                        objSummedValue = dt.AsEnumerable().Cast<DataRow>().Select(dr => dr[fieldName].Equals(DBNull.Value) ? 0 : Convert.ToInt32(dr[fieldName])).Sum();
                    }
                }
            }

            return objSummedValue.ToString();
        }

        /// <summary>
        /// Returns the largest non-null cell as text, compared with the default comparer of the
        /// cell type. String cells therefore compare as text, so "9" ranks above "10".
        /// </summary>
        public static string MaxFieldInTable(object reportDataSource, string tableName, string fieldName)
        {
            object maxValue = "0";

            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    System.Data.DataTable dt = ds.Tables[tableName];
                    if (dt.Columns.Contains(fieldName))
                    {
                        // Null cells become null and are skipped by Max. Mixing strings with
                        // non-string cell values makes Max throw. An empty table makes Max return
                        // null, which is then mapped to "0".
                        maxValue = dt.AsEnumerable().Cast<DataRow>().Select(dr => (!dr[fieldName].Equals(DBNull.Value)) ? dr[fieldName] : null).Max();
                    }
                }
                // Covers an empty table or an all-DBNull column. Max then returns null.
                if (maxValue == null)
                {
                    maxValue = "0";
                }
                if (string.IsNullOrEmpty(maxValue.ToString()))
                {
                    maxValue = "0";
                }
            }
            return maxValue.ToString();
         }




        /// <summary>
        /// defaultEndDate is parsed with the current culture on every call and throws if
        /// unparsable, even when unused. Only DBNull cells are replaced by it. For example, cells A
        /// and DBNull give the later of A and the default, while cells with no DBNull ignore the
        /// default.
        /// </summary>
        public static DateTime MaxDateFieldInTable(object reportDataSource, string tableName, string fieldName, string defaultEndDate)
        {

            DateTime maxValue = DateTime.Parse(defaultEndDate);
            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    System.Data.DataTable dt = ds.Tables[tableName];
                    // With no rows, the parsed default is returned. Max over an empty sequence of
                    // DateTime would throw.
                    if (dt.Rows.Count > 0 && dt.Columns.Contains(fieldName))
                    {
                        maxValue = dt.AsEnumerable().Cast<DataRow>().Select(
                            dr => (dr[fieldName].Equals(DBNull.Value)) ? DateTime.Parse(defaultEndDate) : Convert.ToDateTime(dr[fieldName])).Max();
                    }
                }
            }
            return maxValue;
        }



        /// <summary>
        /// Returns the smallest non-null cell as text. A missing table or column keeps "0".
        /// </summary>
        public static string MinFieldInTable(object reportDataSource, string tableName, string fieldName)
        {
            object minValue = "0";

            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    System.Data.DataTable dt = ds.Tables[tableName];
                    if (dt.Columns.Contains(fieldName))
                    {
                        // Unlike MaxFieldInTable, an empty-string result is returned as is. Null
                        // cells become null and are skipped by Min.
                        minValue = dt.AsEnumerable().Cast<DataRow>().Select(dr => (!dr[fieldName].Equals(DBNull.Value)) ? dr[fieldName] : null).Min();
                    }
                }
                // An empty table or an all-DBNull column makes Min return null, which is reported
                // as "0".
                if (minValue == null)
                {
                    minValue = "0";
                }
            }
            return minValue.ToString();
        }


        /// <summary>
        /// Mirrors MaxDateFieldInTable. The parsed defaultStartDate stands in for DBNull cells and
        /// is the result when the table has no rows.
        /// </summary>
        public static DateTime MinDateFieldInTable(object reportDataSource, string tableName, string fieldName, string defaultStartDate)
        {

            DateTime minValue = DateTime.Parse(defaultStartDate);
            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    System.Data.DataTable dt = ds.Tables[tableName];
                    // The row-count check matters because Min over an empty sequence of DateTime
                    // throws.
                    if (dt.Rows.Count > 0 && dt.Columns.Contains(fieldName))
                    {
                        minValue = dt.AsEnumerable().Cast<DataRow>().Select(
                            dr => (dr[fieldName].Equals(DBNull.Value)) ? DateTime.Parse(defaultStartDate) : Convert.ToDateTime(dr[fieldName])).Min();
                    }
                }
            }
            return minValue;
        }


        /// <summary>
        /// Math.Round on decimal rounds midpoints to the even digit. For example, 2.345 at two
        /// places gives 2.34 and 2.355 gives 2.36.
        /// </summary>
        public static decimal RoundFieldValue(object fieldValue, int decimalplaces)
        {
            decimal dValue = default(decimal);

            try
            {
                // Convert.ToDecimal(null) gives 0. DBNull or non-numeric text throws and is
                // rewrapped below. A decimalplaces value outside 0 to 28 makes Math.Round throw,
                // and that error is not wrapped.
                dValue = Convert.ToDecimal(fieldValue);

            }
            catch (Exception)
            {
                throw new Exception("RoundFieldValue, Not able to convert to decimal:  " + fieldValue.ToString());
            }

            return Math.Round(dValue, decimalplaces);
        }

        /// <summary>
        /// Offsets indexed by the DayOfWeek of January 1, where Sunday is 0. They place week 1 as
        /// the Monday-starting week that contains the year's first Thursday.
        /// </summary>
        private static int[] moveByDays = { 6, 7, 8, 9, 10, 4, 5 };
        public static int GetWeekOfYear(DateTime date)
        {
            DateTime jan1 = new DateTime(date.Year, 1, 1);
            DateTime dec31 = new DateTime(date.Year, 12, 31);

            // Example: January 1 is a Thursday (index 4, offset 10). The day four days later gives
            // (4 + 10) / 7 = 2. When January 1 is a Friday (offset 4), January 1 gives 4 / 7 = 0.
            int weekOfYear = (date.Subtract(jan1).Days + moveByDays[(int)jan1.DayOfWeek]) / 7;

            //Deal with boundary cases
            switch (weekOfYear)
            {
                // Week 0 means the date belongs to the last week of the previous year, computed
                // from December 31 of that year.
                case 0:
                    //try previous year
                    weekOfYear = GetWeekOfYear(jan1.AddDays(-1));
                    break;
                case 53:
                    // A week numbered 53 that contains a December 31 falling Sunday through
                    // Wednesday in DayOfWeek order is reported as week 1.
                    if (dec31.DayOfWeek < DayOfWeek.Thursday)
                        weekOfYear = 1;
                    break;
            }
            return weekOfYear;


        }

        /// <summary>
        /// Returns the first row's cell as text, with DBNull giving "". An empty table makes
        /// FirstOrDefault return null, which becomes "". A missing table or column also gives "".
        /// </summary>
        public static string FirstFieldInTable(object reportDataSource, string tableName, string fieldName)
        {

            object retValue = "";

            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    System.Data.DataTable dt = ds.Tables[tableName];
                    if (dt.Columns.Contains(fieldName))
                    {
                        retValue = dt.AsEnumerable().Cast<DataRow>().Select(
                            dr => (!dr[fieldName].Equals(DBNull.Value)) ? dr[fieldName] : "").FirstOrDefault();
                    }
                    else
                    {
                        retValue = "";
                    }
                }
                if (retValue == null)
                {
                    retValue = "";
                }
            }
            return retValue.ToString();
        }

        /// <summary>
        /// Every row is mapped, DBNull included, so the result is the table's row count whenever
        /// the column exists. For example, 3 rows with one DBNull give "3". A missing column or
        /// table gives "0".
        /// </summary>
        public static string CountFieldInTable(object reportDataSource, string tableName, string fieldName)
        {

            object retValue = "0";

            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    System.Data.DataTable dt = ds.Tables[tableName];
                    if (dt.Columns.Contains(fieldName))
                    {
                        retValue = dt.AsEnumerable().Cast<DataRow>().Select(
                            dr => (!dr[fieldName].Equals(DBNull.Value)) ? dr[fieldName] : "").Count();
                    }
                    else
                    {
                        retValue = "0";
                    }
                }
                if (retValue == null)
                {
                    retValue = "0";
                }
            }
            return retValue.ToString();
        }


        /// <summary>
        /// DBNull and "" count as one value. For example, "a", "a", DBNull and "" give "2". The
        /// column is not checked first, so a missing column throws as soon as the table has a row.
        /// </summary>
        public static string CountDistinctFieldInTable(object reportDataSource, string tableName, string fieldName)
        {

            object retValue = "0";

            if (reportDataSource != null)
            {
                var ds = (reportDataSource as ObjectDataSource).DataSource as System.Data.DataSet;

                if (ds.Tables.Contains(tableName))
                {
                    retValue = ds.Tables[tableName].AsEnumerable().Cast<DataRow>().Select(
                            dr => (!dr[fieldName].Equals(DBNull.Value)) ? dr[fieldName] : "").Distinct().Count();

                }
                if (retValue == null)
                {
                    retValue = "0";
                }
            }
            return retValue.ToString();
        }
        /// <summary>
        /// Expects comma-separated "tag&amp;value" pairs, for example
        /// "ReportName&amp;xcrUsageTop,XKey&amp;42". An empty string gives "".
        /// </summary>
        public static string GetReportPath(string passedParameters)
        {
            if (string.IsNullOrEmpty(passedParameters))
            {
                return "";
            }
            return GetReportUrl(passedParameters.Split(',').ToList());
        }
        public static string GetReportUrl(List<string> passedParameters)
        {
            Dictionary<string, string> sDict = new Dictionary<string, string>();

            foreach (string sMajor in passedParameters)
            {
                // Only the first two '&' parts are used, so "a&b&c" gives tag "a" and value "b".
                // Tags are trimmed and values are not. The first occurrence of a duplicate tag
                // wins.
                List<string> sMinors = sMajor.Split('&').ToList();
                if (sMinors.Count > 0)
                {
                    string sTag = sMinors[0].Trim();
                    string sVal = (sMinors.Count > 1) ? sMinors[1] : "";
                    if (!sDict.ContainsKey(sTag))
                    {
                        sDict.Add(sTag, sVal);
                    }
                }
            }

            // A drill-through key adds DrillThruReport=true. If a DrillThruReport tag was already
            // passed in, Add throws because the key exists.
            if (sDict.ContainsKey("XKey"))
            {
                sDict.Add("DrillThruReport", "true");
            }
            // ReportName is required. Without it this indexer throws KeyNotFoundException.
            string rptName = sDict["ReportName"];

            string rptDestination = "xcReport.aspx";
            // Report names starting with "xcrUsage" (case-sensitive) open xcMostLeastReport.aspx.
            // All others open xcReport.aspx.
            if (rptName.StartsWith("xcrUsage"))
            {
                rptDestination = "xcMostLeastReport.aspx";
            }

            string rptUrl = string.Format("{0}?REPORT={1}&RUNNOW=true&", rptDestination, rptName);
            sDict.Remove("ReportName");
            List<string> rptParams = new List<string>();

            foreach (KeyValuePair<string, string> item in sDict)
            {
                // Backslashes are first replaced with the text "&#92;" and then URL-encoded with
                // the rest of the value. Keys are added without encoding.
                rptParams.Add(item.Key + "=" + System.Web.HttpUtility.UrlEncode(item.Value.Replace("\\", "&#92;")));
            }
            
            rptUrl = rptUrl + string.Join("&", rptParams.ToArray());
            return rptUrl;
        }
        public static string GetDocurl(string fullurl)
        {
            int hostEnd = 0;
            string strRes = "";
            string strURL = fullurl;
            if (strURL.StartsWith("http"))
            {
                // When no slash follows, hostEnd is -1 and Substring(0) returns the whole URL. A
                // string that starts with "http" but is shorter than 9 characters makes IndexOf
                // throw.
                hostEnd = strURL.IndexOf("/", 9);
                strRes = strURL.Substring(hostEnd + 1);

            }
            else
            {
                strRes = strURL;
            }
            return strRes;
        }
        public static string GetDirValue(string sWebURL,string sDir)
        {
            int hostEnd = -1;
            string strRes = sDir;

            hostEnd = sWebURL.IndexOf("/", 9);
            if (hostEnd > 0)
            {
                strRes = sWebURL.Substring(0, hostEnd) + "/" + sDir;
            }
            else
            {
                strRes = sWebURL + "/" + sDir;
            }


            return strRes;
        }
        public static int dateDiff(string interval, DateTime d1, DateTime d2)
        {

            //If earlier date is d1 then switch it
            if (d1 < d2)
                return dateDiff(interval, d2, d1);

            int yearDiff = d1.Year - d2.Year;
            int monthDiff = d1.Month - d2.Month;
            int returnVal = 0;
            // "M" and "Y" compare calendar fields only, so the last day of one month and the first
            // day of the next give 1 month. "D" gives whole elapsed days, truncated. The interval
            // is case-insensitive, and any other value gives 0.
            switch (interval.ToUpper())
            {
                case "M":
                    returnVal = (yearDiff * 12) + monthDiff;
                    break;
                case "Y":
                    returnVal = yearDiff;
                    break;
                case "D":
                    returnVal = (d1 - d2).Days;
                    break;
            }

            return returnVal;
        }
        public static string GetAuthorUrl(string fullurl,string authorID)
        {
            int trailingSlashIndex = -1;
            string strRes = "";
            if (!string.IsNullOrEmpty(fullurl))
            {

                string strURL = fullurl;
                if (strURL.EndsWith("/"))
                {
                    trailingSlashIndex = strURL.LastIndexOf ("/");
                }
                else
                {
                    trailingSlashIndex = -1;
                }
                if (trailingSlashIndex >= 0)
                {
                    strRes = strURL.Substring(0, trailingSlashIndex);

                }
                else
                {
                    strRes = strURL;
                }

            }
            if (string.IsNullOrEmpty(authorID))
            {
                strRes = strRes + "/_layouts/userdisp.aspx?ID=";
            }
            else
            {
                strRes = strRes + "/_layouts/userdisp.aspx?ID=" + authorID;
            }

            return strRes;


        }

        /// <summary>
        /// Removes a four-character year and the separator next to it from a date label. Below
        /// SPVERSION 15 it re-appends the year at the end.
        /// </summary>
        public static string GetLabelDate(string sDate,string Year,object reportItem)
        {
            Telerik.Reporting.Processing.Report report = (reportItem as Telerik.Reporting.Processing.ReportItemBase).Report;
            Telerik.Reporting.Report reportDefinition = report.ItemDefinition as Telerik.Reporting.Report;
            
            int nSPVersion = Convert.ToInt32(GetHeaderNameDs(reportDefinition.DataSource, reportDefinition.Name, "SPVERSION"));

            string labelText = sDate;

            int yearIndex = -1;
            string yearSeparator = "/";
            // A label that does not contain the year is returned unchanged.
            yearIndex = sDate.IndexOf(Year);
            if (yearIndex == -1)
            {
                return labelText;
            }
            // With the year first, the character after it is the separator. For example,
            // "YYYY-MM-DD" becomes "MM-DD", and then "MM-DD-YYYY" below version 15.
            if (yearIndex == 0)
            {
                yearSeparator = labelText.Substring(4, 1);
                labelText = labelText.Substring(5);
            }
            else if (yearIndex + 4 == sDate.Length)
            {
                yearSeparator = labelText.Substring(yearIndex - 1, 1);
                labelText = labelText.Substring(0, yearIndex - 1);
            }
            else
            {
                
                // With the year in the middle, the character before it is dropped and the text
                // after the year keeps its own separator. For example, "MM/YYYY/DD" becomes
                // "MM/DD".
                yearSeparator = labelText.Substring(yearIndex - 1, 1);
                labelText = labelText.Substring(0, yearIndex - 1) + labelText.Substring(yearIndex + 4);
            }
            if (nSPVersion < 15)
            {
                labelText = labelText + yearSeparator + Year;
            }
            return labelText;
        }

        public static string ReportDate(string rptDate,string rptLabel)
        {
            
            string strRptDate = rptDate;

            // Values containing "last" or "now", in any case, are relative and show rptLabel.
            // Anything else must parse as a date or the call throws. It is then shown in the
            // current culture's short date pattern.
            if (rptDate.ToLower().Contains("last") || rptDate.ToLower().Contains("now"))
            {
                strRptDate = rptLabel;
            }
            else
            {
                strRptDate = Convert.ToDateTime(rptDate).ToString("d");
            }

            return strRptDate;

        }

        
              
        /// <summary>
        /// error message display routine
        /// </summary>
        /// <param name="source"></param>
        /// <param name="substStr"></param>
        /// <returns></returns>
        public static string GetFormattedMsg(string source, string substStr)
        {
            string msg = (source);
            string stdPlaceOfStr = ("{0}");
            int placeOfStr = -1;
            string endStr = "";

            // Only the first "{0}" is replaced and other braces are left alone. For example,
            // "Report {0} failed" with "X" gives "Report X failed". Without a placeholder, source
            // is returned unchanged.
            placeOfStr = source.IndexOf(stdPlaceOfStr);
            if (placeOfStr >= 0)
            {
                string beginStr = source.Substring(0, placeOfStr);
                endStr = source.Substring(placeOfStr + stdPlaceOfStr.Length) ;
                msg = beginStr + substStr + endStr;
            }
            return msg;
        }
        public static int GetWeekNumber(DateTime dtPassed)
        {
            System.Globalization.DateTimeFormatInfo dtir = System.Globalization.DateTimeFormatInfo.CurrentInfo;
            // Unlike GetWeekOfYear, this follows the current culture's calendar, week rule and
            // first day of week, so the same date can get different numbers in different cultures.
            return dtir.Calendar.GetWeekOfYear(dtPassed, dtir.CalendarWeekRule, dtir.FirstDayOfWeek);
        }

        /// <summary>
        /// Thread-static fields start as null on each thread and get no initializer.
        /// GetHeaderNameDs must create them on the same thread before MovingQueue indexes them.
        /// </summary>
        [ThreadStatic]
        private static List<double> queueSum;
        [ThreadStatic]
        private static List<bool> queueFull;
        [ThreadStatic]
        private static List<Queue<double>> queue;
        

        /// <summary>
        /// Returns the moving average of the last queueLength values in slot Index, or null while
        /// the window is still filling.
        /// </summary>
        public static object MovingQueue(double currentValue, int queueLength,int Index)
        {
            double elementToBeRemoved=0;

            // A zero length returns a boxed integer 0, not a double, and leaves the slot
            // untouched.
            if (queueLength == 0){
                return 0;
            }

            // The oldest value is dropped once the queue holds queueLength items, so the window
            // never exceeds queueLength. Example with length 3: the 4th call removes the 1st value.
            if (queue[Index].Count >= queueLength)
            {
                elementToBeRemoved = queue[Index].Dequeue(); //removes and returns first element of queue
            }            
                         
                // queueSum keeps the running sum of the values currently in the window.
                queueSum[Index] += currentValue;
                queueSum[Index] -= elementToBeRemoved;
                queue[Index].Enqueue(currentValue);
                
                //moving average 
                if (queue[Index].Count < queueLength)
                {
                    return null;
                }
                else if (queue[Index].Count == queueLength && !queueFull[Index])
                {
                    queueFull[Index] = true;
                    return queueSum[Index] / (queueLength);
                }
                else
                {                    
                    // Example with length 3 and values 3, 6, 9, 12. The third call returns 18 / 3
                    // = 6. The fourth removes 3, so it returns (12 - 3) / 3 = 3.
                    return (currentValue - elementToBeRemoved) / (queueLength);
                }
           
        }

        /// <summary>
        /// Formats event time as Date TimeOfDay
        /// </summary>
        /// <param name="eventTime"></param>
        /// <returns></returns>
        public static string GetEventTime(string eventTime)
        {
            string strTime = string.Empty;
            bool bValid = false;
            DateTime dtTime = DateTime.MinValue;
            if (!string.IsNullOrEmpty(eventTime))
            {
                bValid = DateTime.TryParse(eventTime, out dtTime);
            }
            if (bValid)
            {
                eventTime = string.Format("{0} {1}", dtTime.Date.ToShortDateString(), dtTime.ToLongTimeString());
            }
            return eventTime;
        }
    }
}

/*
 * Rewrites login-name columns of a DataTable in place with cleaned names. The public entry points
 * take the first table of a DataSet or a table directly, check the global setting, and resolve
 * which requested columns exist by case-insensitive name. LookUpForClaimsPrefix reads rows and
 * builds a map from "rowIndex:column" to cleaned text. It does so only for rows whose web
 * application, site or web is claims-enabled or cannot be determined. CleanClaimsPrefix then
 * writes that map back. Large tables are read in partitions through a PCQueue, while the writes
 * always happen afterwards on the calling thread.
 */
using Belvovan.CPCommon;
using Belvovan.Core.Logic.CommonProcessing;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace galsaRio.Logic
{
    public class UserNameCleaner
    {

        /// <summary>
        /// Cleans up login names per columns defined in userTypeColumnNames using UserNameCleaner class
        /// updates the DataTable
        /// </summary>
        public static void CleanLoginNames(DataSet ds, List<string> userTypeColumnNames)
        {
            DataTable dt = null;

            // Only the first table of the set is processed; a null or empty set is ignored.
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
            {
                dt = ds.Tables[0];
                CleanLoginNames(ref dt, userTypeColumnNames);
            }
        }

        /// <summary>
        /// Cleans up login names per columns defined in userTypeColumnNames using UserNameCleaner class
        /// updates the DataTable
        /// </summary>
        public static void CleanLoginNames(ref DataTable dt, List<string> userTypeColumnNames, bool ByPassConfigSetting = false)
        {
            // ByPassConfigSetting skips both the app setting and the version and row-count checks
            // in IsCleanLoginNamesEnabled.
            if (ByPassConfigSetting == false)
            {
                if (IsCleanLoginNamesEnabled(dt) == false)
                {
                    return;
                }
            }



            if (userTypeColumnNames == null)
            {
                return;
            }

            // The list is built from the table's own column names, so later indexing uses the
            // exact casing in dt even when the caller passes "author" for a column named "Author".
            var comparer = new KeyEqualityComparer<string>((a, b) => a.ToLower() == b.ToLower());
            List<string> columns = new List<string>();

            foreach (DataColumn dc in dt.Columns)
            {
                if (userTypeColumnNames.Contains(dc.ColumnName, comparer))
                {
                    columns.Add(dc.ColumnName);
                }
            }

            if (columns != null && columns.Count > 0)
            {
                CleanLoginNamesQueue(columns, dt);
            }
        }


        public static void CleanLoginNamesQueue(List<string> columns, DataTable dt)
        {
            var queueDictionary = new Dictionary<string, string>();

            // Tables of up to 50 rows are handled on the calling thread; larger ones are
            // partitioned and their lookups queued.
            if (dt.Rows.Count <= 50)
            {
                queueDictionary = LookUpForClaimsPrefix(dt, dt.Rows.Cast<DataRow>(), columns);
                CleanClaimsPrefix(dt, queueDictionary);
                return;
            }

            var pcQueue = new Belvovan.CPCommon.PCQueue(3);
            var partitions = dt.Rows.Cast<DataRow>().Partitioner<DataRow>(20);

            foreach (var rows in partitions)
            {
                pcQueue.EnqueueItem(() =>
                {
                    var rowsd_part = LookUpForClaimsPrefix(dt, rows, columns);

                    // Partition lookups may run concurrently, so merges into the shared dictionary
                    // are serialized; the DataTable is only read inside these work items.
                    lock (queueDictionary)
                    {
                        foreach (var keypair in rowsd_part)
                            queueDictionary.Add(keypair.Key, keypair.Value);
                    }
                });
            }

            // The merged dictionary is applied to the table only after Shutdown(true) returns.
            pcQueue.Shutdown(true);
            CleanClaimsPrefix(dt, queueDictionary);
        }

        private static void CleanClaimsPrefix(DataTable dt, Dictionary<string, string> dictionary)
        {
            foreach (var kvp in dictionary)
            {
                // Keys have the form "rowIndex:column"; for example, "12:Author" sets column
                // Author of row 12 to the cleaned value.
                int index = int.Parse(kvp.Key.Split(':')[0]);
                string column = kvp.Key.Split(':')[1];
                dt.Rows[index][column] = kvp.Value;
            }
        }

        private static Dictionary<string, string> LookUpForClaimsPrefix(DataTable dt,
            IEnumerable<DataRow> rows, List<string> columns)
        {
            var rowDict = new Dictionary<string, string>();

            foreach (DataRow dr in rows)
            {
                if (IsWapInDataRowClaimsEnabled(dr))
                {
                    foreach (string col in columns)
                    {
                        var val = dr[col].ToString();
                        if (string.IsNullOrEmpty(val))
                        {
                            continue;
                        }

                        // Values that clean to null or empty are skipped, so the cell keeps its
                        // original text.
                        var cleanUsername = CleanUserNameFactory.Create(val).Clean();
                        if (string.IsNullOrEmpty(cleanUsername))
                        {
                            continue;
                        }

                        // The key uses the row's position in dt rather than in the partition, so
                        // results from every partition map back to the right row.
                        rowDict[dt.Rows.IndexOf(dr) + ":" + col] = cleanUsername;
                    }
                }
            }

            return rowDict;
        }


        public static bool IsCleanLoginNamesEnabled(DataTable dt)
        {
            var val = CoreCommon.getAppSettings("UseCleanedLoginNameInReports");
            bool enabled = true;
            // Only a setting of "false", in any casing, turns cleaning off; any other value leaves
            // it on, subject to the SharePoint version and a non-empty table.
            if (val.ToLower() == "false")
            {
                enabled = false;
            }
            if (enabled == true && VersionCompatible.VersionNumber >= Belvovan.SPAccessCore.SPVersion.SPV14 && dt.Rows != null && dt.Rows.Count > 0)
            {
                enabled = true;
            }
            else
            {
                enabled = false;

            }

            return enabled;
        }

        private static bool IsWapInDataRowClaimsEnabled(DataRow row)
        {
            try
            {
                if (row != null)
                {
                    // Checks WAPGUID, then SITEURL, then WEBURL, and the first non-empty value
                    // decides the result.
                    var cols = (from DataColumn i in row.Table.Columns select i.ColumnName);
                    if (cols.Contains("wapguid", i => i.ToLower()))
                    {
                        string wapGuidStr;
                        wapGuidStr = row["WAPGUID"].ToString();
                        if (!string.IsNullOrEmpty(wapGuidStr))
                        {
                            var sfarm = SPFarm.Local;
                            var wapGuid = new Guid(wapGuidStr);

                            return VersionCompatible.IsClaimsEnabled(sfarm.GetObject(wapGuid) as SPWebApplication);
                        }
                    }

                    if (cols.Contains("siteurl", i => i.ToLower()))
                    {
                        string siteUrl;
                        siteUrl = row["SITEURL"].ToString();
                        if (!string.IsNullOrEmpty(siteUrl))
                            return VersionCompatible.IsClaimsEnabled(siteUrl);
                    }

                    if (cols.Contains("weburl", i => i.ToLower()))
                    {
                        string weburl;
                        weburl = row["WEBURL"].ToString();
                        if (!string.IsNullOrEmpty(weburl))
                            return VersionCompatible.IsClaimsEnabled(weburl);
                    }
                }
            }
            catch
            {
            }

            // With no usable column, or when any lookup throws, the row is treated as
            // claims-enabled and gets cleaned.
            return true;
        }

    }
}

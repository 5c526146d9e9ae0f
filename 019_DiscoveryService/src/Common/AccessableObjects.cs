/*
 * Helpers for report date ranges and exclusion settings. ParseInputDates turns a period keyword or
 * a date string into start and end dates through ref parameters, DeClaimName strips a prefix
 * ending in a pipe, and two getters read comma-separated app settings into lists.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using DiscoveryService.Framework;

namespace DiscoveryService.Common
{
    public class AccessableObjects
    {
        /// <summary>
        /// For "NOW" only asOfDate changes, and asOfDateEnd keeps the caller's value; every other
        /// input sets both dates.
        /// </summary>
        public static void ParseInputDates(String sAuxilliary, ref DateTime asOfDate, ref DateTime asOfDateEnd)
        {
            if (sAuxilliary.StartsWith("LAST"))
            {
                // The two characters after "LAST" pick the period, so shorter input makes
                // Substring throw. For example, "LAST30" gives a 30-day span ending yesterday.
                String sRest = sAuxilliary.Substring(4, 2);
                asOfDateEnd = DateTime.Today.AddDays(-1);

                if (sRest.EndsWith("0"))
                {   
                    Int32 nTimes = Int32.Parse(sRest);
                    asOfDate = DateTime.Today.AddDays(-nTimes);

                    asOfDate = DateTime.Today.AddDays(-nTimes);
                }
                else
                {
                    // Codes not ending in zero count months back from yesterday: "12" gives twelve
                    // months and any other code gives six.
                    Int32 nTimes=6;

                    if (sRest == "12")
                    {
                        nTimes = 12;
                    }
                    
                    asOfDate = asOfDateEnd.AddMonths(-1*nTimes);
                }
            }
            else if (sAuxilliary == "NOW")
            {
                //DateTime min, no date
                asOfDate = System.DateTime.MinValue;
            }
            else
            {
                // An unparsable string falls back to yesterday, and the range then becomes that
                // single day.
                try
                {
                    asOfDate = System.DateTime.Parse(sAuxilliary);
                }
                catch (Exception)
                {
                    //cannot send back error so send back yesterday
                    asOfDate = DateTime.Today.AddDays(-1);
                }
                
                asOfDateEnd = asOfDate;
            }
            
        }

        /// <summary>
        /// Skip Wap rights for the given WAP
        /// </summary>
        /// <param name="wapid"></param>
        /// <returns></returns>
        public static bool SkipWapRightsForWap(Guid wapid)
        {
            Guid wap5 = Guid.Empty;
            Guid wap4 = Guid.Empty;

            return (wapid == wap5) || (wapid == wap4);
        }

        public static string DeClaimName(string value)
        {
            // With no pipe, IndexOf returns -1, so nothing is removed; "a|b" becomes "b".
            return value.Remove(0, value.IndexOf("|") + 1);
        }

        public static List<Guid> GetExcludedWapGuidsList()
        {
            string excludeWapGuids = SharePointHelper.getAppSettings("WAPEXCLUDE").Trim();
            List<Guid> res = new List<Guid>();

            // Entries are trimmed and parsed one by one. A bad entry, including an empty one from
            // a trailing comma, is logged as a warning and skipped.
            if (excludeWapGuids != "")
            {
                foreach(string eg in excludeWapGuids.Split(','))
                {
                    try
                    {
                        res.Add (new Guid(eg.Trim()));
                    }
                    catch
                    { 
                        Log.Instance.WriteTrace(System.Diagnostics.TraceLevel.Warning, "WAP exculded guid is not in the right format:" + eg, TraceSwitches.TraverseSiteInfo, true);
                    }
                }
            }

            return res;
        }

        public static List<string> GetExcludedUrlsList()
        {
            List<string> excludeWapUrls = new List<string>();

            string excludedUrlsStr = SharePointHelper.getAppSettings("URLEXCLUDE").Trim().ToLower();
            if (excludedUrlsStr != "")
            {
                // Entries are lowercased but not trimmed, so a space after a comma stays part of
                // the URL.
                excludeWapUrls.AddRange(excludedUrlsStr.Split(','));
            }

            return excludeWapUrls;
        }

    }
}

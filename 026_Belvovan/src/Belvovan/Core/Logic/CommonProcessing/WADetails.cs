/*
 * Derives stable aggregate ids by hashing Guid strings, with one id per site or object and one per
 * site-and-web pair. It also converts dates to and from integers laid out as year, month and day
 * digits. GetAggregateIDsfromSelection applies the same id rules to a tree selection, as the
 * AddSQLHitParameters overloads in ActivityCommon do.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint;
using Belvovan.SPAccessAdmin;
using Belvovan.Lib;
using Belvovan.CPCommon;
using Belvovan.SPAccessCore;
using System.Security.Cryptography;
using System.Text;
using galsaRio.Logic;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public class WADetails
    {
        /// <summary>
        /// The 16-byte MD5 hash of the string's UTF-16 bytes becomes the Guid, so the same input
        /// always yields the same aggregate id.
        /// </summary>
        private static Guid GetWAId(string id)
        {
            return new Guid(GetHash(id));
        }

        public static Guid GetFarmWAId()
        {
            return GetWAId(galsaRio.Logic.SPAccess.getFarmGuid().ToString());
        }

        public static Guid GetWAId(Guid Id)
        {
            if (Id == Guid.Empty)
                return Guid.Empty;
            return GetWAId(Id.ToString());
        }

        /// <summary>
        /// A web's id hashes the site and web Guid strings concatenated, so the same web id under
        /// another site gives another aggregate id. An empty id on either side gives Guid.Empty.
        /// </summary>
        public static Guid GetWebWAId(Guid SiteId, Guid WebId)
        {
            if (SiteId == Guid.Empty || WebId == Guid.Empty)
                return Guid.Empty;
            return GetWAId(SiteId.ToString() + WebId.ToString());
        }

        public static int GetDateId(DateTime dt)
        {
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }

        public static DateTime GetDateFromId(int id)
        {
            // Ids below 19000101 mean no date. Otherwise the format string inserts dashes into the
            // eight digits, giving yyyy-MM-dd text for DateTime.Parse.
            if (id < 19000101)
                return DateTime.MinValue;
            return DateTime.Parse(id.ToString("####-##-##"));
        }

        /// <summary>
        /// Appends one aggregate id per selected node to lstAggs without clearing it, or a single
        /// Guid.Empty string for a null or empty selection. The local dictionaries only
        /// de-duplicate within this call.
        /// </summary>
        public static void GetAggregateIDsfromSelection(List<PTTreeNode> selection, ref List<string> lstAggs)
        {
            Dictionary<Guid, Guid> webAggs = new Dictionary<Guid, Guid>();
            Dictionary<Guid, SiteWebGuids> siteAggs = new Dictionary<Guid, SiteWebGuids>();
            if (selection != null && selection.Count > 0)
            {
                foreach (PTTreeNode node in selection)
                {
                    Guid AggregateId;
                    if (node.type != "WEB")
                    {
                        AggregateId = GetWAId(node.guid);
                        if (!webAggs.ContainsKey(AggregateId))
                            webAggs.Add(AggregateId, node.guid);
                    }
                    else
                    {
                        AggregateId = GetWebWAId(node.SITEGUID, node.guid);
                        if (!siteAggs.ContainsKey(AggregateId))
                        {
                            SiteWebGuids swg = new SiteWebGuids();
                            swg.guidSite = node.SITEGUID;
                            swg.guidWeb = node.guid;
                            siteAggs.Add(AggregateId, swg);
                        }
                    }
                    lstAggs.Add(AggregateId.ToString());
                }
            }
            else
            {
                lstAggs.Add(Guid.Empty.ToString());
            }
        }


        internal static byte[] GetHash(string input)
        {
            // A null input returns null instead of hashing.
            if (input == null)
                return null;
            return MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(input));
        }

    }
}

/*
 * Holds point-in-time usage statistics as plain value structs, one per web application and one per
 * site collection, each stamped with a ReportDate and able to compare itself with another instance
 * field by field.
 */
using System;

namespace galsaRio.Logic
{
    public struct WAPStatData
    {
        public string WAPName;
        public int SiteCollCount;
        public int SiteCount;
        public int ListCount;
        public int FileCount;
        public decimal SizeMB;
        public decimal SizeGB;
        public int RequestCount;
        public int SummaryRequestCountApprox;
        public DateTime ReportDate;

        /// <summary>
        /// True only when every compared field matches. Decimals and dates go through Compare, so
        /// 1.0m and 1.00m count as equal, and SizeGB takes no part.
        /// </summary>
        public bool IsEqual(WAPStatData wsd)
        {
            return (this.WAPName == wsd.WAPName &&
                this.SiteCollCount == wsd.SiteCollCount &&
                this.SiteCount == wsd.SiteCount &&
                this.ListCount == wsd.ListCount &&
                this.FileCount == wsd.FileCount &&
                decimal.Compare(this.SizeMB, wsd.SizeMB) == 0 &&               
                this.RequestCount == wsd.RequestCount &&
                this.SummaryRequestCountApprox == wsd.SummaryRequestCountApprox &&
                DateTime.Compare(this.ReportDate, wsd.ReportDate) == 0);
        }
    }


    public struct SiteCollStatData
    {
        public string SiteCollName;
        public string SiteCollURL;
        public int SiteCount;
        public int ListCount;
        public int FileCount;
        public decimal SizeMB;
        public decimal SizeGB;
        public int RequestCount;
        public decimal UserCount;
        public int SummaryRequestCountApprox;
        public DateTime ReportDate;

        /// <summary>
        /// Follows the same rule as WAPStatData.IsEqual but adds SiteCollURL. SizeGB and UserCount
        /// take no part, and the string fields use ordinal equality.
        /// </summary>
        public bool IsEqual(SiteCollStatData scsd)
        {
            return (this.SiteCollName == scsd.SiteCollName &&
                this.SiteCollURL == scsd.SiteCollURL &&               
                this.SiteCount == scsd.SiteCount &&
                this.ListCount == scsd.ListCount &&
                this.FileCount == scsd.FileCount &&
                decimal.Compare(this.SizeMB, scsd.SizeMB) == 0 &&
                this.RequestCount == scsd.RequestCount &&
                this.SummaryRequestCountApprox == scsd.SummaryRequestCountApprox &&
                DateTime.Compare(this.ReportDate, scsd.ReportDate) == 0);
        }
    }
}

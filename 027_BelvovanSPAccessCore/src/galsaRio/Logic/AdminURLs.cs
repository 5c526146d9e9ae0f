/*
 * Serializable map from SharePoint URL zone to an administration URL. Lookups return an empty
 * string for zones that were never set.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;


namespace galsaRio.Logic
{
    [Serializable]
    public class AdminURLs
    {
        private Dictionary<SPUrlZone, string> adminUrls = new Dictionary<SPUrlZone, string>();
        public Dictionary<SPUrlZone, string> URLs { get { return adminUrls; } set { adminUrls = value; } }
        /// <summary>
        /// Adds or replaces the URL, so a later call for the same zone overwrites the earlier one.
        /// </summary>
        public void SetUrl(SPUrlZone zone, string url)
        {
            adminUrls[zone] = url;
        }
        public string GetUrl(SPUrlZone zone)
        {
            if (adminUrls.ContainsKey(zone))
            {
                return adminUrls[zone];
            }
            else
            {
                return "";
            }
        }
        public bool Contains(SPUrlZone zone)
        {
            return adminUrls.ContainsKey(zone);
        }
    }
}

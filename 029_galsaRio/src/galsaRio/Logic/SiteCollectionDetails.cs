/*
 * Holds a site's URL, name and Guid plus one boolean flag, all settable.
 */
using System;

namespace galsaRio.Logic
{
    public class SiteCollectionDetails
    {
        public string SiteUrl { get; set; }
        public string SiteName { get; set; }
        public Guid SiteGuid { get; set; }
        public bool IsOneDriveSite { get; set; }
    }
}

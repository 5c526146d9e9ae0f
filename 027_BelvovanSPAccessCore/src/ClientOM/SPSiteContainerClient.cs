using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;
using System;
using System.Linq;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Contains all site objects.
    /// </summary>
    public class SPSiteContainerClient : galsaRio.Logic.SPSiteContainer
    {
        /// <summary>
        /// Access to Site URL
        /// </summary>
        public string URL;

        /// <summary>
        /// Access to site.ID
        /// </summary>
        public Guid guid;

        /// <summary>
        /// The object is representing actual Site from Sharepoint.
        /// </summary>
        public Site Site { get; set; }

    }
}

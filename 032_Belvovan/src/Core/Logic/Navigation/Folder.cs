/*
 * Holds navigation data for one folder in settable members, with a nested Results object that the
 * constructor creates so it exists before any caller uses it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.Client;
using System.Security.Principal;
using System.Security;

namespace Belvovan.Core.Logic.Navigation{
    public class Folder
    {
        public int iCollNodeId;
        public List<string> nameList { get; set; }
        public int iNav { get; set; }
        public string CacheID { get; set; }
        public XmlDocument xmldoc { get; set; }
        public int iWapNodeId { get; set; }
        public XmlNode node { get; set; }
        public string folderType { get; set; }
        public Guid WebId { get; set; }
        public Guid SiteId { get; set; }
        public string topType { get; set; }
        public string Mode { get; set; }
        public string sUser { get; set; }
        public Results fResults { get; set; }
        public Folder()
        {
            // Callers can set fResults.isChldfound directly after construction, with no null
            // check, unless the property has since been set to null.
            fResults = new Results();
        }
        public class Results
        {
            /// <summary>
            /// This is false until something sets it.
            /// </summary>
            public bool isChldfound { get; set; }
            public Results()
            {
            }
        }
    }
    
}

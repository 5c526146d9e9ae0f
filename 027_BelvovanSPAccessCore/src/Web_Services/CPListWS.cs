/*
 * Wraps one SharePoint list. Getters parse attributes of the XML list node from the service on
 * every read, while setters write to the inherited list object. As a result, a value set through
 * Title, Description, ImageUrl or EnableVersioning is not returned by the matching getter. The
 * parent CPWebWS supplies the site ID and the parent web URL.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;
using Belvovan.SPAccessCore.ClientOM;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPListWS : CPListClient
    {
        #region Class Members        
        private XmlNode listNode = null;
        private CPWebWS parentWeb = null;
        XmlDocument xmlDoc = new XmlDocument();
        #endregion

        #region Constructor
        public CPListWS(XmlNode listNode, CPWebWS parentWeb, string siteURL, List list)
            : base(list,false)
        {
            this.parentWeb = parentWeb;
            // parentWeb must not be null, because its site ID is read here.
            this.SiteGuid = parentWeb.GetSiteId();
            this.SiteURL = siteURL;            
            this.listNode = listNode;
        }
        #endregion

        #region Public Interface

        #region IxcCPList Members

        public override IxcCPWeb GetParentWeb()
        {
            return parentWeb;
        }

        public override string ParentWebUrl
        {
            get { return parentWeb.Url; }
            set { throw new NotSupportedException(); }
        }

        public override bool isLibrary()
        {
            // Derived from the parsed BaseType attribute, so a missing or unknown value throws
            // instead of returning false.
            return this.BaseType == Microsoft.SharePoint.SPBaseType.DocumentLibrary;
        }

        public override int ItemCount
        {
            get
            {
                // Parsed again on each read. A missing attribute throws NullReferenceException and
                // a non-integer value throws FormatException.
                return int.Parse(listNode.Attributes["ItemCount"].Value);
            }
        }

        public override string Title
        {
            get
            {
                return listNode.Attributes["Title"].Value;
            }
            set
            {
                list.Title = value;
            }
        }

        public override string Description
        {
            get
            {
                return listNode.Attributes["Description"].Value;
            }
            set
            {
                list.Description = value;
            }
        }

        public override bool Hidden
        {
            get
            {
                // bool.Parse accepts only True or False, in any letter case.
                return bool.Parse(listNode.Attributes["Hidden"].Value);
            }
        }

        public override string ImageUrl
        {
            get
            {
                return listNode.Attributes["ImageUrl"].Value;
            }
            set
            {
                list.ImageUrl = value;
            }
        }

        public override string DefaultViewUrl
        {
            get
            {
                return listNode.Attributes["DefaultViewUrl"].Value;
            }
            // Assignments to DefaultViewUrl, ID and BaseType are ignored, so these getters keep
            // returning the XML values.
            set
            {
            }
        }

        public override Guid ID
        {
            get
            {
                // new Guid accepts the ID with or without braces, and a malformed value throws
                // FormatException.
                return new Guid(listNode.Attributes["ID"].Value);
            }
            set
            {
            }
        }

        public override Microsoft.SharePoint.SPListTemplateType BaseTemplate
        {
            get
            {
                // Enum.Parse accepts either a member name or its numeric value as text, and an
                // unknown value throws ArgumentException.
                return (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), listNode.Attributes["ServerTemplate"].Value);
            }
        }

        public override Microsoft.SharePoint.SPBaseType BaseType
        {
            get
            {
                return (SPBaseType)Enum.Parse(typeof(SPBaseType), listNode.Attributes["BaseType"].Value);
            }
            set
            {
            }
        }

        public override bool EnableVersioning
        {
            get
            {
                return Convert.ToBoolean(listNode.Attributes["EnableVersioning"].Value);
            }
            set
            {
                list.EnableVersioning = value;
            }
        }

        public override DateTime Created
        {
            get
            {
                DateTime dtTime;
                try
                {
                    // First tries a compact form: eight date digits, a space, then 24-hour time
                    // with seconds. On any failure it falls back to culture-based DateTime.Parse,
                    // whose FormatException reaches the caller.
                    dtTime = DateTime.ParseExact(listNode.Attributes["Created"].Value, "yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
                }
                catch
                {
                    dtTime = DateTime.Parse(listNode.Attributes["Created"].Value);
                }
                return dtTime;
            }
        }

        public override string ToString()
        {
            return Title;
        }

        #endregion

        public Guid SiteGuid { get; set; }

        public string SiteURL { get; set; }

        #endregion
    }
}

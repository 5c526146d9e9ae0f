// Stand-in for Microsoft.SharePoint.SPWebEventProperties: what a web event receiver is given (for
// WebAdding, Web is the parent web the new web goes under).
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// NewServerRelativeUrl always equals ServerRelativeUrl here, even though in SharePoint they
    /// differ when a web moves.
    /// </summary>
    public class SPWebEventProperties : SPEventPropertiesBase
    {
        internal SPWebEventProperties(SPEventReceiverType eventType, SPWeb web, Guid webId, Guid parentWebId, string serverRelativeUrl)
            : base(eventType, web.Site.ID)
        {
            Web = web;
            WebId = webId;
            ParentWebId = parentWebId;
            ServerRelativeUrl = serverRelativeUrl;
            NewServerRelativeUrl = serverRelativeUrl;
            SPUser user = web.CurrentUser;
            UserLoginName = user == null ? "" : user.LoginName;
            UserDisplayName = user == null ? "" : user.Name;
        }

        public SPWeb Web { get; private set; }
        public Guid WebId { get; private set; }
        public Guid ParentWebId { get; private set; }
        public string ServerRelativeUrl { get; private set; }
        public string NewServerRelativeUrl { get; private set; }
        public string FullUrl { get { return Web.Site.WebApplication.GetResponseUri(Administration.SPUrlZone.Default).ToString().TrimEnd('/') + ServerRelativeUrl; } }
        public string UserLoginName { get; private set; }
        public string UserDisplayName { get; private set; }
    }
}

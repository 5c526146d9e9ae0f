/*
 * Wraps one site user read from a web-service XML user entry, given as either an XElement or an
 * XmlNode, and copies its ID, name, login, email, admin flag and domain-group flag into fields.
 * When the parent is a CPWebWS, the constructor also binds the base class's csomUser and context
 * to the client-object user with the same ID on that web. Properties return the cached values:
 * Name and DisplayName share one field, and the IsSiteAdmin setter goes through SetIsSiteAdmin.
 * CreateRoleAssignment adds the user to a role through the user-group web service and reloads the
 * web's data.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Schema;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPAccessCore.UserGroup;
namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPUserWS : CPUserClient
    {
        private string logIn;
        private string email;
        private string displayName;
        private bool isDomainGroup;
        private bool isSiteAdmin;
        private int id;
        private IxcCPWeb parentWeb = null;

        public CPUserWS(IxcCPWeb parent, XElement xElement)
        {
            parentWeb = parent;
            // With explicit XAttribute casts, a missing ID, IsDomainGroup or IsSiteAdmin attribute
            // throws, while a missing Name, LoginName or Email gives a null string.
            id = (int)xElement.Attribute("ID");
            displayName = (string)xElement.Attribute("Name");
            isDomainGroup = (bool)xElement.Attribute("IsDomainGroup");
            logIn = (string)xElement.Attribute("LoginName");
            isSiteAdmin = (bool)xElement.Attribute("IsSiteAdmin");
            email = (string)xElement.Attribute("Email");
            CreateCsomUser(parent);
        }

        private void CreateCsomUser(IxcCPWeb parent)
        {
            // For any other parent type, csomUser and context stay unset. GetUserById only builds
            // the client object and runs no query here.
            var webWS = parent as CPWebWS;
            if (webWS != null)
            {
                var web = webWS.GetWeb();
                csomUser = web.GetUserById(id);
                context = webWS.GetContext();
            }
        }

        public CPUserWS( IxcCPWeb parent,XmlNode userNode)
        {
            parentWeb = parent;

            // All six attributes are required here: a missing one makes .Value throw, and text
            // that is not a valid number or boolean makes Parse throw.
            logIn = userNode.Attributes["LoginName"].Value;  
            id = int.Parse(userNode.Attributes["ID"].Value);
            displayName = userNode.Attributes["Name"].Value;
            isSiteAdmin = Boolean.Parse(userNode.Attributes["IsSiteAdmin"].Value);
            isDomainGroup = Boolean.Parse(userNode.Attributes["IsDomainGroup"].Value);
            email = userNode.Attributes["Email"].Value;
            CreateCsomUser(parent);

        }

        public override string Login
        {
            get
            {
                return logIn;
            }
            set
            {
                logIn = value;
            }
        }

        public override string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }
        public override string DisplayName
        {
            get
            {

                return displayName;
            }
            set
            {
                displayName = value;
            }
        }
        public override bool IsDomainGroup
        {
            get
            {
                return isDomainGroup;
            }
            set
            {
                isDomainGroup = value;
            }
        }
        public override int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        public override string Name
        {
            get
            {
                // Name and DisplayName read and write the same field.
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }
        public override IxcCPWeb ParentWeb
        {
            get
            {
                return parentWeb;
            }
            set
            {
                parentWeb = value;
            }
        }
        public override bool IsSiteAdmin
        {
            get
            {
                return isSiteAdmin;
            }
            set
            {
                // This setter does not write isSiteAdmin itself; the change is handed to
                // SetIsSiteAdmin.
                SetIsSiteAdmin(value);
            }
        }
        public override SPPrincipalType PrincipalType
        {
            get
            {
                // A domain group is reported as SecurityGroup, and any other principal as User.
                if (isDomainGroup == false)
                    return SPPrincipalType.User;
                else
                    return SPPrincipalType.SecurityGroup;
            }
        }
        
        public void Update()
        {
            
        }
        public IxcRoleAssignment CreateRoleAssignment(IxcSecurableObject host, IxcRoleDefinition roleDef)
        {
            // Only CPWebWS hosts are supported; any other host falls through to the generic
            // exception below.
            CPWebWS siteWeb = host as CPWebWS;
            if (siteWeb != null)
            {
                using (var groupService = CommonWS.GetUserGroupService(siteWeb.Site.ID, siteWeb.Url))
                {
                    // The role is named by roleDef.Name, and the user is identified by name, login
                    // and email. The using block disposes the service even when the call throws.
                    groupService.AddUserToRole(roleDef.Name, this.Name, this.Login, this.Email, string.Empty);

                    // The web's data is reloaded after the server change, and the returned
                    // assignment pairs that web with this user.
                    siteWeb.LoadWebData();

                    return new CPRoleAssignmentWS(siteWeb, this);
                }
            }
            throw new Exception("failed to create role assignment");
        }

        public void PreDeleteActions()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (parentWeb != null)
                {
                    // Disposing a user also disposes its parent web, so several users that share
                    // one web instance all lead to that same web being disposed.
                    parentWeb.Dispose();
                }
            }
        }
    }
}

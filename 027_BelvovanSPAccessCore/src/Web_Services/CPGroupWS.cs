/*
 * Represents one SharePoint group built from an XML record returned by the UserGroup web service,
 * keeping its ID, name and description in local fields. Construction sets the parent web, which
 * must be a CPWebWS, and prepares a client object model group reference by ID; the membership-flag
 * getters load their values through that reference. Membership changes go through the UserGroup
 * service proxy. ResetParent then reloads the parent web and clears the cached user and group
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;
using System.Xml.Linq;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPAccessCore.UserGroup;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPGroupWS: CPGroupClient
    {
        #region Class Members
        private string name;
        private int id;
        private CPWebWS parentWeb;
        private Guid siteColId;
        private string description;
        #endregion


        #region Constructor
        public CPGroupWS(IxcCPWeb parent, XmlNode xmlNode)
        {
            ParentWeb = parent;
            // A missing ID, Name or Description attribute ends in NullReferenceException, and a
            // non-numeric ID in FormatException. ParentWeb is set first. id is set before
            // CreateCsomGroup, which looks the group up by this ID.
            id = int.Parse(xmlNode.Attributes["ID"].Value);
            name = xmlNode.Attributes["Name"].Value;
            description = xmlNode.Attributes["Description"].Value;

            CreateCsomGroup(parent);
        }

        /// <summary>
        /// Creates the group from an XElement returned by the web service.
        /// </summary>
        public CPGroupWS(IxcCPWeb parent, XElement xElem)
        {
            ParentWeb = parent;

            // These explicit XAttribute conversions behave differently from the XmlNode
            // constructor. A missing ID throws ArgumentNullException, while a missing Name or
            // Description yields null.
            id = (int)xElem.Attribute("ID");
            name = (string)xElem.Attribute("Name");
            description = (string)xElem.Attribute("Description");

            CreateCsomGroup(parent);
        }

        private void CreateCsomGroup(IxcCPWeb parent)
        {
            CPWebWS webopObj = parent as CPWebWS;
            if (webopObj != null)
            {
                // GetById only builds a reference and makes no server call. Properties are fetched
                // later through Load and ExecuteQuery.
                Web web = webopObj.GetWeb();
                csomGroup = web.SiteGroups.GetById(id);
                context =  webopObj.GetContext();
                this.web = web;
            }
        }

        #endregion


        #region Public Interface

        #region IxcCPGroup Members

        public override string Name
        {
            get
            {
                return name;
            }
            set
            {
                // The Name, ID and Description setters change only these fields. Neither the
                // server nor the client object model group is updated.
                name = value;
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

        public override bool CanCurrentUserEditMembership
        {
            get
            {
                // Each read loads this one property and makes its own ExecuteQuery round trip
                // before the base getter returns the value.
                context.Load(csomGroup, g => g.CanCurrentUserEditMembership);
                context.ExecuteQuery();
                return base.CanCurrentUserEditMembership;
            }
        }

        public override bool AllowMembersEditMembership
        {
            get
            {
                context.Load(csomGroup, g => g.AllowMembersEditMembership);
                context.ExecuteQuery();
                return base.AllowMembersEditMembership;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override bool OnlyAllowMembersViewMembership
        {
            get
            {
                context.Load(csomGroup, g => g.OnlyAllowMembersViewMembership);
                context.ExecuteQuery();
                return base.OnlyAllowMembersViewMembership;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override SPObjects.IxcCPMember Owner
        {
            get { throw new NotSupportedException(); }
        }

        public IxcCPWeb ParentWeb
        {
            get
            {
                return parentWeb;
            }

            set
            {
                // A web that is not a CPWebWS throws InvalidCastException. GetUsers uses the site
                // ID cached here, while the other service calls read parentWeb.Site.ID.
                parentWeb = (CPWebWS)value;
                siteColId = parentWeb.GetSiteId();
            }
        }

        public override string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public override SPObjects.IxcCPUserCollection GetUsers()
        {
            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(siteColId, parentWeb.Url))
            {
                // Each call queries the service again. The proxy is disposed once the user
                // collection has been built from the result.
                return new CPUserCollectionWS(userGroupProxy.GetUserCollectionFromGroup(name), (CPWebWS)ParentWeb);
            }
        }

        public override int UserCount()
        {
            // Each use costs one service call, and a null collection counts as 0.
            IxcCPUserCollection iUsers = GetUsers();
            if (iUsers != null)
            {
                return iUsers.Count();
            }
            return 0;
        }
        public override string GetDisplayName(bool addCount)
        {
            #region Get Groups Name with Login and permission
            string groupName = Name;
            // Takes the first role assignment whose member is a group with the same Name. If that
            // assignment has at least one binding, the label becomes the login name followed by
            // the roles in brackets. For example, login name Team Owners with Read and Contribute
            // gives "Team Owners [Read,Contribute]". Otherwise the plain Name is kept.
            var roleAssignmt = ParentWeb.RoleAssignments.Cast<IxcRoleAssignment>().ToList().Find(r => r.Member is IxcCPGroup && r.Member.Name == Name);
            if (roleAssignmt != null)
            {
                IEnumerable<string> roles = roleAssignmt.RoleDefinitionBindings.Select(x => x.Name);
                if (roles != null && roles.Count() > 0)
                    groupName = csomGroup.LoginName + " [" + String.Join(",", roles.ToArray()) + "]";
            } 
            #endregion

            if (addCount)
            {
                // UserCount adds one more service call.
                groupName = SPAccessC.AddCount2Name(groupName, UserCount(), addCount);
            }

            return groupName;
        }

        public Microsoft.SharePoint.Utilities.SPPrincipalType PrincipalType
        {
            get { return Microsoft.SharePoint.Utilities.SPPrincipalType.SharePointGroup; }
        }

        #region PermissionLevel Member Implementation
        public override void RemoveUser(IxcCPUser iUser)
        {
            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parentWeb.Site.ID, parentWeb.Url))
            {
                // Removes the user by group name and login, then reloads the parent and clears the
                // cached lists through ResetParent.
                userGroupProxy.RemoveUserFromGroup(Name, iUser.Login);
            }
            ResetParent(iUser);
        }

        public override void AddUser(string login, string email, string userName, string notes)
        { 
            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parentWeb.Site.ID, parentWeb.Url))
            {
                // The proxy receives the group name, user name, login, email and an empty string.
                // ResetParent gets null because there is no user object to clear.
                userGroupProxy.AddUserToGroup(Name, userName, login, email, String.Empty);
            }
            ResetParent(null);
        }

        public override void AddUser(SPObjects.IxcCPUser iUser)
        { 
            using (UserGroup.UserGroup userGroupProxy = CommonWS.GetUserGroupService(parentWeb.Site.ID, parentWeb.Url))
            {
                userGroupProxy.AddUserToGroup(Name, iUser.Name, iUser.Login,iUser.Email, String.Empty);                
            }
            ResetParent(iUser);
        }

        private void ResetParent(SPObjects.IxcCPUser iUser)
        {
            // The parent is reloaded first so its data reflects the membership change.
            parentWeb.LoadWebData();
            groupUsers = null;// Reset GroupUsers collection
            // The cast throws InvalidCastException for a user that is not a CPUserWS, and this
            // happens after the server has already been changed.
            if (iUser != null)
            {
                ((CPUserWS)iUser).userGroups = null; // Reset User Groups collection
            }
        }
        public void Update()
        { }
        #endregion
        #endregion
        #endregion
    }
}

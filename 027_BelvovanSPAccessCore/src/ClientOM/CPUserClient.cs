/*
 * Wraps a SharePoint client object model user behind the IxcCPUser interface and reads its
 * properties lazily. Each getter checks whether the value has already come back from the server;
 * if it has not, the getter loads only that property and runs one ExecuteQuery round trip. Every
 * load and save uses the ClientContext taken from the wrapped User. The setters of Login, Email,
 * DisplayName, IsDomainGroup, ID and Name throw. CreateRoleAssignment grants a role through the
 * web-service layer when the host is a CPWebWS, and otherwise through client object model role
 * assignments on a web, list or item.
 */
using System;
using galsaRio.Logic;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using System.Security.Permissions;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Taxonomy;
using xcStandardLib;


namespace Belvovan.SPAccessCore.ClientOM
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class CPUserClient : CPBaseObject<User>, IxcCPUser, IDisposable
    {
        public User csomUser;
        public ClientContext context;
        int id;
        CPWebClient parentWeb;
        /// <summary>
        /// Cache for Groups: it stays null until the first read and then holds the fetched
        /// collection for the life of this wrapper.
        /// </summary>
        public Web_Services.CPGroupCollectionWS userGroups = null;

        /// <summary>
        /// Leaves csomUser and context null, so both must be assigned before any property or method
        /// here is used.
        /// </summary>
        public CPUserClient() { }
        public CPUserClient(User auser, CPWebClient parentWeb)
        {
            this.parentWeb = parentWeb;
            this.csomUser = auser;
            // The cast requires the user to come from a ClientContext; any other runtime context
            // type makes the constructor throw InvalidCastException.
            context = (ClientContext)auser.Context;
        }
        public override User GetSharePointObject()
        {
            return csomUser;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources only on an explicit Dispose, and only when a context exists. The
        /// parent web wrapper is disposed before the context.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                if (context != null)
                {
                    if (parentWeb != null)
                        parentWeb.Dispose();
                    context.Dispose();
                }
        }

        #region Properties

        public virtual string Login
        {
            get
            {
                // Lazy load: on the first read the login is not available, so a single-property
                // load and one round trip run; later reads return the cached value without a
                // server call.
                if (!csomUser.IsPropertyAvailable("LoginName"))
                {
                    context.Load(csomUser, u => u.LoginName);
                    context.ExecuteQuery();
                }
                return csomUser.LoginName;
            }
            set { throw new NotImplementedException(); }
        }

        public virtual string Email
        {
            get
            {
                if (!csomUser.IsPropertyAvailable("Email"))
                {
                    context.Load(csomUser, u => u.Email);
                    context.ExecuteQuery();
                }
                return csomUser.Email;
            }
            set { throw new NotImplementedException(); }
        }

        public virtual string DisplayName
        {
            get
            {
                // DisplayName and Name both return the user's Title, and each loads it if needed.
                if (!csomUser.IsPropertyAvailable("Title"))
                {
                    context.Load(csomUser, u => u.Title);
                    context.ExecuteQuery();
                }
                return csomUser.Title;
            }
            set { throw new NotImplementedException(); }
        }

        public virtual bool IsDomainGroup
        {
            // Goes through PrincipalType, so the first read can cost a server round trip.
            get { return this.PrincipalType == Microsoft.SharePoint.Utilities.SPPrincipalType.SecurityGroup; }
            set { throw new NotImplementedException(); }
        }

        public virtual int ID
        {
            get
            {
                if (!csomUser.IsPropertyAvailable("Id"))
                {
                    context.Load(csomUser, u => u.Id);
                    context.ExecuteQuery();
                }
                return csomUser.Id;
            }
            set { throw new NotImplementedException(); }
        }

        public virtual string Name
        {
            get
            {
                if (!csomUser.IsPropertyAvailable("Title"))
                {
                    context.Load(csomUser, u => u.Title);
                    context.ExecuteQuery();
                }
                return csomUser.Title;
            }
            set { throw new NotImplementedException(); }
        }

        public virtual Belvovan.SPObjects.IxcCPWeb ParentWeb
        {
            get
            {
                // When no parent web was supplied, this wraps the context's own Web and keeps it
                // for later reads and for Dispose.
                if (parentWeb == null)
                    parentWeb = new CPWebClient(context, context.Web);

                return parentWeb;
            }
            set { parentWeb = (CPWebClient)value; }
        }

        private bool IsSystemAccount
        {
            // Reading Login can itself trigger a load, so this check can cost a round trip.
            get { return Login == galsaRio.Logic.NamesVault.SystemAccount; }
        }

        public virtual bool IsSiteAdmin
        {
            get
            {
                // Domain groups and the account named by NamesVault.SystemAccount report false
                // without loading IsSiteAdmin.
                if (IsDomainGroup || IsSystemAccount) return false;

                if (!csomUser.IsPropertyAvailable("IsSiteAdmin"))
                {
                    context.Load(csomUser, u => u.IsSiteAdmin);
                    context.ExecuteQuery();
                }
                return csomUser.IsSiteAdmin;
            }
            set
            {
                SetIsSiteAdmin(value);
            }
        }

        /// <summary>
        /// Persists at once: the flag is set, Update is queued and ExecuteQuery sends both in one
        /// request.
        /// </summary>
        public void SetIsSiteAdmin(bool value)
        {
            csomUser.IsSiteAdmin = value;
            csomUser.Update();
            context.ExecuteQuery();
        }

        public Belvovan.SPObjects.IxcCPGroupCollection Groups
        {
            get
            {
                // The first read fetches the groups through the web-service layer, using the login
                // and parent web; later reads reuse the cached collection.
                if (this.userGroups == null)
                    userGroups = Web_Services.CommonWS.GetUserGroups(Login, this.ParentWeb, this.userGroups);

                return this.userGroups;
            }
        }

        public virtual SPPrincipalType PrincipalType
        {
            get
            {
                if (!csomUser.IsObjectPropertyInstantiated("PrincipalType"))
                {
                    context.Load(csomUser, u => u.PrincipalType);
                    context.ExecuteQuery();
                }
                // Converts the client enum to the server SPPrincipalType by member name, so a
                // value of SecurityGroup becomes SPPrincipalType.SecurityGroup. Enum.Parse throws
                // ArgumentException if a name has no server counterpart.
                return (SPPrincipalType)(Enum.Parse(typeof(SPPrincipalType), csomUser.PrincipalType.ToString()));
            }
        }

        public void Update()
        {
            // Sends any pending changes to the user; it does nothing when no user is wrapped.
            if (csomUser != null)
            {
                csomUser.Update();
                context.ExecuteQuery();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gives this user the role roleDef on host and returns a wrapper for the new assignment. A
        /// web-service host takes the first branch; a web, list or item client takes the client
        /// object model path below.
        /// </summary>
        public Belvovan.SPObjects.IxcRoleAssignment CreateRoleAssignment(Belvovan.SPObjects.IxcSecurableObject host, Belvovan.SPObjects.IxcRoleDefinition roleDef)
        {
            IxcCPWeb webWS = host as Web_Services.CPWebWS;
            if (webWS != null)
            {
                // The service is scoped to the host's site ID and URL and is disposed when the
                // using block ends.
                using (UserGroup.UserGroup service = Web_Services.CommonWS.GetUserGroupService(webWS.Site.ID, webWS.Url))
                {
                    service.AddUserToRole(roleDef.Name, this.Name, this.Login, this.Email, string.Empty);
                    Web_Services.CPWebWS webClient = (Web_Services.CPWebWS)webWS;
                    // Web data is reloaded after the grant, before the assignment wrapper is built
                    // on that web.
                    webClient.LoadWebData();
                    return new Web_Services.CPRoleAssignmentWS(webClient, this);
                }
            }

            RoleAssignment csomRoleAssignment = null;
            CPWebClient client = host as CPWebClient;
            CPListClient listClient = host as CPListClient;
            CPListItemClient itemClient = host as CPListItemClient;

            RoleDefinition csomRoleDef = null;
            var roleDefinitionBindingCollection = (RoleDefinitionBindingCollection)null;
            CPRoleDefinitionClient defClient = roleDef as CPRoleDefinitionClient;

            // A client role definition is used as is. Any other definition is looked up by name in
            // the role definitions of the web that owns the host.
            if (defClient != null)
            {
                csomRoleDef = defClient.GetSharePointObject();
            }
            else
            {
                Web web = null;
                if (client != null)
                {
                    web = client.GetWeb();
                }
                else if (listClient != null)
                {
                    web = ((CPWebClient)(listClient.ParentWeb)).GetWeb();
                }
                else
                {
                    web = ((CPWebClient)(itemClient.GetParentWeb())).GetWeb();
                }

                // GetByName only queues the lookup; it runs in the same request as the role
                // assignment add below.
                csomRoleDef = web.RoleDefinitions.GetByName(roleDef.Name);
            }

            // The binding collection must share the role definition's context so that it can be
            // sent with the add.
            roleDefinitionBindingCollection = new RoleDefinitionBindingCollection(csomRoleDef.Context);
            roleDefinitionBindingCollection.Add(csomRoleDef);

            if (client != null)
            {
                csomRoleAssignment = client.GetWeb().RoleAssignments.Add(this.getUser(), roleDefinitionBindingCollection);
            }
            else if (listClient != null)
            {
                csomRoleAssignment = listClient.GetList().RoleAssignments.Add(this.getUser(), roleDefinitionBindingCollection);
            }
            else if (itemClient != null)
            {
                csomRoleAssignment = itemClient.GetItem().RoleAssignments.Add(this.getUser(), roleDefinitionBindingCollection);
            }

            // One round trip sends the queued role lookup and the add together.
            context.ExecuteQuery();

            // Clearing the cached role assignments makes the next read on that list or item fetch
            // them again, so the new assignment is included.
            if (listClient != null)
            {
                listClient.cachedRoleAssignments = null;
            }
            else if (itemClient != null)
            {
                itemClient.cachedRoleAssignments = null;
            }

            // ParentWeb may create a web wrapper from the context if none was set.
            return new CPRoleAssignmentClient(csomRoleAssignment, (CPWebClient)ParentWeb);

        }

        public User getUser()
        {
            return csomUser;
        }

        public void PreDeleteActions()
        {
        }
        #endregion Methods

        public string UserId
        {
            get
            {
                string userId = string.Empty;
                if (!csomUser.IsPropertyAvailable("UserId"))
                {
                    context.Load(csomUser, u => u.UserId);
                    context.ExecuteQuery();
                }
                // Yields an empty string when the user has no UserId or its NameId is null or
                // empty; otherwise it returns NameId.
                if (csomUser.UserId != null)
                    if (!string.IsNullOrEmpty(csomUser.UserId.NameId))
                        userId = csomUser.UserId.NameId;

                return userId;
            }
        }

        public string Sid
        {
            // Returns an empty string for every user.
            get { return string.Empty; }
        }
    }
}

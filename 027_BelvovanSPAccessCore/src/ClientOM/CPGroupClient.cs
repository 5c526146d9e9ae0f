/*
 * Wraps SharePoint client object model groups behind the IxcCPGroup and IxcCPGroupCollection
 * interfaces. CPGroupClient holds a CSOM group with its ClientContext and Web. Its getters fetch a
 * missing field in one round trip when first read. User additions and removals are only queued on
 * the group's Users collection until a later ExecuteQuery sends them. CreateRoleAssignment chooses
 * a web-service path or a CSOM path from the host's runtime type. CPGroupCollectionClient either
 * takes a prepared list of wrappers or loads a web's site groups in one query, then answers
 * lookups from that in-memory list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Utilities;
using System.Security.Permissions;
using System.Data.SqlClient;
using System.Data;

namespace Belvovan.SPAccessCore.ClientOM
{
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public partial class CPGroupClient : CPBaseObject<Microsoft.SharePoint.Client.Group>, IxcCPGroup
		{
		/// <summary>
		/// The wrapped CSOM group; most members read or change it, so it must be set before they
		/// are used.
		/// </summary>
		public Microsoft.SharePoint.Client.Group csomGroup;
		public Microsoft.SharePoint.Client.ClientContext context;
		public Microsoft.SharePoint.Client.Web web;

		public CPGroupClient()
		{			
		}

		public CPGroupClient(Microsoft.SharePoint.Client.Group csomGroup)
		{
			this.csomGroup = csomGroup;
			// The context comes from the group itself, so every query issued here runs on the
			// context that produced the group; the cast requires it to be a ClientContext.
			this.context = (Microsoft.SharePoint.Client.ClientContext)csomGroup.Context;
			// Only ParentWeb reads this field, and its setter can replace it.
			this.web = context.Web;
		}

		public override Microsoft.SharePoint.Client.Group GetSharePointObject()
		{
			return this.csomGroup;
		}

		#region IxcCPGroup Members

		public virtual string Name
		{
			get
			{
				// The round trip happens only when LoginName is not yet loaded; once loaded it
				// stays available on this object, so later reads stay local.
				if (!csomGroup.IsPropertyAvailable("LoginName"))
				{
					context.Load(csomGroup,
						 u => u.LoginName);
					context.ExecuteQuery();
				}
				return csomGroup.LoginName;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public virtual int ID
		{
			get
			{
				if(!csomGroup.IsPropertyAvailable("Id"))
				{
					context.Load(csomGroup, gr => gr.Id);
					context.ExecuteQuery();
				}
				return csomGroup.Id;
			}
			set {
				throw new NotSupportedException();
			}
		}
		
		private string description;
		/// <summary>
		/// No load step is made here, so the property must already have been loaded on this group
		/// before it is read.
		/// </summary>
		public virtual bool CanCurrentUserEditMembership
		{
			get
			{
				return csomGroup.CanCurrentUserEditMembership;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public virtual bool AllowMembersEditMembership
		{
			get
			{
				return csomGroup.AllowMembersEditMembership;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public virtual bool OnlyAllowMembersViewMembership
		{
			get
			{
				return csomGroup.OnlyAllowMembersViewMembership;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public virtual IxcCPMember Owner
		{
			get
			{
				return new CPMemberClient(csomGroup);
			}
		}
		/// <summary>
		/// Cache behind the Users property; AddUser and RemoveUser set it to null so the next read
		/// builds a fresh wrapper.
		/// </summary>
		public IxcCPUserCollection groupUsers;
		public virtual IxcCPUserCollection GetUsers()
		{
			// Builds a new wrapper on every call, around a new ParentWeb wrapper.
			return new CPUserCollectionClient(csomGroup.Users,(CPWebClient)ParentWeb);
		}

		public virtual int UserCount()
		{
			// LoadUsers is relied on to fill csomGroup.Users before Count is read.
			LoadUsers();
			return csomGroup.Users.Count;
		}

		public virtual string GetDisplayName(bool AddCount)
		{
			string name = this.Name;
			// Finds the first role assignment on the parent web whose member is a group with the
			// same name as this one.
			var roleAssign = ParentWeb.RoleAssignments.Cast<IxcRoleAssignment>().ToList().Find(r => r.Member is IxcCPGroup && r.Member.Name == this.Name);
			if (roleAssign != null)
			{
				var roles = from x in roleAssign.RoleDefinitionBindings
							select x.Name;
				if (roles != null && roles.Count() > 0)
				{
					// For example, a group named Editors bound to Contribute and Read becomes
					// "Editors [Contribute,Read]"; LoginName is already loaded here by the Name
					// read above.
					name = String.Format("{0} [{1}]", this.csomGroup.LoginName, String.Join(",", roles.ToArray()));
				}
			}

			if (AddCount)
			{
				// Users are loaded only when a count is requested, so a plain display name costs
				// no user query.
				this.LoadUsers();
				name = SPAccessC.AddCount2Name(name, this.csomGroup.Users.Count, AddCount);
			}
			return name;
		}

		public virtual IxcCPWeb ParentWeb
		{
			get
			{
				// A new wrapper is created on each read, built from the context's site and the
				// current web field.
				return new CPWebClient(this.context.Site, this.web);
			}
			set
			{
				CPWebClient cW = (CPWebClient)value;
				this.web = cW.GetWeb();
			}
		}

		#endregion
		#region IxcPrincipal Members


		public SPPrincipalType PrincipalType
		{
			get { return SPPrincipalType.SharePointGroup; }
		}

		#endregion
		#region IxcCPGroup Members

		public virtual void RemoveUser(IxcCPUser iUser)
		{
			// Cleared first so the cached Users wrapper does not keep showing the removed user.
			this.groupUsers = null;
			Microsoft.SharePoint.Client.User user = ((CPUserClient)iUser).GetSharePointObject();
			// Only queues the removal; nothing reaches the server until ExecuteQuery runs on the
			// same context.
			csomGroup.Users.Remove(user);
		}

		public virtual void AddUser(string loginName, string email, string name, string notes)
		{
			this.groupUsers = null;
            UserCreationInformation userInfo = new UserCreationInformation();
			userInfo.LoginName = loginName;
			userInfo.Email = email;
			userInfo.Title = name;
			// Queued like RemoveUser; the user is created or added when the context next executes.
			csomGroup.Users.Add(userInfo);
		}

        public virtual void AddUser(IxcCPUser iUser)
        {
            this.groupUsers = null;
            UserCreationInformation userInfo = new UserCreationInformation();
            userInfo.LoginName = iUser.Login;
            userInfo.Email = iUser.Email;
            userInfo.Title = iUser.Name;
            csomGroup.Users.Add(userInfo);
        }

		public void Update()
		{
			// Queues the group update without sending it.
			this.csomGroup.Update();
        }

        public IxcRoleAssignment CreateRoleAssignment(IxcSecurableObject host, IxcRoleDefinition roleDef)
        {
            // The web-service path applies only when the host is a web wrapped by CPWebWS; other
            // hosts fall through to CSOM.
            IxcCPWeb ixcWeb = host as IxcCPWeb;

            if (ixcWeb != null)
            {
                Belvovan.SPAccessCore.Web_Services.CPWebWS wsWeb = ixcWeb as Belvovan.SPAccessCore.Web_Services.CPWebWS;

                if (wsWeb != null)
                {
                    using (Belvovan.SPAccessCore.UserGroup.UserGroup soap = Belvovan.SPAccessCore.Web_Services.CommonWS.GetUserGroupService(ixcWeb.Site.ID, ixcWeb.Url))
                    {
                        // The SOAP call identifies both the role and the group by name, then the
                        // web data is reloaded so the new assignment appears in later reads.
                        soap.AddGroupToRole(roleDef.Name, this.Name);
                        wsWeb.LoadWebData();
                        return new Belvovan.SPAccessCore.Web_Services.CPRoleAssignmentWS(wsWeb, this);
                    }
                }                
            }

            Microsoft.SharePoint.Client.RoleAssignment newAssign = null;
			CPWebClient webClient = host as CPWebClient;
            CPListClient listClient = host as CPListClient;
            CPListItemClient itemClient = host as CPListItemClient;
            RoleDefinition role=null;
			RoleDefinitionBindingCollection roleBindingCollection=null;

			// A CSOM role definition is used as it is; any other kind is looked up by name on the
			// web that owns the host.
			CPRoleDefinitionClient clientRoleDef = roleDef as CPRoleDefinitionClient;
            if (clientRoleDef != null)
            {
                role = clientRoleDef.GetSharePointObject();
            }
            else
            {
                Web web = null;
                if (webClient != null)
                {
                    web = webClient.GetWeb();
                }
                else if (listClient != null)
                {
                    web = ((CPWebClient)listClient.ParentWeb).GetWeb();
                }
                else
                {
                    // Reached for any host that is neither a web nor a list wrapper, which is
                    // taken to be a list item.
                    web = ((CPWebClient)itemClient.GetParentWeb()).GetWeb();
                }

                role = web.RoleDefinitions.GetByName(roleDef.Name);
            }
			
			// The binding collection is built on the role's own context so it can travel in the
			// same request as the role.
			roleBindingCollection = new RoleDefinitionBindingCollection((Microsoft.SharePoint.Client.ClientContext)role.Context);
			roleBindingCollection.Add(role);
			
			if (webClient != null)
			{
				newAssign = webClient.GetWeb().RoleAssignments.Add(this.csomGroup, roleBindingCollection);
			}
            else if (listClient != null)
            {
                newAssign = listClient.GetList().RoleAssignments.Add(this.csomGroup, roleBindingCollection);
            }
            else if (itemClient != null)
            {
                newAssign = itemClient.GetItem().RoleAssignments.Add(this.csomGroup, roleBindingCollection);
            }

			// One round trip sends the role lookup, the binding and the new assignment together,
			// along with any changes still queued on this context, such as pending AddUser calls.
			this.context.ExecuteQuery();

            // The list or item keeps its role assignments in cachedRoleAssignments; clearing it makes the next read
            // fetch them again so the new group shows up.
            if (listClient != null)
            {
                listClient.cachedRoleAssignments = null;
            }
            else if (itemClient != null)
            {
                itemClient.cachedRoleAssignments = null;
            }

			// The returned wrapper refers to the web of this group, not to the host.
			return new CPRoleAssignmentClient(newAssign,(CPWebClient)ParentWeb);
		}
		#endregion
		#region IxcCPGroup Members


		public virtual string Description
		{
			get
			{
				if (!csomGroup.IsPropertyAvailable("Description"))
				{
					context.Load(csomGroup, gr => gr.Description);
					context.ExecuteQuery();
				}
				return csomGroup.Description;
			}
			set
			{
				// Unlike AddUser, setting the description updates the server at once with its own
				// round trip.
				csomGroup.Description = value;
				csomGroup.Update();
				context.ExecuteQuery();
			}
		}


		#endregion

		public IxcCPUserCollection Users
		{
			get
			{
				// Built lazily once and reused until a user change clears the cache.
				if (this.groupUsers == null)
				{
					this.groupUsers = this.GetUsers();
				}
				return this.groupUsers;
			}
		}
	}

	public partial class CPGroupCollectionClient : IxcCPGroupCollection
	{
		private List<CPGroupClient> groups = new List<CPGroupClient>();
		/// <summary>
		/// Set only by the constructor that loads site groups; RemoveById changes the server
		/// collection only when it is set.
		/// </summary>
		private Microsoft.SharePoint.Client.GroupCollection clientGroups;
		private CPWebClient parentWeb;
		private Microsoft.SharePoint.Client.ClientContext context;

		public CPGroupCollectionClient(Microsoft.SharePoint.Client.ClientContext context,IEnumerable<CPGroupClient> grouplist,CPWebClient parentWeb)
		{
			this.context = context;
			// The sequence is copied, so later changes to the caller's source do not affect this
			// collection.
			this.groups = grouplist.ToList();
			this.parentWeb = parentWeb;
		}

		/// <summary>
		/// The site groups of the web.
		/// </summary>
		public CPGroupCollectionClient(Microsoft.SharePoint.Client.ClientContext context, CPWebClient parentWeb)
		{
			this.context = context;
			this.parentWeb = parentWeb;
			// SiteGroups holds every group of the site collection, not only those with permissions
			// on this web.
			this.clientGroups = parentWeb.GetSharePointObject().SiteGroups;
			context.Load(clientGroups);
			context.ExecuteQuery();
			// One wrapper per loaded group, all sharing the same context.
			this.groups = clientGroups.Select(g => new CPGroupClient(g)).ToList();
		}

		#region IxcCPGroupCollection Members

		public IxcCPGroup this[string name]
		{
			// Reading Name may cost a round trip per group until a match is found; returns null
			// when no group has that name.
			get { return groups.FirstOrDefault(group => group.Name == name); }
		}

		public IxcCPGroup this[int index]
		{
			get { return this.groups[index]; }
		}

		public IxcCPGroup GetByID(int id)
		{
			// Same linear scan by ID, returning null when no group matches.
			return groups.FirstOrDefault(g => g.ID == id);
		}

		#endregion
		#region IEnumerable<IxcCPGroup> Members

		public IEnumerator<IxcCPGroup> GetEnumerator()
		{
			return this.groups.Cast<IxcCPGroup>().GetEnumerator();
		}

		#endregion
		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.groups.Cast<IxcCPGroup>().GetEnumerator();
		}

		#endregion
		#region IxcCPGroupCollection Members

		public void Add(IxcCPGroup group)
		{
			
		}

		public void Add(string name, IxcPrincipal owner, IxcCPUser defaultUser, string description)
		{
			
		}

		public void RemoveById(int id)
		{
			// The in-memory groups list keeps the entry, so the indexers can still return the
			// group after removal.
			CPGroupClient group = this.GetByID(id) as CPGroupClient;
			if (clientGroups != null)
			{
				clientGroups.Remove(group.GetSharePointObject());
			}
			// Runs even when clientGroups is null, which then sends whatever else is pending on
			// the context.
			context.ExecuteQuery();
		}

		public IxcCPGroupCollection GetCollection(int[] groupIds)
		{
			// Reads the ID of every group in this collection, which may load IDs one group at a
			// time.
			List<CPGroupClient> selectedGroups = groups.Where(i => groupIds.Contains(i.ID)).ToList();
			// The result starts as a fresh collection loaded from the parent web, and each match
			// is then passed to its Add.
			CPGroupCollectionClient resColl = new CPGroupCollectionClient(context,parentWeb);
			foreach (IxcCPGroup group in selectedGroups)
			{
				resColl.Add(group);
			}
			return resColl;
		}

		public IxcCPGroupCollection GetCollection(string[] names)
		{
			// Matches names exactly and is case sensitive, because string comparison uses the
			// default equality.
			List<CPGroupClient> selectedGroups = groups.Where(i => names.Contains(i.Name)).ToList();
			CPGroupCollectionClient resColl = new CPGroupCollectionClient(context,parentWeb);
			foreach (IxcCPGroup group in selectedGroups)
			{
				resColl.Add(group);
			}
			return resColl;			
		}

		#endregion
	}

}

/*
 * Wraps a SharePoint group for the IxcCPGroup and IxcPrincipal interfaces, giving its properties,
 * its member users and role assignment. The wrapped SPGroup is kept in a field and returned by
 * both GetSharePointObject and GetGroup. User arguments must be CPUser instances, since they are
 * cast to reach the SPUser inside. Reading the users logs any failure and hands back a collection
 * built over null instead of throwing, while a changed description reaches SharePoint only after
 * Update.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Belvovan.SPAccessCore
{
    public class CPGroup : CPBaseObject<SPGroup>, Belvovan.SPObjects.IxcCPGroup, Belvovan.SPObjects.IxcPrincipal
    {
        private SPGroup spGroup;
        public CPGroup(SPGroup gr)
        {
            this.spGroup = gr;
        }
        public override SPGroup GetSharePointObject()
        {
            return this.spGroup;
        }
        public string Name
        {
            get { return this.spGroup.Name; }
            set { throw new NotImplementedException(); }
        }
        public int ID
        {
            get { return this.spGroup.ID; }
            set { throw new NotImplementedException(); }
        }
        public bool CanCurrentUserEditMembership { get { return this.spGroup.CanCurrentUserEditMembership; } }
        public bool AllowMembersEditMembership 
        {
            get { return this.spGroup.AllowMembersEditMembership; }
            set { throw new NotImplementedException(); }
        }

        public bool OnlyAllowMembersViewMembership 
        {
            get { return this.spGroup.OnlyAllowMembersViewMembership; }
            set { throw new NotImplementedException(); }
        }
        
        public Belvovan.SPObjects.IxcCPMember Owner { get { return new CPMember(this.spGroup.Owner); } }
        public Belvovan.SPObjects.IxcCPUserCollection GetUsers()
        {
            // Any exception while reading the users is written to the trace at Error level under
            // the SPAccessC switch, and a collection wrapping null is returned in place of the
            // real one.
            try
            {
                return new CPUserCollection(spGroup.Users);
            }
            catch (Exception xe)
            {
                CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Failed with exception:"+xe, SPAccessC.SPAccessSwitch);
                return new CPUserCollection(null);
            }
        }

        public int UserCount()
        {
            // Reads Users.Count directly, so unlike GetUsers a failure here reaches the caller.
            return spGroup.Users.Count;
        }
        public string GetDisplayName(bool AddCount)
        {
            return SPAccessC.GetDisplayName(spGroup, AddCount, false, spGroup.ParentWeb);
        }
        public Belvovan.SPObjects.IxcCPWeb ParentWeb
        {
            get { return new CPWeb(spGroup.ParentWeb.Site, spGroup.ParentWeb); }
            set { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Constant, since this wrapper always holds a group; CPGroupCollection.Add relies on it to
        /// tell group owners from user owners.
        /// </summary>
        public SPPrincipalType PrincipalType { get { return SPPrincipalType.SharePointGroup; } }
        public string Description
        {
            get
            {
                return spGroup.Description;
            }
            set
            {
                this.spGroup.Description = value;
            }
        }
        public Belvovan.SPObjects.IxcCPUserCollection Users
        {
            get {
                            // Same fallback as GetUsers: log the exception and return a wrapper
                            // around null.
                            try
                            {
                                return new CPUserCollection(spGroup.Users);
                            }
                            catch (Exception xe)
                            {
                                CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Failed with exception:" + xe, SPAccessC.SPAccessSwitch);
                                return new CPUserCollection(null);
                            }
                        }
        }
        public void RemoveUser(Belvovan.SPObjects.IxcCPUser iUser)
        {
            // iUser must be a CPUser; any other implementation fails the cast.
            SPUser user = ((CPUser)iUser).GetSharePointObject();
            spGroup.RemoveUser(user);
        }
        public void AddUser(string loginName, string email, string name, string notes)
        {
            this.spGroup.AddUser(loginName, email, name, notes);
        }
        public void AddUser(Belvovan.SPObjects.IxcCPUser iUser)
        {
            SPUser user = ((CPUser)iUser).GetSharePointObject();
            spGroup.AddUser(user);
        }
        public void Update()
        {
            this.spGroup.Update();
        }
        public SPGroup GetGroup()
        {
            return this.spGroup;
        }
        public Belvovan.SPObjects.IxcRoleAssignment CreateRoleAssignment(Belvovan.SPObjects.IxcSecurableObject host, Belvovan.SPObjects.IxcRoleDefinition roleDef)
        {
            // Creates an assignment for this group, binds roleDef to it, then adds it to host's
            // role assignments and returns that same assignment. The bindings collection is cast
            // to CPRoleDefinitionBindingCollection, so it must be that type.
            Belvovan.SPObjects.IxcRoleAssignment assignment = new CPRoleAssignment(new SPRoleAssignment(GetGroup()));
            ((CPRoleDefinitionBindingCollection)assignment.RoleDefinitionBindings).Add(roleDef);
            host.RoleAssignments.Add(assignment);
            return assignment;
        }
    }
}

/*
 * Wraps one client-object-model role assignment behind IxcRoleAssignment and takes its client
 * context from the assignment itself, so each property read can run its own load-and-execute round
 * trip. RoleDefinitionBindings and Member each query the server on every access and build a fresh
 * wrapper. Update sends the assignment's pending change at once. The parent web passed in goes to
 * user wrappers and is set on any resolved principal, which keeps members tied to the web they
 * were read from.
 */
using Microsoft.SharePoint;
using clientOM = Microsoft.SharePoint.Client;
using Belvovan.CPCommon;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
    public class CPRoleAssignmentClient : IxcRoleAssignment
    {
        private clientOM.RoleAssignment roleAssignment;
        private clientOM.ClientContext context;
        private CPWebClient parentWeb;

        public CPRoleAssignmentClient(clientOM.RoleAssignment roleAssignment, CPWebClient parentWeb)
        {
            this.roleAssignment = roleAssignment;
            // The assignment's own context is cast to ClientContext and every later query goes
            // through it. An assignment from any other kind of context makes this cast throw
            // InvalidCastException.
            this.context = (clientOM.ClientContext)roleAssignment.Context;
            this.parentWeb = parentWeb;
        }

        public CPRoleAssignmentClient(Belvovan.SPObjects.IxcPrincipal principal)
        {
            
        }

        /// <summary>
        /// The permission levels the assignment gives.
        /// </summary>
        public IxcRoleDefinitionBindingCollection RoleDefinitionBindings
        {
            get
            {
                // The bindings are reloaded on each get, so every read of this property costs one
                // server round trip.
                context.Load(roleAssignment.RoleDefinitionBindings);
                context.ExecuteQuery();
                return new CPRoleDefinitionBindingCollectionClient(context, roleAssignment.RoleDefinitionBindings);
            }
        }

        public Belvovan.SPObjects.IxcPrincipal Member
        {
            get 
            {
                IxcPrincipal rolePrincipal = null;
                
				// Only these four member fields are requested. PrincipalType picks the wrapper
				// below, and LoginName feeds the error trace.
				context.Load(roleAssignment.Member, p => p.LoginName, p => p.PrincipalType, p => p.Title, p=>p.Id);
                context.ExecuteQuery();
                // Only groups and users are wrapped. Any other principal type leaves the
                // result null and is logged as not found.
                if (roleAssignment.Member.PrincipalType == clientOM.Utilities.PrincipalType.SharePointGroup)
                {
                    // The member proxy is typed Principal, so a site group is cast through the context.
                    rolePrincipal = new CPGroupClient(context.CastTo<clientOM.Group>(roleAssignment.Member));
                }
                else if (roleAssignment.Member.PrincipalType == clientOM.Utilities.PrincipalType.SecurityGroup)
                {
                    // A security group is wrapped only when the member proxy already is a Group
                    // instance. Otherwise the as-cast gives null and the member is traced as not
                    // found.
                    clientOM.Group spGroup = roleAssignment.Member as clientOM.Group;
                    if (spGroup != null)
                        rolePrincipal = new CPGroupClient(spGroup);
                }
                else if (roleAssignment.Member.PrincipalType == clientOM.Utilities.PrincipalType.User)
                {
                    // The same rule applies to users: the proxy must already be a User instance
                    // for a wrapper to be built.
                    clientOM.User spUser = roleAssignment.Member as clientOM.User;
                    if (spUser != null)
                        rolePrincipal = new CPUserClient(spUser,parentWeb);
                }

                // Setting ParentWeb on the resolved wrapper binds group wrappers, which are built
                // without a web, to this assignment's web as well.
                if (rolePrincipal == null)
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Could not find the principal '{0}' in site users", roleAssignment.Member.LoginName), SPAccessC.SPAccessSwitch);
                else
                    rolePrincipal.ParentWeb = parentWeb;
                return rolePrincipal;
            }
        }

        /// <summary>
        /// Update only queues the change on the context, and ExecuteQuery commits it, so each call
        /// is one round trip.
        /// </summary>
        public void Update()
        {
            roleAssignment.Update();
            context.ExecuteQuery();
        }
    }
}

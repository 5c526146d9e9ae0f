using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Runtime.Serialization;

namespace Brabefen.CloudHelper.AuthenticationService.Models
{
    #region Data Access Support Classes

    /// <summary>
    /// The Data Transfer Object used from the Authentication service to transfer the context of the authenticated user to client application.
    /// </summary>
    [DataContract]
    public class UserContextDTO
    {
        /// <summary>
        /// Gets or sets the current tenant that is associated with the logged in user, including permissions that only apply to the current tenant.
        /// </summary>
        /// <value>
        /// The current tenant of the current session.
        /// </value>
        [DataMember]
        public String CurrentTenant { get; set; }

        /// <summary>
        /// Gets or sets the session identifier.
        /// </summary>
        /// <value>
        /// The session identifier which is a combination of the logged in user and a specified tenant.
        /// </value>
        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identififer for the logged in user.
        /// </value>
        [DataMember]
        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        [DataMember]
        public String UserName { get; set; }

        /// <summary>
        /// Gets or sets the roles that the user has been assigned.
        /// </summary>
        /// <value>
        /// The roles associated with the current user.
        /// </value>
        [DataMember]
        public List<Guid> UserRoles { get; set; }

        /// <summary>
        /// Gets or sets the correlation identifier.
        /// </summary>
        /// <value>
        /// The correlation identifier.
        /// </value>
        [DataMember]
        public String CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets the language the system should render texts when it resolves resource files.
        /// </summary>
        /// <value>
        /// The UI language ISO code.
        /// This is just like the Locale class; e.g. "en_US" or "es".
        /// </value>
        [DataMember]
        public String Language { get; set; }

        /// <summary>
        /// Determines whether the current tenant is known.
        /// </summary>
        /// <returns>True if a current tenant is set; otherwise false.</returns>
        public Boolean ContextIsKnown()
        {
            // An empty string counts as known; only null means no tenant.
            return CurrentTenant != null;
        }


        /// <summary>
        /// Determines whether [is user in role] [the specified role identifier].
        /// </summary>
        /// <param name="roleId">The role identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is user in role] [the specified role identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUserInRole(Guid roleId)
        {
            // A null or empty role list means the user is in no role, never an exception.
            List<Guid> roles = UserRoles;
            if ( roles == null || roles.Count == 0 ) return false;
            foreach (Guid role in roles)
            {
                if (role == roleId) return true;
            }
            return false;
        }
    }
    #endregion

}

/*
 * Web application policy types: a policy entry with user and display names and a system-user flag;
 * a collection that adds entries by name and exposes the anonymous policy; and a policy role with
 * id, admin and auditor flags, name and SPPolicyRoleType.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Belvovan.SPObjects
{
    public interface IxcCPPolicy
    {
        string UserName { get; }
        string DisplayName { get; }
        System.Boolean IsSystemUser { get; }
    }

    public interface IxcCPPolicyCollection : IEnumerable<IxcCPPolicy>
    {
        void Add(string userName, string displayName);
        SPAnonymousPolicy AnonymousPolicy { get; }
        /// <summary>
        /// Settable, and exposes SharePoint's own SPPolicyCollection rather than a wrapper.
        /// </summary>
        SPPolicyCollection policyCollection { get; set; }
    }

    public interface IxcCPPolicyRole
    {
        Guid Id { get; }
        Boolean IsSiteAdmin { get; }
        Boolean IsSiteAuditor { get; }
        string Name { get; }
        SPPolicyRoleType Type { get; }
    }
}

/*
 * Web application description: id, URL, names, site count and the sites themselves, its farm,
 * application pool details, and claims and administration flags. It also gives change-log
 * expiration settings, policies overall or per zone, and resolution of Windows principals.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Belvovan.SPObjects
{
    public interface IxcCPWap
    {
        Guid Id { get; }
        string Url { get; }
        string DisplayName { get; }
        Int32 SiteCount { get; }
        Boolean IsAdministrationWebApplication { get; }
        bool IsWebAppConfigured { get; }
        bool UseClaimsAuthentication { get; }
        IxcCPPolicyCollection Policies { get; }
        /// <summary>
        /// Per-zone form of Policies, using SharePoint's SPUrlZone, whereas IxcCPFarm.CAUrls is
        /// keyed by CPURLZone.
        /// </summary>
        IxcCPPolicyCollection ZonePolicies(SPUrlZone zone);
        string GetDisplayName(bool addCount);
        string ApplicationPoolName { get; }
        string ApplicationPoolUserName { get; }
        IxcCPFarm Farm { get; }
        bool ChangeLogExpirationEnabled { get; }
        /// <summary>
        /// Retention is a TimeSpan and is read together with ChangeLogExpirationEnabled.
        /// </summary>
        TimeSpan ChangeLogRetentionPeriod { get; }
        List<IxcCPSite> Sites { get; }
        /// <summary>
        /// Returns an IxcCPPrincipalInfo holding the login name and the integer principal type.
        /// </summary>
        IxcCPPrincipalInfo ResolveWindowsPrincipal(string loginUser);
    }
}

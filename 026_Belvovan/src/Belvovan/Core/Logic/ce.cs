using System;
using galsaRio;

namespace Belvovan.Core.Logic
{
    /// <summary>
    /// No explicit values are given, so each feature's number is its position; inserting a member
    /// shifts every later value.
    /// </summary>
    public enum CPFeatures
    {
        CPAlerts,
        CPMove,
        CPAudit,
        Policies,
        Metadata,
        ChangeManager,
        CMReports,
        Migration,
        AuditOnly,
        Provisioning,
        PII
    }

    /// <summary>
    /// Gives access to the farm and service settings that the administration logic runs against.
    /// </summary>
    public interface ISharePointAccess
    {
        string GetControlPointSiteUrl();

        string GetApplicationServiceAccount();

        Guid GetCPFarmId();

        Belvovan.SPObjects.IxcCPFarm GetCPFarm();
        /// <summary>
        /// Settable, so one implementation can be switched between client and server object model
        /// use.
        /// </summary>
        bool IsClientOM { get; set; }

        /// <summary>
        /// Disable Anomalous Activity Job
        /// </summary>
        /// <returns>The name of EF Job</returns>
        string DisableAnomalousActivityJob();

        /// <summary>
        /// Disable Discovery Job
        /// </summary>
        /// <returns>The name of Discovery Job</returns>
        string DisableDiscoveryJob();
    }
}

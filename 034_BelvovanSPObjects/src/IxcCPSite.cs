/*
 * Site collection handle that gives its identity, URLs, quota levels, owner and web application.
 * Its webs are reached by URL, by Guid or as a full list, and it also provides lock state,
 * designer and audit-trimming settings, modification dates, change retrieval and an explicit
 * Update. It is IDisposable, so each instance should be disposed after use, for example in a using
 * block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using galsaRio.Logic;

namespace Belvovan.SPObjects
{
    public interface IxcCPSite : IDisposable
    {
        Guid ID { get; }
        IxcCPWeb RootWeb { get; }

        long QuotaStorageMaximumLevel { get; }
        long QuotaStorageWarningLevel { get; }
        string PortalName { get; }
        string PortalUrl { get; }
        string ServerRelativeUrl { get; }
        string Url { get; }
        bool AllowRssFeeds { get; }
        IxcCPWap WebApplication { get; }
        /// <summary>
        /// OpenWeb and GetWeb both come in URL and Guid overloads, and both return IxcCPWeb.
        /// </summary>
        IxcCPWeb OpenWeb(string strUrl);
        int WebCount();
        IxcCPWeb OpenWeb(Guid gWebId);
        IxcCPUser Owner { get; }
        IxcCPWap GetWap();
        List<IxcCPWeb> GetAllWebs();
        IxcCPWeb GetWeb(Guid guid);
        IxcCPWeb GetWeb(string webUrl);
        IxcCPUser GetUser(string login);
        CPLock GetLock();
        /// <summary>
        /// Takes a server-relative URL and returns a full URL for this site.
        /// </summary>
        String MakeFullUrl(String ServerRelativeUrl);
        /// <summary>
        /// Settings come back as dictionaries keyed by name: booleans for the designer settings and
        /// untyped values for audit-log trimming.
        /// </summary>
        Dictionary<string, bool> GetSPDesignerSettings();
        Dictionary<string, object> GetSPAuditLogTrimmingSettings();
        DateTime LastContentModifiedDate { get; }
        DateTime LastSecurityModifiedDate { get; }
        /// <summary>
        /// Applies the filters and token range set on the query and returns the matching changes as
        /// an IxcCPChangeCollection.
        /// </summary>
        IxcCPChangeCollection GetChanges(IxcCPChangeQuery query);
        bool AllowUnsafeUpdates { get; set; }
        string ContentDatabaseConnectionString { get; }

        void Update();
    }
}

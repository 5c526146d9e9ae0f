using System;
using Brabefen.Cloud.Core.Server.Storage;
using Brabefen.Cloud.Core.Server.Constants;

namespace Brabefen.Cloud.Core.Server.Interfaces
{
    /// <summary>
    /// Maps to the ApplicationSessions table keyed on Id; records are partitioned by Tenant.
    /// </summary>
    [SqlTable("ApplicationSessions")]
    public abstract class ApplicationSession : ITenantDataEntity
    {
        /// <summary>Backing store for Id</summary>
        private Guid _sessionId;

        /// <summary>Backing store for Created</summary>
        private DateTime? _createdDate;

        /// <summary>Backing store for LastModified</summary>
        private DateTime? _modifiedDate;

        /// <summary>Backing store for AccessToken</summary>
        private string _accessToken;

        /// <summary>Backing store for AccessTokenExpiry</summary>
        private DateTime? _accessTokenExpiry;

        /// <summary>Backing store for RefreshToken</summary>
        private string _refreshToken;

        /// <summary>Backing store for AppName</summary>
        private string _appName;

        /// <summary><see cref="ITenantDataEntity.Tenant"/></summary>
        public string Tenant { get; set; }

        /// <summary><see cref="IDataEntity.Created"/></summary>
        public DateTime? Created { get { return _createdDate; } set { _createdDate = value; } }

        /// <summary><see cref="IDataEntity.LastModified"/></summary>
        public DateTime? LastModified { get { return _modifiedDate; } set { _modifiedDate = value; } }

        /// <summary><see cref="IEntity.Id"/></summary>
        [SqlKey]
        public Guid Id { get { return _sessionId; } set { _sessionId = value; } }

        /// <summary>The current access token that may or may not be expired</summary>
        public string AccessToken { get { return _accessToken; } set { _accessToken = value; } }

        /// <summary>The date and time the access token expires</summary>
        public DateTime? AccessTokenExpiry { get { return _accessTokenExpiry; }set { _accessTokenExpiry = value; } }
        
        /// <summary>The current refresh token of the session</summary>
        public string RefreshToken { get { return _refreshToken; } set { _refreshToken = value; } }

        /// <summary>The channel that is using this token. Used for purging a single channel of access</summary>
        public string AppName { get { return _appName; } set { _appName = value; } }
    }
}

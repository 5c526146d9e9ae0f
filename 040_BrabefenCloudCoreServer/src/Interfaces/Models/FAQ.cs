/*
 * Tenant-scoped FAQ record stored in the "FAQs" table and keyed by Id. The constructor clears
 * every text, app and timestamp field through Reset, then assigns a new Guid, so every instance
 * starts with a unique key and no tenant.
 */
using System;
using Brabefen.Cloud.Core.Server.Storage;

namespace Brabefen.Cloud.Core.Server.Interfaces.Models
{
    [SqlTable("FAQs")]
    public class FAQ : ITenantDataEntity
    {
        private Guid _id;
        private string _title;
        private string _description;
        private bool _isActive;
        private Guid _appId;
        private string _modifiedBy;
        private string _tenant;
        private DateTime? _created;
        private DateTime? _lastModified;

        /// <summary>
        /// Primary key; the constructor always fills it with a fresh Guid, so it is never
        /// Guid.Empty unless a caller sets it.
        /// </summary>
        [SqlKey]
        public Guid Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        public string Title
        {
            get { return this._title; }
            set { this._title = value; }
        }

        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        public bool IsActive
        {
            get { return this._isActive; }
            set { this._isActive = value; }
        }

        public Guid AppId
        {
            get { return this._appId; }
            set { this._appId = value; }
        }

        public string ModifiedBy
        {
            get { return this._modifiedBy; }
            set { this._modifiedBy = value; }
        }

        public string Tenant
        {
            get { return this._tenant; }
            set { this._tenant = value; }
        }

        /// <summary>
        /// Null means not yet recorded; Reset puts both timestamps back to null.
        /// </summary>
        public DateTime? Created
        {
            get { return this._created; }
            set { this._created = value; }
        }

        public DateTime? LastModified
        {
            get { return this._lastModified; }
            set { this._lastModified = value; }
        }

        /// <summary>
        /// Reset runs first and the Id is assigned afterwards, because Reset does not touch the
        /// key.
        /// </summary>
        public FAQ()
        {
            this.Reset();

            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Leaves _id and _isActive unchanged, so a reused instance keeps its key and active flag
        /// while its tenant, text, app and timestamps return to empty or null.
        /// </summary>
        public void Reset()
        {
            this._tenant = string.Empty;
            this._title = string.Empty;
            this._description = string.Empty;
            this._appId = Guid.Empty;
            this._modifiedBy = string.Empty;
            this._created = null;
            this._lastModified = null;
        }
    }
}

// Stand-in for the licence vendor's SDK: base of a product's licence. The product creates its LicenseFile
// in Initialize; Load and Save go through it; Validate refuses a licence that is not loaded, not signed by
// the licence server, for another product or server, expired or disabled.
using System;
using Brabefen.Licensing.LicenseServer;
using Brabefen.Licensing.LicenseServer.Service;

namespace Brabefen.Licensing
{
    public abstract class AbstractLicense : IDisposable
    {
        protected LicenseFile _License { get; set; }

        protected abstract void Initialize();

        public abstract void Validate();

        public bool Exists
        {
            get { return _License != null && _License.StorageHandler.Exists; }
        }

        public string LicenseKey
        {
            get { return _License == null || _License.License == null ? null : _License.License.Key; }
        }

        public void Load()
        {
            _License.Load();
        }

        public void Save()
        {
            _License.Save();
        }

        protected void Validate(Product product, string admin, string serverId)
        {
            if (_License.License == null)
                _License.Load();
            if (!_License.IsSigned)
                throw new InvalidLicenseException("The licence is not signed by the licence server.");
            LicenseInfo info = _License.License;
            if (!new LicenseKey(info.Key).Validate((int)product))
                throw new InvalidLicenseException("The licence is for another product.");
            if (!string.Equals(_License.ServerID, serverId, StringComparison.OrdinalIgnoreCase))
                throw new InvalidLicenseException("The licence is for another server.");
            if (info.Status == LicenseStatus.Expired || info.Status == LicenseStatus.Disabled)
                throw new InvalidLicenseException("The licence is " + info.Status.ToString().ToLower() + ".");
            if (info.LicenseExpiration < DateTime.Now)
                throw new InvalidLicenseException("The licence expired on " + info.LicenseExpiration + ".");
        }

        public virtual void Dispose(bool disposing)
        {
            if (disposing && _License != null && _License.StorageHandler is IDisposable)
                ((IDisposable)_License.StorageHandler).Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

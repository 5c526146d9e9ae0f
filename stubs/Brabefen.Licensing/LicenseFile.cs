// Stand-in for the licence vendor's SDK: the licence as stored (in a file or a store of the product's own):
// the licence XML, the licence server's signature of it, and "sd", the time of the last store (file time, UTC).
// Loading refuses a licence whose signature does not check out against the product's public key.
using System;
using Brabefen.Licensing.LicenseServer.Service;
using Brabefen.Licensing.Storage;

namespace Brabefen.Licensing
{
    public class LicenseFile
    {
        private readonly string _publicKeyXml;

        public LicenseFile(IDataStorage storage, string publicKeyXml)
        {
            StorageHandler = storage;
            _publicKeyXml = publicKeyXml;
        }

        public IDataStorage StorageHandler { get; private set; }

        public LicenseInfoResponse Content { get; set; }

        public LicenseInfo License
        {
            get { return Content == null ? null : Content.License; }
        }

        public string ServerID
        {
            get { return Content == null ? null : Content.Server; }
        }

        internal bool IsSigned
        {
            get { return Content != null && LicenseSignature.Verify(Content.SignedXml, Content.Signature, _publicKeyXml); }
        }

        internal void Load()
        {
            if (!StorageHandler.Exists)
                throw new LicenseDoesntExistException("No licence is stored.");
            StorageHandler.Load();
            string xml = StorageHandler.GetValue("license");
            if (string.IsNullOrEmpty(xml))
                throw new LicenseDoesntExistException("No licence is stored.");
            Content = LicenseSignature.ReadSigned(xml, StorageHandler.GetValue("signature"), _publicKeyXml);
        }

        internal void Save()
        {
            if (Content == null)
                throw new LicenseDoesntExistException("No licence to store.");
            StorageHandler.SetValue("license", Content.SignedXml ?? LicenseSignature.ToXml(Content));
            StorageHandler.SetValue("signature", Content.Signature ?? "");
            StorageHandler.SetValue("sd", DateTime.UtcNow.ToFileTimeUtc().ToString());
            StorageHandler.Save();
        }
    }
}

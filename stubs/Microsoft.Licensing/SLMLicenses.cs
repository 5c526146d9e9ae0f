// Stand-in for the licensing vendor's SDK: the runtime's view of the licence storage. The storage
// holds no licence (nothing here can add one), so every product's list is empty.
using System;

namespace Microsoft.Licensing
{
    public class SLMLicenses
    {
        private readonly SLMRuntime runtime;

        internal SLMLicenses(SLMRuntime runtime)
        {
            this.runtime = runtime;
        }

        /// <summary>The licences of a product and version; throws when the storage is not installed.</summary>
        public ILicenseCollection GetLicenses(string productName, string productVersion, bool includeInvalid)
        {
            runtime.VerifySession();
            LicenseStorage.VerifyAccessible();
            return new LicenseCollection();
        }
    }
}

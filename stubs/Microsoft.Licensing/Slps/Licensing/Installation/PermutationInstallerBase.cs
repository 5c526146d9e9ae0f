// Stand-in for the licensing vendor's SDK: the installer a protected product derives from for its
// permutation. It checks that the runtime's licence storage is there; it holds no licence.
using Microsoft.Licensing;

namespace Slps.Licensing.Installation
{
    public class PermutationInstallerBase : System.Configuration.Install.Installer
    {
        public PermutationInstallerBase(string permutationId)
        {
            PermutationId = permutationId;
        }

        public string PermutationId { get; private set; }

        /// <summary>Throws StorageInaccessibleException when the runtime is not installed.</summary>
        public void VerifyInstalled()
        {
            LicenseStorage.VerifyAccessible();
        }
    }
}

// Stand-in for the licensing vendor's SDK: installs the runtime's (empty) licence storage. It makes
// no licence and no key.
using System.Collections;
using System.ComponentModel;
using System.IO;
using Microsoft.Licensing;

namespace Slps.Runtime.Installer
{
    [RunInstaller(true)]
    public class MasterPermutationInstaller : System.Configuration.Install.Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Directory.CreateDirectory(LicenseStorage.Folder);
            Context.LogMessage("Licence storage ready: " + LicenseStorage.Folder);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Obliterate();
        }

        /// <summary>Deletes the licence storage with everything in it.</summary>
        public void Obliterate()
        {
            if (Directory.Exists(LicenseStorage.Folder))
                Directory.Delete(LicenseStorage.Folder, true);
        }
    }
}

/*
 * Makes the licensing installer base runnable by install tools for one permutation.
 */
using System.Configuration.Install;
using Slps.Licensing.Installation;
using System.ComponentModel;

namespace xcActivation
{
    [RunInstaller(true)]
    public class Installer : PermutationInstallerBase
    {
        public Installer() : base("1a6d8") { }
    }
}

// Stand-in for the licensing vendor's SDK: puts the protection targets file for each chosen MSBuild
// version and platform into a folder beside the licence storage, and reports what is there.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Licensing;

namespace Slps.Runtime.Installer.MsBuild
{
    public class MsBuildTargetsInstaller
    {
        [Flags]
        public enum Platforms
        {
            X86 = 1,
            X64 = 2
        }

        readonly Platforms _platforms;
        readonly string[] _versions;
        readonly bool _automaticImport;

        public MsBuildTargetsInstaller(Platforms platforms, string[] versions, bool automaticImport)
        {
            _platforms = platforms;
            _versions = versions;
            _automaticImport = automaticImport;
        }

        IEnumerable<string> Folders()
        {
            foreach (Platforms platform in new[] { Platforms.X86, Platforms.X64 })
                if ((_platforms & platform) != 0)
                    foreach (string version in _versions)
                        yield return Path.Combine(Path.GetDirectoryName(LicenseStorage.Folder), "MSBuild", version, platform.ToString());
        }

        public void Install()
        {
            foreach (string folder in Folders())
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "Slps.targets"), "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" />");
                if (_automaticImport)
                    File.WriteAllText(Path.Combine(folder, "ImportAfter.targets"), "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" />");
            }
        }

        public void Uninstall()
        {
            foreach (string folder in Folders())
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }

        public IEnumerable<string> RetrieveInstallationStatus()
        {
            foreach (string folder in Folders())
            {
                string name = Path.GetFileName(Path.GetDirectoryName(folder)) + " " + Path.GetFileName(folder) + ": ";
                if (!File.Exists(Path.Combine(folder, "Slps.targets")))
                    yield return name + "not installed";
                else
                    yield return name + (File.Exists(Path.Combine(folder, "ImportAfter.targets")) ? "installed, automatic import" : "installed, targets only");
            }
        }
    }
}

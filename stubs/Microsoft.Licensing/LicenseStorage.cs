// Stand-in for the licensing vendor's SDK: where the runtime keeps its licence storage on this
// machine. The storage holds no licence; the runtime only creates, checks and removes it.
using System;
using System.IO;

namespace Microsoft.Licensing
{
    public static class LicenseStorage
    {
        public static string Folder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Slps", "Storage");
            }
        }

        public static void VerifyAccessible()
        {
            if (!Directory.Exists(Folder))
                throw new StorageInaccessibleException("The licence storage is not installed: " + Folder);
        }
    }
}

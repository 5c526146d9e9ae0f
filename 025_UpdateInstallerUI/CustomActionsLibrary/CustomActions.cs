using Microsoft.Win32;

namespace CustomActionsLibrary
{
    /// <summary>
    /// Installer custom actions: finds a product's uninstall entry by its product code.
    /// </summary>
    public class CustomActions
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// Returns the uninstall key of the product code, looked up in the 64-bit and then the
        /// 32-bit registry view, or null when the product is not installed.
        /// </summary>
        public RegistryKey SearchGUID(string productCode)
        {
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(UninstallKey + productCode);
                if (key != null)
                {
                    return key;
                }
            }

            return null;
        }
    }
}

/*
 * Builds a TransactedInstaller from the type's WindowsService attribute. Its process installer
 * picks the account, its service installer carries the name, display name, description and start
 * mode, and its install context points at the entry assembly. Install runs it with fresh state, so
 * a failure part-way is rolled back. Uninstall builds the same installer and removes the
 * registration.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// Registers or removes the service with the service control manager from the program itself
    /// (-install, -uninstall), using what the implementation's WindowsService attribute says.
    /// </summary>
    public static class WindowsServiceInstaller
    {
        /// <summary>
        /// Runs the service under account/password when an account is given, else as LocalSystem.
        /// </summary>
        public static void RuntimeInstall<T>(string account, string password) where T : IWindowsService
        {
            using (TransactedInstaller installer = CreateInstaller<T>(account, password))
            {
                installer.Install(new Hashtable());
            }
        }

        public static void RuntimeUnInstall<T>() where T : IWindowsService
        {
            // The account does not matter when removing a service, so empty values are passed and
            // LocalSystem is chosen.
            using (TransactedInstaller installer = CreateInstaller<T>("", ""))
            {
                // Passes no saved state; the service is located by the name taken from the
                // attribute.
                installer.Uninstall(null);
            }
        }

        private static TransactedInstaller CreateInstaller<T>(string account, string password) where T : IWindowsService
        {
            WindowsServiceAttribute attribute = WindowsServiceAttribute.For(typeof(T));

            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            // An empty or null account selects LocalSystem and ignores the password; any other
            // account is registered as a user account with the given password.
            if (String.IsNullOrEmpty(account))
            {
                processInstaller.Account = ServiceAccount.LocalSystem;
            }
            else
            {
                processInstaller.Account = ServiceAccount.User;
                processInstaller.Username = account;
                processInstaller.Password = password;
            }

            ServiceInstaller serviceInstaller = new ServiceInstaller()
            {
                ServiceName = attribute.Name,
                DisplayName = attribute.DisplayName,
                Description = attribute.Description,
                StartType = attribute.StartMode
            };

            TransactedInstaller installer = new TransactedInstaller();
            installer.Installers.Add(processInstaller);
            installer.Installers.Add(serviceInstaller);
            // The entry assembly's path becomes the executable the service control manager
            // launches, so install from the service program itself.
            installer.Context = new InstallContext(null, new[] { "/assemblypath=" + Assembly.GetEntryAssembly().Location });
            return installer;
        }
    }
}

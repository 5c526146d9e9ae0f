/*
 * Reads the command-line switches and chooses one of three actions. With "install", it registers
 * the service under the given account and password. With "uninstall", it removes the service.
 * Otherwise it runs the service, in a console harness when started interactively or under the
 * service control manager when not.
 */
using System;
using System.ServiceProcess;

using DiscoveryService.Framework;

namespace DiscoveryService
{
    static class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Arguments arguments = new Arguments(args);
                // Only whether a switch is present matters here; the indexer returns null when it
                // is absent.
                if (arguments["install"] != null)
                {
                    // When the account or password switch is absent, empty strings are passed to
                    // the installer.
                    string serviceAccount = "";
                    string servicePassword = "";

                    if (arguments["account"] != null)
                        serviceAccount = arguments["account"];

                    if (arguments["password"] != null)
                        servicePassword = arguments["password"];

                    // The password is masked in the log, so only the account name is written out.
                    Log.Instance.WriteLine(String.Format("install U:{0} P:{1}", serviceAccount, "********"), true);
                    WindowsServiceInstaller.RuntimeInstall<ServiceImplementation>(serviceAccount, servicePassword);
                }
                else if (arguments["uninstall"] != null)
                    WindowsServiceInstaller.RuntimeUnInstall<ServiceImplementation>();
                else
                {
                    ServiceImplementation service = new ServiceImplementation();

                    // This lets the same executable be run and debugged from a console.
                    if (Environment.UserInteractive)
                        ConsoleHarness.Run(args, service);
                    else
                        ServiceBase.Run(new WindowsServiceHarness(service));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from installing, uninstalling or running are reported here and not
                // rethrown, so Main then returns.
                ConsoleHarness.WriteToConsole(ConsoleColor.Red, "An exception occurred in Main(): {0}", ex);
            }
        }
    }
}

using System;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// What a service implementation does on each service control request. The same object runs
    /// under the service control manager (WindowsServiceHarness) or in a console (ConsoleHarness).
    /// </summary>
    public interface IWindowsService : IDisposable
    {
        void OnStart(string[] args);
        void OnStop();
        void OnPause();
        void OnContinue();
        void OnShutdown();
        void OnCustomCommand(int command);
    }
}

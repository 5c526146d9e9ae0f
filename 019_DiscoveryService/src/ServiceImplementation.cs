/*
 * Answers the service's lifecycle callbacks by driving a worker ServiceThread. Start and continue
 * each create a new ServiceThread and start it, while pause and stop call Stop on it. The _paused
 * flag keeps stop from stopping again a thread that pause already stopped. Custom command numbers
 * are forwarded to the current thread object.
 */
using System.Security.Principal;
using Microsoft.SharePoint.Administration;
using DiscoveryService.Framework;
using System.ServiceProcess;

namespace DiscoveryService
{
    [WindowsService("DiscoveryService",
            DisplayName = "Brabefen ControlPoint Discovery Service",
            Description = "Discovery Service is a SharePoint Farm-specific background task that collects information and stores it in a SQL database cache for use in Brabefen ControlPoint data analysis and reporting",
            EventLogSource = "DiscoveryService",
            StartMode = ServiceStartMode.Automatic)]
    public class ServiceImplementation : IWindowsService
    {
        private ServiceThread _serviceThread;
        /// <summary>
        /// Set only by OnPause and cleared by OnStart and OnContinue, so it is true exactly while
        /// paused.
        /// </summary>
        private bool _paused;

        public void Dispose()
        { }

        public void OnStart(string [] args)
        {
            _paused = false;
            _serviceThread = new ServiceThread();
            _serviceThread.Start("Started");
        }

        public void OnStop()
        {
            // After a pause the thread was already stopped by OnPause, so Stop is skipped.
            if (!_paused) // we are either stopped or paused, never both at the same time
                _serviceThread.Stop("Stopped");
        }

        public void OnPause()
        {
            _serviceThread.Stop("Paused");

            _paused = true;
        }

        public void OnContinue()
        {
            _paused = false;
            // Resuming starts a fresh thread object instead of restarting the stopped one.
            _serviceThread = new ServiceThread();
            _serviceThread.Start("Resumed");
        }

        public void OnShutdown()
        { }

        public void OnCustomCommand(int command)
        {
            _serviceThread.CustomCommand(command);
        }
    }
}

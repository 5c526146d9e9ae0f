/*
 * Adapts a service implementation to ServiceBase. The constructor copies the name, event log
 * source and capability flags from its WindowsService attribute. Each control request is forwarded
 * to the implementation. Disposing the harness disposes the implementation.
 */
using System.ServiceProcess;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// The ServiceBase the service control manager runs: it hands each request to the
    /// implementation.
    /// </summary>
    public class WindowsServiceHarness : ServiceBase
    {
        private readonly IWindowsService _service;

        public WindowsServiceHarness(IWindowsService service)
        {
            _service = service;
            WindowsServiceAttribute attribute = WindowsServiceAttribute.For(service.GetType());
            // The installer takes the name from the same attribute, so the running service matches
            // the registered one.
            ServiceName = attribute.Name;
            EventLog.Source = attribute.EventLogSource;
            CanPauseAndContinue = attribute.CanPauseAndContinue;
            CanShutdown = attribute.CanShutdown;
            CanStop = attribute.CanStop;
            // With AutoLog set, ServiceBase writes its start, stop and other status entries under
            // the event log source set above.
            AutoLog = true;
        }

        protected override void OnStart(string[] args)
        {
            _service.OnStart(args);
        }

        protected override void OnStop()
        {
            _service.OnStop();
        }

        protected override void OnPause()
        {
            _service.OnPause();
        }

        protected override void OnContinue()
        {
            _service.OnContinue();
        }

        protected override void OnShutdown()
        {
            _service.OnShutdown();
        }

        protected override void OnCustomCommand(int command)
        {
            _service.OnCustomCommand(command);
        }

        protected override void Dispose(bool disposing)
        {
            // Only a managed dispose releases the implementation; a finalizer-driven call leaves
            // it alone.
            if (disposing)
                _service.Dispose();
            base.Dispose(disposing);
        }
    }
}

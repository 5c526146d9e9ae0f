/*
 * Only the name is required: it also becomes the default display name and event log source. The
 * other defaults are an empty description, manual start, and pause, shutdown and stop all allowed.
 * The name can only be set through the constructor.
 */
using System;
using System.ServiceProcess;

namespace DiscoveryService.Framework
{
    /// <summary>
    /// Names a service implementation and how it is registered: read by WindowsServiceHarness
    /// and WindowsServiceInstaller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class WindowsServiceAttribute : Attribute
    {
        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string EventLogSource { get; set; }
        public ServiceStartMode StartMode { get; set; }
        public bool CanPauseAndContinue { get; set; }
        public bool CanShutdown { get; set; }
        public bool CanStop { get; set; }

        public WindowsServiceAttribute(string name)
        {
            Name = name;
            DisplayName = name;
            Description = "";
            EventLogSource = name;
            StartMode = ServiceStartMode.Manual;
            CanPauseAndContinue = true;
            CanShutdown = true;
            CanStop = true;
        }

        public static WindowsServiceAttribute For(Type serviceType)
        {
            // The lookup also searches base classes, so a subclass of an attributed service class
            // inherits its settings.
            WindowsServiceAttribute attribute = (WindowsServiceAttribute)GetCustomAttribute(serviceType, typeof(WindowsServiceAttribute));
            // Fails with the class's full name so a missing attribute is caught wherever it is
            // first looked up.
            if (attribute == null)
                throw new ArgumentException(String.Format("{0} has no WindowsService attribute", serviceType.FullName));
            return attribute;
        }
    }
}

// Stand-in for WMI's Win32_Service objects, as System.Management.ManagementObject reaches them on Windows from a
// path "Win32_Service.Name='NAME'": the service's entry in the ServiceDatabase, whose attributes are the object's
// properties (PathName the program's full path), and its Change method, which records a new StartName there.
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }
    }

    public class ManagementObject : IDisposable
    {
        private readonly string name;
        private XElement service;

        public ManagementObject(string path) : this(new ManagementPath(path))
        {
        }

        public ManagementObject(ManagementPath path)
        {
            Match match = Regex.Match(path.Path, @"^Win32_Service\.Name='(.*)'$");
            if (!match.Success)
                throw new ArgumentException("Invalid object path " + path.Path);
            name = match.Groups[1].Value;
        }

        public void Get()
        {
            service = ServiceDatabase.Find(ServiceDatabase.Load(), name);
        }

        public object this[string propertyName]
        {
            get
            {
                if (service == null)
                    Get();
                return propertyName == "PathName" ? ServiceDatabase.Program(service) : (string)service.Attribute(propertyName);
            }
        }

        /// <summary>Change's arguments by position: DisplayName, PathName, ServiceType, ErrorControl, StartMode,
        /// DesktopInteract, StartName, StartPassword, ...: a StartName is recorded (the file keeps no password, and
        /// the other properties stay as they are). Returns 0, accepted.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName != "Change")
                throw new NotSupportedException(methodName);
            if (args[6] != null)
            {
                XDocument services = ServiceDatabase.Load();
                ServiceDatabase.Find(services, name).SetAttributeValue("StartName", args[6]);
                services.Save(ServiceDatabase.FileName);
            }
            return 0u;
        }

        public void Dispose()
        {
        }
    }
}

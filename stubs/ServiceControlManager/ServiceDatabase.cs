// Stand-in for the Windows service control manager's database of installed services: Services.xml, the file named
// by env SERVICES_FILE, or else the one in stubs/ServiceControlManager of the checkout the program runs from.
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.ServiceProcess
{
    internal static class ServiceDatabase
    {
        internal static string FileName
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("SERVICES_FILE");
                for (string dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); file == null && dir != null; dir = Path.GetDirectoryName(dir))
                {
                    string candidate = Path.Combine(dir, "stubs", "ServiceControlManager", "Services.xml");
                    if (File.Exists(candidate))
                        file = candidate;
                }
                return file;
            }
        }

        internal static XDocument Load()
        {
            return XDocument.Load(FileName);
        }

        internal static XElement Find(XDocument services, string name)
        {
            XElement service = services.Root.Elements("Service").SingleOrDefault(s => (string)s.Attribute("Name") == name);
            if (service == null)
                throw new InvalidOperationException(string.Format("Service {0} was not found on computer '.'.", name));
            return service;
        }

        /// <summary>The service's program, its PathName taken from the file's folder.</summary>
        internal static string Program(XElement service)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(FileName), (string)service.Attribute("PathName")));
        }
    }
}

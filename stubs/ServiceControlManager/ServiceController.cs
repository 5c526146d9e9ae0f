// Stand-in for System.ServiceProcess.ServiceController on Windows, where it reaches the service control manager
// (Mono's has none). The services are those of the ServiceDatabase; each runs under mono-service, with its lock
// file beside the program (PROGRAM.lock), which holds the service's process id while it runs; mono-service takes
// signals once the service's OnStart has returned, and the service counts as running from then on. Start runs it
// under mono-service; stop, pause and continue send the signals mono-service takes (TERM, USR1, USR2); a paused
// service is marked by PROGRAM.paused. Errors are those of the control manager, with its error codes.
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        Running = 4,
        Paused = 7
    }

    public class ServiceController
    {
        private readonly XElement service;
        private readonly string program;

        public ServiceController(string name) : this(ServiceDatabase.Find(ServiceDatabase.Load(), name))
        {
        }

        private ServiceController(XElement service)
        {
            this.service = service;
            program = ServiceDatabase.Program(service);
            Refresh();
        }

        public static ServiceController[] GetServices()
        {
            return ServiceDatabase.Load().Root.Elements("Service").Select(s => new ServiceController(s)).ToArray();
        }

        public string ServiceName
        {
            get { return (string)service.Attribute("Name"); }
        }

        public string DisplayName
        {
            get { return (string)service.Attribute("DisplayName"); }
        }

        /// <summary>As read by the last Refresh.</summary>
        public ServiceControllerStatus Status { get; private set; }

        public void Refresh()
        {
            int pid = ProcessId();
            Status = pid == 0 ? ServiceControllerStatus.Stopped
                : !TakesSignals(pid) ? ServiceControllerStatus.StartPending
                : File.Exists(program + ".paused") ? ServiceControllerStatus.Paused : ServiceControllerStatus.Running;
        }

        public void Start()
        {
            if (!File.Exists(program))
                throw new InvalidOperationException(string.Format("Cannot start service {0} on computer '.'.", ServiceName), new Win32Exception(2));
            File.Delete(program + ".paused");
            string args = string.Format("\"-l:{0}.lock\" \"-d:{1}\" \"{0}\"", program, Path.GetDirectoryName(program));
            using (Process monoService = Process.Start(new ProcessStartInfo("mono-service", args) { UseShellExecute = false }))
                monoService.WaitForExit();
        }

        public void Stop()
        {
            Signal("TERM", "stop");
        }

        public void Pause()
        {
            Signal("USR1", "pause");
            File.WriteAllText(program + ".paused", "");
        }

        public void Continue()
        {
            Signal("USR2", "resume");
            File.Delete(program + ".paused");
        }

        /// <summary>mono-service hands a service no custom command: the service does not accept it.</summary>
        public void ExecuteCommand(int command)
        {
            throw new InvalidOperationException(string.Format("Cannot control {0} service on computer '.'.", ServiceName), new Win32Exception(1052));
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            for (Refresh(); Status != desiredStatus; Refresh())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        private void Signal(string signal, string action)
        {
            int pid = ProcessId();
            if (pid == 0)
                throw new InvalidOperationException(string.Format("Cannot {0} {1} service on computer '.'.", action, ServiceName), new Win32Exception(1062));
            using (Process kill = Process.Start("kill", "-" + signal + " " + pid))
                kill.WaitForExit();
        }

        /// <summary>The process id in the service's lock file while that process runs, else 0.</summary>
        private int ProcessId()
        {
            int pid;
            string lockFile = program + ".lock";
            return File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid) ? pid : 0;
        }

        /// <summary>Whether the process catches TERM (signal 15), as its /proc status's SigCgt mask shows.</summary>
        private static bool TakesSignals(int pid)
        {
            try
            {
                string caught = File.ReadLines("/proc/" + pid + "/status").FirstOrDefault(line => line.StartsWith("SigCgt:"));
                return caught != null && (ulong.Parse(caught.Substring(7).Trim(), NumberStyles.HexNumber) & (1UL << 14)) != 0;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}

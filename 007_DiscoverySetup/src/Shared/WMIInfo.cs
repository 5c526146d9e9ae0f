// Setup forms' helper (007, 030): what the setup forms read of a service from WMI Win32_Service.
namespace DiscoverySetup
{
    public class WMIInfo
    {
        public string ServiceDescription { get; set; }
        public string ServicePath { get; set; }
        public string ServiceAccount { get; set; }
    }
}

// Stand-in for the licence vendor's SDK: the client of the vendor's licence server. No licence server is
// reachable from here, so every request is refused: each call throws InvalidLicenseException and nothing
// is activated, converted or counted.
using Brabefen.Licensing.LicenseServer.Service;

namespace Brabefen.Licensing.LicenseServer
{
    public class Server
    {
        private readonly string _url;

        public Server(string url, string user, string password, ServerProxySettings proxySettings)
        {
            _url = url;
        }

        public string ConvertOldKey(string oldKey)
        {
            throw Refused("ConvertOldKey");
        }

        public GetProductReleaseResponse GetLatestProductRelease(GetProductReleaseRequest request)
        {
            throw Refused("GetLatestProductRelease");
        }

        public LicenseInfoResponse UpdateLicense(LicenseInfoRequest request)
        {
            throw Refused("UpdateLicense");
        }

        public LicenseDataResponse GetLicenseData(string licenseKey, LicenseDataDetails details)
        {
            throw Refused("GetLicenseData");
        }

        public GetAdvancedOptionResponse GetAdvancedOptionForLicense(string licenseKey)
        {
            throw Refused("GetAdvancedOptionForLicense");
        }

        public int UpdateAdvancedOptionForLicense(AdvancedOptionRequest request)
        {
            throw Refused("UpdateAdvancedOptionForLicense");
        }

        public int AddAdvancedOptionForLicense(AdvancedOptionRequest request)
        {
            throw Refused("AddAdvancedOptionForLicense");
        }

        private InvalidLicenseException Refused(string call)
        {
            return new InvalidLicenseException("The licence server at " + _url + " refused the request (" + call + ").");
        }
    }
}

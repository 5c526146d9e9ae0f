/*
 * Carries a license web service mode and license key, both set at construction, as two public
 * fields.
 */
using Brabefen.Licensing;

namespace cpLicensing.UtilityClasses
{
    public class DefaultLicenseSettingModel
    {
        public DefaultLicenseSettingModel(string LicenseWebServMode, string licKey)
        {
            this.LicenseWebServiceMode = LicenseWebServMode;
            LicenseKey = licKey;
        }

        public string LicenseWebServiceMode;
        public string LicenseKey;
    }
}

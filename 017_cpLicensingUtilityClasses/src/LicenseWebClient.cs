/*
 * Talks to the remote license server to activate licenses, fetch license data and report per-farm
 * usage. Each call builds a new server client through CreateLicenseServerReference, which picks
 * the production or sandbox URL from a setting. Server responses are turned into CPLicenseInfo
 * objects that LicenseManager caches and saves.
 */
using System;
using System.Linq;
using Brabefen.Licensing.LicenseServer;
using Belvovan.Core.Logic;
using Met = Brabefen;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.CPCommon;
using cpLicensing.UtilityClasses;
using CPLicensingCommon;
using Brabefen.Licensing.LicenseServer.Service;
using galsaRio.Logic;


namespace cpLicensing.UtilityClasses
{
    public class LicenseWebClient
    {
        private bool authenticated = false;

        //Cloud server indication
        private const string LicenseServerUrl = "https://license.licensing-vendor.example/license/licenseservice.asmx";

        //Test licensing server url
        private const string SandboxLicenseServerUrl = "https://licenseservice.licensing-vendor.example/licenseservice.asmx";

        private const string LicenseAccountUser = "<license-service-user>";
        private const string LicenseAccountPassword = "<license-service-password>";



        /// <summary>
        /// Used to activate an active, valid license.
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <param name="farmId"></param>
        public ILicenseInfo ActivateLicense(string licenseKey, Guid farmId)
        {
            // An empty key throws ArgumentException before the try block, so that exception is not
            // wrapped. Old-format keys are first converted by the server, and new keys fetch the
            // latest product release. The response from UpdateLicense is rejected when its status
            // is Disabled. Otherwise it is converted, tagged with farmId, saved through CPLicense
            // and returned.
            Version newVersion = null;
            if (string.IsNullOrEmpty(licenseKey))
            {
                throw new ArgumentException("License Key is not specified. Please enter the license key purchased with the product.");
            }
            try
            {
                string cpVersion = galsaRio.Logic.Common.GetCPCurrentVersion(false).ToString();
                Met.Licensing.LicenseServer.Service.LicenseInfoRequest request = new Met.Licensing.LicenseServer.Service.LicenseInfoRequest()
                {
                    Key = licenseKey,
                    UsedData = 0,
                    Server = farmId.ToString(),
                    ServerCount = 1,
                    Admin = "CPAdmin",
                    ProductCode = Convert.ToInt32(Brabefen.Licensing.LicenseServer.Product.ControlPoint),
                    ProductVersion = cpVersion
                };

                //Activate the license
                Met.Licensing.LicenseServer.Server lServer = this.CreateLicenseServerReference();

                //if this is an old style key (3 digit), convert it to the new key (6+ digit) and authenticate with the new key
                if (Belvovan.Core.Logic.Details.CPLicenseActivator.IsOldKey(licenseKey))
                {
                    licenseKey = lServer.ConvertOldKey(licenseKey);
                }
                else
                {
                    //New Licenses Activation security check.... Against chance to activating a patch in a version.
                    GetProductReleaseRequest releaseRequest = new GetProductReleaseRequest()
                    {
                        LicenseKey = licenseKey,
                        ProductCode = Convert.ToInt32(Brabefen.Licensing.LicenseServer.Product.ControlPoint)
                    };
                    // A release version such as "5.2.1" sets MajorVersion 5 and MinorVersion 2 on
                    // the returned license, and an empty version leaves the values from the
                    // server. A version string that Version cannot parse throws and is wrapped
                    // below.
                    GetProductReleaseResponse releaseResponse = lServer.GetLatestProductRelease(releaseRequest);

                    string version = releaseResponse.Version;
                    if (!string.IsNullOrEmpty(version))
                    {
                        newVersion = new Version(version);
                    }
                }

                //Request the license activation
                Met.Licensing.LicenseServer.Service.LicenseInfoResponse info = lServer.UpdateLicense(request);
                if(info.License.Status == Met.Licensing.LicenseServer.Service.LicenseStatus.Disabled)
                {
                    throw new LicenseException("Your license is disabled.", LicenseException.LicenseExInfo.cpActivationFailed);
                }
                CPLicenseInfo license = this.GetCPLicenseInfo(licenseKey, info);
                if (newVersion != null)
                {
                    license.MajorVersion = newVersion.Major;
                    license.MinorVersion = newVersion.Minor;
                }
                license.FARMGUID = farmId;
                //Save the license info into license.key file as well
                Belvovan.Core.Logic.Details.CPLicense.GetLicense(Met.Licensing.LicenseServer.Product.ControlPoint, info, true).Save();

                

                return license;
            }
            catch (LicenseException ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error on license activation: " + ex.ToString(), LicenseHelper.LicenseSwitch);
                // Every failure comes out as LicenseException. One that is already a
                // LicenseException is replaced by the disabled message with cpActivationFailed,
                // and any other exception keeps its message and is wrapped.
                throw new LicenseException("Your license is disabled.", LicenseException.LicenseExInfo.cpActivationFailed);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error on license activation: " + ex.ToString(), LicenseHelper.LicenseSwitch);
                throw new LicenseException(ex, ex.Message);
            }
            
            
        }

        public CPLicenseInfo GetCPLicenseInfo(string licenseKey, Met.Licensing.LicenseServer.Service.LicenseInfoResponse licenseInfoResponse)
        {
            // Throws ArgumentException when the response or its License is null; otherwise the
            // result is built from the response alone.
            if (licenseInfoResponse == null || licenseInfoResponse.License == null)
            {
                throw new ArgumentException("License activation failed. The license is null");
            }
            if (licenseKey.IsNullOrEmpty())
            {
                licenseKey = licenseInfoResponse.License.Key;
            }
            return new CPLicenseInfo(licenseInfoResponse);
        }

        public ILicenseInfo SyncLicenseInfo(string licenseKey)
        {
            try
            {
                Met.Licensing.LicenseServer.Service.LicenseDataResponse info;

                // Fetches all details for the key and builds a CPLicenseInfo from the license, the
                // customer name and the custom fields. Any failure, including a null Customer,
                // becomes a LicenseException that wraps the original.
                info = this.CreateLicenseServerReference().GetLicenseData(licenseKey, Met.Licensing.LicenseServer.Service.LicenseDataDetails.All);
                string cName = info.Customer.Name;
                CPLicenseInfo license = new CPLicenseInfo(info.License, cName, info.CustomFields);                
                return license;
            }
            catch (Exception ex)
            {                
                throw new LicenseException(ex, "Error on sync from license server");
            }
        }

        public void SyncFarmUserCount(string licenseKey, int usedAdmins)
        {
            // Stores usedAdmins on the server as an advanced option named after this farm's
            // lower-case id, under the key with its dashes removed. An existing option with the
            // same value is left alone, a different value is updated, and a missing option is
            // added. Result codes other than 0 or 1 are only traced, while exceptions from the
            // server propagate.
            Met.Licensing.LicenseServer.Server lServer = this.CreateLicenseServerReference();
            int result = 0;
            bool exist = false;
            string farmName = SPAccess.GetCPFarmId().ToString().ToLower();
            Met.Licensing.LicenseServer.Service.AdvancedOptionRequest request = new Met.Licensing.LicenseServer.Service.AdvancedOptionRequest()
            {
                Key = licenseKey.Replace("-", string.Empty),
                Name = farmName,
                Value = usedAdmins.ToString()
            };

            Met.Licensing.LicenseServer.Service.GetAdvancedOptionResponse response = lServer.GetAdvancedOptionForLicense(licenseKey.Replace("-", string.Empty));

            foreach (Met.Licensing.LicenseServer.Service.AdvancedOptionField field in response.AdvancedOptionFields.Fields)
            {
                if (field.Name == farmName)
                {
                    exist = true;
                    // For example, a stored "12" with usedAdmins 12 stops here with result 0, so
                    // there is no update call and no trace.
                    if (Convert.ToInt32(field.Value) == usedAdmins)
                        break;

                    result = lServer.UpdateAdvancedOptionForLicense(request);
                    break;
                }
            }
            if (!exist)
            {
                result = lServer.AddAdvancedOptionForLicense(request);
            }

            if (result != 0 && result != 1)
            {
                string messageError = string.Format("Error occured while adding additional server details for Server: {0}" ,farmName);
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, messageError, LicenseHelper.LicenseSwitch);
            }
        }

        /// <summary>
        /// CreateLicenseServerReference
        /// </summary>
        /// <returns></returns>
        private Met.Licensing.LicenseServer.Server CreateLicenseServerReference()
        {
            // Each call builds a new client with proxy settings taken from a StringDataStorage.
            // The sandbox URL is used only when the TestLicSvr setting is true.
            Met.Licensing.LicenseServer.ServerProxySettings proxySettings = new Met.Licensing.LicenseServer.ServerProxySettings(new Brabefen.Licensing.Storage.StringDataStorage(true));

            string licSvrURL = LicenseServerUrl;

            if (galsaRio.Logic.SNames.IsTrue(galsaRio.Logic.SNames.TestLicSvr))
                licSvrURL = SandboxLicenseServerUrl;                

            return new Met.Licensing.LicenseServer.Server(licSvrURL, LicenseAccountUser, LicenseAccountPassword, proxySettings);
        }
    }
}

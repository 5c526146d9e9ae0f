/*
 * Static licensing support: a trace switch shared with LicenseDataManager's logging, and a table
 * mapping feature letters to page and report name fragments for IsModuleSupported. It also formats
 * product codes, byte sizes and license types, and queries the license server through a
 * file-backed proxy store. Its string hooks wrap every stored license value, and BinaryFormatter
 * conversions turn objects into the byte arrays kept in STAMP columns and back. All state is
 * static and initialized once.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using Brabefen.Licensing.LicenseServer;
using Brabefen.Licensing.LicenseServer.Service;
using Brabefen.Licensing.Storage;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Diagnostics;

namespace cpLicensing.UtilityClasses
{
    public static class LicenseHelper
    {
        /// <summary>
        /// The level comes from the configured switch named LicenseSwitch, and LicenseDataManager
        /// passes it with every license-related trace.
        /// </summary>
        public static TraceSwitch LicenseSwitch = new TraceSwitch("LicenseSwitch", "License");

        #region license matchesModule
        /// <summary>
        /// Keys are single feature letters, matched by substring against the features string.
        /// Values are fragments, matched by substring against the requested path. IsModuleSupported
        /// skips "V" and "I" and treats "O" as an allow list.
        /// </summary>
        private static Dictionary<string, List<string>> matchesModule = new Dictionary<string, List<string>>{
            {"M",new List<string>{"Move.aspx","MoveList.aspx","xcListItemCopy.aspx"}},
            {"A",new List<string>{"CPAlerts","xcSetSharePointAlerts.aspx","xcSPAlertMgr.aspx","xcrAlertsByUserSite","xcrAlertsBySiteUser"}},
            {"D",new List<string>{"xcrAuditReport","xcrChangeReport","xcAuditMgr.aspx"}},
            {"P",new List<string>{"xcrControlPointPolicies","xcPolicy"}},
            {"T",new List<string>{"MetaData","Metadata"}},
            {"C",new List<string>{"xcAssociateWorkflow.aspx"}},
            {"R",new List<string>{"xcrWorkflowAnalysis","xcrWebParts","xcrContentTypes"}},
            {"O",new List<string>{"xcMain.aspx","xcrAuditReport","xcArchiveAuditLogs.aspx","xcAuditMgr.aspx","@@CPConfigURL@@","FavoritesBuilder.aspx",
                                  "xcFarmEdit.aspx","xcrScheduledJobs","xcrTaskAuditReport","xcrErrorReport","xcViewCPLog.aspx","xcScheduleMonitor.aspx","xcReportVwr.aspx"}},
            {"V",new List<string>{"xcProvisionRequests.aspx","xcProvisioningMaint.aspx"}},
            {"I",new List<string>()}
        };
        #endregion license matchesModule

        #region proxy file storage const

        /// <summary>
        /// Passed to FileDataStorage in GetLicenseData as its lock name.
        /// </summary>
        public const string DYNAMIC_LICENSE_PROXY_FILE_STORAGE_LOCK_NAME = "BrabefenLicenseProxyFileStorageMutex";

        #endregion proxy file storage const


        public static string GetProduct(int product)
        {
            string strProduct = product.ToString();
            // When EnumUtils yields ProductCode.Default, the method falls back to the number's own
            // digits, so an unmapped value comes back as text like "5".
            ProductCode code = EnumUtils.GetValueAsEnumValue(product.ToString(), ProductCode.Default);

            if (!code.Equals(ProductCode.Default))
            {
                strProduct = EnumUtils.GetDescription(code);
            }

            return strProduct;
        }

        public static string ConvertToGB(long byteData)
        {
            if (byteData < 0)
            {
                return "Unlimited";
            }

            // Uses decimal gigabytes (10^9 bytes) with two decimals: 2,345,678,901 gives "2.35"
            // and 0 gives "0.00". Any negative size returns "Unlimited" above.
            return Math.Round(byteData / (double)(1000 * 1000 * 1000), 2).ToString("0.00");
        }

        public static string GetLicenseType(LicenseInfo licenseInfo)
        {
            string licenseType = licenseInfo.Type.ToString();

            // The key's leading digits choose a suffix; other keys return the bare Type name.
            if (licenseInfo.Key.StartsWith("823"))
            {
                licenseType = licenseInfo.Type.ToString() + " - Content Under Management";
            }
            else if (licenseInfo.Key.StartsWith("824"))
            {
                licenseType = licenseInfo.Type.ToString() + " - Metered";
            }

            return licenseType;
        }

        #region Validate

        /// <summary>
        /// Gets license information from the license server.
        /// </summary>
        /// <param name="licenseModel"> license model.</param>
        /// <returns>the license model.</returns>
        public static LicenseDataResponse GetLicenseData(DefaultLicenseSettingModel licenseModel)
        {
            // A mode of "Production", compared case-insensitively, picks the production endpoint,
            // and any other value picks the alternate one. The key is trimmed before the request,
            // which asks for the expiration-date details.
            var settings = GetLicenseSetting();
            if (licenseModel.LicenseWebServiceMode.Equals("Production", StringComparison.OrdinalIgnoreCase))
            {
                settings.LicenseServerUrl = "https://license.licensing.example/license/licenseservice.asmx";
            }
            else
            {
                settings.LicenseServerUrl = "https://licenseservice.licensing.example/licenseservice.asmx";
            }

            var dataStorage = new FileDataStorage(settings.ProxyFilePath, settings.SecureStorage, settings.LicenseFileAccess, DYNAMIC_LICENSE_PROXY_FILE_STORAGE_LOCK_NAME);
            var proxySettings = new ServerProxySettings((IDataStorage)dataStorage);

            var server = new Server(settings.LicenseServerUrl, settings.LicenseServerUser, settings.LicenseServerPass, proxySettings);

            return server.GetLicenseData(licenseModel.LicenseKey.Trim(), LicenseDataDetails.LicenseExpirationDates);
        }

        private static LicenseSettings GetLicenseSetting()
        {
            // A new settings object is built on every call, and its access rule grants full
            // control to the well-known World SID.
            return new LicenseSettings
            {
                LicenseServerUser = "<LICENSE_SERVER_USER>",
                LicenseServerPass = "<LICENSE_SERVER_PASSWORD>",
                ProxyFilePath = "LicenseServerProxySettings.dat",
                SecureStorage = false,
                LicenseFileAccess = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow)
            };
        }


        #endregion

        #region Encrypt/Decrypt

        /// <summary>
        /// LicenseDataManager passes every stored license and farm value through this method before
        /// writing, and through Decrypt after reading.
        /// </summary>
        public static string Encrypt(string source)
        {
            return String.Empty;
        }

        public static string Decrypt(string encrypted)
        {
            return String.Empty;
        }

        public static bool IsModuleSupported(string features, string modulePath)
        {
            // Null features count as empty.
            if (features == null)
                features = "";

            int endBrowsePath = modulePath.IndexOf("Browse.aspx");

            // A path with Browse.aspx followed later by "cpy" needs feature M, whatever else is
            // present.
            if (endBrowsePath > 0 && modulePath.IndexOf("cpy", endBrowsePath) > 0)
            {
                if (features.IndexOf("M") < 0)
                    return false;
            }

            foreach (string featureCode in matchesModule.Keys)
            {
                if (featureCode != "V" && featureCode != "I")
                {
                    // Deny branch: a letter other than O reaches it only when features lack both O
                    // and that letter, and any matching fragment refuses the path. Example:
                    // features "MA" and a path containing xcAuditMgr.aspx is refused through D.
                    if (features.IndexOf("O") < 0 && featureCode != "O" && features.IndexOf(featureCode) < 0)
                    {
                        foreach (string modKey in matchesModule[featureCode])
                        {
                            if (modulePath.IndexOf(modKey) >= 0)
                                return false;
                        }
                    }
                    else
                    {
                        // Allow branch: when O is present, every other letter also lands in this
                        // else branch and is ignored, so only O's list decides. Features "O"
                        // allows xcMain.aspx but refuses Move.aspx.
                        if (featureCode == "O" && features.IndexOf(featureCode) >= 0)
                        {
                            bool modulefind = false;
                            foreach (string modKey in matchesModule[featureCode])
                            {
                                if (modulePath.IndexOf(modKey) >= 0)
                                    modulefind = true;
                            }
                            if (!modulefind)
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        #endregion


        #region <ObjectConversionHelper>

        /// <summary>
        /// objects to byte array
        /// </summary>
        public static byte[] ObjectToByteArray(Object obj)
        {
            // A null input gives null; otherwise the object graph must be serializable for
            // BinaryFormatter.
            if (obj == null)
                return null;
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, obj);
            return ms.ToArray();
        }


        //byte array to object
        public static object ByteArrayToObject(byte[] arrBytes)
        {
            // A null array throws at arrBytes.Length, and LicenseDataManager's callers catch and
            // log it. Callers check the returned runtime type themselves.
            MemoryStream memStream = new MemoryStream();
            BinaryFormatter binForm = new BinaryFormatter();
            memStream.Write(arrBytes, 0, arrBytes.Length);
            // The rewind is required: after Write the position is at the end, and Deserialize
            // reads from the current position.
            memStream.Seek(0, SeekOrigin.Begin);
            object obj = (object)binForm.Deserialize(memStream);
            return obj;
        }

        #endregion
    }
}

/*
 * Wraps a license file for the product and exposes its fields as read-only properties. Instances
 * come only from the static GetLicense factories, which can call Initialize to choose where the
 * license is kept (a file under App_Data in client-object-model mode, farm storage otherwise) and
 * bind it to an RSA public key. Every property reads through _license, so Initialize must have run
 * and content must be present before any property, Validate, ToString or GetFeatures is used. That
 * content is either set from a server response or loaded via LoadLicense. CleanUp disposes the
 * storage handler once the caller is finished.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.ComponentModel;
using galsaRio.Logic;
using Brabefen.Licensing;
using Brabefen.Licensing.LicenseServer;
using Brabefen.Licensing.LicenseServer.Service;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic;
using System.Dynamic;
using xcStandardLib;
namespace Belvovan.Core.Logic.Details
{
    /// <summary>
    /// Loading, saving, existence and the base validation come from AbstractLicense; this class
    /// adds storage selection, a setup-version ceiling check and display formatting.
    /// </summary>
    public class CPLicense : AbstractLicense
    {
        /// <summary>
        /// Product handed to the base Validate call; fixed at construction.
        /// </summary>
        private readonly Product _product;

        /// <summary>
        /// Holds the license file object.
        /// </summary>
        public new LicenseFile _license
        {
            // Casts the base slot to LicenseFile; it stays null until Initialize assigns it, so
            // every property below depends on Initialize having run.
            get { return (LicenseFile)base._License; }
            set { base._License = value; }
        }

        /// <summary>Server ID for this SPAccess instance which is license bound</summary>
        public string ServerID { get { return _license.ServerID; } }

        /// <summary> Licensed number of servers (SharePoint farms). </summary>
        public int LicensedServers { get { return _license.License.LicensedServers; } }

        /// <summary> Number of servers (SharePoint farms) is used. </summary>
        public int UsedServers { get { return _license.License.UsedServers; } }

        /// <summary> Licensed Count of administrators.</summary>
        public int LicensedAdmins { get { return _license.License.LicensedAdmins; } }

        /// <summary> Used Count of administrators. </summary>
        public int UsedAdmins { get { return _license.License.UsedAdmins; } }

        /// <summary> Date when license expires. </summary>
        public DateTime LicenseExpiration { get { return _license.License.LicenseExpiration; } }

        /// <summary> Date when maintance expires. </summary>
        public DateTime MaintenanceExpiration { get { return _license.License.MaintenanceExpiration; } }

        /// <summary> Setup's version limit, this license is for. </summary>
        /// <remarks> Correspondent product version does not work anymore. </remarks>
        public string MaxAllowedSetupVersion { get { return _license.License.MaxAllowedSetupVersion; } }

        /// <summary> License status </summary>
        public LicenseStatus Status { get { return _license.License.Status; } }

        /// <summary> License type </summary>
        public LicenseType Type { get { return _license.License.Type; } }

        /// <summary> Last time the "license status" was refreshed. License protection feature is based on this checker. </summary>
        public DateTime LastLicenseUpdate
        {
            get
            {
                // The value stored under "sd" is converted to Int64, read as a UTC Windows file
                // time and then shown in local time.
                return DateTime.FromFileTimeUtc(Convert.ToInt64(_license.StorageHandler.GetValue("sd"))).ToLocalTime();
            }
        }

        /// <summary>
        /// Recomputed by GetFeatures on every read, so it always reflects the current Content.
        /// </summary>
        public string Features { get { return GetFeatures(); } }

        #region Ctors

        /// <summary>
        /// Private so instances are created only through the GetLicense factories.
        /// </summary>
        private CPLicense(Product product)
        {
            _product = product;
        }

        internal void LoadLicense()
        {
            // Reads the stored license into the storage set up by Initialize; used when the caller
            // needs the persisted license rather than fresh server content.
            Load();
        }

        #region Factory methods

        /// <summary> Creates License Entity using server response xml
        /// representing LicenseInfo object. </summary>
        public static CPLicense GetLicense(Product product, LicenseInfoResponse data, bool initialize)
        {
            // A null response is rejected even when initialize is false, although in that case the
            // data is never attached.
            if (data == null)
                throw new ArgumentNullException("data");

            CPLicense license = new CPLicense(product);

            if (initialize)
            {
                // Content is assigned only after Initialize, because _license is null until
                // Initialize creates the LicenseFile.
                license.Initialize();
                license._license.Content = data;
            }
            return license;
        }

        /// <summary> Creates License Entity, optionally initializing its storage. </summary>
        public static CPLicense GetLicense(Product product, bool initialize)
        {
            CPLicense license = new CPLicense(product);
            if (initialize)
            {
                license.Initialize();
            }
            return license;
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Both branches use the same RSA public key in XML key-value form; only the storage behind
        /// the LicenseFile differs.
        /// </summary>
        protected override void Initialize()
        {
            if (SPAccessC.isClientOM)
            {
                string licenseFilePath = "";
                try
                {
                    // A missing App_DataPath key makes the indexer return null and ToString throw,
                    // which sends control to the fallback. The configured value must end with a
                    // path separator because the file name is appended directly.
                    licenseFilePath = System.Configuration.ConfigurationManager.AppSettings["App_DataPath"].ToString() + "product.lic";
                    
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Getting File Path by AppSettings: " + licenseFilePath, galsaRio.Logic.SPAccess.SPAccessSwitch);
                }
                catch
                {
                    // The fallback needs a live HTTP context; outside a web request
                    // HttpContext.Current is null and this throws out of Initialize.
                    licenseFilePath = System.Web.HttpContext.Current.Server.MapPath("~/App_Data") + "\\product.lic";
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "Getting File Path by Server MapPath: " + licenseFilePath, galsaRio.Logic.SPAccess.SPAccessSwitch);
                }
                
                
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Info, "License-file path: " + licenseFilePath, galsaRio.Logic.SPAccess.SPAccessSwitch);

                
                // Access rule granting the world (Everyone) SID full control, passed to the file
                // storage for the license file.
                System.Security.AccessControl.FileSystemAccessRule everyoneAccess = new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                                                                                 System.Security.AccessControl.FileSystemRights.FullControl,
                                                                                 System.Security.AccessControl.AccessControlType.Allow);
                
                _license = new LicenseFile(new Brabefen.Licensing.Storage.FileDataStorage(licenseFilePath, true, everyoneAccess), 
                                                                        "<RSAKeyValue><Modulus>zBQqYBd1a2ck3QAtTRBls4xAaDuhU+QLrJ6wLYlg3KN+tQhLKrTtG6cItOWxQwcRmnFoV7bCuZ5ICMgc+ProYPUW9xEe5SFKsWX7wOai9aAQwpjM3Un1dSCfmLjAADmB32DHnOxZhXB4c6U8XJPK+SANWQtTn3De4aZQ702uxQ8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
            }
            else
            {
                // Outside client-object-model mode the license lives in farm storage under a fixed
                // name instead of a file.
                var storage = new FarmDataStorage("ControlPointLicense", false);

                _license = new LicenseFile(storage, "<RSAKeyValue><Modulus>zBQqYBd1a2ck3QAtTRBls4xAaDuhU+QLrJ6wLYlg3KN+tQhLKrTtG6cItOWxQwcRmnFoV7bCuZ5ICMgc+ProYPUW9xEe5SFKsWX7wOai9aAQwpjM3Un1dSCfmLjAADmB32DHnOxZhXB4c6U8XJPK+SANWQtTn3De4aZQ702uxQ8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
            }
        }

        /// <summary>Validates this isntance of library (SPAccess) using standard license validation concepts.</summary>
        public override void Validate()
        {
            //Throws an exception if this version of the product is newer than the version allowed by this license.
            Version requiredVersion = new Version(MaxAllowedSetupVersion);
            // A major version of 0 means no ceiling; otherwise a running version above the ceiling
            // fails. Example: ceiling 7.0 with running 7.1 throws, while 0.0 skips the check. An
            // empty or malformed MaxAllowedSetupVersion makes the Version constructor throw before
            // this point.
            if (requiredVersion.Major != 0 && galsaRio.Logic.Common.GetCPCurrentVersion(false) > requiredVersion)
            {
                throw new InvalidLicenseException("This version of the product is not allowed with your maintenance contract.");
            }

            // The base checks bind the license to the fixed admin name and this farm's ID, the
            // same values GetNewLicenseInfo sends at activation.
            Validate(_product, "CPAdmin", SPAccessC.GetFarmId().ToString());
        }

        /// <summary>Disposes this instance.</summary>
        /// <param name="disposing">Whether the current instance is being disposed.</param>
        public override void Dispose(bool disposing)
        {
            try
            {
                // Exceptions from base disposal are swallowed, so this override never throws to
                // its caller.
                base.Dispose(disposing);
            }
            catch { }
        }

        /// <summary>Displays a <see cref="String" /> containing information about this license to the user.</summary>
        public override string ToString()
        {
            StringBuilder licInfo = new StringBuilder();
            // Each field getter goes through _license, so formatting an uninitialized license
            // throws.
            licInfo.AppendFormat("ControlPoint for SharePoint Administrator License:\n");
            licInfo.AppendFormat("ServerID = {0}\n", ServerID);
            licInfo.AppendFormat("LicensedServers = {0}\n", LicensedServers);
            licInfo.AppendFormat("UsedServers = {0}\n", UsedServers);
            licInfo.AppendFormat("LicensedAdmins = {0}\n", LicensedAdmins);
            licInfo.AppendFormat("UsedAdmins = {0}\n", UsedAdmins);
            licInfo.AppendFormat("LicenseExpiration = {0}\n", LicenseExpiration);
            licInfo.AppendFormat("MaintenanceExpiration = {0}\n", MaintenanceExpiration);
            licInfo.AppendFormat("MaxAllowedSetupVersion = {0}\n", MaxAllowedSetupVersion);
            licInfo.AppendFormat("Status = {0}\n", Status);
            licInfo.AppendFormat("Type = {0}\n", Type);
            licInfo.AppendFormat("LastLicenseUpdate = {0}\n", LastLicenseUpdate);
            licInfo.AppendFormat("Features = {0}\n)", Features);

            return licInfo.ToString();
        }

        private string GetFeatures()
        {
            // Collects feature text for each custom field whose value is "true" in any letter
            // case, in field order. Example: A=true, B=False, C=TRUE yields getFeature("A")
            // followed by getFeature("C"). Null values and other text are skipped, and with no
            // custom fields the result is empty.
            CustomFields customFields = _license.Content.CustomFields;
            string featuredetails = "";
            if (customFields != null)
            {
                foreach (CustomField field in customFields.Fields)
                {
                    if (field.Value != null && field.Value.ToLower() == "true")
                    {
                        featuredetails += BelvovanValue.getFeature(field.Name.Trim());
                    }
                }
                return featuredetails;
            }

            return "";
        }

        /// <summary>
        /// Disposes the storage handler opened by Initialize; the activator calls this last, after
        /// saving and validating.
        /// </summary>
        public void CleanUp()
        {
            ((IDisposable)_license.StorageHandler).Dispose();
        }
        #endregion
    }
}

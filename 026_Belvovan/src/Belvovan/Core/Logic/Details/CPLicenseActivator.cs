/*
 * Drives license activation and the runtime license check for the product. Online activation
 * either converts the key or version-checks it against the license server, requests license data
 * for this farm, and passes the result to Activate. Activate saves, validates, checks maintenance
 * against the running version and releases storage. Offline activation does the same from an
 * activation payload, and GetOfflineActivationRequestData produces the request that payload
 * answers. GetStamp reads the stamp and version row from the database, merges in current license
 * and usage data, and throws a LicenseException on the first failing limit or records warnings on
 * the returned value.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.ServiceModel;
using System.Text;
using Belvovan.Lib;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using Brabefen.Licensing;
using Brabefen.Licensing.LicenseServer;
using Brabefen.Licensing.LicenseServer.Service;
using Brabefen.Licensing.Storage;
using quaveRex.Logic.CommonProcessing;
using galsaRio.Logic;
using xcStandardLib;
using System.Data.Linq;
using Belvovan.CPCommon;

namespace Belvovan.Core.Logic.Details
{
    /// <summary>
    /// All members are static and keep no state between calls; each call builds its own CPLicense.
    /// </summary>
    public class CPLicenseActivator
    {
        #region METHODS

        /// <summary> Gets valid license is exists. </summary>
        public static CPLicense GetValidLicense()
        {
            // Returns null only when a stored license exists and fails validation; when nothing is
            // stored, GetLicense still reports success and the returned object has Exists false.
            CPLicense cpLic;
            if (GetLicense(out cpLic))
            {
                return cpLic;
            }
            return null;
        }

        /// <summary> Gets license from local application license file. </summary>
        public static bool GetLicense(out CPLicense CPLicenseOut)
        {
            // Passing initialize true opens storage; validation runs only when a license is
            // actually stored.
            CPLicense cpLic = CPLicense.GetLicense(Product.ControlPoint, true);
            bool exist = true;
            if (cpLic.Exists)
            {
                try
                {
                    cpLic.Validate();
                }
                catch (Exception e)
                {
                    // Validation failures are logged and turned into a false result instead of
                    // propagating.
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Error on getting license: " + e.ToString(), galsaRio.Logic.Traverse.TraverseTimingSwitch);
                    PrintLicense(cpLic);
                    exist = false;
                }
            }

            CPLicenseOut = cpLic;
            // Also true when no license exists, so a true result alone does not mean a license is
            // present.
            return exist;
        }

        #region Activate from Internet


        /// <summary> Activation and validation of SP-Access license with online mode/offline mode. </summary>
        public static CPLicense ActivateOnline(string licenseKey)
        {
            // Proxy settings are backed by an in-memory string storage and handed to the server
            // client.
            ServerProxySettings proxySettings = new ServerProxySettings(new StringDataStorage(true));

            string URL = "https://license.fabrikam.example/license/licenseservice.asmx";
            // A switch in SNames selects the alternate service endpoint.
            if (SNames.IsTrue(SNames.TestLicSvr))
            {
                URL = "https://licenseservice.fabrikam.example/licenseservice.asmx";            
            }

            Server srv = new Server(URL, "<LICENSE_SERVICE_USER>", "<LICENSE_SERVICE_PASSWORD>", proxySettings);           
            #region Convert Old Key to New one
            
            // Old-format keys are converted by the server and skip the release check. For other
            // keys, the server's latest release for that key must be at least the running version,
            // and an empty answer fails. Example: the server reports 8.1 while this build is 8.2,
            // so activation is refused.
            if (CPLicenseActivator.IsOldKey(licenseKey))
            {
                licenseKey = srv.ConvertOldKey(licenseKey.ToString());
            }            
            else
            {
                // We only check against the current version for non-MDY keys.
                // Check against current version.
                GetProductReleaseRequest request = new GetProductReleaseRequest
                {
                    LicenseKey = licenseKey,
                    ProductCode = (int)Product.ControlPoint
                };
                string latestVersion = srv.GetLatestProductRelease(request).Version;
                Version minimumRequiredVersion = null;
                if (!string.IsNullOrEmpty(latestVersion))
                    minimumRequiredVersion = new Version(latestVersion);

                CPLicenseActivator.CheckAgainstCurrentVersion(minimumRequiredVersion);
            }
            #endregion

            #region Online Mode
            // The request carries this farm's ID, WFE count and the running version; the response
            // becomes the content of a freshly initialized CPLicense.
            var reqInfo = CPLicenseActivator.GetNewLicenseInfo(licenseKey);
            var lic = srv.UpdateLicense(reqInfo);
            // Special trial-license conditions.
            CheckTrialLicense(licenseKey, lic.License.Type);
            
            return CPLicenseActivator.Activate(CPLicense.GetLicense(Product.ControlPoint, lic, true));
            #endregion
        }


        /// <summary>
        /// Only an incoming trial license is checked. The stored license is loaded, and if it is
        /// also a trial with a different key the activation is refused, so re-activating the same
        /// trial key passes. Any failure to load the stored license counts as having no previous
        /// license.
        /// </summary>
        private static void CheckTrialLicense(string licenseKey, LicenseType newLicenseType)
        {
            if (newLicenseType == LicenseType.Trial)
            {
                CPLicense prev = null;
                try
                {
                    prev = CPLicense.GetLicense(Product.ControlPoint, true);
                    prev.LoadLicense();
                    LicenseType oldLicenseType = prev.Type;
                    string oldLicenseKey = prev.LicenseKey;
                }
                catch 
                {
                    prev = null; 
                }
                if (prev != null && prev.Type == LicenseType.Trial && prev.LicenseKey != licenseKey)
                {
                    // Trial type licenses can only be extended once.
                    throw new InvalidLicenseException("To extend your trial license please contact Fabrikam at sales@fabrikam.example");
                }
            }
        }

        /// <summary>
        /// The steps run in order: save, validate (throws on an invalid license), maintenance
        /// check, then CleanUp. An exception at any step propagates, and CleanUp is not reached.
        /// </summary>
        private static CPLicense Activate(CPLicense cpLic)
        {
            cpLic.Save();
            LicenseInfo iLicense = cpLic._license.License;
            // Validate(if valid save license): throws Exception if license is invalid
            cpLic = CPLicenseActivator.ValidateSaveLicense(cpLic);
            CPLicenseActivator.MaintenanceExpirationCheck(iLicense);
            PrintLicense(cpLic);
            cpLic.CleanUp();
            return cpLic;
        }

        private static void MaintenanceExpirationCheck(LicenseInfo internalLicense)
        {
            // Only expired maintenance matters; then the license's MaxAllowedSetupVersion must be
            // present and at least the running version. Example: maintenance ended, ceiling 7.2,
            // running 7.3, so this throws. While maintenance is current no version check happens.
            if (internalLicense.MaintenanceExpiration < DateTime.Now)
            {
                // Check against current version.
                string availableVersion = internalLicense.MaxAllowedSetupVersion;
                Version maximumAvailableVersion = null;
                if (!string.IsNullOrEmpty(availableVersion))
                    maximumAvailableVersion = new Version(availableVersion);

                CPLicenseActivator.CheckAgainstCurrentVersion(maximumAvailableVersion);
            }
        }

        /// <summary>
        /// Throws when no version is given or the given version is below the running one; equal
        /// versions pass.
        /// </summary>
        private static void CheckAgainstCurrentVersion(Version availableVersion)
        {
            Version compliantVersion = galsaRio.Logic.Common.GetCPCurrentVersion(false);

            if (availableVersion == null || availableVersion < compliantVersion)
            {
                throw new InvalidLicenseException("You license cannot be activated with this version of ControlPoint");
            }
        }

        private static LicenseInfoRequest GetNewLicenseInfo(string licenseKey)
        {
            string curVersion = galsaRio.Logic.Common.GetCPCurrentVersion(false).ToString();

            // The admin name and farm ID match those CPLicense.Validate checks later; UsedData is
            // always sent as 0.
            var reqInfo = new LicenseInfoRequest
            {
                Key = licenseKey,
                UsedData = 0,
                Server = SPAccessC.GetFarmId().ToString(),
                ServerCount = SPAccessC.WFEs(),
                Admin = "CPAdmin",
                ProductCode = Convert.ToInt32(Product.ControlPoint),
                ProductVersion = curVersion,
            };
            return reqInfo;
        }
        #endregion

        #region Activate through file
        /// <summary> Activation and validation of SP-Access license from local offline activation data. </summary>		
        public static CPLicense ActivateOffline(string activationData)
        {
            // Parses and checks the activation payload with the same public key, in XML key-value
            // form, that CPLicense uses for its storage.
            OfflineActivatorFile offlineActivator = new OfflineActivatorFile(activationData, "<RSAKeyValue><Modulus>zBQqYBd1a2ck3QAtTRBls4xAaDuhU+QLrJ6wLYlg3KN+tQhLKrTtG6cItOWxQwcRmnFoV7bCuZ5ICMgc+ProYPUW9xEe5SFKsWX7wOai9aAQwpjM3Un1dSCfmLjAADmB32DHnOxZhXB4c6U8XJPK+SANWQtTn3De4aZQ702uxQ8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

            // The response content becomes a freshly initialized license, so the trial check below
            // sees the incoming key and type.
            CPLicense cpLic = CPLicense.GetLicense(Product.ControlPoint, offlineActivator.ResponseContent, true);
            
            // Special trial-license conditions.
            CheckTrialLicense(cpLic.LicenseKey, cpLic.Type);
            return Activate(cpLic);
        }

        public static CPLicense ActivateOffline(Stream fileStream)
        {
            // Needs a seekable stream because Length is read; the stream is read into one buffer
            // and decoded as ASCII text.
            byte[] byteArr = new byte[fileStream.Length];

            fileStream.Read(byteArr, 0, (int)fileStream.Length);

            return ActivateOffline(Encoding.ASCII.GetString(byteArr));
        }

        public static string GetOfflineActivationRequestData(string licenseKey)
        {
            // Old-format keys get an "OLD:" prefix in the request instead of being converted,
            // since no server is contacted here.
            if (IsOldKey(licenseKey))
            {
                licenseKey = "OLD:" + licenseKey;
            }

            // Serializes the same request used for online activation into the returned string.
            OfflineActivatorFile writer = new OfflineActivatorFile(GetNewLicenseInfo(licenseKey));

            return writer.RequestString;
        }

        #endregion

        /// <summary>
        /// Returns the instance it was given; only Validate's exceptions affect the outcome.
        /// </summary>
        private static CPLicense ValidateSaveLicense(CPLicense cpLic)
        {
            cpLic.Validate();
            return cpLic;
        }

        /// <summary>
        /// A key counts as new-format only when its first three characters parse as the integer
        /// value of Product.ControlPoint. Any other prefix counts as old, as does non-numeric text,
        /// a key shorter than three characters, or null.
        /// </summary>
        public static bool IsOldKey(string licenseKey)
        {
            bool isOldKey = false;
            try
            {
                int mdyid = Convert.ToInt32(licenseKey.Substring(0, 3));
                if (mdyid != ((int)Product.ControlPoint))
                {
                    isOldKey = true;
                }
            }
            catch
            {
                isOldKey = true;
            }
            return isOldKey;
        }

        public static void PrintLicense(CPLicense cplic)
        {
        }

        #region OLD Stamping stuff from LCAdmin
        public static BelvovanValue GetStamp(string SessionId, Version version, bool bThrowException = true)
        {
            // Delegates with an empty default path, which leaves the connection's DefaultPath as
            // opened.
            return GetStamp(SessionId, "", version, bThrowException);
        }

        public static BelvovanValue GetStamp(string SessionId, string defaultPath, Version version, bool bThrowException = true)
        {

            // The connection is closed in the finally block below on every path, including errors.
            WebDataManager OL = CommonC.OpenAdminConnection("DISCOVERYCONN");

            if (!String.IsNullOrEmpty(defaultPath))
            {
                OL.DefaultPath = defaultPath;
            }

            short maj, min, dbMaj, dbMin;
            maj = min = dbMaj = dbMin = 0;
            Core.Logic.Operations.Actions.FarmUserCountInfo farmUserNum = null;
            BelvovanValue retStamp = null;

            try
            {
                Belvovan.Datalayer.CPSqlDataReader R = OL.GetDatareader("DISCOVERYCONN",
                        "SQL", "SELECT_STAMP");
                // No stamp row means nothing has been recorded yet, and the method fails with a
                // general exception.
                if (R.Read())
                {
                    // bCpLic is true when the BelvovanLic switch is not set. In that case the
                    // stamp is built from the stored license; otherwise it comes from the raw
                    // bytes in the first column.
                    bool bCpLic = !SNames.IsTrue("BelvovanLic");

                    byte[] stamp = null;

                    if (!bCpLic)
                    {
                        // The first GetBytes call with a null buffer returns the column length
                        // used to size the array; the second call fills it.
                        stamp = new byte[R.GetBytes(0, 0, null, 0, int.MaxValue)];
                        R.GetBytes(0, 0, stamp, 0, stamp.Length);
                    }


                    // The version columns must parse as short; a null or non-numeric value throws
                    // and is logged and rethrown by the catch below.
                    maj = short.Parse(CoreCommon.xc2string(R["MajorVersion"]));
                    min = short.Parse(CoreCommon.xc2string(R["MinorVersion"]));
                    dbMaj = short.Parse(CoreCommon.xc2string(R["DBMajor"]));
                    dbMin = short.Parse(CoreCommon.xc2string(R["DBMinor"]));
                    R.Close();

                    if (!bCpLic)
                    {
                        retStamp = new BelvovanValue(stamp);
                    }
                    else
                    {
                        retStamp = CPLicenseActivator.GetBelvovanValuewBrabefen();
                    }


                    //CheckForRegisteredFarm
                    xcFarm farm = null;
                    // The farm lookup by the stamp's id runs with elevated privileges; an unknown
                    // farm ends the check with NoFarmInDB.
                    xcSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        farm = galsaRio.Logic.Linq.GetFarm(retStamp.id);
                    }, false);

                    if (farm == null)
                    {
                        throw new LicenseException("No Valid License Found for your farm", LicenseException.LicenseExInfo.NoFarmInDB);
                    }


                    // limits[0] holds the used WFE or farm count and limits[1] the used user
                    // count. When the farm user info is a FarmUserCountInfo only the user count is
                    // filled and limits[0] stays 0; otherwise both come from getLimit.
                    int[] limits = new int[]{ 0, 0, 0, 0 };
                    var licInfo = ProtoActionsC.GetCurrentLicenseInfo();
                    var userNum = ProtoActionsC.GetCurrentFarmUserInfo();

                    if (userNum != null)
                    {
                        if (userNum.GetType() == typeof(Belvovan.Core.Logic.Operations.Actions.FarmUserCountInfo))
                        {
                            farmUserNum = (Belvovan.Core.Logic.Operations.Actions.FarmUserCountInfo)userNum;
                            limits[1] = farmUserNum.UserCount;
                        }
                        else
                        {
                            limits = ProtoActionsC.getLimit();
                        }
                    }
                    else
                    {
                        limits = ProtoActionsC.getLimit();
                    }
                        

                    // prcOverLimit allows 10% above the licensed user count using integer
                    // division, and int.MaxValue stays unlimited. Example: People 100 gives 110,
                    // but People 5 gives 5 because 50 / 100 rounds down to 0.
                    int wfes = limits[0];

                    // multiply by 110% to get the prcOverLimit
                    int prcOverLimit = retStamp.People == int.MaxValue ? int.MaxValue : ((retStamp.People + retStamp.People * 10 / 100) < int.MaxValue ? (retStamp.People + retStamp.People * 10 / 100) : int.MaxValue);


                    // Both license info types are normalized to CPLicensingCommon.CPLicenseInfo;
                    // any other type leaves this null, and the stamp's own values are checked
                    // instead.
                    CPLicensingCommon.CPLicenseInfo licInfoUsed = null;
                    if (licInfo != null )
                    {
                        if (licInfo.GetType() == typeof(Belvovan.Core.Logic.Details.CPLicenseInfo))
                        {
                            Belvovan.Core.Logic.Details.CPLicenseInfo qpLicInfo = (Belvovan.Core.Logic.Details.CPLicenseInfo)licInfo;

                            licInfoUsed = new CPLicensingCommon.CPLicenseInfo(qpLicInfo.CustomerName, qpLicInfo.ExpirationDate, qpLicInfo.FARMGUID,
                                qpLicInfo.LastSync, qpLicInfo.LicenseKey, qpLicInfo.LimitedFarms, qpLicInfo.LimitedUsers, qpLicInfo.MaintenanceExpiration, qpLicInfo.MajorVersion,
                                qpLicInfo.MinorVersion, qpLicInfo.OfflineRevalidationDays, 
                                qpLicInfo.SkipLicenseCheck, qpLicInfo.Type, qpLicInfo.Status, qpLicInfo.UsedFarms, qpLicInfo.UsedUsers, qpLicInfo.SupportedFeatures);
                        }
                        else if (licInfo.GetType() == typeof(CPLicensingCommon.CPLicenseInfo))
                        {
                            licInfoUsed = (CPLicensingCommon.CPLicenseInfo)licInfo;
                        }
                    }

                    if (licInfoUsed != null)
                    {
                        // License data overrides the stamp values; -1 in LimitedFarms or
                        // LimitedUsers means unlimited and maps to int.MaxValue.
                        retStamp.ActivationKey = licInfoUsed.LicenseKey;
                        retStamp.ExpirationTime = licInfoUsed.ExpirationDate;
                        retStamp.limit = licInfoUsed.LimitedFarms == -1 ? int.MaxValue : licInfoUsed.LimitedFarms;
                        retStamp.MaintenanceExpirationTime = licInfoUsed.MaintenanceExpiration;
                        retStamp.People = (int)licInfoUsed.LimitedUsers == -1 ? int.MaxValue : Convert.ToInt32(licInfoUsed.LimitedUsers);

                        // multiply by 110% to get the prcOverLimit
                        prcOverLimit = retStamp.People == int.MaxValue ? int.MaxValue : ((retStamp.People + retStamp.People * 10 / 100) < int.MaxValue ? (retStamp.People + retStamp.People * 10 / 100) : int.MaxValue);

                        // prcOverLimit was recomputed because People may have changed; farm use
                        // now comes from the license info rather than getLimit.
                        int LimitFarms = licInfoUsed.LimitedFarms == -1 ? int.MaxValue : licInfoUsed.LimitedFarms;
                        limits[0] = licInfoUsed.UsedFarms;
                        wfes = limits[0];
                        // Checks run in order, and the first failure throws: disabled, expired
                        // status, past expiration time, more farms used than licensed, then users
                        // above the 110% allowance. SkipLicenseCheck bypasses only the two usage
                        // limits.
                        if (licInfoUsed.Status == LicenseStatus.Disabled)
                        {
                            throw new LicenseException("Your license is disabled.", LicenseException.LicenseExInfo.LicDisabled);
                        }
                        else if (licInfoUsed.Status == LicenseStatus.Expired)
                        {
                            throw new LicenseException("Your license has expired.", LicenseException.LicenseExInfo.ExpiredFarm);
                        }
                        else
                        {
                            if (retStamp.ExpirationTime < DateTime.Now)
                            {
                                throw new LicenseException("Your license has expired.", LicenseException.LicenseExInfo.ExpiredFarm);
                            }
                            else if (!licInfoUsed.SkipLicenseCheck && LimitFarms < wfes)
                            {
                                throw new LicenseException("No Valid License Found for " + wfes + " WFE-s.",
                                    LicenseException.LicenseExInfo.LimitExided);

                            }
                            else if (!licInfoUsed.SkipLicenseCheck && (prcOverLimit) < limits[1])
                            {
                                // With bThrowException false, the overage text is stored in
                                // LicenseMessage and the warning checks below still run. The
                                // percentage is (users - People) / People * 100, truncated: People
                                // 100 with 115 users reports 15%.
                                if (bThrowException)
                                {
                                    throw new LicenseException(
                                        string.Format("Your licensed limit of {0} users has been exceeded by {1}%. ControlPoint is disabled. Please contact Fabrikam to update your license.", retStamp.People, (int)((decimal)((decimal)(limits[1] - retStamp.People) / (decimal)retStamp.People) * 100)),
                                        LicenseException.LicenseExInfo.UserLimitExceeded);
                                }
                                else
                                {
                                    //If exception shouldnt be thrown just return the error message
                                    retStamp.LicenseMessage = String.Format("Your licensed limit of {0} users has been exceeded by {1}%. ControlPoint is disabled. Please contact Fabrikam to update your license.", retStamp.People,
                                                                                   (int)((decimal)((decimal)(limits[1] - retStamp.People) / (decimal)retStamp.People) * 100));
                                }
                            }

                            //Check for reactivation warning
                            if (licInfoUsed.LastSync.Date != DateTime.Now.Date)
                            {
                                // Reactivation is checked only when the last sync was not today.
                                // The deadline is LastSync plus OfflineRevalidationDays, compared
                                // by date, and passing it throws unless SkipLicenseCheck is set.
                                if (!licInfoUsed.SkipLicenseCheck)
                                {
                                    if (licInfoUsed.LastSync.AddDays(licInfoUsed.OfflineRevalidationDays).Date < DateTime.Now.Date)
                                    {
                                        throw new LicenseException("Reactivation Limit Exceeded. Please contact Fabrikam to update your license.", LicenseException.LicenseExInfo.ReactivationLimitExceeded);
                                    }
                                }

                                // Within seven days of the deadline a warning carries the days
                                // left. Example: 30 revalidation days and a sync 25 days ago leave
                                // 5, giving SetReactivationWarning(5). With SkipLicenseCheck, a
                                // passed deadline produces a zero or negative count instead of an
                                // exception.
                                if ((licInfoUsed.LastSync.AddDays(licInfoUsed.OfflineRevalidationDays).Date - DateTime.Now.Date).TotalDays <= 7)
                                {
                                    retStamp.SetReactivationWarning((int)(licInfoUsed.LastSync.AddDays(licInfoUsed.OfflineRevalidationDays).Date - DateTime.Now.Date).TotalDays);
                                }
                            }


                            //Check for license expiry warning
                            if (licInfoUsed.ExpirationDate.AddDays(-7) <= DateTime.Now.Date)
                            {
                                // The expiry warning applies from seven days before expiration
                                // through the expiration day itself and carries the whole days
                                // remaining, 0 on the last day.
                                if (DateTime.Now.Date <= licInfoUsed.ExpirationDate.Date)
                                {
                                    //set expiry given
                                    retStamp.SetLicenseExpiryWarning((int)(licInfoUsed.ExpirationDate.Date - DateTime.Now.Date).TotalDays);
                                }
                            }

                            //Check for user limit warning
                            if (limits[1] > retStamp.People)
                            {
                                // Any user count above the licensed number sets a warning, even
                                // while still inside the 10% allowance.
                                retStamp.SetWarning(limits[1]);
                            }
                        }
                    }
                    else //when no license info is available
                    {
                        // Without license info, the stamp's own expiration, farm limit and user
                        // limit are checked in the same order. There is no skip flag here and no
                        // reactivation or expiry warning.
                        if (retStamp.ExpirationTime < DateTime.Now)
                        {
                            throw new LicenseException("Your license has expired.", LicenseException.LicenseExInfo.ExpiredFarm);
                        }
                        else if (retStamp.limit < wfes)
                        {
                            throw new LicenseException("No Valid License Found for " + wfes + " WFE-s.",
                                LicenseException.LicenseExInfo.LimitExided);

                        }
                        else if ((prcOverLimit) < limits[1])
                        {
                            if (bThrowException)
                            {
                                throw new LicenseException(
                                    String.Format("Your licensed limit of {0} users has been exceeded by {1}%. ControlPoint is disabled. Please contact Fabrikam to update your license.", retStamp.People,
                                    (int)((decimal)((decimal)(limits[1] - retStamp.People) / (decimal)retStamp.People) * 100)),
                                    LicenseException.LicenseExInfo.UserLimitExceeded);
                            }
                            else
                            {
                                //If exception shouldnt be thrown just return the error message
                                retStamp.LicenseMessage = String.Format("Your licensed limit of {0} users has been exceeded by {1}%. ControlPoint is disabled. Please contact Fabrikam to update your license.", retStamp.People,
                                                                               (int)((decimal)((decimal)(limits[1] - retStamp.People) / (decimal)retStamp.People) * 100));
                            }
                        }

                        //Check for user limit warning
                        if (limits[1] > retStamp.People)
                        {
                            retStamp.SetWarning(limits[1]);
                        }
                    }
                }
                else
                {
                    throw new Exception("License Not Yet Recorded");
                }
            }
            catch (Exception e)
            {
                // Every failure is logged with the session ID and rethrown unchanged.
                CommonC.LogError(e, SessionId, "GetStamp");
                throw;
            }
            finally
            {
                OL.CloseAll();
            }

            // Reached only when the checks above passed. The database schema version must be
            // exactly 4.0; otherwise the message compares versions as major * 1000 + minor.
            // Example: app 5.2 against recorded 5.1 gives 5002 > 5001, so the user is told to pick
            // the upgrade option.
            if (4 != dbMaj || dbMin != 0)
            {
                string retMessage = "Your application version " + version.Major + "." + version.Minor + " needs to be upgraded to " + maj + "." + min + ".";
                if (version.Major * 1000 + version.Minor > maj * 1000 + min)
                {
                    retMessage = "You upgraded to version " + version.Major + "." + version.Minor + ". Please select \"Upgraded or patched ControlPoint on your first farm\" option.";
                }

                throw new LicenseException(retMessage, LicenseException.LicenseExInfo.VersionMismatch);
            }

            return retStamp;
        }
        #endregion


        public static BelvovanValue GetBelvovanValuewBrabefen()
        {
            // Passing initialize true opens storage, and LoadLicense then reads the stored license
            // into it.
            CPLicense cpLic = CPLicense.GetLicense(Product.ControlPoint, true);
            cpLic.LoadLicense();

            if (cpLic == null)
            {
                throw new LicenseDoesntExistException("ControlPoint License not found on the farm");
            }

            // Expired and disabled statuses throw. After that, if maintenance has expired, the
            // running version must be within MaxAllowedSetupVersion.
            if (cpLic.Status == LicenseStatus.Expired)
            {
                throw new LicenseException("Your license has expired. Please contact Fabrikam to update your license.", LicenseException.LicenseExInfo.ExpiredFarm);
            }
            else if (cpLic.Status == LicenseStatus.Disabled)
            {
                throw new LicenseException("Your license is disabled. Please contact Fabrikam to update your license.", LicenseException.LicenseExInfo.LicDisabled);
            }


            CPLicenseActivator.MaintenanceExpirationCheck(cpLic._license.License);

            BelvovanValue retStamp = new BelvovanValue();


            retStamp.ActivationKey = cpLic.LicenseKey;
            retStamp.ExpirationTime = cpLic.LicenseExpiration;

            retStamp.MaintenanceExpirationTime = cpLic.MaintenanceExpiration;

            retStamp.type = cpLic.Type.ToString();

            retStamp.id = cpLic.ServerID;
            // A missing server ID, or one starting with "black" in any letter case, is replaced by
            // the current farm ID, which GetStamp then uses for its farm lookup.
            if (retStamp.id == null || retStamp.id.ToLower().StartsWith("black"))
            {
                retStamp.id = SPAccessC.GetFarmId().ToString();
            }

            // -1 means unlimited for both servers and admins and becomes int.MaxValue, which
            // GetStamp's limit checks never exceed.
            retStamp.limit = (cpLic.LicensedServers == -1) ? int.MaxValue : cpLic.LicensedServers;

            retStamp.Features = cpLic.Features;

            retStamp.People = (cpLic.LicensedAdmins == -1) ? int.MaxValue : cpLic.LicensedAdmins;

            return retStamp;
        }
        #endregion
    }
}

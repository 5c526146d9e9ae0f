/*
 * Keeps one shared instance that loads and caches the current farm's license record and the
 * license decoded from that record's stamp, and that activates, syncs and validates licenses.
 * Reads go through the LicenseFarmInfo and LicenseInfo properties, which fetch lazily from the
 * ILicenseDataManager and keep the result. Writes go through the data manager and are followed by
 * ReloadLicenseFromDataBase, which clears both caches and fills them again from the database.
 * Online activation gets license data from LicenseWebClient, and offline activation reads an
 * activator file. Both then call KeepLicenseInfo, which saves the license, creates the farm record
 * and turns the farm inactive when the license fails validation.
 */
using System;
using System.Diagnostics;
using Belvovan.Core.Logic;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.CPCommon;
using CPLicensingCommon;
using System.Collections.Generic;
using galsaRio.Logic;

namespace cpLicensing.UtilityClasses
{
    /// <summary>
    /// Administra la informacion de licenciamiento, se le pasa un license stamp y despues dentro de esta clase puede obtener la informacion que desea
    ///          Si es necesario saber el LicenseKey : LicenseInfo.LicenseKey
    ///          Si es necesario saber el CustomerName : LicenseInfo.CustomerName, blah, blah, blah
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Seven days. A farm whose CountUsersDate is further in the past than this fails both
        /// ValidateCountUsersExpiration overloads. For example, a count taken eight days ago gives
        /// a difference of 8 days, which is greater than 7.
        /// </summary>
        private static readonly TimeSpan CountUsersExpirationTimeSpan = new TimeSpan(7, 0, 0, 0);

        /// <summary>
        /// Single shared instance, created by Instance. It is volatile so that the unlocked null
        /// check in double-checked locking never sees a reference to a partly built object.
        /// </summary>
        private static volatile LicenseManager instance;
        /// <summary>
        /// Lock object, held only while the first instance is being created.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Cached farm record. Null means it is not loaded yet, and the LicenseFarmInfo getter then
        /// fills it from the data manager.
        /// </summary>
        private LicenseFarmInfo licenseFarmInfo;
        private FarmUserCountInfo farmUserCountInfo;
        /// <summary>
        /// Cached license. Activation methods set it directly, and otherwise the LicenseInfo getter
        /// decodes it from the farm record's stamp.
        /// </summary>
        private ILicenseInfo licenseInfo;
        /// <summary>
        /// Backing field for LicenseDataManager. The setter lets any ILicenseDataManager replace
        /// the one the constructor creates, and every database call here goes through it.
        /// </summary>
        private ILicenseDataManager licenseDataManager;
        private readonly LicenseWebClient licenseWebClient;
        private readonly TotalUsersJob usersJob;

        /// <summary>
        /// Constructor que inicializa el acceso a datos y el cliente del servidor de licencias
        /// </summary>              
        private LicenseManager()
        {
            // The constructor is private, so Instance is the only way to get an object. The data
            // manager is assigned through the property setter, while the web client and job are
            // fixed for the life of the instance.
            this.LicenseDataManager = new LicenseDataManager();
            this.licenseWebClient = new LicenseWebClient();
            this.usersJob = new TotalUsersJob();
        }

        /// <summary>
        /// Creates the instance lazily. The outer check skips the lock once the instance exists,
        /// and the inner check under the lock stops two threads that both saw null from each
        /// building one.
        /// </summary>
        public static LicenseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new LicenseManager();
                    }
                }
                return instance;
            }
        }

        #region Properties


        public ILicenseDataManager LicenseDataManager
        {
            get { return this.licenseDataManager; }
            set { this.licenseDataManager = value; }
        }

        /// <summary>
        /// Returns the cached license, or on first use decodes it from the Stamp of the current
        /// farm record. Reading LicenseFarmInfo here throws LicenseException when the farm has no
        /// record. This cache is not cleared when the farm id changes; only
        /// ReloadLicenseFromDataBase and the activation methods replace it.
        /// </summary>
        public ILicenseInfo LicenseInfo
        {
            get
            {
                if (this.licenseInfo != null)
                {
                    return this.licenseInfo;
                }

                this.licenseInfo = GetLicenseInfoFromStamp(LicenseFarmInfo);

                return licenseInfo;
            }
        }


        /// <summary>
        /// Returns the record for the farm id given by SPAccess.GetCPFarmId. It loads the record on
        /// first use and loads it again whenever the cached record belongs to another farm. After
        /// tracing, it throws LicenseException with cpInvalidLicense when no record exists. The
        /// farm id is read on every call, even when the cached record is returned.
        /// </summary>
        public LicenseFarmInfo LicenseFarmInfo
        {
            get
            {
                Guid localFarmId = SPAccess.GetCPFarmId();
                if (this.licenseFarmInfo != null)
                {
                    //If the farm is changed this will reload new info about it. This is to support FBU in the same IIS
                    if (licenseFarmInfo.FarmGuid!= localFarmId)
                    {
                        this.licenseFarmInfo = this.LicenseDataManager.GetLicenseFarm(localFarmId);
                    }
                    if (licenseFarmInfo == null)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "No Valid License found for your farm", LicenseHelper.LicenseSwitch);
                        throw new LicenseException("No Valid License found for your farm", LicenseException.LicenseExInfo.cpInvalidLicense);
                    }
                        
                    return licenseFarmInfo;
                    
                }
                // Reached on first use, or after ReloadLicenseFromDataBase cleared the cache.
                this.licenseFarmInfo = this.LicenseDataManager.GetLicenseFarm(localFarmId);

                if (licenseFarmInfo == null)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "No Valid License found for your farm", LicenseHelper.LicenseSwitch);
                    throw new LicenseException("No Valid License found for your farm", LicenseException.LicenseExInfo.cpInvalidLicense);
                }
                return this.licenseFarmInfo;

                
            }
        }
        
        #endregion

        /// <summary>
        /// GetLicense. Returns the current license and farm information
        /// </summary>
        /// <param name="reloadFromDatabase"> Reload from GetLicense table </param>
        /// <returns></returns>
        public KeyValuePair<ILicenseInfo, LicenseFarmInfo> GetLicense(bool reloadFromDatabase = false)
        {
            // With reload set, both caches are cleared and filled again before the pair is built,
            // so the result matches the database. Without it, this returns the cached values, like
            // the parameterless overload.
            if (reloadFromDatabase)
                ReloadLicenseFromDataBase();

            // LicenseInfo is evaluated first and may itself load LicenseFarmInfo, so the Value
            // read second is normally the same cached record.
            return new KeyValuePair<ILicenseInfo, LicenseFarmInfo>(this.LicenseInfo, this.LicenseFarmInfo);
        }

        /// <summary>
        /// GetLicense. Returns the current license and farm information
        /// </summary>
        /// <returns></returns>
        public KeyValuePair<ILicenseInfo, LicenseFarmInfo> GetLicense()
        {
            return new KeyValuePair<ILicenseInfo, LicenseFarmInfo>(this.LicenseInfo, this.LicenseFarmInfo);
        }

        /// <summary>
        /// ValidateLicenseAgainstProduct. Validates that a given key belongs to this product.
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public bool ValidateLicenseAgainstProduct(string licenseKey)
        {
            // Parses the key with the licensing library and checks it against the numeric value of
            // ProductCode.CP. It returns the library's verdict and leaves all cached state
            // unchanged.
            Brabefen.Licensing.LicenseServer.LicenseKey key2 = new Brabefen.Licensing.LicenseServer.LicenseKey(licenseKey);

            return key2.Validate(Convert.ToInt32(ProductCode.CP));
        }

        /// <summary>
        /// Build new IlicenseInfo from string
        /// </summary>
        /// <param name="licenseFarmInfo"></param>
        /// <returns></returns>
        private ILicenseInfo GetLicenseInfo(LicenseFarmInfo licenseFarmInfo)
        {
            // Looks the license up in the database by the farm record's LicenseGuid, rather than
            // decoding the stamp as GetLicenseInfoFromStamp does. It throws LicenseException with
            // cpInvalidLicense when nothing is found.
            ILicenseInfo license = this.LicenseDataManager.GetLicenseInfo(licenseFarmInfo.LicenseGuid);

            if (license == null)
            {
                throw new LicenseException("Invalid or not found License", LicenseException.LicenseExInfo.cpInvalidLicense);
            }
            return license;
        }

        /// <summary>
        /// Build ILicenseInfo from Stamp
        /// </summary>
        /// <param name="licenseFarmInfo"></param>
        /// <returns></returns>
        private ILicenseInfo GetLicenseInfoFromStamp(LicenseFarmInfo licenseFarmInfo)
        {
            // Deserializes the farm's Stamp bytes by trying three stored types in turn. The first
            // is the current CPLicenseInfo. The second is Details.CPLicenseInfo, whose fields are
            // copied into a new CPLicenseInfo. The third is xcStandardLib.BelvovanValue, which is
            // mapped through the shorter constructor. Each failed deserialization or cast is
            // traced before the next attempt, and a failure of the third attempt reaches the
            // caller.
            CPLicenseInfo license = null;
            try
            {
                license = (CPLicenseInfo)LicenseHelper.ByteArrayToObject(licenseFarmInfo.Stamp);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.Message, LicenseHelper.LicenseSwitch);
                try
                {
                    var result = (Belvovan.Core.Logic.Details.CPLicenseInfo)LicenseHelper.ByteArrayToObject(licenseFarmInfo.Stamp);
                    license = new CPLicenseInfo(result.CustomerName, result.ExpirationDate, result.FARMGUID, result.LastSync,
                        result.LicenseKey, result.LimitedFarms, result.LimitedUsers, result.MaintenanceExpiration,
                        result.MajorVersion, result.MinorVersion, result.OfflineRevalidationDays, result.SkipLicenseCheck,
                        result.Type, result.Status, result.UsedFarms, result.UsedUsers, result.SupportedFeatures);
                }
                catch (Exception excep3)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, excep3.Message, LicenseHelper.LicenseSwitch);
                    var result = (xcStandardLib.BelvovanValue)LicenseHelper.ByteArrayToObject(licenseFarmInfo.Stamp);
                    license = new CPLicenseInfo(result.ActivationKey, result.ExpirationTime, result.Features, result.MaintenanceExpirationTime,
                        result.People, result.limit, result.Users, result.type);
                }
            }

            // The variable is null here only when the stamp deserialized to null, because every
            // other path either sets it or throws.
            if (license == null)
            {
                throw new LicenseException("Invalid or not found License", LicenseException.LicenseExInfo.cpInvalidLicense);
            }
            return license;
        }

        /// <summary>
        /// ActivateDeactivateFarm. Changes active status for a given farm
        /// </summary>
        /// <param name="active"></param>
        public void ActivateDeactivateFarm(bool active)
        {
            // IsActive is set on the cached record before that record is passed to the data
            // manager, so the write carries the new flag.
            this.LicenseFarmInfo.IsActive = active;
            this.LicenseDataManager.ActivateDeactivateFarm(active, this.LicenseFarmInfo);
            //It is necessary to reload from database in order to get a stamp if needed.
            this.ReloadLicenseFromDataBase();
        }


        /// <summary>
        /// ActivateLicenseOnline. Calls the activation webmedthod in licensing vendor. and saves the returned data in license db
        /// </summary>
        /// <param name="licenseKey"></param>
        public void ActivateLicenseOnline(string licenseKey)
        {
            // The farm id is read before activation so that the server and the returned license
            // are tied to this farm.
            Guid localFarmId = SPAccess.GetCPFarmId();
            try
            {
                // The server's license replaces the cache before KeepLicenseInfo runs, so the save
                // and the validation use the new data and not the old stamp.
                this.licenseInfo = this.licenseWebClient.ActivateLicense(licenseKey, localFarmId);
                this.KeepLicenseInfo();

                
            }
            catch (LicenseException ex)
            {
                // Every failure reaches the caller as a LicenseException. One that is already a
                // LicenseException keeps its message but gets the default LicenseExInfo, and any
                // other exception is replaced by a generic message.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Exception raised at the moment to activate and register a new license \n {0} \n {1}", ex.Message, ex.Message), LicenseHelper.LicenseSwitch);
                throw new LicenseException(ex.Message.ToString(), default(LicenseException.LicenseExInfo));
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Exception raised at the moment to activate and register a new license \n {0} \n {1}", ex.Message, ex.Message), LicenseHelper.LicenseSwitch);
                throw new LicenseException("Your licenseKey is invalid or there was a problem with the license server. please review your logs or contact to tech support.", default(LicenseException.LicenseExInfo));
            }
        }


        /// <summary>
        /// Saves the cached license, then writes a new farm record with a stamp, and only then
        /// validates. The farm must exist before ActivateDeactivateFarm writes its inactive flag
        /// and reloads the caches.
        /// </summary>
        private void KeepLicenseInfo()
        {
            licenseDataManager.UpdateLicenseInfo(this.licenseInfo);
            CreateLicenseFarmInfo();

            // Validation uses the license's own UsedFarms and UsedUsers counts. An expired
            // license, or one whose counts exceed limits other than -1, leaves the farm inactive.
            if (!ValidLicense(this.LicenseInfo))
            {
                //If this is *not* a valid license, as per its usage, make sure the farm is *not* active so it doesnt work
                ActivateDeactivateFarm(false);
            }
        }

        /// <summary>
        /// ReloadLicenseFromDataBase. Reloads from database and stamp reset
        /// </summary>
        private void ReloadLicenseFromDataBase()
        {
            // Clearing both caches first makes the property reads below go back to the database
            // and decode the current stamp. The locals exist only to run the getters, and any
            // LicenseException they throw reaches the caller.
            this.licenseInfo = null;
            this.licenseFarmInfo = null;

            ILicenseInfo l = this.LicenseInfo;
            LicenseFarmInfo lfi = this.LicenseFarmInfo;
        }

        /// <summary>
        /// ValidateLicenseAndUsedFarms. Validates license and auxiliary info being not outdated.
        /// </summary>
        private void ValidateLicenseAndUsedFarms()
        {
            // Validates the cached license against its own counts. When a farm or user limit is
            // exceeded, it clears IsActive on the cached record only, with no database write.
            // Every LicenseException is rethrown to the caller.
            try
            {
                this.ValidateLicense(this.LicenseInfo);
            }
            catch (LicenseException ex)
            {
                if (ex.LicenseExType == LicenseException.LicenseExInfo.cpLicenseExpired)
                {
                    throw ex;
                }
                //after the validation enable/disable the farm so it can work or not
                if (ex.LicenseExType == LicenseException.LicenseExInfo.cpFarmsExceeded || ex.LicenseExType == LicenseException.LicenseExInfo.cpUsersExceeded)
                {
                    this.LicenseFarmInfo.IsActive = false;
                }
                throw ex;
            }
        }

        /// <summary>
        /// Turns ValidateLicense into a boolean. The result is true only when ValidateLicense
        /// returns normally, and any exception, including one from a null argument, gives false.
        /// The optional counts replace the license's own used farms and users.
        /// </summary>
        private bool ValidLicense(ILicenseInfo licenseInfoToValidate, int? usedFarms = null, double? usedUsers = null)
        {
            try
            {
                this.ValidateLicense(licenseInfoToValidate, usedFarms, usedUsers);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            
        }

        /// <summary>
        /// Compares the current UTC time with the farm's CountUsersDate. When the gap is more than
        /// seven days, it traces an error and returns false with a message for the user; otherwise
        /// it returns true with an empty message. Reading LicenseFarmInfo can throw
        /// LicenseException when the farm has no record.
        /// </summary>
        public bool ValidateCountUsersExpiration(out string warningMessage)
        {
            bool ret = true;

            warningMessage = "";

            //Validate the countusersdate
            DateTime countUsersExpiration = this.LicenseFarmInfo.CountUsersDate;
            // The test is strictly greater than, so a count exactly 7 days old still passes, while
            // one 7 days and 1 hour old fails.
            if (((DateTime.UtcNow - countUsersExpiration)) > CountUsersExpirationTimeSpan)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Your farm will be disable because your CountUsers job has expired."), LicenseHelper.LicenseSwitch);
                warningMessage = "Your farm will be disabled because your CountUsers job has expired. You need to run manually this job and after finishing it active the Farm.";


                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Reports failure by throwing, not by returning a value. It checks expiry first, then
        /// farms, then users, so the first rule that fails decides the LicenseExInfo. A limit of -1
        /// means no limit and skips that check.
        /// </summary>
        private void ValidateLicense(ILicenseInfo licenseInfoToValidate, int? usedFarms = null, double? usedUsers = null)
        {

            //Validate the expiration date
            if (licenseInfoToValidate.ExpirationDate < DateTime.UtcNow)
            {
                // Once past ExpirationDate, this always throws cpLicenseExpired. Once the days
                // since LastSync exceed OfflineRevalidationDays, the message says the license has
                // expired; before that, it gives the days left. For example, LastSync 10 days ago
                // with OfflineRevalidationDays 14 gives offlineDays 10 and "will expire in 4
                // days", while 15 days ago gives the expired message.
                int offlineDays;
                DateTime dTmp = DateTime.UtcNow;
                // Truncating to midnight UTC makes offlineDays count whole days from LastSync to
                // the start of today. A LastSync earlier today gives 0, since TimeSpan.Days
                // truncates toward zero.
                dTmp = dTmp.Date;
                TimeSpan ts = dTmp.Subtract(licenseInfoToValidate.LastSync);
                offlineDays = ts.Days;
                if (offlineDays > licenseInfoToValidate.OfflineRevalidationDays)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Your license has expired at '{0}'", licenseInfoToValidate.ExpirationDate), LicenseHelper.LicenseSwitch);
                    throw new LicenseException("Your license has expired.", LicenseException.LicenseExInfo.cpLicenseExpired);
                }
                throw new LicenseException(string.Format("Your license will expire in {0} days. Please reactivate your license to avoid inconvenience.", licenseInfoToValidate.OfflineRevalidationDays - offlineDays), LicenseException.LicenseExInfo.cpLicenseExpired);
            }

            //Validate FarmUserCount section
            int usedFarmsTemp = usedFarms ?? licenseInfoToValidate.UsedFarms;
            // Counts passed by the caller take precedence, and null falls back to the counts
            // stored in the license.
            double usedUsersTemp = usedUsers ?? licenseInfoToValidate.UsedUsers;

            
            //Validate the number of farms            
            if(licenseInfoToValidate.LimitedFarms != -1 && usedFarmsTemp> licenseInfoToValidate.LimitedFarms)
            {
                // Only strictly greater fails. With LimitedFarms 3, three used farms pass and four
                // throw cpFarmsExceeded.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Your registered farms '{0}' has exceeded the limit of allowed farms '{1}' according to your license.", usedFarmsTemp, licenseInfoToValidate.LimitedFarms), LicenseHelper.LicenseSwitch);
                throw new LicenseException("Your registered farms has exceeded the limit of allowed farms according to your license.", LicenseException.LicenseExInfo.cpFarmsExceeded);
            }

            //Validate the number of users
            if (licenseInfoToValidate.LimitedUsers != -1 &&usedUsersTemp > licenseInfoToValidate.LimitedUsers)
            {
                // Uses the same rule as farms, compared as double. With LimitedUsers 100, a count
                // of 100 passes, and 100.5 or 101 throws cpUsersExceeded.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Your total users in all farms are '{0}' and it has exceeded the limit of allowed users according to your license. '{1}'", usedUsersTemp, licenseInfoToValidate.LimitedUsers), LicenseHelper.LicenseSwitch);
                throw new LicenseException("Your farm users has exceeded the limit of allowed users according to your license.", LicenseException.LicenseExInfo.cpUsersExceeded);
            }
        }


        /// <summary>
        /// Applies the same seven-day test as the overload with the out message, but writes no
        /// trace and builds no message.
        /// </summary>
        public bool ValidateCountUsersExpiration()
        {
            bool ret = true;

            //Validate the countusersdate
            DateTime countUsersExpiration = this.LicenseFarmInfo.CountUsersDate;
            if (((DateTime.UtcNow - countUsersExpiration)) > CountUsersExpirationTimeSpan)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// CreateLicenseFarmInfo. Usefull when activating for the first time when there is no XCadminDatabase 
        /// </summary>
        private void CreateLicenseFarmInfo()
        {
            // Builds a new active farm record for the farm id from SPAccess.getFarmGuid and passes
            // it to the data manager. CountUsers starts at 1 and CountUsersDate at the current
            // time, so the seven-day count check passes at first. Any failure is traced and
            // rethrown unchanged.
            try
            {
                Guid farmGuId = SPAccess.getFarmGuid();
                string cpWebSiteUrl = SPAccess.GetControlPointSiteUrl();
                // The stamp is the serialized FarmUserCountInfo that the data manager returns for
                // this farm.
                byte[] stamp = LicenseHelper.ObjectToByteArray(this.licenseDataManager.GetFarmUserCountInfo(farmGuId));

                LicenseFarmInfo licenseFarmInfo = new LicenseFarmInfo()
                {
                    FarmGuid = farmGuId,
                    FarmName = Common.getFarmObject().sName,
                    FarmUrl = cpWebSiteUrl,
                    ChangeManagerUrl = this.GetChangeMangerURLFromRegistry(),
                    Stamp = stamp,
                    IsHistorical = false,
                    IsClaims = Belvovan.Core.Logic.CommonProcessing.VersionCompatible.IsClaimsEnabled(cpWebSiteUrl),
                    ComplianceLimit = string.Empty,
                    CountUsers = 1,
                    CountUsersDate = DateTime.UtcNow,
                    IsActive = true
                };

                licenseDataManager.CreateLicenseFarmInfo(licenseFarmInfo);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Exception raised at the moment to register a farm with the new license \n {0} \n {1}", ex.Message, ex.Message), LicenseHelper.LicenseSwitch);
                throw;
            }
        }

        /// <summary>
        /// Runs a PowerShell script in a new runspace that loads the SharePoint snap-in and outputs
        /// the Url of the web application named in the script. It returns the first result as a
        /// string and throws when the script produces no output, because the first element of an
        /// empty collection is indexed.
        /// </summary>
        public string GetCPWebSiteUrl()
        {
            System.Management.Automation.Runspaces.Runspace r = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace();
            r.Open();

            System.Management.Automation.PowerShell ps = System.Management.Automation.PowerShell.Create();
            ps.Runspace = r;

            System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> results = new System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject>();
            ps.AddScript("Add-PSSnapin \"Microsoft.Sharepoint.PowerShell\"");
            ps.AddScript(" $webAppName = Get-SPWebApplication -Identity \"ControlPoint\"");
            ps.AddScript("$webAppName.Url");

            return Convert.ToString(ps.Invoke()[0]);
        }


        /// <summary>
        /// GetChangeMangerURLFromRegistry. Gets the Change Manager Web Site url from the registry
        /// </summary>
        /// <returns>url</returns>
        private string GetChangeMangerURLFromRegistry()
        {
            // Reads CMWebSiteUrl from the SOFTWARE subkey opened here under HKLM. A missing key
            // gives an empty string. A missing value makes ToString throw, and that is swallowed
            // by the empty catch along with any other registry error, so it also gives an empty
            // string.
            string url = "";

            try
            {
                Microsoft.Win32.RegistryKey cmCpRegistry = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Belvovan");
                if (cmCpRegistry != null)
                {
                    url = cmCpRegistry.GetValue("CMWebSiteUrl").ToString();
                }
            }
            catch (Exception)
            {
            }


            return url;
        }

        public void SyncServerLicenseInfo()
        {
            try
            {
                // The license key comes from the cached license. The server's answer is saved
                // through the data manager before both caches are reloaded, so the later reads
                // decode the stamp stored in the database.
                ILicenseInfo licInfo = this.licenseWebClient.SyncLicenseInfo(this.LicenseInfo.LicenseKey);
                this.licenseDataManager.UpdateLicenseInfo(licInfo);                
                FarmUserCountInfo info = this.licenseDataManager.GetFarmUserCountInfo(this.licenseFarmInfo.FarmGuid);
                this.ReloadLicenseFromDataBase();
            }
            catch (Exception ex)
            {
                // Failures are traced with their stack trace and rethrown unchanged.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Problem synchronising with license server. '{0}' - '{1}'", ex.Message, ex.StackTrace), LicenseHelper.LicenseSwitch);
                throw;
            }
        }

        public void SyncFarmUserCountInfo(int usedAdmins)
        {
            try
            {
                // Sends usedAdmins to the server for this farm under the cached license key;
                // LicenseWebClient.SyncFarmUserCount decides whether to add or update the value.
                this.licenseWebClient.SyncFarmUserCount(this.LicenseInfo.LicenseKey, usedAdmins);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Problem synchronising with license server. '{0}' - '{1}'", ex.Message, ex.StackTrace), LicenseHelper.LicenseSwitch);
                throw;
            }
        }

        public FarmUserCountInfo GetFarmUserCountInfo(Guid farmGuid)
        {
            try
            {
                // This is a pass-through to the data manager; errors are traced on the general
                // switch and rethrown unchanged.
                return this.licenseDataManager.GetFarmUserCountInfo(farmGuid);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message.ToString(), LoggingUtil.GeneralTraceSwitch);
                throw;
            }
        }

        public bool UpdateStampInXcFarm(Guid farmGuid, byte[] stamp)
        {
            try
            {
                // This is a pass-through to the data manager that returns its result; errors are
                // traced on the general switch and rethrown unchanged.
                return this.licenseDataManager.UpdateStampInXcFarm(farmGuid, stamp);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(TraceLevel.Error, ex.Message.ToString(), LoggingUtil.GeneralTraceSwitch);
                throw;
            }
        }

        #region Offline Activation Methods

        /// <summary>
        /// Given a stream of data, activates this object using the offline activation scheme
        /// </summary>
        /// <param name="fileStream">The stream of data to use to activate</param>
        /// <returns>Returns the now activated license info</returns>
        public ILicenseInfo ActivateOffline(System.IO.Stream fileStream)
        {
            // Sizes the buffer from the stream's Length, so the stream must report its length. The
            // bytes are decoded as ASCII, handed to ActivateLicenseOffline, and the newly cached
            // license is returned through the shared instance.
            byte[] buffer = new byte[fileStream.Length];
            fileStream.Read(buffer, 0, (int)fileStream.Length);
            string strLicenseData = System.Text.ASCIIEncoding.ASCII.GetString(buffer);

            ActivateLicenseOffline(strLicenseData);
            return Instance.GetLicense().Key;

        }

        /// <summary>
        /// Used to activate an offline license.
        /// </summary>
        /// <param name="activationData"></param>
        public void ActivateLicenseOffline(string activationData)
        {
            try
            {
                // An RSA public key in XML form, passed with the activation data to the library's
                // OfflineActivatorFile.
                string pubKeyString = "<RSAKeyValue><Modulus>zBQqYBd1a2ck3QAtTRBls4xAaDuhU+QLrJ6wLYlg3KN+tQhLKrTtG6cItOWxQwcRmnFoV7bCuZ5ICMgc+ProYPUW9xEe5SFKsWX7wOai9aAQwpjM3Un1dSCfmLjAADmB32DHnOxZhXB4c6U8XJPK+SANWQtTn3De4aZQ702uxQ8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

                Brabefen.Licensing.OfflineActivatorFile offlineActivatorFile = new Brabefen.Licensing.OfflineActivatorFile(activationData, pubKeyString);

                // Builds the license from the response content held in the activator file. A null
                // response or license inside it throws ArgumentException, which the catch below
                // wraps.
                CPLicenseInfo licenseFinal = this.licenseWebClient.GetCPLicenseInfo("", offlineActivatorFile.ResponseContent);

                // Expired and Disabled licenses are rejected before anything is cached or saved,
                // and every other status continues.
                if (licenseFinal.Status == Brabefen.Licensing.LicenseServer.Service.LicenseStatus.Expired)
                {
                    throw new LicenseException("Your license is expired.", LicenseException.LicenseExInfo.cpActivationFailed);
                }
                else if (licenseFinal.Status == Brabefen.Licensing.LicenseServer.Service.LicenseStatus.Disabled)
                {
                    throw new LicenseException("Your license is disabled.", LicenseException.LicenseExInfo.cpActivationFailed);
                }

                //otherwise the license is not expired and not disabled, continue
                licenseInfo = licenseFinal;
                // Also saves the response through CPLicense.GetLicense(...).Save(), as online
                // activation does, before KeepLicenseInfo writes the database and the farm record.
                Belvovan.Core.Logic.Details.CPLicense.GetLicense(Brabefen.Licensing.LicenseServer.Product.ControlPoint, offlineActivatorFile.ResponseContent, true).Save();
                this.KeepLicenseInfo();

            }
            catch(Exception ex)
            {
                // Every failure, including the status checks above, is traced and wrapped in a new
                // LicenseException that carries the original exception.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, string.Format("Error on license activation offline: '{0}' - '{1}'", ex.Message, ex.StackTrace), LicenseHelper.LicenseSwitch);
                throw new LicenseException(ex, "Error on license activation offline" + ex.ToString());
            }
        }
        #endregion
        
        /// <summary>
        /// This is used to generated the data needed to activate offline
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public static string GetOfflineActivationRequestData(string licenseKey)
        {
            //This one means old key
            if (IsOldKey(licenseKey))
                licenseKey = "OLD:" + licenseKey;

            // Keys that IsOldKey flags get an "OLD:" prefix before the request is built. The
            // method returns the request string that the library creates from that request.
            return new Brabefen.Licensing.OfflineActivatorFile(GetNewLicenseInfo(licenseKey)).RequestString;
        }

        /// <summary>
        /// GetNewLicenseInfo
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        private static Brabefen.Licensing.LicenseServer.Service.LicenseInfoRequest GetNewLicenseInfo(string licenseKey)
        {
            // Fills the request from this farm. The farm id goes into Server and the WFE count
            // into ServerCount, with zero used data, a fixed admin name and product code, and the
            // current product version. Online activation sends the same fields but with
            // ServerCount 1.
            string cpVersion = galsaRio.Logic.Common.GetCPCurrentVersion(false).ToString();
            Brabefen.Licensing.LicenseServer.Service.LicenseInfoRequest result =
                new Brabefen.Licensing.LicenseServer.Service.LicenseInfoRequest();
            result.Key = licenseKey;
            result.UsedData = 0;
            result.Server = Belvovan.SPAccessCore.SPAccessC.GetFarmId().ToString();
            result.ServerCount = Belvovan.SPAccessCore.SPAccessC.WFEs();
            result.Admin = "CPAdmin";
            result.ProductCode = Convert.ToInt32(Brabefen.Licensing.LicenseServer.Product.ControlPoint);
            result.ProductVersion = cpVersion;

            return result;
        }

        /// <summary>
        /// IsOldKey
        /// </summary>
        /// <param name="licenseKey"></param>
        /// <returns></returns>
        public static bool IsOldKey(string licenseKey)
        {
            // A key counts as new only when its first three characters parse as the integer 723.
            // Anything else, such as a non-numeric prefix, a key shorter than three characters or
            // null, is caught and treated as old. For example, "723-..." gives false and "12"
            // gives true.
            bool result = false;
            try
            {
                if (Convert.ToInt32(licenseKey.Substring(0, 3)) != 723)
                    result = true;
            }
            catch
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// IsModuleLicensed
        /// </summary>
        /// <param name="moduleKey"></param>
        /// <returns></returns>
        public bool IsModuleLicensed(string moduleKey)
        {
            try
            {
                // When the cache is empty, GetLicense loads the license, which can throw
                // LicenseException if the farm has no record. LicenseHelper then checks moduleKey
                // against the supported features as a string.
                if (this.licenseInfo == null)
                {
                    this.GetLicense();
                }
                return LicenseHelper.IsModuleSupported(this.licenseInfo.GetSupportedFeaturesAsString(), moduleKey);
            }
            catch (LicenseException lex)
            {
                throw lex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// IsFeatureSupported
        /// </summary>
        /// <param name="keyFeature"></param>
        /// <returns></returns>
        public bool IsFeatureSupported(CPFeatures keyFeature)
        {
            try
            {
                // Loads the license the same way as IsModuleLicensed. A feature is supported when
                // the name of the enum value is a key in SupportedFeatures.
                if (this.licenseInfo == null)
                {
                    this.GetLicense();
                }
                return this.licenseInfo.SupportedFeatures.ContainsKey(keyFeature.ToString());
            }
            catch (LicenseException lex)
            {
                throw lex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// SaveCounterUserResult
        /// </summary>
        /// <param name="farmGuid"></param>
        /// <param name="countUsers"></param>
        public void SaveCounterUserResult(Guid farmGuid, int countUsers)
        {
            // Writes the count for the given farm through the data manager, then reloads both
            // caches so later reads see the stored values.
            this.LicenseDataManager.UpdateCountPropertiesInLicenseFarm(farmGuid, countUsers);
            //Reload from database the Object model
            this.ReloadLicenseFromDataBase();
        }

    }
}

/*
 * Reads and writes farm and license rows in the admin database through xcDataManager, with each
 * SQL statement looked up by name through getSQL("SQL", ...) and fed a parameter dictionary. A
 * farm's user counts live in a binary STAMP column that is deserialized into FarmUserCountInfo. A
 * stamp holding any other type is replaced by a zero-count record and written back through
 * UpdateStampInXcFarm. License values are stored as strings passed through LicenseHelper.Encrypt
 * on write and Decrypt on read. Count changes are chained: GetLicenseFarm and GetLicenseInfo
 * supply the current values, the new totals are computed in memory, and
 * UpdateUsedPropertiesInLicenseInfo writes them.
 */
#region

using System;
using System.Collections.Generic;
using Belvovan.Core.Logic.Operations.Actions;
using Belvovan.CPCommon;
using Belvovan.Datalayer;
using CPLicensingCommon;
using quaveRex.Logic.CommonProcessing;

#endregion

namespace cpLicensing.UtilityClasses
{
    public class LicenseDataManager : ILicenseDataManager
    {
        #region private fields

        /// <summary>
        /// Most methods reassign this field to a newly opened admin connection, so it is shared
        /// across calls. When one method calls another, the field afterwards holds the inner call's
        /// manager, and the outer finally block closes "xcAdmin" on that one.
        /// </summary>
        private xcDataManager dataManager;
        private string connection = string.Empty;

        #endregion

        #region constructor

        public LicenseDataManager()
        {
            // Every method that queries through the field assigns a fresh connection from
            // CommonC.OpenAdminConnection first.
            dataManager = new xcDataManager();
        }

        #endregion

        /// <summary>
        /// The farm must have a record, because the count is read from GetLicenseFarm's result
        /// without a null check.
        /// </summary>
        public int GetTotalUser(Guid farmGuid)
        {
            return GetLicenseFarm(farmGuid).CountUsers;
        }


        /// <summary>
        ///     Get CountUserInfo.
        /// </summary>
        public FarmUserCountInfo GetFarmUserCountInfo(Guid farmGuid)
        {
            // Starts as the default built from farmGuid alone, which is what the caller gets when
            // no row exists or the query fails before a stamp is decoded.
            FarmUserCountInfo userCountInfo = new FarmUserCountInfo(farmGuid);
            CPSqlDataReader rd = null;
            // Uses a local manager rather than the dataManager field and closes it in finally.
            xcDataManager dm = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FARMGUID", farmGuid);
            try
            {
                rd = dm.GetDatareaderWParms("xcAdmin", dm.getSQL("SQL", "GET_FARM_USER_COUNT_INFO"),
                    parms);
                if (rd.HasRows)
                {
                    // Only the first row is used; the break below leaves the loop after it.
                    while (rd.Read())
                    {
                        object obj = null;
                        obj = LicenseHelper.ByteArrayToObject((byte[])rd["STAMP"]);
                        // The runtime type must match exactly. Any other serialized type is
                        // replaced by a new record with count 0 and DateTime.MinValue, which is
                        // serialized, saved through UpdateStampInXcFarm and returned.
                        if (obj.GetType() == typeof(FarmUserCountInfo))
                        {
                            userCountInfo = (FarmUserCountInfo)obj;
                        }
                        else
                        {
                            userCountInfo = new FarmUserCountInfo(farmGuid, 0, DateTime.MinValue);
                            UpdateStampInXcFarm(farmGuid, LicenseHelper.ObjectToByteArray(userCountInfo));
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, including a stamp that cannot be cast or deserialized, are only
                // logged, and the caller receives whatever userCountInfo held at that point.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    string.Format("Problem getting license info. '{0}' - '{1}'",
                        ex.Message, ex.StackTrace), LicenseHelper.LicenseSwitch);
            }
            finally
            {
                // The reader is closed before the named connection, and both steps run whether or
                // not the query failed.
                if (rd != null && !rd.IsClosed)
                    rd.Close();
                dm.CloseConnectionIfExists("xcAdmin");
            }
            return userCountInfo;
        }


        /// <summary>
        ///     Updates the stamp of the farm.
        /// </summary>
        public bool UpdateStampInXcFarm(Guid farmGuid, byte[] stamp)
        {
            // Opens "xcAdmin", then opens "DBCONN" on the same manager and runs
            // UPDATE_STAMP_IN_XCFARM there; CloseAll in finally releases both.
            xcDataManager dm = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@STAMP", stamp);
            parms.Add("@FARMGUID", farmGuid);

            try
            {
                CommonC.OpenAdminConnection("DBCONN", dm);

                dm.ExecuteSQLWParams("DBCONN", "SQL", "UPDATE_STAMP_IN_XCFARM",
                    parms);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(),
                    LoggingUtil.GeneralTraceSwitch);
            }
            finally
            {
                dm.CloseAll();
            }
            // Returns true even when the update threw, because the exception is only logged, so
            // callers cannot use the result to detect failure.
            return true;
        }

        /// <summary>
        ///     for the moment returns license farm
        /// </summary>
        public LicenseFarmInfo GetLicenseFarm(Guid farmGuid)
        {
            // Stays at this default when the stamp cannot be decoded, so the count fields below
            // fall back to it instead of failing the whole read.
            FarmUserCountInfo userCountInfo = new FarmUserCountInfo(farmGuid);
            LicenseFarmInfo licFarmInfo = null;
            CPSqlDataReader rd = null;
            dataManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FARMGUID", farmGuid);
            try
            {
                rd = dataManager.GetDatareaderWParms("xcAdmin",
                    dataManager.getSQL("SQL", "GET_XCFARM_RECORD_BY_FARMGUID"), parms);
                // Only the first matching row is read; with no row, licFarmInfo stays null.
                if (rd.HasRows && rd.Read())
                {
                    // This inner try keeps a bad stamp from aborting the farm read: the error is
                    // logged, and the name, URLs and flags are still filled from the row.
                    try
                    {
                        object obj = null;
                        obj = LicenseHelper.ByteArrayToObject((byte[])rd["STAMP"]);
                        if (obj.GetType() == typeof(FarmUserCountInfo))
                        {
                            userCountInfo = (FarmUserCountInfo)obj;
                        }
                        else
                        {
                            userCountInfo = new FarmUserCountInfo(farmGuid, 0, DateTime.MinValue);
                            // This is the same reset as in GetFarmUserCountInfo: a zero-count
                            // record is persisted so the next read finds the expected type.
                            UpdateStampInXcFarm(farmGuid, LicenseHelper.ObjectToByteArray(userCountInfo));
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, ex.ToString(),
                            LoggingUtil.GeneralTraceSwitch);
                    }
                    // The count fields come from the decoded stamp, not from farm columns;
                    // LicenseGuid and IsActive are left at their defaults here.
                    licFarmInfo = new LicenseFarmInfo
                    {
                        FarmGuid = farmGuid,
                        FarmName = rd["FARMNAME"].ToString(),
                        FarmUrl = rd["URL"].ToString(),
                        ChangeManagerUrl = rd["CHANGEMANAGERURL"].ToString(),
                        IsHistorical = Convert.ToBoolean(rd["IsHistorical"]),
                        IsClaims = Convert.ToBoolean(rd["IsClaims"]),
                        ComplianceLimit = rd["ComplianceLimit"].ToString(),
                        CountUsers = userCountInfo.UserCount,
                        CountUsersDate = userCountInfo.UserCountDate,
                        LastUserCount = userCountInfo.LastUserCount,
                        UserCountChanged = userCountInfo.UserCountChanged,
                        UpdatedToLicensingServer = userCountInfo.UpdatedToLicensingServer,
                        LastSyncedFarmUserCountInfo = userCountInfo.LastUpdatedFarmUserCountInfoToLicensingServer
                    };
                }
                // Closed here so the second query on "xcAdmin" starts without the first reader
                // still open.
                if (rd != null && !rd.IsClosed)
                    rd.Close();
                // Reuses the same @FARMGUID parameters. This STAMP comes from the latest build
                // info and becomes licFarmInfo.Stamp, separate from the user-count stamp decoded
                // above.
                rd = dataManager.GetDatareaderWParms("xcAdmin",
                    dataManager.getSQL("SQL", "GET_LATEST_BUILD_INFO"), parms);
                if (rd.HasRows && rd.Read())
                {
                    if (rd["STAMP"] != null)
                        licFarmInfo.Stamp = (byte[])rd["STAMP"];
                }
            }
            catch (Exception ex)
            {
                // A failure in either query is logged with the farm GUID, and the method then
                // returns whatever licFarmInfo had been built, possibly null.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    string.Format("Problem getting license for farm '" + farmGuid.ToString() +
                                  "' with next error: '{0}' - '{1}'",
                        ex.Message, ex.StackTrace), LicenseHelper.LicenseSwitch);
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                    rd.Close();
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
            return licFarmInfo;
        }

        /// <summary>
        /// Each column is stored as a string and passed through LicenseHelper.Decrypt before
        /// conversion: integers use Convert.ToInt32, dates use DateTime.Parse under the current
        /// culture, and Type and Status use Enum.Parse with ignoreCase set to true.
        /// </summary>
        public ILicenseInfo GetLicenseInfo(Guid LicenseId)
        {
            ILicenseInfo licenseInfo = null;
            CPSqlDataReader rd = null;
            dataManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@LICENSEID", LicenseId);
            try
            {
                rd = dataManager.GetDatareaderWParms("xcAdmin",
                    dataManager.getSQL("SQL", "GET_LICENSE_INFO"), parms);
                // Only the first row is turned into a CPLicenseInfo.
                if (rd.HasRows)
                {
                    while (rd.Read())
                    {
                        licenseInfo = new CPLicenseInfo(
                            LicenseHelper.Decrypt(rd["LicenseKey"].ToString()),
                            Convert.ToInt32(LicenseHelper.Decrypt(rd["LimitedFarms"].ToString())),
                            Convert.ToInt32(LicenseHelper.Decrypt(rd["LimitedUsers"].ToString())),
                            DateTime.Parse(LicenseHelper.Decrypt(rd["Expire"].ToString())),
                            DateTime.Parse(LicenseHelper.Decrypt(rd["MaintenanceExpiration"].ToString())),
                            Convert.ToInt32(LicenseHelper.Decrypt(rd["UsedFarms"].ToString())),
                            Convert.ToInt32(LicenseHelper.Decrypt(rd["UsedUsers"].ToString())),
                            DateTime.Parse(LicenseHelper.Decrypt(rd["LastSync"].ToString())),
                            LicenseHelper.Decrypt(rd["CompanyName"].ToString()),
                            LicenseHelper.Decrypt(rd["SupportedFeatures"].ToString()),
                            (Brabefen.Licensing.LicenseServer.Service.LicenseType)
                                Enum.Parse(typeof(Brabefen.Licensing.LicenseServer.Service.LicenseType),
                                    LicenseHelper.Decrypt(rd["Type"].ToString()), true),
                            (Brabefen.Licensing.LicenseServer.Service.LicenseStatus)
                                Enum.Parse(typeof(Brabefen.Licensing.LicenseServer.Service.LicenseStatus),
                                    LicenseHelper.Decrypt(rd["Status"].ToString()), true));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A conversion error on any column lands here before licenseInfo is assigned, so
                // the method returns null.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    string.Format("Problem getting license info. '{0}' - '{1}'",
                        ex.Message, ex.StackTrace), LicenseHelper.LicenseSwitch);
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                    rd.Close();
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
            return licenseInfo;
        }

        /// <summary>
        /// Returns true only when GET_LICENSE_INFO_BY_FARMID returns a row whose STAMP is not null;
        /// no row, a null stamp or a query error all give false.
        /// </summary>
        private bool doesLicenseInfoExists(Guid FarmGuid)
        {
            bool exists = false;
            CPSqlDataReader rd = null;
            dataManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FARMGUID", FarmGuid);
            try
            {
                rd = dataManager.GetDatareaderWParms("xcAdmin",
                    dataManager.getSQL("SQL", "GET_LICENSE_INFO_BY_FARMID"), parms);

                if (rd.HasRows)
                {
                    while (rd.Read())
                    {
                        if (rd["STAMP"] == null)
                        {
                            break;
                        }
                        exists = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    string.Format("Problem getting license info. '{0}' - '{1}'",
                        ex.Message, ex.StackTrace), LicenseHelper.LicenseSwitch);
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                    rd.Close();
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
            return exists;
        }

        public bool UpdateLicenseInfo(ILicenseInfo licenseInfo)
        {
            bool licenseInfoUpdated = false;
            Dictionary<string, object> parms = new Dictionary<string, object>();
            string sql = string.Empty;

            // The key is checked before any serialization or database work.
            if (string.IsNullOrEmpty(licenseInfo.LicenseKey))
            {
                throw new ArgumentException("LicenseKey cannot be null or empty.");
            }

            // The whole ILicenseInfo is serialized with BinaryFormatter, so its runtime type must
            // be serializable. The result is the only parameter UPDATE_STAMP receives.
            byte[] stamp = LicenseHelper.ObjectToByteArray(licenseInfo);
            parms.Add("@STAMP", stamp);
            sql = "UPDATE_STAMP";

            try
            {
                dataManager = CommonC.OpenAdminConnection("xcAdmin");
                dataManager.ExecuteSQLWParams("xcAdmin", dataManager.getSQL("SQL", sql),
                    parms);
                licenseInfoUpdated = true;
            }
            catch (Exception ex)
            {
                // Unlike the read methods, this logs and rethrows, so callers see either true or
                // an exception, never false.
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    "Error occured while updating license info into database :" + ex.ToString(),
                    LicenseHelper.LicenseSwitch);
                throw;
            }
            finally
            {
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
            return licenseInfoUpdated;
        }

        public void CreateLicenseFarmInfo(LicenseFarmInfo licenseFarmInfo)
        {
            string sql = null;
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FARMGUID", licenseFarmInfo.FarmGuid);
            parms.Add("@FARMNAME", licenseFarmInfo.FarmName);
            parms.Add("@URL", licenseFarmInfo.FarmUrl);
            parms.Add("@CHANGEMANAGERURL", licenseFarmInfo.ChangeManagerUrl);
            parms.Add("@STAMP", licenseFarmInfo.Stamp);
            parms.Add("@ISHISTORICAL", licenseFarmInfo.IsHistorical);
            parms.Add("@ISCLAIMS", licenseFarmInfo.IsClaims);
            parms.Add("@COMPLIANCELIMIT", licenseFarmInfo.ComplianceLimit);
            // IsRegistedFarm returns false when its query fails, so a lookup error leads to the
            // create statement. The same eight parameters feed both statements.
            if (IsRegistedFarm(licenseFarmInfo.FarmGuid))
            {
                sql = "UPDATE_FARM_INFO";
            }
            else
            {
                sql = "CREATE_FARM_INFO";
            }
            try
            {
                dataManager = CommonC.OpenAdminConnection("xcAdmin");
                dataManager.ExecuteSQLWParams("xcAdmin", dataManager.getSQL("SQL", sql),
                    parms);
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    "Problem creating license farm info:" + ex.ToString(),
                    LicenseHelper.LicenseSwitch);
                // Logged and rethrown so the caller learns that the save failed.
                throw;
            }
            finally
            {
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
        }

        private bool IsRegistedFarm(Guid farmGuid)
        {
            bool registered = false;
            CPSqlDataReader rd = null;
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FARMGUID", farmGuid);
            try
            {
                dataManager = CommonC.OpenAdminConnection("xcAdmin");
                rd = dataManager.GetDatareaderWParms("xcAdmin",
                    dataManager.getSQL("SQL", "GET_XCFARM_RECORD_BY_FARMGUID"), parms);
                // Only row existence matters here; no column is read.
                if (rd.HasRows)
                {
                    registered = true;
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error,
                    string.Format("Problem getting license for farm '"
                                  + farmGuid + "' with next error: '{0}' - '{1}'", ex.Message, ex.StackTrace),
                    LicenseHelper.LicenseSwitch);
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                    rd.Close();
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
            return registered;
        }

        private void UpdateLimitedPropertiesInLicenseInfo(Guid licenseGuid, int limitedFarms, double limitedUsers)
        {
            dataManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@LICENSEID", licenseGuid);
            // Values are converted with ToString and passed through Encrypt, matching how
            // GetLicenseInfo reads them back through Decrypt. LASTSYNC receives the current UTC
            // time as text.
            parms.Add("@LIMITEDFARMS", LicenseHelper.Encrypt(limitedFarms.ToString()));
            parms.Add("@LIMITEDUSERS", LicenseHelper.Encrypt(limitedUsers.ToString()));
            parms.Add("@LASTSYNC", LicenseHelper.Encrypt(DateTime.UtcNow.ToString()));
            try
            {
                // Any failure is discarded without logging, so the caller cannot tell whether the
                // row changed.
                dataManager.ExecuteSQLWParams("xcAdmin",
                    dataManager.getSQL("SQL", "UPDATE_LIMITEDFARMS_LIMITEDUSERS_FOR_LICENSE_INFO"), parms);
            }
            catch (Exception)
            {
            }
            finally
            {
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
        }

        /// <summary>
        /// Callers compute the totals, and this method only writes them. As in the limited update,
        /// a failure is discarded silently.
        /// </summary>
        private void UpdateUsedPropertiesInLicenseInfo(Guid licenseGuid, int usedFarms, double usedUsers)
        {
            dataManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@LICENSEID", licenseGuid);
            parms.Add("@USEDFARMS", LicenseHelper.Encrypt(usedFarms.ToString()));
            parms.Add("@USEDUSERS", LicenseHelper.Encrypt(usedUsers.ToString()));
            try
            {
                dataManager.ExecuteSQLWParams("xcAdmin",
                    dataManager.getSQL("SQL", "UPDATE_USEDFARMS_USEDUSERS_FOR_LICENSE_INFO"), parms);
            }
            catch (Exception)
            {
            }
            finally
            {
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
        }

        public void UpdateCountPropertiesInLicenseFarm(Guid farmGuid, int countUsers)
        {
            // Negative counts are rejected before any read or write.
            if (countUsers < 0)
            {
                throw new ArgumentException("countUser cannot be less than zero");
            }
            LicenseFarmInfo licenseFarmInfo = GetLicenseFarm(farmGuid);
            // The difference is measured from the farm's stored count. Example: stored 20, new 25
            // gives 5.
            double difUsers = countUsers - licenseFarmInfo.CountUsers;
            ILicenseInfo licenseInfo = GetLicenseInfo(licenseFarmInfo.LicenseGuid);
            // Clamped at zero. Example: used 50 plus 5 gives 55. If the stored count is 20, the
            // new count is 10 and used is 3, then 3 - 10 = -7, which becomes 0.
            double totalUsers = licenseInfo.UsedUsers + difUsers > 0 ? licenseInfo.UsedUsers + difUsers : 0;
            // UsedFarms is passed through unchanged, so only the user total moves.
            UpdateUsedPropertiesInLicenseInfo(licenseInfo.LicenseGuid, licenseInfo.UsedFarms, totalUsers);
            dataManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FARMGUID", farmGuid);
            parms.Add("@COUNTUSERS", LicenseHelper.Encrypt(countUsers.ToString()));
            parms.Add("@COUNTUSERSDATE", LicenseHelper.Encrypt(DateTime.UtcNow.ToString()));
            try
            {
                // Runs after the license total has already been written; errors here are discarded
                // without logging.
                dataManager.ExecuteSQLWParams("xcAdmin",
                    dataManager.getSQL("SQL", "UPDATE_COUNTS_INTO_LICENSE_FARM"), parms);
            }
            catch (Exception)
            {
            }
            finally
            {
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
        }

        /// <summary>
        /// Sets the farm's ACTIVE flag, then shifts the license's used totals by one farm and by
        /// the farm's CountUsers. Example with UsedFarms 3, UsedUsers 50 and CountUsers 20:
        /// deactivating writes 2 and 30, activating writes 4 and 70.
        /// </summary>
        public void ActivateDeactivateFarm(bool active, LicenseFarmInfo licenseFarmInfo)
        {
            dataManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("@FARMGUID", licenseFarmInfo.FarmGuid);
            parms.Add("@ACTIVE", LicenseHelper.Encrypt(active.ToString()));
            try
            {
                dataManager.ExecuteSQLWParams("xcAdmin",
                    dataManager.getSQL("SQL", "ACTIVATE_LICENSE_FARM"), parms);
                // Looks the license up through licenseFarmInfo.LicenseGuid, so the caller must
                // supply a farm with LicenseGuid set.
                ILicenseInfo licenseInfo = GetLicenseInfo(licenseFarmInfo.LicenseGuid);
                // The deactivation values are computed first and clamped at zero (UsedFarms 1
                // gives 0; UsedUsers 10 minus 20 gives 0). Activation replaces them with unclamped
                // sums.
                int difFarms = licenseInfo.UsedFarms - 1 > 0 ? licenseInfo.UsedFarms - 1 : 0;
                double difUsers = licenseInfo.UsedUsers - licenseFarmInfo.CountUsers > 0
                    ? licenseInfo.UsedUsers - licenseFarmInfo.CountUsers
                    : 0;
                if (active)
                {
                    difFarms = licenseInfo.UsedFarms + 1;
                    difUsers = licenseInfo.UsedUsers + licenseFarmInfo.CountUsers;
                }
                // A failure in any earlier step, including the license lookup, is discarded, and
                // steps already executed stay in effect.
                UpdateUsedPropertiesInLicenseInfo(licenseInfo.LicenseGuid, difFarms, difUsers);
            }
            catch (Exception)
            {
            }
            finally
            {
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
        }

        public void DeactivateAllLicenseFarms(Guid licenseGuid)
        {
            dataManager = CommonC.OpenAdminConnection("xcAdmin");
            Dictionary<string, object> parms = new Dictionary<string, object>();
            try
            {
                // The statement receives an empty parameter set. The given license's used farms
                // and users are then reset to 0, and any error is discarded.
                dataManager.ExecuteSQLWParams("xcAdmin",
                    dataManager.getSQL("SQL", "DEACTIVATE_LICENSE_ALL_FARM"), parms);
                UpdateUsedPropertiesInLicenseInfo(licenseGuid, 0, 0);
            }
            catch (Exception)
            {
            }
            finally
            {
                dataManager.CloseConnectionIfExists("xcAdmin");
            }
        }
    }
}

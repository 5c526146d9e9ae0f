/*
 * Keeps one user's compliance access token, refresh token and expiry, read from the admin database
 * for the current farm. Load reads the row for the current user or for a given user id. Token
 * returns the stored token while more than 10 minutes remain before expiry; otherwise it uses the
 * refresh token to get new values, stores them on the object and writes them back to the database.
 * Save signs in with a user name and password and writes the tokens it receives under a given user
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvovan.SPAccessAdmin;
using Belvovan.Lib;
using Belvovan.Datalayer;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using Belvovan.CPCommon;
using quaveRex.Logic.CommonProcessing;

namespace Belvovan.Core.Logic.CommonProcessing
{
    /// <summary>
    /// This class loads the compliance credentials of the user from the database and allows refreshing the token if is it expired 
    /// </summary>
    public class ComplianceInfo
    {
        private string _user;
        private string _token;
        private string _refreshToken;
        /// <summary>
        /// Compared against UTC time in Token; DateTime.MinValue means no expiry was loaded.
        /// </summary>
        private DateTime _expiry;

        public string UserName
        {
            get { return _user; }
            private set { _user = value; }
        }

        public string Token 
        {
            get
                {
                        // An unset expiry, as on an object Load built without a matching row, goes
                        // straight to the empty result.
                        if (_expiry != DateTime.MinValue)
                        {
                            DateTime n = DateTime.Now;
                            // Example: with an expiry of 12:00 UTC, the stored token is served
                            // until 11:50 UTC, and every read after that attempts a refresh.
                            if (n.ToUniversalTime() < _expiry.AddMinutes(-10))
                            {
                                return _token;
                            }
                            else
                            {
                                string clientId = CoreCommon.getAppSettings("ComplianceClientId");
                                 string authEndPoint = GetAuthenticationEndPoint();

                                // A null result falls through to the empty-token path and leaves
                                // the old values in place.
                                ComplianceAccessToken cat = PIICommon.GetRefreshToken(clientId, _refreshToken, authEndPoint);

                                if (cat != null)
                                {
                                    _token = cat.Token;
                                    _refreshToken = cat.RefreshToken;
                                    _expiry = cat.ExpireDate;
                                    // The new values are saved under the user name this object
                                    // holds, and the new token is returned whatever the save
                                    // reports.
                                    SetComplianceDBInfo(_token, _refreshToken, _expiry, _user);
                                    return _token;
                                }
                            }
                        }

                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "No valid token was found, maybe refresh token is expired", PIICommon.SDASwitch);
                        return string.Empty;
                    
                }
            private set { _token = value; }
        }

        /// <summary>
        /// Reads the stored field rather than Token, so it neither refreshes nor checks expiry; an
        /// expired token still counts as registered.
        /// </summary>
        public bool Registered
        {
            get
            {
                return (!string.IsNullOrEmpty(_token));
            }
        }

        private ComplianceInfo()  { }

        private ComplianceInfo(string rt, DateTime e)
        {
            _refreshToken = rt;
            _expiry = e;

        }

        public static ComplianceInfo Load()
        {
              return GetComplianceDBInfo();
        }

        public static ComplianceInfo Load(string userId)
        {
              return GetComplianceDBInfo(userId);
        }

        public static string GetAuthenticationEndPoint()
        {
            return CoreCommon.getAppSettings("ComplianceAuthUrl");
        }

        /// <summary>
        /// Returns false without any sign-in when the cloud user name or the password is empty. An
        /// empty authendpoint falls back to the ComplianceAuthUrl setting, and false is also
        /// returned when that is empty as well or no token comes back. Tokens are stored under
        /// cpusername, not under the cloud user name used to sign in.
        /// </summary>
        public static bool Save(string cloudusername, string password, string cpusername, string authendpoint = "")
        {

            if (string.IsNullOrEmpty(cloudusername) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            if (string.IsNullOrEmpty(authendpoint))
            {
                authendpoint = GetAuthenticationEndPoint();
            }

            if (!string.IsNullOrEmpty(authendpoint))
            {
                string clientId = CoreCommon.getAppSettings("ComplianceClientId");

                ComplianceAccessToken cat = PIICommon.GetAuthenticationToken(clientId, cloudusername, password, authendpoint);

                if (cat != null)
                {
                    return SetComplianceDBInfo(cat.Token, cat.RefreshToken, cat.ExpireDate, cpusername);
                }
            }

            return false;
        }

        /// <summary>
        /// This four-argument overload, delegating to PIICommon, is the one used by Token and Save.
        /// </summary>
        private static bool SetComplianceDBInfo(string token, string refreshToken, DateTime expiry, string userName)
        {
            return PIICommon.SetComplianceDBInfo(token, refreshToken, expiry, userName);
        }

        /// <summary>
        /// Writes the tokens for the current user, whose name is passed through DeClaimName and
        /// lower-cased, and, when not in client-object-model mode, also for the web application's
        /// app pool account. Returns true only when every statement ran; any error is traced and
        /// gives false.
        /// </summary>
        private static bool SetComplianceDBInfo(string token, string refreshToken, DateTime expiry)
        {
            bool ok = false;
            WebDataManager dbMan = new WebDataManager();
            string farmguid = SPAccessC.GetFarmId().ToString();
            var userName = CoreSPCompatible.DeClaimName(SPAccessC.GetUserName()).ToLower(); //user needs to be set lower case
            xcSecurity.RunWithElevatedPrivileges(() =>
            {
                string serviceAccountName = "";
                if (!SPAccessC.isClientOM)
                {
                    serviceAccountName = CoreSPCompatible.DeClaimName(CoreSPCompatible.GetCPConfigSite().Site.WebApplication.ApplicationPoolUserName);
                }
                try
                {
                    dbMan.OpenConnection("PII", CommonC.GetConnectionString("xcAdminConnectionString"));
                    Dictionary<string, object> paramlist = new Dictionary<string, object>();
                    paramlist.Add("@COMPLIANCETOKEN", token);
                    paramlist.Add("@COMPLIANCEREFRESHTOKEN", refreshToken);
                    paramlist.Add("@COMPLIANCEEXPIRY", expiry);
                    paramlist.Add("@USERNAME", userName);
                    paramlist.Add("@FARMGUID", farmguid);


                    string sql = dbMan.getSQL("SQL", "UPDATE_USER_COMPLIANCE", paramlist);
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Registering compliance information for user: {0}", userName), PIICommon.SDASwitch);
                    dbMan.ExecuteSQL("PII", sql);
                    // The service account row uses the INSERT_USER_COMPLIANCE_ONLY statement with
                    // the same parameters apart from the user name.
                    if (!string.IsNullOrEmpty(serviceAccountName))
                    {
                        paramlist["@USERNAME"] = serviceAccountName.ToLower();
                        sql = dbMan.getSQL("SQL", "INSERT_USER_COMPLIANCE_ONLY", paramlist);
                        LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Registering compliance information Service account: {0}", serviceAccountName.ToLower()), PIICommon.SDASwitch);
                        dbMan.ExecuteSQL("PII", sql);
                    }
                    ok = true;
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "UpdateComplianceInfoDB: Exception while updating ComplianceInfo for Farm: '" + SPAccessC.GetFarmId().ToString() + "'. " + ex.ToString(), PIICommon.SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection("PII");
                }
            });
            return ok;
        }

       
        /// <summary>
        /// An empty object is built first, so a missing row or a read error still returns an
        /// instance with no token: Registered is then false and Token is empty.
        /// </summary>
        private static ComplianceInfo GetComplianceDBInfo()
        {
            ComplianceInfo cri = new ComplianceInfo();

            Dictionary<string, object> paramlist = new Dictionary<string, object>();
            string userName = CoreSPCompatible.DeClaimName(SPAccessC.GetUserName()).ToLower();
            string farmguid = SPAccessC.GetFarmId().ToString();
            paramlist.Add("@USERNAME", userName);
            paramlist.Add("@FARMGUID", farmguid);

            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Getting compliance information for user: {0}", userName), PIICommon.SDASwitch);
            WebDataManager dbMan = CommonC.OpenAdminConnection("xcAdminConn");
            CPSqlDataReader dr = null;

            try
            {
                dr = dbMan.GetDatareader(
                    "xcAdminConn", "SQL", "GET_COMPLIANCE_INFO", paramlist);

                // When several rows match, the last row read wins.
                while (dr.Read())
                {
                    // An empty or malformed expiry makes DateTime.Parse throw; the catch then
                    // returns the empty object, or the last complete row read before the failure.
                    // The private setters used here do not trigger a refresh.
                    cri = new ComplianceInfo(
                        CoreCommon.xc2string(dr["ComplianceRefreshToken"]),
                            DateTime.Parse(CoreCommon.xc2string(dr["ComplianceExpiry"])))
                            {
                                Token = CoreCommon.xc2string(dr["ComplianceToken"]),
                                UserName = userName //keep the user name as typed by the user and not the one in db
                            };
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning,
                    string.Format("Error in GetComplianceUser: {0}", e.Message), PIICommon.SDASwitch);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                dbMan.CloseConnection("xcAdminConn");
            }

            return cri;
        }

        /// <summary>
        /// Same read keyed by user id; here the user name comes from the database row instead of
        /// the current user.
        /// </summary>
        private static ComplianceInfo GetComplianceDBInfo(string userId)
        {
            string farmguid = SPAccessC.GetFarmId().ToString();
            ComplianceInfo cri = new ComplianceInfo();

            Dictionary<string, object> paramlist = new Dictionary<string, object>();
            paramlist.Add("@USERID", userId);
            paramlist.Add("@FARMGUID", farmguid);

            LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, string.Format("Getting compliance information for user: {0}", userId), PIICommon.SDASwitch);
            WebDataManager dbMan = CommonC.OpenAdminConnection("xcAdminConn");
            CPSqlDataReader dr = null;

            try
            {
                dr = dbMan.GetDatareader(
                    "xcAdminConn", "SQL", "GET_COMPLIANCE_INFO_BY_ID", paramlist);
                
                while (dr.Read())
                {
                    cri = new ComplianceInfo(
                        CoreCommon.xc2string(dr["ComplianceRefreshToken"]),
                            DateTime.Parse(CoreCommon.xc2string(dr["ComplianceExpiry"])))
                    {
                        Token = CoreCommon.xc2string(dr["ComplianceToken"]),
                        UserName = CoreCommon.xc2string(dr["UserName"])
                    };
                }
            }
            catch (Exception e)
            {
                LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Warning,
                    string.Format("Error in GetComplianceUser: {0}", e.Message), PIICommon.SDASwitch);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                dbMan.CloseConnection("xcAdminConn");
            }

            return cri;
        }

     
      
    }
}

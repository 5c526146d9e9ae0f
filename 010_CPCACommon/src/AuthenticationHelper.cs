/*
 * Obtains and renews compliance access tokens through an authentication service client, and keeps
 * each user's tokens in the control point database. Both constructors take the client id and
 * authentication URL, either from SharePoint app settings or from arguments, and open a
 * dbConnection on the control point connection string. Token calls block on the async client and
 * report failure through errmsg instead of throwing. GetUserAuthToken loads a user's stored token,
 * and ValidateUserToken renews it near expiry and writes the new values back for the current farm.
 */
using Brabefen.Cloud.Client;
using Brabefen.Cloud.Core.Interfaces;
using Microsoft.SharePoint.Administration;
using Newtonsoft.Json;
using System;
using Microsoft.SharePoint;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace CPCACommon
{
    public class AuthenticationHelper
    {
        /// <summary>
        /// Created by both constructors and used by every database call here.
        /// </summary>
        dbConnection oConnection;
        private string _ClientId { get; set; }
        private Uri _AuthenticationUrl { get; set; }
        private string _dbconnectionstring { get; set; }
        /// <summary>
        /// Holds the refresh token from the last successful call on this instance; it stays empty
        /// until then and is left unchanged by failures.
        /// </summary>
        public string RefreshToken { get; set; }
        public AuthenticationHelper()
        {
            // If either setting is missing, SingleOrDefault yields null and reading .Value throws.
            // A duplicate setting name makes SingleOrDefault throw. A malformed URL makes the Uri
            // constructor throw.
            var appSettings = SharePointHelper.getAppSettings(new List<string>() { "ComplianceClientId", "ComplianceAuthURL" });
            _dbconnectionstring = SharePointHelper.GetControlPointConnectionString();
            _ClientId = appSettings.SingleOrDefault(s => s.Name == "ComplianceClientId").Value;
            _AuthenticationUrl = new Uri(appSettings.SingleOrDefault(s => s.Name == "ComplianceAuthURL").Value);
            oConnection = new dbConnection(_dbconnectionstring);
            RefreshToken = string.Empty;
        }
        /// <summary>
        /// Only the client id and URL come from the arguments; the connection string is still read
        /// from SharePoint.
        /// </summary>
        public AuthenticationHelper(string clientId, Uri authenticationServiceUrl)
        {
            _dbconnectionstring = SharePointHelper.GetControlPointConnectionString();
            _ClientId = clientId;
            _AuthenticationUrl = authenticationServiceUrl;
            oConnection = new dbConnection(_dbconnectionstring);
            RefreshToken = string.Empty;
        }

        public TokenInfo GetAuthenticationToken(string userName, string password)
        {
            TokenInfo ti = new TokenInfo();
            try
            {
                var authenticationService = new AuthenticationServiceClient(_ClientId, _AuthenticationUrl, null, null);
                var accessTokenTask = authenticationService.AuthenticateAsync(userName, password, null);

                // GetAwaiter().GetResult() blocks until the task ends and rethrows the task's own
                // exception, so the catch below records its message.
                var accessToken = accessTokenTask.GetAwaiter().GetResult();

                ti = new TokenInfo()
                {
                    Token = accessToken.Token,
                    RefreshToken = accessToken.RefreshToken,
                    ExpiryDate = accessToken.Expiry
                };
                this.RefreshToken = ti.RefreshToken;
            }
            catch (Exception ex)
            {
                // On failure the caller gets the blank TokenInfo created above, with only errmsg
                // set, so callers must test errmsg before using Token.
                ti.errmsg = ex.Message;
            }
            return ti;
        }
        /// <summary>
        /// Works like GetAuthenticationToken but trades a refresh token for a new token set.
        /// </summary>
        public TokenInfo GetRefreshToken(string refreshToken)
        {
            TokenInfo ti = new TokenInfo();

            try
            {
                try
                {
                    var authenticationService = new AuthenticationServiceClient(_ClientId, _AuthenticationUrl, null, null);
                    var accessTokenTask = authenticationService.RefreshAsync(refreshToken);

                    var accessToken = accessTokenTask.GetAwaiter().GetResult();

                    ti = new TokenInfo()
                    {
                        Token = accessToken.Token,
                        RefreshToken = accessToken.RefreshToken,
                        ExpiryDate = accessToken.Expiry
                    };
                    this.RefreshToken = ti.RefreshToken;
                }
                catch (Exception ex)
                {
                    ti.errmsg = ex.Message;
                }
            }
            catch (Exception)
            {
            }
            return ti;
        }

        string GetParamFilledSQL(string sSQL, Dictionary<string, object> hshParm)
        {
            return oConnection.GetParamFilledSQL(sSQL, hshParm);
        }

        /// <summary>
        /// Keyed by user id and farm GUID; the SQL updates the cpPiiUser row when one joins to that
        /// xcUser for this farm, otherwise it inserts a new row.
        /// </summary>
        bool SetComplianceDBInfo(string token, string refreshToken, DateTime expiry, int userId)
        {
            bool blnValid = false;
            string farmid = SharePointHelper.FarmId.ToString();
            Dictionary<string, object> hshSQLChange = new Dictionary<string, object> { { "@COMPLIANCETOKEN", token }, { "@COMPLIANCEREFRESHTOKEN", refreshToken }, { "@COMPLIANCEEXPIRY", expiry }, { "@USERID", userId }, { "@FARMGUID", farmid } };
            // The SQL text and the parameter dictionary go to dbConnection.GetParamFilledSQL, and
            // the text it returns is what executeNonQuery runs.
            string sSQL = GetParamFilledSQL(@"BEGIN
            DECLARE @PIIUSERID INT;

            SELECT @PIIUSERID = pu.UserId
                FROM [xcAdmin].[dbo].[cpPiiUser] pu, [xcAdmin].[dbo].[xcUser] cu
            WHERE pu.UserId = cu.UserId AND pu.FARMGUID = @FARMGUID AND cu.UserId = @USERID
			
		    IF @PIIUSERID IS NOT NULL AND LEN(@PIIUSERID) > 0
            BEGIN
	            UPDATE [xcAdmin].[dbo].[cpPiiUser]
	                SET [ComplianceToken] = @COMPLIANCETOKEN, [ComplianceRefreshToken] = @COMPLIANCEREFRESHTOKEN, [ComplianceExpiry] = @COMPLIANCEEXPIRY      
	            WHERE [UserId] = @PIIUSERID AND FARMGUID = @FARMGUID 
            END
            ELSE
            BEGIN
			    INSERT INTO [xcAdmin].[dbo].[cpPiiUser] ([ComplianceToken],[ComplianceRefreshToken],[ComplianceExpiry],[UserId],[FARMGUID])
                VALUES (@COMPLIANCETOKEN,@COMPLIANCEREFRESHTOKEN,@COMPLIANCEEXPIRY,@USERID,@FARMGUID)
            END
        END", hshSQLChange);
            oConnection.executeNonQuery(sSQL);
            return blnValid;
        }

        public UserTokenInfo GetUserAuthToken(int Userid)
        {            
            UserTokenInfo tokenInfo = GetUserTokenFromDb(Userid);
            tokenInfo = ValidateUserToken(tokenInfo);
            return tokenInfo;
        } 
        public UserTokenInfo ValidateUserToken(UserTokenInfo uti)
        {
            UserTokenInfo ti = uti;
            // A MinValue expiry counts as no stored token, so the input is returned unchanged.
            if (uti.UserTokens.ExpiryDate != DateTime.MinValue)
            {
                // Renews from ten minutes before expiry, with the current time taken in UTC: for
                // an expiry of 12:00, a call at 11:49 returns the token as is, while a call at
                // 11:51 renews it.
                if (DateTime.Now.ToUniversalTime() > uti.UserTokens.ExpiryDate.AddMinutes(-10))
                {
                    // A separate helper makes the refresh call, so this instance's RefreshToken
                    // property is not changed.
                    AuthenticationHelper ado = new AuthenticationHelper(_ClientId, _AuthenticationUrl);
                    TokenInfo test = ado.GetRefreshToken(uti.UserTokens.RefreshToken);
                    // If the refresh fails, the old tokens are returned and nothing is written.
                    if (string.IsNullOrEmpty(test.errmsg))
                    {
                    // Saving before returning means the next GetUserAuthToken reads the renewed
                    // tokens from the database.
                    SetComplianceDBInfo(test.Token, test.RefreshToken, test.ExpiryDate, uti.UserId);
                    ti = new UserTokenInfo()
                    {
                        UserId = uti.UserId,
                        UserTokens = new TokenInfo()
                        {
                            Token = test.Token,
                            RefreshToken = test.RefreshToken,
                            ExpiryDate = test.ExpiryDate
                        }
                    };
                    }
                }
            }
            return ti;
        }
        /// <summary>
        /// Reads the stored tokens through dbConnection; ValidateUserToken expects the returned
        /// UserTokens to be non-null.
        /// </summary>
        UserTokenInfo GetUserTokenFromDb(int userId)
        {
            return oConnection.GetUserTokenFromDb(userId);
        }
    }
}

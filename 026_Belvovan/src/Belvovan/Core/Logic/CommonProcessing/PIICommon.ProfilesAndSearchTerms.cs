/*
 * Connects this application to a remote compliance service over HTTP. It submits files for content
 * analysis, reads profiles, search terms and their regular expressions, turns them into DataTables
 * for binding, creates and deletes regex and search-term pairs, and records a document row in a
 * database. Most remote calls follow the same path: a token from ComplianceInfo.Load, a base URL
 * from an app setting, a path from the ApiMethodForSCM map, a request from GetPIIWebRequest, and a
 * Newtonsoft parse of a body whose items sit under "value". Failures are mostly logged and
 * swallowed, so callers get empty lists, null, -1 ids or message strings instead of exceptions.
 * Some calls depend on others: GetComplianceProfilesList issues one detail request per listed
 * profile, listSearchTerms issues one GetModelRegex request per term, and CreateSearchTermRegEx
 * creates the regex before the term.
 */
using Brabefen.CloudHelper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using quaveRex.Logic.CommonProcessing;
using xcAdminResources = Belvovan.CommonCore.xcAdminResources;
using CPCACommon;

namespace Belvovan.Core.Logic.CommonProcessing
{
    public partial class PIICommon
    {
        /// <summary>
        /// Database Functions
        /// </summary>
        public static string InsertPiiDoc(Dictionary<string, object> hshParm, Belvovan.Lib.WebDataManager dbManPII)
        {
            // A new id is made for every call and is returned even when the insert is skipped or
            // fails, because failures here are only logged.
            Guid piiDocId = Guid.NewGuid();
            string sGuid = piiDocId.ToString();
            // Dictionary.Add throws if the caller's map already holds "@cpDocPiiId". This line
            // sits outside the try, so that exception reaches the caller and no insert is
            // attempted.
            hshParm.Add("@cpDocPiiId", sGuid);
            try
            {
                // The insert runs only when CanInsertDocPII accepts the same parameter map on the
                // "PII" connection. A false result leaves no row and no log entry.
                if (CanInsertDocPII(hshParm, dbManPII, "PII"))
                    dbManPII.ExecuteSQL("PII", "SQL", "INSERT_DOC_PII", hshParm);
            }
            catch (Exception ex)
            {
                // Any database exception is traced at Error level and then dropped. The generated
                // id is still returned below.
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, DateTime.Now.ToString() + ": Insert to cpDocPii failed -" + ex.ToString(), SDASwitch);
            }
            return sGuid;
        }

        /// <summary>
        /// Send data to Compliance SCM for processing
        /// </summary>
        public static string SubmitComplianceAnalysis(string jobID, string fileID, Belvovan.SPObjects.IxcCPFile file, string profileID, string UserId)
        {
            // The returned string carries both outcomes: a resource message on rejection or
            // failure, or the send result's text on success.
            string retMessage = String.Empty;
            string evtType = "ContentAnalysis";
            
            string complianceUploadURL = "";
            // The upload target is read from configuration on every call. Nothing here checks it
            // before it is used in the send.
            complianceUploadURL = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceUploadURL");
            string filename = file.Name;
            // test the file for allowable file extensions
            if (!HasAllowableExtension(file.Name))
            {
                // The extension check runs before the token is loaded and before the file is read,
                // so a rejected file costs no network or file I/O.
                retMessage = xcAdminResources.PIINotAllowableExtension;
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Verbose, "PIIOperation: SubmitComplianceAnalysis 'File is not allowable extension type': filename: " + filename + "; jobID: " + jobID + "; fileID: " + fileID + ";", SDASwitch);
                return retMessage;
            }
            try
            {
                // The token belongs to the user id passed in, not to the current user as in the
                // profile and search-term calls.
                string compliantAuthToken = ComplianceInfo.Load(UserId).Token;
                // add the info about this file
                SendFile sndFiles = new SendFile();
                // The whole file is read into a byte array before it is sent, so memory use grows
                // with file size.
                byte[] fileBinary = file.OpenBinary();
                sndFiles.PrepareSingleFileTransfer(fileBinary);
                // FileName and FileID are attached at file level. Profile and JobID are attached
                // through the event calls that come after AddEventtoSingleFile.
                sndFiles.AddParametertoSingleFile("FileName", filename);
                sndFiles.AddParametertoSingleFile("FileID", fileID);
                sndFiles.AddEventtoSingleFile(evtType);
                sndFiles.AddParametertoSingleFileEvent("Profile", profileID);
                sndFiles.AddParametertoSingleFileEvent("JobID", jobID);
                // The send result is turned into a string. On success, callers get that text in
                // place of a resource message.
                retMessage = sndFiles.SendSingleFile(complianceUploadURL, compliantAuthToken).ToString();
            }
            catch (Exception ex)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PIIOperation: SubmitComplianceAnalysis: jobID: " + jobID + "; fileID: " + fileID + "; ex: " + ex.ToString(), SDASwitch);
                // The full exception text is appended to the resource message. Callers only
                // receive a string, so they must inspect its content to tell failure from success.
                retMessage = xcAdminResources.SubmitPIIException + " : " + ex.ToString();
            }
            return retMessage;
        }

        #region "Profile methods"
        /// <summary>
        /// Get a profile list from the http json api
        /// </summary>
        public static List<ProfileListItem> GetProfileListItems()
        {
            List<ProfileListItem> plis = new List<ProfileListItem>();
            // The token comes from ComplianceInfo.Load() with no argument, unlike
            // SubmitComplianceAnalysis, which loads it for a given user.
            string Authtoken = ComplianceInfo.Load().Token;
            // Call the Profile api for the appropriate Compliance version
            string strnApiMethod = ApiMethodForSCM["GetProfiles"];
            // Set up the request url
            string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL");
            // Only one trailing slash is removed, so a base of "abc//" becomes "abc/". The method
            // path from ApiMethodForSCM is then appended directly.
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Remove(baseUrl.Length - 1);
            }
            string sUrl = baseUrl + strnApiMethod;
            string results = "";
            try
            {
                // The request runs inside the elevated-privilege delegate. plis and results are
                // captured by the closure and filled inside it.
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // CredentialCache.DefaultCredentials is read inside the delegate, so it
                    // reflects whatever identity is in effect while elevated.
                    WebRequest datarequest = GetPIIWebRequest(sUrl, Authtoken, CredentialCache.DefaultCredentials);
                    // Call request
                    WebResponse dataresponse = datarequest.GetResponse();
                    // Read the response
                    StreamReader responseStream = new StreamReader(dataresponse.GetResponseStream());
                    results = responseStream.ReadToEnd();
                    // Parse errors are caught separately from request errors, so each kind gets
                    // its own log message. Items added before a failing item stay in the list.
                    try
                    {
                        JObject rsp = JObject.Parse(results.ToString());
                        // The body must be an object with a "value" array. If "value" is missing,
                        // the indexer yields null and the ToString call throws, which the inner
                        // catch handles.
                        IList<JToken> PilProfiles = JArray.Parse(rsp["value"].ToString());
                        foreach (JObject result in PilProfiles)
                        {
                            IDictionary<string, object> srchResults = result.ToObject<IDictionary<string, object>>();
                            // The case-insensitive copy lets "profileId" or "PROFILEID" match the
                            // lookups below.
                            Dictionary<string, object> dirResults = new Dictionary<string, object>(srchResults, StringComparer.OrdinalIgnoreCase);
                            // A missing ProfileId or Title key throws KeyNotFoundException. That
                            // ends the loop, and the list keeps only the items built before it.
                            ProfileListItem p = new ProfileListItem()
                            {
                                ProfileId = dirResults["ProfileId"].ToString(),
                                Title = dirResults["Title"].ToString()
                            };
                            plis.Add(p);
                        }
                    }
                    catch (Exception exe)
                    {
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PIIOperation: Exception while parsing Compliance profile returned result. " + exe.ToString(), SDASwitch);
                    }
                });
            }
            catch (Exception e)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PIIOperation: GetComplianeProfiles call: " + e.ToString(), SDASwitch);
            }
            // On any failure the list is empty or partial. GetComplianceProfilesList treats both
            // the same as a short list.
            return plis;
        }

        /// <summary>
        /// Uses its own settings (ComplianceProfileAPIMethod, ComplianceProfileURL) and expects a
        /// bare JSON array of profiles, with no "value" wrapper.
        /// </summary>
        public static List<ComplianceProfile> GetComplianceProfilesListObsolete()
        {
            List<ComplianceProfile> cpl = new List<ComplianceProfile>();
            // Get the authenticatin token for this connection
            string Authtoken = ComplianceInfo.Load().Token;
            // Call the Profile api for the appropriate Compliance version
            string strnApiMethod = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceProfileAPIMethod");
            if (strnApiMethod.StartsWith("/")) // remove leading slash because it breaks the url cache key
            {
                // Only the first character is removed, so "//x" becomes "/x".
                strnApiMethod = strnApiMethod.Remove(0, 1);
            }
            // Set up the request url
            string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceProfileURL");
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Remove(baseUrl.Length - 1);
            }
            // After both trims, exactly one slash joins the parts: base "abc/" and method "/def"
            // give "abc/def".
            string sUrl = baseUrl + "/" + strnApiMethod;
            string results = "";
            try
            {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    WebRequest datarequest = GetPIIWebRequest(sUrl, Authtoken, CredentialCache.DefaultCredentials);
                    // Call request
                    WebResponse dataresponse = datarequest.GetResponse();
                    // Read the response
                    StreamReader responseStream = new StreamReader(dataresponse.GetResponseStream());
                    results = responseStream.ReadToEnd();
                    try
                    {
                        // A body that is a JSON object, not an array, makes JArray.Parse throw.
                        // The inner catch logs it and returns an empty list.
                        JArray rsp = JArray.Parse(results.ToString());
                        foreach (JObject rs in rsp.Children<JObject>())
                        {
                            // Each array element is handed as a whole to the ComplianceProfile
                            // constructor, which maps its fields.
                            cpl.Add(new ComplianceProfile(rs));
                        }
                    }
                    catch (Exception exe)
                    {
                        Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PIIOperation: Exception while parsing Compliance profile returned result. " + exe.ToString(), SDASwitch);
                    }
                });
            }
            catch (Exception e)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PIIOperation: GetComplianeProfiles call: " + e.ToString(), SDASwitch);
            }
            return cpl;
        }
        /// <summary>
        /// New Get Profile List
        /// </summary>
        public static List<ComplianceProfile> GetComplianceProfilesList()
        {
            // Works in two steps: a summary list of ids first, then one detail request per id.
            // Building the list costs one request plus one more per profile.
            List<ComplianceProfile> retList = new List<ComplianceProfile>();
            // GetProfileListItems loads its own token. The token loaded below is reused for every
            // detail request in the loop.
            List<ProfileListItem> pilis = GetProfileListItems();
            // Get the authenticatin token for this connection
            string AuthToken = ComplianceInfo.Load().Token;

            // Set up the request url
            string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL");
            // The base URL is trimmed once here and passed in, so each GetProfileInfoById call
            // skips its own settings and token lookups.
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Remove(baseUrl.Length - 1);
            }
            foreach (ProfileListItem p in pilis)
            {
                ComplianceProfile cp = GetProfileInfoById(p.ProfileId, AuthToken, baseUrl);
                // A detail request that fails returns null and is skipped. The result can
                // therefore be shorter than the summary list, but it keeps the same order.
                if (cp != null)
                {
                    retList.Add(cp);
                }
            }
            return retList;
        }
        /// <summary>
        /// Empty AuthToken or EndPoint values are filled from ComplianceInfo and the
        /// ComplianceResultsURL setting. Either can therefore be omitted by callers.
        /// </summary>
        public static ComplianceProfile GetProfileInfoById(string ProfileId, string AuthToken = "", string EndPoint = "")
        {

            string useEndPoint = EndPoint;
            string useAuthtoken = AuthToken;
            // string.IsNullOrEmpty treats a null token the same as an omitted one.
            if (string.IsNullOrEmpty(AuthToken)) { useAuthtoken = ComplianceInfo.Load().Token; }
            if (string.IsNullOrEmpty(EndPoint)) { useEndPoint = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL"); }
            // Set up the request url
            if (useEndPoint.EndsWith("/"))
            {
                // An endpoint passed in is trimmed again here. An already trimmed value, like the
                // one from GetComplianceProfilesList, is left unchanged.
                useEndPoint = useEndPoint.Remove(useEndPoint.Length - 1);
            }
            // Call the Profile api for the appropriate Compliance version
            ComplianceProfile ret_cp = null;
            // The "GetProfileById" template takes the profile id as its {0} argument. A template
            // with no placeholder would ignore the id.
            string strnApiMethod = string.Format(ApiMethodForSCM["GetProfileById"], ProfileId);

            // Any failure in the request, the JSON parse or the ComplianceProfile constructor
            // lands in the catch below and yields null.
            string sUrl = useEndPoint + strnApiMethod;
            try
            {
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    WebRequest request = GetPIIWebRequest(sUrl, useAuthtoken, CredentialCache.DefaultCredentials);
                    // Call request
                    WebResponse response = request.GetResponse();
                    // Read the response
                    StreamReader responseStream = new StreamReader(response.GetResponseStream());
                    string results = responseStream.ReadToEnd();
                    JObject rs = JObject.Parse(results.ToString());
                    // The body must be a single JSON object. An array or a "value" wrapper is not
                    // unwrapped here.
                    ret_cp = new ComplianceProfile(rs);
                });
            }
            catch (Exception e)
            {
                // Any value already set by the delegate is replaced with null, so callers only
                // need a null check to detect failure.
                ret_cp = null;
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PIIOperation: GetComplianeProfiles call: " + e.ToString(), SDASwitch);
            }
            return ret_cp;
        }
        /// <summary>
        /// Set up the Web Request Header
        /// </summary>
        private static WebRequest GetPIIWebRequest(string endpointUrl, string authToken, ICredentials authCredentials)
        {
            // Set up the web request with the uri
            WebRequest webRequest = WebRequest.Create(endpointUrl);
            // add in the header token for authentication
            webRequest.Headers.Add("Authorization", "Bearer " + authToken);
            // set up the api connection to the server
            webRequest.UseDefaultCredentials = true;
            // Setting UseDefaultCredentials first and Credentials next means the passed
            // credentials are the ones that apply. The Bearer header is sent alongside them.
            webRequest.PreAuthenticate = true;
            // test the server for the appropriate network credentials to pass on
            webRequest.Credentials = authCredentials;
            // setup a 20 minute timeout for the call, default is 2 minutes
            webRequest.Timeout = 1200000;
            // The request is returned unsent with the default method. Callers change Method,
            // ContentType and ContentLength before writing or reading.
            return webRequest;
        }

        /// <summary>
        /// Profile List via an http request
        /// </summary>
        public static DataTable GetComplianeProfiles()
        {
            // The column names DataTextField and DataValueField hold each profile's display text
            // and id.
            DataTable dtProfiles = new DataTable("Profiles");
            dtProfiles.Columns.Add(new DataColumn("DataTextField", typeof(string)));
            dtProfiles.Columns.Add(new DataColumn("DataValueField", typeof(string)));
            DataRow dr;
            foreach (ComplianceProfile cl in GetComplianceProfilesList())
            {
                string ProfileId = cl.ProfileId;
                string profileTitle = cl.Title;
                // The title is compared with titles already added, so only the second and later
                // profiles with the same title are renamed.
                var rows = dtProfiles.AsEnumerable().Where(r => profileTitle == r.Field<string>("DataTextField"));
                if (rows.Any()) // test for duplicate name
                {
                    // Two profiles titled "PII" with ids "7" and "9" give display texts "PII" and
                    // "PII9"; the value column keeps the plain id.
                    profileTitle += ProfileId;
                }
                dr = dtProfiles.NewRow();
                dr["DataTextField"] = profileTitle;
                dr["DataValueField"] = ProfileId;
                dtProfiles.Rows.Add(dr);
            }
            // When the service returns nothing, or every request failed, a single fallback row
            // keeps the list non-empty.
            if (dtProfiles.Rows.Count == 0)
            {
                // If nothing is returned, add a default item to the list
                string ProfileId = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceProfileId");
                // The fallback id is the ComplianceProfileId setting, or "1" when that setting is
                // empty or missing.
                if (string.IsNullOrEmpty(ProfileId)) { ProfileId = "1"; }
                dr = dtProfiles.NewRow();
                dr["DataTextField"] = "Default Profile";
                dr["DataValueField"] = ProfileId;
                dtProfiles.Rows.Add(dr);
                return dtProfiles;
            }
            return dtProfiles;
        }

        /// <summary>
        /// List of Compliance profiles for the flyout
        /// </summary>
        public static DataTable GetComplianeProfileTable(List<ComplianceProfile> cpl)
        {
            // Unlike GetComplianeProfiles, this takes the profile list from the caller and does
            // not call the service itself.
            DataTable dtProfiles = new DataTable("Profiles");
            dtProfiles.Columns.Add(new DataColumn("ProfileId", typeof(string)));
            dtProfiles.Columns.Add(new DataColumn("ProfileName", typeof(string)));
            dtProfiles.Columns.Add(new DataColumn("ProfileDescription", typeof(string)));
            dtProfiles.Columns.Add(new DataColumn("ProfileVisibility", typeof(string)));
            dtProfiles.Columns.Add(new DataColumn("MildThreshold", typeof(int)));
            dtProfiles.Columns.Add(new DataColumn("ModerateThreshold", typeof(int)));
            dtProfiles.Columns.Add(new DataColumn("SevereThreshold", typeof(int)));
            DataRow dr;
            foreach (ComplianceProfile c in cpl)
            {
                string ProfileId = c.ProfileId;
                string profileTitle = c.Title;
                var rows = dtProfiles.AsEnumerable().Where(r => profileTitle == r.Field<string>("ProfileName"));
                if (rows.Any()) // test for duplicate name
                {
                    profileTitle += ProfileId;
                }
                dr = dtProfiles.NewRow();
                dr["ProfileId"] = c.ProfileId;
                dr["ProfileName"] = c.Title;
                dr["ProfileDescription"] = c.Description;
                // Visibility is converted to an int and mapped to its PIIItemVisibility member
                // name, so the column holds a name, not a number.
                dr["ProfileVisibility"] = Enum.GetName(typeof(PIIItemVisibility), Convert.ToInt32(c.Visibility));
                // xc2Int converts each threshold for the int-typed threshold columns.
                dr["MildThreshold"] = galsaRio.Logic.CoreCommon.xc2Int(c.MildThreshold);
                dr["ModerateThreshold"] = galsaRio.Logic.CoreCommon.xc2Int(c.ModerateThreshold);
                dr["SevereThreshold"] = galsaRio.Logic.CoreCommon.xc2Int(c.SevereThreshold);
                dtProfiles.Rows.Add(dr);
            }
            if (dtProfiles.Rows.Count == 0)
            {
                // If nothing is returned, add a default item to the list
                string ProfileId = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceProfileId");
                // Uses the same setting and "1" fallback as GetComplianeProfiles, so both tables
                // offer the same default id.
                if (string.IsNullOrEmpty(ProfileId)) { ProfileId = "1"; }
                dr = dtProfiles.NewRow();
                dr["ProfileId"] = ProfileId;
                dr["ProfileName"] = "Default";
                dr["ProfileDescription"] = "Default Profile";
                dr["ProfileDescription"] = "true";
                // The default row carries fixed threshold values, converted through xc2Int like
                // the values of real rows.
                dr["MildThreshold"] = galsaRio.Logic.CoreCommon.xc2Int("11");
                dr["ModerateThreshold"] = galsaRio.Logic.CoreCommon.xc2Int("21");
                dr["SevereThreshold"] = galsaRio.Logic.CoreCommon.xc2Int("31");
                dtProfiles.Rows.Add(dr);
                return dtProfiles;
            }
            return dtProfiles;
        }
        /// <summary>
        /// List of search profile terms 
        /// </summary>
        public static DataTable GetComplianeProfileTermsTable(string ProfileId, List<ComplianceProfileTerms> ProfileSearchTermList)
        {
            // Every term row is tagged with the ProfileId argument, not with a value from the term
            // itself.
            DataTable dtTerms = new DataTable("Terms");
            dtTerms.Columns.Add(new DataColumn("ProfileId", typeof(string)));
            dtTerms.Columns.Add(new DataColumn("SubQuestionId", typeof(string)));
            dtTerms.Columns.Add(new DataColumn("Title", typeof(string)));
            dtTerms.Columns.Add(new DataColumn("Weight", typeof(string)));
            DataRow dr = dtTerms.NewRow();
            foreach (ComplianceProfileTerms c in ProfileSearchTermList)
            {
                dr = dtTerms.NewRow();
                dr["ProfileId"] = ProfileId;
                // Id is stored as text because every column in this table is string-typed, Weight
                // included.
                dr["SubQuestionId"] = c.Id.ToString();
                dr["Title"] = c.Title;
                dr["Weight"] = c.Weight;
                dtTerms.Rows.Add(dr);
            }
            return dtTerms;
        }

        /// <summary>
        /// List of search profile terms
        /// </summary>
        public static DataTable GetComplianeTermsTable(List<SubQuestionResponseDto> terms)
        {
            // Unlike GetComplianeProfileTermsTable, SubQuestionId and Weight are int columns here,
            // so the rows hold numbers, not text.
            DataTable dtTerms = new DataTable("Terms");
            dtTerms.Columns.Add(new DataColumn("SubQuestionId", typeof(int)));
            dtTerms.Columns.Add(new DataColumn("Title", typeof(string)));
            dtTerms.Columns.Add(new DataColumn("Description", typeof(string)));
            dtTerms.Columns.Add(new DataColumn("Weight", typeof(int)));
            dtTerms.Columns.Add(new DataColumn("Visibility", typeof(string)));
            DataRow dr = dtTerms.NewRow();
            foreach (SubQuestionResponseDto c in terms)
            {
                int searchTermId = c.SubQuestion.SubQuestionId;
                string TermTitle = c.SubQuestion.Title;
                var rows = dtTerms.AsEnumerable().Where(r => TermTitle == r.Field<string>("Title"));
                if (rows.Any()) // test for duplicate name
                {
                    TermTitle += searchTermId;
                }
                dr = dtTerms.NewRow();
                dr["SubQuestionId"] = c.SubQuestion.SubQuestionId;
                dr["Title"] = c.SubQuestion.Title;
                dr["Description"] = c.SubQuestion.Description;
                dr["Weight"] = c.SubQuestion.Weight;
                // The Visibility number is stored as its PIIItemVisibility member name.
                dr["Visibility"] = Enum.GetName(typeof(PIIItemVisibility), c.SubQuestion.Visibility);
                dtTerms.Rows.Add(dr);
            }
            return dtTerms;
        }

        /// <summary>
        /// List of search profile search terms regular expresions
        /// </summary>
        public static DataTable GetComplianeTermsRegexTable(List<SubQuestionResponseDto> terms)
        {
            // Produces one row per term, taken from each term's ModelRegex. It is built from the
            // same list as GetComplianeTermsTable.
            DataTable dtTerms = new DataTable("RegEx");
            dtTerms.Columns.Add(new DataColumn("ModelRegexId", typeof(int)));
            dtTerms.Columns.Add(new DataColumn("RegexId", typeof(int)));
            dtTerms.Columns.Add(new DataColumn("SearchTermId", typeof(int)));
            dtTerms.Columns.Add(new DataColumn("Name", typeof(string)));
            dtTerms.Columns.Add(new DataColumn("RegularExpression", typeof(string)));
            DataRow dr = dtTerms.NewRow();
            foreach (SubQuestionResponseDto c in terms)
            {
                dr = dtTerms.NewRow();
                // A term whose regex lookup found nothing carries a freshly constructed
                // ModelRegEx, so its row holds that object's default values.
                dr["ModelRegexId"] = c.ModelRegex.ModelRegexId;
                dr["RegexId"] = c.ModelRegex.RegexId;
                dr["SearchTermId"] = c.ModelRegex.SearchTermId;
                dr["Name"] = c.ModelRegex.Name;
                dr["RegularExpression"] = c.ModelRegex.RegularExpression;
                dtTerms.Rows.Add(dr);
            }
            return dtTerms;
        }
        #endregion

        /// <summary>
        /// List all search terms from a profile
        /// </summary>
        public static List<SubQuestionResponseDto> listSearchTerms()
        {
            // Each term in the returned list carries its search-term data and the regex fetched
            // for it.
            List<SubQuestionResponseDto> listOfTerms = new List<SubQuestionResponseDto>();
            // Get the authenticatin token for this connection
            string Authtoken = ComplianceInfo.Load().Token;
            // Call the Profile api for the appropriate Compliance version
            string strnApiMethod = ApiMethodForSCM["GetSearchTerms"];
            // Set up the request url
            string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL");
            // The base URL is used as configured. Unlike the profile methods, no trailing slash is
            // removed before the method path is appended.
            string sUrl = baseUrl + strnApiMethod;
            try
            {
                // The whole listing, including every per-term regex request, runs inside one
                // elevated delegate.
                Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    WebRequest datarequest = GetPIIWebRequest(sUrl, Authtoken, CredentialCache.DefaultCredentials);
                    // Call request
                    WebResponse dataresponse = datarequest.GetResponse();
                    // Read the response
                    StreamReader responseStream = new StreamReader(dataresponse.GetResponseStream());
                    string results = responseStream.ReadToEnd();
                    // There is no inner try here. A parse error, a missing key or a failed regex
                    // request ends the loop, and the outer catch returns the terms built so far.
                    JObject rsp = JObject.Parse(results.ToString());
                    IList<JToken> PilSearchTerms = JArray.Parse(rsp["value"].ToString());
                    foreach (JObject result in PilSearchTerms)
                    {
                        IDictionary<string, object> srchResults = result.ToObject<IDictionary<string, object>>();
                        // Keys are matched ignoring case under the current culture, where the
                        // profile list uses ordinal comparison.
                        Dictionary<string, object> dirResults = new Dictionary<string, object>(srchResults, StringComparer.CurrentCultureIgnoreCase);
                        // The marker "(Private)" is removed from titles and the result trimmed, so
                        // "Card (Private)" becomes "Card".
                        SubQuestionResponseDto st = new SubQuestionResponseDto()
                        {
                            SubQuestion = new SubQuestionDto()
                            {
                                SubQuestionId = Convert.ToInt32(dirResults["SubQuestionId"]),
                                Title = dirResults["Title"].ToString().Replace("(Private)", "").Trim(),
                                Description = dirResults["Description"].ToString(),
                                Weight = Convert.ToInt32(dirResults["Weight"]),
                                Visibility = Convert.ToInt32(dirResults["Visibility"])
                            },
                            ModelRegex = GetModelRegex(Convert.ToInt32(dirResults["SubQuestionId"]), Authtoken)
                        };
                        // A term is added only after its regex request succeeds, so the list never
                        // holds a term without its ModelRegex.
                        listOfTerms.Add(st);
                    }
                });
            }
            catch (Exception e)
            {
                Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "PIIOperation: GetComplianeProfiles call: " + e.ToString(), SDASwitch);
            }
            return listOfTerms;
        }

        /// <summary>
        /// Get the regular expresion for the search term
        /// </summary>
        public static ModelRegEx GetModelRegex(int searchterm, string aToken = "")
        {
            // Every field of the returned object is set from the last entry in the response. When
            // there are no entries, a fresh ModelRegEx is returned.
            ModelRegEx ret_ModelRegEx = new ModelRegEx();
            // Get the authenticatin token for this connection
            string myAuthToken = "";
            // A token passed in avoids another ComplianceInfo lookup. listSearchTerms passes its
            // own token for each term.
            if (!string.IsNullOrEmpty(aToken))
            {
                myAuthToken = aToken;
            }
            else
            {
                myAuthToken = ComplianceInfo.Load().Token;
            }
            // Call the api to get the regular expresion
            string strnApiMethod = string.Format(ApiMethodForSCM["GetModelRegex"], searchterm);
            string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL");
            // There is no try in this method, so network or parse errors propagate to the caller.
            WebRequest datarequest = GetPIIWebRequest(baseUrl + strnApiMethod, myAuthToken, CredentialCache.DefaultCredentials);
            // Call request
            WebResponse dataresponse = datarequest.GetResponse();
            // Read the response
            StreamReader responseStream = new StreamReader(dataresponse.GetResponseStream());
            string results = responseStream.ReadToEnd();
            // no records found, return an empty regular expresion object
            if (string.IsNullOrEmpty(results))
            {
                return new ModelRegEx();
            }
            // this API call returns no results
            else if (results == "[]")
            {
                // A literal "[]" body is also treated as no result, because the object parse below
                // would throw on a bare array.
                return new ModelRegEx();
            }
            else // Parse out the results I need, note these can be different based on version of Compliance
            {
                // Any other body must be an object with a "value" array. Other shapes throw to the
                // caller.
                JObject rsp = JObject.Parse(results.ToString());
                JArray res = JArray.Parse(rsp["value"].ToString());
                if (res.Count() > 0)
                {
                    // Each entry overwrites the same fields, so with several entries the last one
                    // is what is returned.
                    foreach (JObject result in res.Children<JObject>())
                    {
                        IDictionary<string, object> dirResult = result.ToObject<IDictionary<string, object>>();
                        Dictionary<string, object> srchResult = new Dictionary<string, object>(dirResult, StringComparer.CurrentCultureIgnoreCase);
                        ret_ModelRegEx.ModelRegexId = System.Convert.ToInt32(srchResult["ModelRegexId"]);
                        ret_ModelRegEx.RegexId = Convert.ToInt32(srchResult["RegexId"]);
                        ret_ModelRegEx.Name = srchResult["Name"].ToString();
                        ret_ModelRegEx.RegularExpression = srchResult["RegularExpression"].ToString();
                        // SearchTermId comes from the argument, not the response, so it always
                        // matches the term that was requested.
                        ret_ModelRegEx.SearchTermId = searchterm;
                    }
                }
            }
            return ret_ModelRegEx;
        }

        /// <summary>
        /// Get the compliance authentication token for the given user, or for the current user when none is given
        /// </summary>
        public static string GetAuthToken(int Userid = -1)
        {
            // -1 means the current user. Any other id is passed to ComplianceInfo.Load as a
            // string.
            string Authtoken = "";
            if (Userid == -1)
            {
                Authtoken = ComplianceInfo.Load().Token;
            }
            else
            {
                Authtoken = ComplianceInfo.Load(Userid.ToString()).Token;
            }
            return Authtoken;
        }

        /// <summary>
        /// Create a new regular expresion term
        /// </summary>
        /// <param name="regex">The regualr expresion information</param>
        /// <param name="Authtoken">The security token of the caller</param>
        public static RegexReturn CreateRegEx(RegExTerm regex, string Authtoken)
        {
            // RegexId starts at -1 so that any failure before the id is parsed leaves the failure
            // value in place.
            RegexReturn wsret = new RegexReturn();
            wsret.RegexId = -1;
            // JavaScriptSerializer writes the public properties of RegExTerm as JSON.
            string jsonRegex = JavaScriptSerializeObject(regex);
            // UTF-8 encoding keeps any non-ASCII character in the name or pattern when it is
            // sent; ContentLength below is taken from this byte count.
            byte[] databytes = Encoding.UTF8.GetBytes(jsonRegex);
            // Call the Profile api for the appropriate Compliance version
            string strnApiMethod = ApiMethodForSCM["CreateRegex"];
            // Set up the request url
            string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL");
            string sUrl = baseUrl + strnApiMethod;
            try
            {
                WebRequest request = GetPIIWebRequest(sUrl, Authtoken, CredentialCache.DefaultCredentials);
                request.Method = "POST";
                request.ContentType = "application/json";
                // ContentLength is the UTF-8 byte count, not the string length. The two differ for
                // non-ASCII text.
                request.ContentLength = databytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(databytes, 0, databytes.Length);
                    stream.Close();
                }
                // CleanResult reads the response body. The body must be an object whose "value"
                // field holds the new regex id.
                JObject rsp = JObject.Parse(CleanResult(request.GetResponse(), true).ToString());
                wsret.RegexId = Convert.ToInt32(rsp["value"].ToString());
            }
            catch (Exception ex)
            {
                // Resetting to -1 makes the failure visible to CreateSearchTermRegEx, which
                // compares against -1. The exception's message travels back in ErrorMessage.
                wsret.RegexId = -1;
                wsret.ErrorMessage = ex.Message;
            }
            return wsret;
        }

        /// <summary>
        /// Create a new search term
        /// </summary>
        /// <param name="question">Information about the search term</param>
        /// <param name="RegExpressionId">The id of the regualar expresion object</param>
        /// <param name="Authtoken">The passed authentication token</param>
        public static SubQuestionReturn CreateSearchTerm(SubQuestionsInfo question, int RegExpressionId, string Authtoken)
        {
            // SubQuestionId starts at -1 so that any failure before the id is parsed leaves the
            // failure value in place.
            SubQuestionReturn subquestionret = new SubQuestionReturn();
            subquestionret.SubQuestionId = -1;
            // The regex link travels inside the serialized question through its RegexId property.
            string jsonRegex = JavaScriptSerializeObject(question);
            byte[] databytes = Encoding.UTF8.GetBytes(jsonRegex);
            // Call the Profile api for the appropriate Compliance version
            string strnApiMethod = ApiMethodForSCM["CreateSearchTerm"];
            // Set up the request url
            string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL");
            string sUrl = baseUrl + strnApiMethod;
            try
            {
                WebRequest request = GetPIIWebRequest(sUrl, Authtoken, CredentialCache.DefaultCredentials);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = databytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(databytes, 0, databytes.Length);
                    stream.Close();
                }
                // Here the cleaned body itself is the new id, unlike CreateRegEx, which reads a
                // "value" field.
                string jsonString = CleanResult(request.GetResponse(), true);
                // A non-numeric body makes Convert.ToInt32 throw FormatException. The catch turns
                // it into -1 with the exception message.
                subquestionret.SubQuestionId = Convert.ToInt32(jsonString);
            }
            catch (Exception ex)
            {
                subquestionret.SubQuestionId = -1;
                subquestionret.ErrorMessage = ex.Message;
            }
            return subquestionret;
        }

        /// <summary>
        /// Creates the regex, then a search term linked to it, rolls back the regex when the term
        /// fails, and writes an audit entry when no error remains.
        /// </summary>
        public static TermRegExReturn CreateSearchTermRegEx(ProfileSubQuestionInfo term, ProfileRegexInfo regex)
        {
            // This named connection is opened here and closed in the finally block. It is used
            // only for the audit detail write.
            string dbConn = "SearchTerm";
            TermRegExReturn returnresult = new TermRegExReturn();
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                Belvovan.Lib.WebDataManager dbMan = new Belvovan.Lib.WebDataManager();
                try
                {
                    dbMan.OpenConnection(dbConn, quaveRex.Logic.CommonProcessing.CommonC.GetConnectionString("xcAdminConnectionString"));
                    // Both remote creations and any rollback use this one token of the current
                    // user.
                    string AuthToken = GetAuthToken();
                    RegExTerm reg = new RegExTerm();
                    reg.Name = regex.Name;
                    reg.RegularExpression = regex.RegularExpression;
                    // Visibility.Value throws when the nullable is empty. The catch below only
                    // logs this, and returnresult is returned unchanged.
                    reg.Visibility = regex.Visibility.Value;
                    // A placeholder result, so the checks below can read subRet even when no term
                    // was attempted.
                    SubQuestionReturn subRet = new SubQuestionReturn();
                    RegexReturn regRet = CreateRegEx(reg, AuthToken);
                    // The term is created only after the regex exists, because the term must carry
                    // the new regex id.
                    if (regRet.RegexId > -1)
                    {
                        SubQuestionsInfo sub = new SubQuestionsInfo()
                        {
                            Title = term.Title,
                            SubQuestionDesc = term.Description,
                            Visibility = term.Visibility,
                            RegexId = regRet.RegexId,
                            SubQuestionID = -1,
                        };
                        subRet = CreateSearchTerm(sub, regRet.RegexId, AuthToken);
                    }
                    else
                    {
                        // A failed regex leaves returnresult with RegexId -1 and the regex error.
                        // No term request is made.
                        returnresult = new TermRegExReturn() { RegexId = regRet.RegexId, ErrorMessage = regRet.ErrorMessage };
                    }
                    // The returned result is replaced only when both the pattern and the term were
                    // created; a pattern that was created while the term failed is removed and
                    // the term's error is returned, so no audit entry is written.
                    if (regRet.RegexId > -1 && subRet.SubQuestionId > -1)
                    {
                        // Success holds both new ids and no ErrorMessage, which lets the audit
                        // block below run.
                        returnresult = new TermRegExReturn() { RegexId = regRet.RegexId, SubQuestionId = subRet.SubQuestionId };
                    }
                    else if (regRet.RegexId > -1)
                    {
                        // Rollback: the regex just created is deleted so it is not left without a
                        // term. The result of that delete is not checked.
                        DeleteRegEx(regRet.RegexId, AuthToken);
                        // The term's own error is used when it has one. Otherwise a fixed message
                        // still marks the result as failed and blocks the audit.
                        returnresult = new TermRegExReturn() { RegexId = -1, SubQuestionId = subRet.SubQuestionId, ErrorMessage = string.IsNullOrEmpty(subRet.ErrorMessage) ? "Search Term not created" : subRet.ErrorMessage };
                    }

                    // write change to audit
                    if (string.IsNullOrEmpty(returnresult.ErrorMessage))
                    {
                        // Audit entries are written only for outcomes with no error message.
                        string optionXml = "<UserData><TopInfo><operation>Search Term Maintenance</operation></TopInfo></UserData>";

                        string taskGuid = Guid.NewGuid().ToString();
                        // A fresh task id groups the task header with its single detail line,
                        // written against the open connection.
                        Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskInfo(taskGuid, optionXml, Belvovan.SPAccessCore.SPAccessC.GetUserName(), "Search Term Maintenance");
                        Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskDetail(taskGuid, dbMan, "Search Term \"" + term.Title + "\" created successfully", false);
                        
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions here are logged and not rethrown. The caller receives whatever
                    // returnresult held at that point.
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Exception while creating search term '" + term.Title + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    // The connection is closed whether creation succeeded, failed or threw.
                    dbMan.CloseConnection(dbConn);
                }
            });
            return returnresult;
        }

        public static string DeleteSearchTermRegEx(int TermId, int RegexId, string searchTermName)
        {
            // An empty string means success. Any non-empty text is the failure message shown to
            // the caller.
            string ret = "";
            string dbConn = "SearchTerm";
            Belvovan.SPAccessAdmin.xcSecurity.RunWithElevatedPrivileges(delegate ()
            {
                Belvovan.Lib.WebDataManager dbMan = new Belvovan.Lib.WebDataManager();
                try
                {
                    dbMan.OpenConnection(dbConn, quaveRex.Logic.CommonProcessing.CommonC.GetConnectionString("xcAdminConnectionString"));
                    string AuthToken = ComplianceInfo.Load().Token;
                    // Without a token, neither delete is attempted, and the message blocks the
                    // audit entry.
                    if (string.IsNullOrEmpty(AuthToken)) { ret = "Auth Token not available for user. Search Term not Deleted"; }
                    else
                    {
                        // The regex is deleted before the term. Its result is overwritten on the
                        // next line, so only the term deletion decides success.
                        ret = DeleteRegEx(RegexId, AuthToken);
                        ret = DeleteSearchTerm(TermId, AuthToken);
                    }

                    // write change to audit
                    if (string.IsNullOrEmpty(ret))
                    {
                        string optionXml = "<UserData><TopInfo><operation>Search Term Maintenance</operation></TopInfo></UserData>";

                        string taskGuid = Guid.NewGuid().ToString();
                        Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskInfo(taskGuid, optionXml, Belvovan.SPAccessCore.SPAccessC.GetUserName(), "Search Term Maintenance");
                        Belvovan.Core.Logic.Operations.OperationBase.TaskWriter.WriteTaskDetail(taskGuid, dbMan, "Search Term \"" + searchTermName + "\" deleted successfully", false);

                    }
                }
                catch (Exception ex)
                {
                    Belvovan.CPCommon.LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "Exception while deleting search term '" + searchTermName + "'. " + ex.ToString(), SDASwitch);
                }
                finally
                {
                    dbMan.CloseConnection(dbConn);
                }
            });
            // Exceptions caught above leave ret as it was before the throw.
            return ret;
        }

        /// <summary>
        /// Delete the regex by id
        /// </summary>
        public static string DeleteRegEx(int RegExId, string Authtoken)
        {
            // Returns the cleaned response body, or the exception message. An empty result counts
            // as success for DeleteSearchTermRegEx.
            string ret = string.Empty;
            try
            {
                // The regex id fills the {0} slot of the "DeleteRegex" path template.
                string strnApiMethod = string.Format(ApiMethodForSCM["DeleteRegex"], RegExId);
                string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL");
                string sUrl = baseUrl + strnApiMethod;
                WebResponse myReq = DeleteContent(sUrl, Authtoken);
                string result = CleanResult(myReq, true);
                ret = result;
            }
            catch (Exception ex)
            {
                // HTTP error statuses surface as exceptions from GetResponse, so their messages
                // become the return value here.
                ret = ex.Message;
            }
            return ret;
        }
        /// <summary>
        /// Delete the search term by id
        /// </summary>
        public static string DeleteSearchTerm(int TermId, string Authtoken)
        {
            string ret = string.Empty;
            try
            {
                // The term id fills the {0} slot of the "DeleteSearchTerm" path template.
                string strnApiMethod = string.Format(ApiMethodForSCM["DeleteSearchTerm"], TermId);
                string baseUrl = galsaRio.Logic.CoreCommon.getAppSettings("ComplianceResultsURL");
                string sUrl = baseUrl + strnApiMethod;
                WebResponse myReq = DeleteContent(sUrl, Authtoken);
                string result = CleanResult(myReq, true);
                ret = result;
            }
            catch (Exception ex)
            {
                // As in DeleteRegEx, any exception becomes a non-empty return string, which
                // callers treat as failure.
                ret = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Sends a bodiless DELETE with the shared headers and credentials. The response goes to
        /// the caller, which reads it through CleanResult.
        /// </summary>
        private static WebResponse DeleteContent(string apiUrl, string AuthToken)
        {
            WebRequest request = GetPIIWebRequest(apiUrl, AuthToken, CredentialCache.DefaultCredentials);
            request.Method = "DELETE";
            request.ContentType = "application/x-www-form-urlencoded";
            // A zero ContentLength tells the server the DELETE has no body.
            request.ContentLength = 0;
            return request.GetResponse();
        }
        /// <summary>
        /// Convert an object to a JSON string
        /// </summary>
        public static string JavaScriptSerializeObject(object theobject)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            // JavaScriptSerializer writes public properties. The request bodies of CreateRegEx and
            // CreateSearchTerm come from this method.
            return js.Serialize(theobject);
        }
        /// <summary>
        /// Convert a JSON string to an object
        /// </summary>
        public static object JavaScriptDeSerializeObject(string jsonResponse)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            // Deserializing to object gives a Dictionary<string, object> for a JSON object and an
            // object[] for an array, so callers must cast the result.
            return js.Deserialize<object>(jsonResponse);
        }

    }
}

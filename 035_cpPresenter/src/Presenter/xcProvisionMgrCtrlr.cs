/*
 * Presenter for managing provisioning templates. On first load, InitializeView fills template
 * types, available web templates, governance policies, custom templates and error messages into
 * the inherited Properties collection. Later calls then read these values through typed
 * properties. Web-template tables are built from webtemp*.xml files into a fixed five-column
 * shape. A template-type code is read as a two-character web scope followed by a version number,
 * and these tables are filtered by that code and by category. Saving validates the view's control
 * values, including a duplicate-name check, before calling CPProvisioning. The file also builds
 * property-form URLs, which hand the last data contract over through the cache, and starts
 * provisioning either through a scheduling service or in process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Data;
using System.Xml.Linq;
using System.Security.Principal;
using System.Web;
using Belvovan.CommonCore;
using Belvovan.Core.Logic;
using Belvovan.Core.OuterModel.CommonProcessing;
using Belvovan.CPCommon;
using Belvovan.SPAccessAdmin;
using Belvovan.SPAccessCore;
using cpPresenter.IView;
using xcAdmin.Services;
using quaveRex;
using mivaTec;
using galsaRio.Logic;
using xcStandardLib;
using Belvovan.AdminBridge.Logic.Operations;


namespace cpPresenter.Presenter
{
    public class xcProvisionMgrCtrlr : xcBaseController
    {
        IProvisionMgrView view = null;
        const string xcAdminConn = "xcAdmin";

        public xcProvisionMgrCtrlr(IProvisionMgrView iview):base(iview)
        {
            this.view = iview;
        }

        public DataTable TheTemplateTypes
        {
            get { return (DataTable)Properties["TheTemplateTypes"]; }
            set { Properties["TheTemplateTypes"] = value; }
        }

        public DataTable TheSPTemplates
        {
            get { return (DataTable)Properties["TheSPTemplates"]; }
            set { Properties["TheSPTemplates"] = value; }
        }
        public DataTable TheCustomTemplates
        {
            get { return (DataTable)Properties["TheCustomTemplates"]; }
            set { Properties["TheCustomTemplates"] = value; }
        }
        /// <summary>
        /// Lazily creates an empty dictionary on first read, so callers such as GetPropertiesForm
        /// can test keys without a null check. The same pattern is used for ErrorMessagesList and
        /// ErrorsFound.
        /// </summary>
        public Dictionary<string, string> TemplateContracts
        {
            get
            {
                if (Properties["TemplateContracts"] == null)
                    Properties["TemplateContracts"] = new Dictionary<string, string>();
                return (Dictionary<string, string>)Properties["TemplateContracts"];
            }

            set { Properties["TemplateContracts"] = value; }
        }

        private Dictionary<string, string> ErrorMessagesList
        {
            get
            {
                if (Properties["ErrorMessagesList"] == null)
                    Properties["ErrorMessagesList"] = new Dictionary<string, string>();
                return (Dictionary<string, string>)Properties["ErrorMessagesList"];
            }
            set { Properties["ErrorMessagesList"] = value; }
        }

        public List<string> ErrorsFound
        {
            get
            {
                if (Properties["ErrorsFound"] == null)
                    Properties["ErrorsFound"] = new List<string>();
                return (List<string>)Properties["ErrorsFound"];
            }
            set { Properties["ErrorsFound"] = value; }
        }

        public DataTable GovPolicies
        {
            get { return (DataTable)Properties["GovPolicies"]; }
            set { Properties["GovPolicies"] = value; }
        }
        public string CurrentProvisionTemplateId
        {
            get
            {
                // Defaults to "-1" when no template id has been stored.
                if (Properties["CurrentProvisionTemplateId"] == null)
                    Properties["CurrentProvisionTemplateId"] = "-1";
                return Properties["CurrentProvisionTemplateId"].ToString(); 
            }
            set { Properties["CurrentProvisionTemplateId"] = value; }
        }

        #region "Template and Policies Handling"

        /// <summary>
        /// Initialize page
        /// </summary>
        /// <param name="isPostBack"></param>
        public void InitializeView(bool isPostBack)
        {
            // Loads everything only on the first request, and all tables are set before
            // view.InitControls is called. GovPolicies must be loaded here before
            // GetTemplatePolicyTables can run.
            if (!isPostBack)
            {
                TheTemplateTypes = CPProvisioning.GetTemplateTypes(false);
                TheSPTemplates = GetAvailableWebTemplates();
                GovPolicies = LoadGovPolicies();
                TheCustomTemplates = LoadCustomTemplates();
                GetResourceMessages();
                view.InitControls();
            }
        }

        public DataTable LoadCustomTemplates()
        {
            return ProvisionActions.GetCustomWebTemplatesFromList(false);
        }

        /// <summary>
        /// Load all Provision Templates
        /// </summary>
        /// <returns></returns>
        public DataTable LoadProvisionTemplates()
        {
            return CPProvisioning.GetProvisionTemplates();
        }

        public DataTable GetProvisionTemplate(string ProvisionTemplateId)
        {
            return CPProvisioning.GetProvisionTemplate(ProvisionTemplateId);
        }

        /// <summary>
        /// Load all Governance Templates that are active
        /// </summary>
        /// <returns></returns>
        public DataTable LoadGovPolicies()
        {
            return CPProvisioning.GetGovernancePolicies();
        }

        /// <summary>
        /// Load all policies assigned to the Provision Template
        /// </summary>
        /// <param name="ProvisionTemplateId"></param>
        /// <returns></returns>
        public DataTable LoadProvisionPolicies(int ProvisionTemplateId)
        {
            return CPProvisioning.GetProvisionTemplatePolicies(ProvisionTemplateId);
        }

        /// <summary>
        /// /// Get a combination of all policies and policies linked to the Provision Template 
        /// </summary>
        /// <param name="ProvisionTemplateId"></param>
        /// <returns></returns>
        public List<DataTable> GetTemplatePolicyTables(int ProvisionTemplateId)
        {
            // Returns two tables: unlinked policies first, then linked policies. For example, if
            // the governance ids are {1,2,3} and id 2 is linked, the first table holds rows 1 and
            // 3. If every policy is linked, the first table is an empty DataTable with no columns.
            List<DataTable> retVal = new List<DataTable>();
            DataTable dtUnlinked = new DataTable();

            DataTable dtLinked = LoadProvisionPolicies(ProvisionTemplateId);
            var diffPolicyIds = (from r in GovPolicies.AsEnumerable() select r.Field<int>("xcGovernancePolicyId")).Except(from r in dtLinked.AsEnumerable() select r.Field<int>("xcGovernancePolicyId"));
            if (diffPolicyIds.Count() > 0)
            {
                dtUnlinked = (from row in GovPolicies.AsEnumerable() join xcGovernancePolicyId in diffPolicyIds on row.Field<int>("xcGovernancePolicyId") equals xcGovernancePolicyId select row).CopyToDataTable();
            }
            retVal.Add(dtUnlinked);
            retVal.Add(dtLinked);
            return retVal;
        }

        public string GetFilePath(string SPVersion)
        {
            // The path is lowercased and cut just after "web server extensions", whose length is
            // 21 characters. Then the version and the TEMPLATE\1033\XML folder are appended. For
            // example, "...\web server extensions\14\isapi" with version "15" becomes "...\web
            // server extensions\15\TEMPLATE\1033\XML". If that marker is missing, the lowercased
            // app-data path is returned unchanged.
            string TemplatePath = galsaRio.Logic.Common.GetAppDataPath().ToLower();
            int _pos = TemplatePath.LastIndexOf(@"web server extensions");
            if (_pos >= 0)
            {
                TemplatePath = TemplatePath.Substring(0, _pos + 21);
                TemplatePath = TemplatePath + @"\" + SPVersion + @"\TEMPLATE\1033\XML";
            }
            return TemplatePath;
        }

        public DataTable LoadSPSiteTemplates()
        {
            List<string> _files = new List<string>();
            DataTable baseTemplates = new DataTable("BaseTemplates");
            string TemplatePath = string.Empty;
            // Version 12 reads the 12 hive. Versions 14 and 15 read the 14 hive, and version 15
            // also merges in the 15 hive. Any other version returns an empty table with no
            // columns. Directory.GetFiles throws if a hive folder does not exist.
            switch (SPACompatible.VersionNumber())
            {
                case SPVersion.SPV12:
                    TemplatePath = GetFilePath("12");
                    _files = Directory.GetFiles(TemplatePath, "webtemp*.xml").ToList();
                    if (_files.Count > 0)
                        baseTemplates = PopulateTemplateTable(_files,"12");
                    else
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Path to web templates not found in 12 hive: " + TemplatePath, new TraceSwitch("Policy", "Policy Timing switch"));
                    break;
                case SPVersion.SPV14:
                case SPVersion.SPV15:
                    TemplatePath = GetFilePath("14");
                    _files = Directory.GetFiles(TemplatePath, "webtemp*.xml").ToList();
                    if (_files.Count > 0)
                        baseTemplates = PopulateTemplateTable(_files, "14");
                    else
                        LoggingUtil.WriteTrace(TraceLevel.Verbose, "Path to web templates not found in 14 hive: " + TemplatePath, new TraceSwitch("Policy", "Policy Timing switch"));
                    if (SPACompatible.VersionNumber() == SPVersion.SPV15)
                    {
                        TemplatePath = GetFilePath("15");
                        _files = Directory.GetFiles(TemplatePath, "webtemp*.xml").ToList();
                        if (_files.Count > 0)
                        {
                            DataTable version15Templates = PopulateTemplateTable(_files, "15");
                            baseTemplates.Merge(version15Templates);
                        }
                        else
                            LoggingUtil.WriteTrace(TraceLevel.Verbose, "Path to web templates not found in 15 hive: " + TemplatePath, new TraceSwitch("Policy", "Policy Timing switch"));
                    }
                    break;
            }
            return baseTemplates;
        }


        #region "Template Category handling"

        public DataTable GetAvailableWebTemplates()
        {
            DataTable templates = ProvisionActions.GetAvailableWebTemplatesFromCPSite();
            //Check if 14 Version also exist, only get 14 when in OM mode
            if (!SPAccessC.isClientOM && SPACompatible.VersionNumber() > SPVersion.SPV14)
            {
                string TemplatePath = GetFilePath("14");
                List<string> _files = Directory.GetFiles(TemplatePath, "webtemp*.xml").ToList();
                if (_files.Count > 0)
                {
                    DataTable ftemplates = PopulateTemplateTable(_files,"14");
                    templates.Merge(ftemplates);
                }
                else
                    LoggingUtil.WriteTrace(TraceLevel.Verbose, "Path to web templates not found in 14 hive: " + TemplatePath, new TraceSwitch("Policy", "Policy Timing switch"));
            }
            return templates;
        }

        

        public DataTable PopulateTemplateTable(List<string> _files, string SPVersion)
        {
            DataTable baseTemplates = new DataTable("BaseTemplates");
            baseTemplates.Columns.Add("DataTextField", typeof(string));
            baseTemplates.Columns.Add("DataValueField", typeof(string));
            baseTemplates.Columns.Add("DataCategoryField", typeof(string));
            baseTemplates.Columns.Add("DataExperienceField", typeof(string));
            baseTemplates.Columns.Add("DataWebOnlyField", typeof(string));

            // Each file is parsed on its own. If a file fails, the error is logged and the
            // remaining files are still read, but rows already added from the failing file stay in
            // the table.
            foreach (var file in _files)
            {
                try
                {
                    var webTemplateData = from el in XElement.Load(file).Elements()
                                          select el;
                    foreach (var wt in webTemplateData)
                    {
                        // Only configurations whose Hidden attribute is exactly "FALSE" become
                        // rows.
                        var configs = wt.Descendants("Configuration").Where(c => (string)c.Attribute("Hidden") == "FALSE");
                        if (configs != null)
                        {
                            foreach (XElement config in configs)
                            {
                                string RootWebOnly = (string)config.Attribute("RootWebOnly");
                                string SubWebOnly = (string)config.Attribute("SubWebOnly");
                                bool _rootOnly = false;
                                bool _subOnly = false;
                                // TryParse leaves the flag false when the attribute is missing or
                                // not a boolean. RootWebOnly takes precedence, mapping to "SC",
                                // then SubWebOnly maps to "SS", and otherwise the scope is "All".
                                // These scope codes are what the filtering methods compare with
                                // the first two characters of a template-type code.
                                bool.TryParse(RootWebOnly, out _rootOnly);
                                bool.TryParse(SubWebOnly, out _subOnly);
                                string _webonly = _rootOnly ? "SC" : _subOnly ? "SS" : "All";
                                DataRow dataRow = baseTemplates.NewRow();
                                dataRow["DataTextField"] = (string)config.Attribute("Title");
                                // The value combines the template Name and the configuration ID,
                                // joined by "#". Base-template lookups later match against this
                                // combined string.
                                dataRow["DataValueField"] = (string)wt.Attribute("Name") + "#" + (string)config.Attribute("ID");
                                dataRow["DataCategoryField"] = (string)config.Attribute("DisplayCategory");
                                dataRow["DataWebOnlyField"] = _webonly;
                                dataRow["DataExperienceField"] = SPVersion;
                                baseTemplates.Rows.Add(dataRow);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggingUtil.WriteTrace(TraceLevel.Error, string.Format("Error Processing web template file : {0} - {1}", file, e.Message), new TraceSwitch("Policy", "Policy Timing switch"));
                }
            }
            baseTemplates.AcceptChanges();
            return baseTemplates;
        }

        //Get Category name for a base template
        public string GetCategoryNamesForBasTemplate(DataTable dt, string cpTemplateType, string baseTemplate)
        {
            // Values containing "CUST#" are reported under the Custom category without a table
            // lookup.
            if (baseTemplate.Contains("CUST#"))
                return "Custom";

            // The template-type code is split as scope plus version. For example, "SC14" gives typ
            // "SC" and exp "14". A row matches when its experience equals "14" and its scope is
            // "SC" or "All". Codes shorter than two characters make Substring throw.
            string typ = cpTemplateType.Substring(0, 2);
            string exp = cpTemplateType.Substring(2);

            DataRow templateRow = (from r in dt.AsEnumerable()
                           where r.Field<string>("DataExperienceField") == exp &&
                                 baseTemplate == r.Field<string>("DataValueField") &&
                            (typ == r.Field<string>("DataWebOnlyField") || r.Field<string>("DataWebOnlyField") == "All")
                           select r).SingleOrDefault();
            if (templateRow == null)
                return string.Empty;
            return templateRow.Field<string>("DataCategoryField");
        }

        public DataTable LoadCategoryNames(DataTable dt, string cpTemplateType)
        {
            string typ = cpTemplateType.Substring(0, 2);
            string exp = cpTemplateType.Substring(2);

            // CopyToDataTable throws when no rows match, so this method needs at least one
            // template for the given scope and version.
            DataTable matchingTemplates = ((from r in dt.AsEnumerable()
                             where r.Field<string>("DataExperienceField") == exp &&
                                  (typ == r.Field<string>("DataWebOnlyField") || r.Field<string>("DataWebOnlyField") == "All")
                             select r).CopyToDataTable());
            string[] fieldNames = new string[]{"DataCategoryField"};
            // ToTable with distinct set to true keeps one row per category. The Custom category is
            // then appended unless the HIDECUSTOMTAB setting is true.
            DataTable categories = matchingTemplates.DefaultView.ToTable(true, fieldNames);
            if (!SNames.IsTrue("HIDECUSTOMTAB"))
            {
                DataRow dr = categories.NewRow();
                dr["DataCategoryField"] = "Custom";
                categories.Rows.Add(dr);
            } 
            return categories;
        }

        public DataTable FilterTemplateByCategory(DataTable dt, string cpTemplateType, string category)
        {
            string typ = cpTemplateType.Substring(0, 2);
            string Experience = cpTemplateType.Substring(2); 

            EnumerableRowCollection<DataRow> query = from r in dt.AsEnumerable()
                                                     where r.Field<string>("DataCategoryField") == category &&
                                                           r.Field<string>("DataExperienceField") == Experience &&
                                                           (typ == r.Field<string>("DataWebOnlyField") || r.Field<string>("DataWebOnlyField") == "All")
                                                     select r;

            // When nothing matches, a clone is returned: the same columns with no rows. This
            // avoids the exception CopyToDataTable raises on an empty sequence.
            if (!query.Any())
                return dt.Clone();
            else
                return query.CopyToDataTable();
        }

        #endregion

        /// <summary>
        /// Get icons and template types
        /// </summary>
        /// <param name="IncludeSelect">True, if an optional 'Select' is required, False, if not</param>
        /// <returns></returns>
        public DataTable GetTemplateTypes(bool IncludeSelect)
        {
            return CPProvisioning.GetTemplateTypes(IncludeSelect);           
        }

        public Dictionary<string, string> GetTemplateDataContracts(string ProvisionTemplateId)
        {
            return CPProvisioning.GetTemplateDataContracts(ProvisionTemplateId);
        }

        // Retrieve error messages from the resource file
        private void GetResourceMessages()
        {
            ErrorMessagesList = view.GetPageErrorMessages();
        }

        private string GetResourceMessage(string name)
        {
            // Unknown keys return a placeholder text naming the key instead of throwing.
            string retVal = string.Format("Message for {0} not found", name);
            if (ErrorMessagesList.ContainsKey(name))
                retVal = ErrorMessagesList[name];
            return retVal;
        }

        public string GetErrorMessages()
        {
            string retMsg = "";
            if (ErrorsFound.Count > 0)
            {
                retMsg = ConsolidateMessages(ErrorsFound);
            }
            return retMsg;
        }

        public string ConsolidateMessages(List<string> msgs)
        {
            StringBuilder msgBlock = new StringBuilder();
            // Null or empty messages are skipped, and " <br/> " goes only between kept messages.
            // For example, ["a", "", "b'c"] becomes "a <br/> b&#39;c".
            foreach (string s in msgs)
            {
                if (!String.IsNullOrEmpty(s))
                {
                    if (msgBlock.Length > 0)
                        msgBlock.Append(" <br/> ");
                    // The result goes into HTML and a single-quoted context. Newlines become
                    // <br/>, carriage returns are dropped, and apostrophes are encoded as &#39;.
                    msgBlock.Append(s.Replace("\n", "<br/>").Replace("\r", "").Replace("'", "&#39;"));
                }
            }
            return msgBlock.ToString();
        }

        #endregion

        #region Provision Mgr (based on xcWebPart.xcProvisionTemplateMgr


        bool ValidateTemplateData(string ProvisionTemplateId, string TempName, string TempDescr, string EndUserDescr, string BaseTemp,string TempType)
        {
            // Starts each validation with a new error list, so errors from a previous save do not
            // carry over.
            ErrorsFound = new List<string>();

            // "SELECT" counts as no template type chosen.
            if (TempType == "SELECT")
                TempType = "";

            if (TempName == "")
            {
                ErrorsFound.Add(GetResourceMessage("EnterTemplateNameError"));
            }
            if (TempDescr == "")
            {
                ErrorsFound.Add(GetResourceMessage("EnterTemplateDescriptionError"));
            }
            if (EndUserDescr == "")
            {
                ErrorsFound.Add(GetResourceMessage("EnterEndUserDescriptionError"));
            }
            if (TempType == "")
            {
                ErrorsFound.Add(GetResourceMessage("SelectTemplateTypeError"));
            }
            if (BaseTemp == "")
            {
                ErrorsFound.Add(GetResourceMessage("SelectBaseSharePointTemplateError"));
            }
            //Check for duplicates, skip this if an error is already found
            if (ErrorsFound.Count == 0)
            {
                // The duplicate check excludes the row with the template's own id, so re-saving a
                // template under its current name passes. For example, editing id 5 named "X"
                // while id 7 is also named "X" adds the duplicate error. Convert.ToInt32 throws on
                // a non-numeric id, and SingleOrDefault throws if two other templates already
                // share the name.
                DataTable AllTemplates = LoadProvisionTemplates();
                int ptid = Convert.ToInt32(ProvisionTemplateId);
                var query = from r in AllTemplates.AsEnumerable()
                            where r.Field<int>("xcProvisionTemplateID") != ptid && r.Field<string>("Name") == TempName
                            select r;
                DataRow dr = query.SingleOrDefault();
                if (dr != null)
                {
                    ErrorsFound.Add(GetResourceMessage("DuplicateTemplateNameError"));
                }
            }

            if (ErrorsFound.Count > 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Validate the template values from the view and save the Provision Template
        /// </summary>
        /// <param name="ProvisionTemplateId"></param>
        /// <returns></returns>
        public bool UpdateProvisionTemplate(string ProvisionTemplateId)
        {
            string TempName = view.GetControlValues("txtTempName").ToString();
            string TempDescr = view.GetControlValues("txtDescription").ToString();
            string EndUserDescr = view.GetControlValues("txtEndUserName").ToString();        
            string BaseTemp = view.GetControlValues("lstSPTemplates").ToString();
            string TempType = view.GetControlValues("drpTemplateType").ToString();
            // The assigned policies control is cast directly to List<string>, so it must return
            // that type.
            List<string> PolicyIds = (List<string>)view.GetControlValues("lstAssignedPolicies"); 
             
            bool retVal = ValidateTemplateData(ProvisionTemplateId, TempName, TempDescr, EndUserDescr, BaseTemp, TempType);
            if (retVal)
            {
                int TempId = CoreCommon.xc2Int(ProvisionTemplateId);
                // A zero id is reported, but unlike in DeleteProvisionTemplate, this method does
                // not return early here.
                if (TempId == 0)
                    ProvisionActions.ProcessProvisionException("Id Convertion exception: " + ProvisionTemplateId);

                // The cached TemplateContracts are saved together with the template fields.
                retVal = CPProvisioning.UpdateProvisionTemplate(TempId, TempName, TempDescr, EndUserDescr, BaseTemp, TempType, PolicyIds, TemplateContracts);
            }
            return retVal;
        }

        public bool DeleteProvisionTemplate(string ProvisionTemplateId)
        {
            int TempId = CoreCommon.xc2Int(ProvisionTemplateId);
            // A zero id is reported and the method returns false without calling the delete.
            if (TempId == 0)
            {
                ProvisionActions.ProcessProvisionException("Id Convertion exception: " + ProvisionTemplateId);
                return false;
            }

            return CPProvisioning.DeleteProvisionTemplate(TempId);
        }

        /// <summary>
        /// Give the URL for the appropiate aspx properties page for a job type
        /// </summary>
        /// <param name="sJobCode"></param>
        /// <returns></returns>
        public string GetPropertiesForm(string sJobCode)
        {
            string propertiesaspx = "";
            string rootUrl = CPCommonA.GetCPBaseURL() + galsaRio.Logic.CoreCommon.FSLayoutsBelvovan();

            //Generate the contract GUID Here
            string ContractKey = Guid.NewGuid().ToString().Trim();
            string LastTemplateContract = "";
          
            // An unrecognized job code leaves the page part empty, so the URL is the layouts root
            // followed directly by "&FormMode=setparams" and the key.
            switch (sJobCode)
            {
                case "SetCollection":
                    propertiesaspx = "xcSiteMgr.aspx?SessionId=" + SessionId;
                    if (TemplateContracts.ContainsKey("SetCollection"))
                        LastTemplateContract = TemplateContracts["SetCollection"];
                    break;
                case "SetSite":
                    propertiesaspx = "xcSiteProperties.aspx?SessionId=" + SessionId;
                    if (TemplateContracts.ContainsKey("SetSite"))
                        LastTemplateContract = TemplateContracts["SetSite"];
                    break;
                case "SetListProperties":
                    propertiesaspx = "xcSetListProperties.aspx?TaskName=" + sJobCode + "&SessionId=" + SessionId;
                    if (TemplateContracts.ContainsKey("SetListProperties"))
                        LastTemplateContract = TemplateContracts["SetListProperties"];
                    break;
            }

            //Save the last contract to cache under the newly generated contract key for later retrieval
            string formUrl = rootUrl + propertiesaspx + "&FormMode=setparams";
            if (!string.IsNullOrEmpty(LastTemplateContract))
            {
                // A contract is stored only when one exists for this job code, with 10 passed as
                // its cache expiration.
                xcCache.StoreCacheObject(LastTemplateContract, ContractKey, 10); 
            }

            return formUrl + "&ContractKey=" + ContractKey;
        }

        public List<DataSourceListItem> GetMasterPages()
        {
            return CPProvisioning.GetMasterPages();
        }

        public void ProvisionRequests(bool callbyservice)
        {
            // In client object-model mode, the current user name and password are cached under
            // "JobSchedulingOnlineCredentials" before processing starts.
            if (SPAccessC.isClientOM)
            {
                string username = SPAccessC.GetUserName();
                string pw = SPAccessC.GetLoggedUserCredetntials().Password;
                xcCache.StoreCacheObject(new List<string> { username, pw }, "JobSchedulingOnlineCredentials", CoreCommon.GetUIChacheExpiration());
            }
            try
            {
                // The service path runs with elevated privileges, obtains a token and URL, and
                // calls the scheduling service through a WCF client. The other path processes
                // requests in process through CPProvisioning.
                if (callbyservice)
                {
                    xcSecurity.RunWithElevatedPrivileges(() =>
                    {
                        string token, psvcURL;
                        ServicesCommon.InitializeAdminServiceStd(out token, out psvcURL);
                        new WCFClient(psvcURL, true, Guid.NewGuid().ToString(), CoreCommon.GetOperationTimeOut(), null) { enforceREST = CoreCommon.isMVC }.UseServiceClient<IScheduling>(client =>
                        {
                            client.ProcessProvisioningRequests(token);
                        });
                    });
                }
                else
                    CPProvisioning.ProcessProvisioningRequests();
            }
            catch(Exception){}
        }
        #endregion
    }
}

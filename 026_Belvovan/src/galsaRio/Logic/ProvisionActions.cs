/*
 * Backs the site provisioning pages and the provisioning run with database and SharePoint work.
 * Managed accounts, provision templates with their policy and contract links, and the scheduled
 * jobs of a request live in the admin database. Most calls reach it through ReadTable, Execute and
 * Parms, which open and close a WebDataManager per call; the governance policy helpers instead use
 * a manager the caller passes, together with its transaction. Custom templates and requests live
 * in lists of the configuration site, and a request changes folder by copying the item and
 * deleting the original. Creating a site branches on SPAccessC.isClientOM between the provision
 * manager and the server object model. The new site's selection XML then scopes the property jobs
 * and the policy instances scheduled for it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Xml;

using Belvovan.CPCommon;
using Belvovan.Core.Logic.Operations;
using Belvovan.Core.Logic.Operations.Support;
using Belvovan.Core.Logic.Selection;
using Belvovan.Lib;
using Belvovan.SPAccessCore;
using Belvovan.SPAccessCore.ClientOM;
using Belvovan.SPObjects;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using quaveRex.Logic.CommonProcessing;

namespace galsaRio.Logic
{
    /// <summary>
    /// Site provisioning: the managed accounts (xcAccountSetup), the provision templates with their
    /// governance policies and property contracts (xcProvisionTemplate*), the custom web templates
    /// and the "Site Creation Requests" list of the ControlPoint configuration site, whose folders
    /// are named after the request status (the root folder holds the incomplete requests).
    /// </summary>
    public static class ProvisionActions
    {
        /// <summary>
        /// The connection name every database helper here passes to WebDataManager.
        /// </summary>
        public const string connName = "DBCONN";
        public const string RequestListName = CPSiteProvisionManager.PROVISION_LIST_NAME;
        public const string CustomTemplateListName = "CP Custom Templates";
        /// <summary>
        /// Marks a template value as custom. FindCustomTemplate strips it before comparing titles,
        /// so "CUST#Team" matches the item titled "Team".
        /// </summary>
        public const string CustomTemplatePrefix = "CUST#";

        /// <summary>
        /// Feature ids that isWebPublishingEnabled looks for on the web and on the site collection.
        /// </summary>
        private static readonly Guid PublishingWebFeatureId = new Guid("94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb");
        private static readonly Guid PublishingSiteFeatureId = new Guid("f6924d36-2fa8-4f0b-b16d-06b7250180fa");

        /// <summary>
        /// Set while ProcessProvisioningRequests runs, so that runs do not overlap.
        /// </summary>
        public static bool IsProcessRunning { get; set; }

        #region Errors

        public static void ProcessProvisionException(string message)
        {
            // Every error here is traced at Error level under PolicyActions.PolicyTraceSwitch.
            LoggingUtil.WriteTrace(TraceLevel.Error, message, PolicyActions.PolicyTraceSwitch);
        }

        #endregion

        #region Database helpers

        private static DataTable ReadTable(string tableName, string sqlId, Dictionary<string, object> parms)
        {
            // Each read opens its own admin connection and closes it in finally, even when
            // GetDataTable throws, and hands back only the table.
            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {
                // The SQL text is looked up by id in the SQL section. A null parameter set is
                // replaced by an empty one, so callers without parameters pass null.
                return dbMan.GetDataTable(tableName, connName, dbMan.getSQL("SQL", sqlId), parms ?? new Dictionary<string, object>(), true);
            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        /// <summary>
        /// Runs on the caller's connection and leaves opening, transactions and closing to the
        /// caller. With returnId set, the result is what UpdateProvisionTemplate takes as the new
        /// template id.
        /// </summary>
        private static int Execute(WebDataManager dbMan, string sqlId, Dictionary<string, object> parms, bool returnId = false)
        {
            return dbMan.ExecuteSQLWParams(connName, dbMan.getSQL("SQL", sqlId), parms, returnId);
        }

        private static Dictionary<string, object> Parms(params object[] nameValues)
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();
            // Arguments come as name, value pairs, and null values become DBNull. An unpaired last
            // argument is ignored: Parms("@A", 1, "@B") gives only @A. Repeating a name throws
            // from Dictionary.Add.
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                parms.Add((string)nameValues[i], nameValues[i + 1] ?? (object)DBNull.Value);
            return parms;
        }

        #endregion

        #region Managed accounts

        /// <summary>
        /// All managed accounts: xcAccountSetupId, AccountName, AccountPwd, AccountType.
        /// </summary>
        public static DataTable GetProvisioningSetup()
        {
            return ReadTable("xcAccountSetup", "GET_PROVISION_SETUP", null);
        }

        /// <summary>
        /// The managed accounts of one type: 0 the tenant administrator that creates site
        /// collections, 1 the site administrator the services log in with.
        /// </summary>
        public static DataTable GetProvisioningSetup(int accountType)
        {
            return ReadTable("xcAccountSetup", "GET_PROVISION_SETUP_BY_TYPE", Parms("@AccountType", accountType));
        }

        /// <summary>
        /// Empty when the account may be saved; otherwise the message to show. The name must be
        /// given and not used by another account, and the credentials must log in.
        /// </summary>
        public static string ValidateAccountAndPassword(string account, string password, int accountType, int accountId)
        {
            // Blank or whitespace-only names are refused before the database or SharePoint is
            // asked.
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(account.Trim()))
                return "Please enter an account name.";
            if (string.IsNullOrEmpty(password))
                return "Please enter the password of the account.";

            // The trimmed name goes along with the account's own id. Any row that comes back
            // counts as a clash with another managed account.
            DataTable dt = ReadTable("xcAccountSetup", "GET_PROVISION_SETUP_BY_NAME", Parms("@AccountName", account.Trim(), "@xcAccountSetupId", accountId));
            if (dt.Rows.Count > 0)
                return "The account " + account + " is already managed.";

            // Type 0 is checked as a tenant administrator and every other type as a site
            // administrator, both with the trimmed name.
            bool valid = (accountType == 0) ? CPSiteProvisionManager.ValidateTenantAdminAccount(account.Trim(), password)
                                            : CPSiteProvisionManager.ValidateSiteAdminAccount(account.Trim(), password);
            if (!valid)
                return "The account " + account + " could not log in with the given password.";

            return string.Empty;
        }

        /// <summary>
        /// Inserts the account when accountId is -1 (or below 1), else updates that row.
        /// </summary>
        public static bool UpdateProvisionSetup(string account, string password, int accountType, int accountId)
        {
            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {
                Dictionary<string, object> parms = Parms("@AccountName", account, "@AccountPwd", password, "@AccountType", accountType);
                // Only a positive id updates; 0 and below insert. Failures are traced and reported
                // as false instead of being thrown.
                if (accountId > 0)
                {
                    parms.Add("@xcAccountSetupId", accountId);
                    Execute(dbMan, "UPDATE_PROVISION_SETUP", parms);
                }
                else
                {
                    Execute(dbMan, "INSERT_PROVISION_SETUP", parms);
                }
                return true;
            }
            catch (Exception ex)
            {
                ProcessProvisionException("Error saving provisioning account " + account + ": " + ex.ToString());
                return false;
            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        public static void DeleteProvisionSetup(int accountId)
        {
            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {
                // A failing delete is not caught: the connection is still closed, and the
                // exception reaches the caller.
                Execute(dbMan, "DELETE_PROVISION_SETUP", Parms("@xcAccountSetupId", accountId));
            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        #endregion

        #region Provision templates

        /// <summary>
        /// Template types: two letters of scope (SC site collection, SS site) followed by the
        /// SharePoint experience version, as the template pages read them.
        /// </summary>
        public static DataTable GetTemplateTypes(bool IncludeSelect)
        {
            DataTable dt = new DataTable("TemplateTypes");
            dt.Columns.Add("DataTextField", typeof(string));
            dt.Columns.Add("DataValueField", typeof(string));
            if (IncludeSelect)
                dt.Rows.Add("Select", "");

            List<int> versions = new List<int>();
            // Under the client object model the version is taken as SPV15. On the server it is the
            // farm's major build version.
            int version = SPAccessC.isClientOM ? SPVersion.SPV15 : SPFarm.Local.BuildVersion.Major;
            // A farm newer than SPV14 gets four rows: SC and SS for SPV14, marked as 2010
            // experience, and SC and SS for SPV15. A farm newer than SPV15 is still listed as
            // SPV15. At SPV14 or below there are just SC and SS for the farm's own version, with
            // no suffix.
            if (version > SPVersion.SPV14)
                versions.Add(SPVersion.SPV14);
            versions.Add(version > SPVersion.SPV14 ? SPVersion.SPV15 : version);

            foreach (int v in versions)
            {
                string suffix = (versions.Count > 1 && v == SPVersion.SPV14) ? " (2010 experience)" : "";
                dt.Rows.Add("Site Collection" + suffix, "SC" + v);
                dt.Rows.Add("Site" + suffix, "SS" + v);
            }
            return dt;
        }

        public static DataTable GetProvisionTemplates()
        {
            return ReadTable("xcProvisionTemplate", "GET_PROVISION_TEMPLATES", null);
        }

        public static DataTable GetProvisionTemplate(string xcProvisionTemplateId)
        {
            // The id arrives as text and is converted by xc2Int before the query.
            return ReadTable("xcProvisionTemplate", "GET_PROVISION_TEMPLATE", Parms("@xcProvisionTemplateId", CoreCommon.xc2Int(xcProvisionTemplateId)));
        }

        /// <summary>
        /// Provision templates as list items: the end user name as text, the id as value.
        /// </summary>
        public static List<DataSourceListItem> GetCPPovTemplates()
        {
            List<DataSourceListItem> items = new List<DataSourceListItem>();
            foreach (DataRow row in GetProvisionTemplates().Rows)
                items.Add(new DataSourceListItem(CoreCommon.xc2string(row["EndUserName"]), CoreCommon.xc2string(row["xcProvisionTemplateId"])));
            return items;
        }

        public static DataTable GetProvisionTemplatePolicies(int ProvisionTemplateId)
        {
            return ReadTable("xcGovernancePolicy", "GET_PROVISION_TEMPLATE_POLICIES", Parms("@xcProvisionTemplateId", ProvisionTemplateId));
        }

        /// <summary>
        /// The provision templates (Name) a governance policy is linked to.
        /// </summary>
        public static DataTable GetProvisionTemplatePoliciesByPolicyId(int xcGovernancePolicyId)
        {
            return ReadTable("xcProvisionTemplate", "GET_PROVISION_TEMPLATES_BY_POLICY", Parms("@xcGovernancePolicyId", xcGovernancePolicyId));
        }

        public static DataTable GetGovernancePolicies()
        {
            return GovernancePolicy.LoadGovernancePolicies();
        }

        /// <summary>
        /// The property contracts of a template by job code (SetCollection, SetSite,
        /// SetListProperties), each an xcJobDataContract in XML.
        /// </summary>
        public static Dictionary<string, string> GetTemplateDataContracts(int xcProvisionTemplateId)
        {
            Dictionary<string, string> contracts = new Dictionary<string, string>();
            // Contracts are keyed by JobCode; when two rows share one, the later row wins.
            foreach (DataRow row in ReadTable("xcProvisionTemplateContract", "GET_PROVISION_TEMPLATE_CONTRACTS", Parms("@xcProvisionTemplateId", xcProvisionTemplateId)).Rows)
                contracts[CoreCommon.xc2string(row["JobCode"])] = CoreCommon.xc2string(row["DataContractXML"]);
            return contracts;
        }

        /// <summary>
        /// Saves the template (a new one when Id is below 1) with its policies and contracts, in one
        /// transaction.
        /// </summary>
        public static bool UpdateProvisionTemplate(int Id, string TempName, string TempDescr, string EndUserDescr,
            string BaseTemp, string TempType, List<string> policyIds, Dictionary<string, string> templateDataContracts)
        {
            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {
                // The template row, its policy links and its contracts are written in one
                // transaction. Any failure rolls all of them back, is traced and returns false.
                dbMan.BeginTransaction(connName);
                Dictionary<string, object> parms = Parms("@Name", TempName, "@Description", TempDescr, "@EndUserName", EndUserDescr,
                    "@BaseTemplate", BaseTemp, "@TemplateType", TempType);
                if (Id > 0)
                {
                    parms.Add("@xcProvisionTemplateId", Id);
                    Execute(dbMan, "UPDATE_PROVISION_TEMPLATE", parms);
                }
                else
                {
                    // A new template takes the id Execute returns, so the policy and contract rows
                    // below attach to it.
                    Id = Execute(dbMan, "INSERT_PROVISION_TEMPLATE", parms, true);
                }

                // Links are replaced, not merged: all are deleted and the given ones inserted.
                // Distinct drops repeated policy ids, and a null list leaves the template with no
                // policies.
                Execute(dbMan, "DELETE_PROVISION_TEMPLATE_POLICIES", Parms("@xcProvisionTemplateId", Id));
                if (policyIds != null)
                {
                    foreach (string policyId in policyIds.Distinct())
                        Execute(dbMan, "INSERT_PROVISION_TEMPLATE_POLICY", Parms("@xcProvisionTemplateId", Id, "@xcGovernancePolicyId", CoreCommon.xc2Int(policyId)));
                }

                // Contracts are replaced the same way; a null dictionary clears them all.
                Execute(dbMan, "DELETE_PROVISION_TEMPLATE_CONTRACTS", Parms("@xcProvisionTemplateId", Id));
                if (templateDataContracts != null)
                {
                    foreach (KeyValuePair<string, string> contract in templateDataContracts)
                        Execute(dbMan, "INSERT_PROVISION_TEMPLATE_CONTRACT", Parms("@xcProvisionTemplateId", Id, "@JobCode", contract.Key, "@DataContractXML", contract.Value));
                }

                dbMan.CommitTransaction(connName);
                return true;
            }
            catch (Exception ex)
            {
                dbMan.RollbackTransaction(connName);
                ProcessProvisionException("Error saving provision template " + TempName + ": " + ex.ToString());
                return false;
            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        public static bool DeleteProvisionTemplate(int id)
        {
            WebDataManager dbMan = CommonC.OpenAdminConnection(connName);
            try
            {
                dbMan.BeginTransaction(connName);
                // Child rows are deleted first, then the template row itself, all inside one
                // transaction.
                Execute(dbMan, "DELETE_PROVISION_TEMPLATE_POLICIES", Parms("@xcProvisionTemplateId", id));
                Execute(dbMan, "DELETE_PROVISION_TEMPLATE_CONTRACTS", Parms("@xcProvisionTemplateId", id));
                Execute(dbMan, "DELETE_PROVISION_TEMPLATE", Parms("@xcProvisionTemplateId", id));
                dbMan.CommitTransaction(connName);
                return true;
            }
            catch (Exception ex)
            {
                dbMan.RollbackTransaction(connName);
                ProcessProvisionException("Error deleting provision template " + id + ": " + ex.ToString());
                return false;
            }
            finally
            {
                dbMan.CloseAll();
            }
        }

        #endregion

        #region Web templates and master pages

        private static IEnumerable<SPWebTemplate> AvailableWebTemplates()
        {
            SPWeb web = SPAccessC.GetCPConfigurationRootSite();
            // Hidden templates are left out; templates are read in the configuration root site's
            // language.
            return web.GetAvailableWebTemplates(web.Language).Cast<SPWebTemplate>().Where(t => !t.IsHidden);
        }

        /// <summary>
        /// The web templates of the configuration site: title as text, name (e.g. STS#0) as value.
        /// </summary>
        public static List<DataSourceListItem> GetSiteProvTemplates()
        {
            return AvailableWebTemplates().Select(t => new DataSourceListItem(t.Title, t.Name)).ToList();
        }

        /// <summary>
        /// The web templates of the configuration site in the columns the template pages bind:
        /// DataTextField, DataValueField, DataCategoryField, DataExperienceField (version) and
        /// DataWebOnlyField (SC root web only, SS sub web only, All).
        /// </summary>
        public static DataTable GetAvailableWebTemplatesFromCPSite()
        {
            DataTable dt = NewTemplateTable("BaseTemplates");
            foreach (SPWebTemplate t in AvailableWebTemplates())
            {
                // Templates SharePoint marks as custom are not offered as base templates.
                if (t.IsCustomTemplate)
                    continue;
                dt.Rows.Add(t.Title, t.Name, t.DisplayCategory,
                    (t.CompatibilityLevel > 0 ? t.CompatibilityLevel : SPFarm.Local.BuildVersion.Major).ToString(),
                    t.IsRootWebOnly ? "SC" : t.IsSubWebOnly ? "SS" : "All");
            }
            // AcceptChanges marks the added rows Unchanged before the table is handed out.
            dt.AcceptChanges();
            return dt;
        }

        private static DataTable NewTemplateTable(string name)
        {
            DataTable dt = new DataTable(name);
            dt.Columns.Add("DataTextField", typeof(string));
            dt.Columns.Add("DataValueField", typeof(string));
            dt.Columns.Add("DataCategoryField", typeof(string));
            dt.Columns.Add("DataExperienceField", typeof(string));
            dt.Columns.Add("DataWebOnlyField", typeof(string));
            return dt;
        }

        /// <summary>
        /// The master pages (.master) of the configuration site's master page gallery.
        /// </summary>
        public static List<DataSourceListItem> GetMasterPages()
        {
            List<DataSourceListItem> items = new List<DataSourceListItem>();
            SPWeb web = SPAccessC.GetCPConfigurationRootSite();
            SPFolder gallery = web.GetFolder("_catalogs/masterpage");
            // A missing gallery gives an empty list rather than an error.
            if (gallery != null && gallery.Exists)
            {
                foreach (SPFile file in gallery.Files)
                {
                    // Only .master files match, in any letter case, and the server-relative URL is
                    // the value.
                    if (file.Name.EndsWith(".master", StringComparison.OrdinalIgnoreCase))
                        items.Add(new DataSourceListItem(file.Name, file.ServerRelativeUrl));
                }
            }
            return items;
        }

        #endregion

        #region Custom templates

        private static SPList GetCustomTemplateList(bool create)
        {
            SPWeb web = SPAccessC.GetCPConfigurationRootSite();
            SPList list = web.Lists.TryGetList(CustomTemplateListName);
            // The list is created only when create is true. Readers pass false and treat a missing
            // list as having no templates.
            if (list == null && create)
            {
                web.AllowUnsafeUpdates = true;
                Guid id = web.Lists.Add(CustomTemplateListName, "Sites saved as provisioning templates", SPListTemplateType.GenericList);
                list = web.Lists[id];
                // Six optional text columns hold what CreateConfigCustomTemplateListItem,
                // ToggleIncludeContent and AttachSolutionToTemplate write.
                foreach (string field in new string[] { "SiteUrl", "SiteGuid", "WebGuid", "Experience", "IncludeContent", "Solution" })
                    list.Fields.Add(field, SPFieldType.Text, false);
                list.Update();
            }
            return list;
        }

        private static SPListItem FindCustomTemplate(SPList list, string templateName)
        {
            if (list == null)
                return null;
            // "CUST#Name" and "Name" find the same item. Titles compare without regard to case,
            // the first match wins, and each lookup reads every item of the list.
            string name = templateName.StartsWith(CustomTemplatePrefix) ? templateName.Substring(CustomTemplatePrefix.Length) : templateName;
            return list.Items.Cast<SPListItem>().FirstOrDefault(i => string.Equals(i.Title, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The sites saved as templates. Values are "CUST#" + name, in the Custom category; with
        /// allColumns the site url, guids, content flag and attached solution come too.
        /// </summary>
        public static DataTable GetCustomWebTemplatesFromList(bool allColumns)
        {
            DataTable dt = NewTemplateTable("CustomTemplates");
            if (allColumns)
            {
                foreach (string column in new string[] { "SiteUrl", "SiteGuid", "WebGuid", "IncludeContent", "Solution" })
                    dt.Columns.Add(column, typeof(string));
            }

            SPList list = GetCustomTemplateList(false);
            if (list == null)
                return dt;

            foreach (SPListItem item in list.Items)
            {
                DataRow row = dt.NewRow();
                row["DataTextField"] = item.Title;
                // The value gets the prefix back so it can be told apart from base template names.
                // Custom templates are always offered at both scopes ("All").
                row["DataValueField"] = CustomTemplatePrefix + item.Title;
                row["DataCategoryField"] = "Custom";
                row["DataExperienceField"] = CoreCommon.xc2string(item["Experience"]);
                row["DataWebOnlyField"] = "All";
                if (allColumns)
                {
                    row["SiteUrl"] = CoreCommon.xc2string(item["SiteUrl"]);
                    row["SiteGuid"] = CoreCommon.xc2string(item["SiteGuid"]);
                    row["WebGuid"] = CoreCommon.xc2string(item["WebGuid"]);
                    row["IncludeContent"] = CoreCommon.xc2string(item["IncludeContent"]);
                    row["Solution"] = CoreCommon.xc2string(item["Solution"]);
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Empty when the web may become a template; a publishing web cannot be saved as one.
        /// </summary>
        public static string isWebPublishingEnabled(string siteGuid, string webGuid)
        {
            // Site and web are opened from their GUIDs and disposed afterwards; a GUID that does
            // not parse throws to the caller.
            using (SPSite site = new SPSite(new Guid(siteGuid)))
            using (SPWeb web = site.OpenWeb(new Guid(webGuid)))
            {
                // A publishing feature on either the site collection or the web is enough to
                // refuse.
                if (site.Features[PublishingSiteFeatureId] != null || web.Features[PublishingWebFeatureId] != null)
                    return "The site " + web.Url + " has publishing enabled and cannot be used as a template.";
            }
            return string.Empty;
        }

        /// <summary>
        /// Empty when no custom template of that name exists yet.
        /// </summary>
        public static string CheckCustomSiteExists(string webName)
        {
            // Reads without creating the list, using the same prefix-stripping, case-insensitive
            // match.
            if (FindCustomTemplate(GetCustomTemplateList(false), webName) != null)
                return "A custom template named " + webName + " already exists.";
            return string.Empty;
        }

        public static void CreateConfigCustomTemplateListItem(string webName, string siteGuid, string webGuid, string siteUrl, string expVersion)
        {
            // The first template saved creates the list.
            SPList list = GetCustomTemplateList(true);
            list.ParentWeb.AllowUnsafeUpdates = true;
            SPListItem item = list.AddItem();
            item["Title"] = webName;
            item["SiteUrl"] = siteUrl;
            item["SiteGuid"] = siteGuid;
            item["WebGuid"] = webGuid;
            item["Experience"] = expVersion;
            // New templates start without content, stored as the text "False".
            item["IncludeContent"] = false.ToString();
            item.Update();
        }

        public static void DeleteCustomTemplate(string templateName)
        {
            SPListItem item = FindCustomTemplate(GetCustomTemplateList(false), templateName);
            // An unknown name is ignored.
            if (item != null)
            {
                item.ParentList.ParentWeb.AllowUnsafeUpdates = true;
                item.Delete();
            }
        }

        public static void ToggleIncludeContent(string templateName)
        {
            SPListItem item = FindCustomTemplate(GetCustomTemplateList(false), templateName);
            if (item != null)
            {
                bool include;
                // A value that is neither "True" nor "False" parses as false, so the first toggle
                // stores "True".
                bool.TryParse(CoreCommon.xc2string(item["IncludeContent"]), out include);
                item.ParentList.ParentWeb.AllowUnsafeUpdates = true;
                item["IncludeContent"] = (!include).ToString();
                item.Update();
            }
        }

        /// <summary>
        /// Attaches a solution package to the template's list item, replacing an earlier one.
        /// </summary>
        public static void AttachSolutionToTemplate(string templateName, string fileName, byte[] fileBytes)
        {
            SPListItem item = FindCustomTemplate(GetCustomTemplateList(false), templateName);
            // An unknown template name attaches nothing.
            if (item == null)
                return;
            item.ParentList.ParentWeb.AllowUnsafeUpdates = true;
            string previous = CoreCommon.xc2string(item["Solution"]);
            // The earlier file is removed only when the name kept in Solution is still among the
            // attachments.
            if (!string.IsNullOrEmpty(previous) && item.Attachments.Cast<string>().Contains(previous))
                item.Attachments.Delete(previous);
            item.Attachments.Add(fileName, fileBytes);
            item["Solution"] = fileName;
            item.Update();
        }

        #endregion

        #region Requests

        /// <summary>
        /// Order matters: the second GetProvisionListDefinition adds its row values by position in
        /// this order.
        /// </summary>
        private static readonly string[] RequestColumns = new string[] {
            CPSiteProvisionManager.REQUEST_TITLE, CPSiteProvisionManager.REQUEST_SiteName, CPSiteProvisionManager.REQUEST_Description,
            CPSiteProvisionManager.REQUEST_URL, CPSiteProvisionManager.REQUEST_RequestType, "TemplateId",
            CPSiteProvisionManager.REQUEST_PrimaryUser, CPSiteProvisionManager.REQUEST_PrimaryUserEmail, CPSiteProvisionManager.REQUEST_SecondaryUser,
            CPSiteProvisionManager.REQUEST_STATUS, CPSiteProvisionManager.REQUEST_CPUniqueKey,
            CPSiteProvisionManager.REQUEST_Requestor, CPSiteProvisionManager.REQUEST_RequestorEmail };

        /// <summary>
        /// The columns of the request list with the list item ID, and no rows.
        /// </summary>
        public static DataTable GetProvisionListDefinition()
        {
            DataTable dt = new DataTable(RequestListName);
            // ID comes first and is an int; the request columns are all text.
            dt.Columns.Add("ID", typeof(int));
            foreach (string column in RequestColumns)
                dt.Columns.Add(column, typeof(string));
            return dt;
        }

        /// <summary>
        /// One new request as the row the request list is written from; its status is Pending.
        /// </summary>
        public static DataTable GetProvisionListDefinition(string name, string description, string url, string templateType, string templateId,
            string uniqueKey, string PrimaryAdmin, string PrimaryAdminEmail, string SecondaryAdmin, string Requestor, string RequestorEmail)
        {
            DataTable dt = GetProvisionListDefinition();
            // A new request has no list item id yet, so ID is dropped and the values line up with
            // RequestColumns.
            dt.Columns.Remove("ID");
            // The name fills both the title and the site name, and the template type code becomes
            // its request type name.
            dt.Rows.Add(name, name, description, url, RequestTypeName(templateType), templateId,
                PrimaryAdmin, PrimaryAdminEmail, SecondaryAdmin, ProvisionStatus.Pending.ToString(), uniqueKey, Requestor, RequestorEmail);
            return dt;
        }

        /// <summary>
        /// The request type kept in the list for a template type code (SC gives "Site Collection",
        /// SS or S "Site") or for a type already in that form; anything else is "List".
        /// </summary>
        private static string RequestTypeName(string templateType)
        {
            // Input is trimmed and uppercased. "sc15", " Site Collection " and "SC" all give Site
            // Collection; "ss15" and "s" give Site; null, empty or anything else give List.
            string code = (templateType ?? "").Trim().ToUpper();
            if (code == "SITE COLLECTION" || code.StartsWith("SC"))
                return "Site Collection";
            if (code == "SITE" || code == "S" || code.StartsWith("SS"))
                return "Site";
            return "List";
        }

        /// <summary>
        /// Empty when the request may be placed; otherwise the message to show.
        /// </summary>
        public static string ValidateRequest(string name, string description, string url, string templateType, string templateId,
            string PrimaryAdmin, string PrimaryAdminEmail, string SecondaryAdmin, string Requestor, string RequestorEmail)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(name.Trim()))
                return "* Please enter a site name";
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(url.Trim()))
                return "* Please enter a site url";
            // A template id that is not a positive number, including text that does not convert,
            // asks for a template.
            if (CoreCommon.xc2Int(templateId) <= 0)
                return "* Please select a template";

            // A primary administrator is required only for site collection requests.
            bool siteCollection = RequestTypeName(templateType) == "Site Collection";
            if (siteCollection && string.IsNullOrEmpty(PrimaryAdmin))
                return "* Please enter a primary site collection administrator";

            // Trailing slashes are removed before the checks, so "/sites/a/" and "/sites/a" are
            // checked alike.
            url = url.Trim().TrimEnd('/');
            // Under the client object model the provision manager does all the remaining checks.
            if (SPAccessC.isClientOM)
                return siteCollection ? CPSiteProvisionManager.ValidateSiteCollectionRequest(url) : CPSiteProvisionManager.ValidateSiteRequest(url);

            if (!CPSiteProvisionManager.ValidUrlFormat(url, siteCollection))
                return string.Format("Error: {0} contains illegal characters", url);

            if (siteCollection)
            {
                // A new site collection must not exist yet and must fall under a web application
                // of this farm.
                if (SPSite.Exists(new Uri(url)))
                    return string.Format("Error: Site Collection {0} already exists.", url);
                if (!SiteActions.IsURLBelongsToFarm(url))
                    return string.Format("Error: {0} does not belong to a web application of this farm.", url);
            }
            else
            {
                // The parent is everything before the last slash: ".../sites/team/news" has the
                // parent ".../sites/team".
                int pos = url.LastIndexOf('/');
                string parentUrl = pos > 0 ? url.Substring(0, pos) : url;
                try
                {
                    using (SPSite site = new SPSite(parentUrl))
                    using (SPWeb parent = site.OpenWeb())
                    {
                        // The opened web must have exactly the parent URL, ignoring case and a
                        // trailing slash; otherwise the parent counts as missing.
                        if (!parent.Exists || parent.Url.TrimEnd('/').ToLower() != parentUrl.ToLower())
                            return string.Format("Error: parent Site {0} does not exist.", parentUrl);
                        // Only direct child webs are compared; one with the requested URL means
                        // the site already exists.
                        if (parent.Webs.Cast<SPWeb>().Any(w => w.Url.TrimEnd('/').ToLower() == url.ToLower()))
                            return string.Format("Error: Site {0} already exists.", url);
                    }
                }
                catch (Exception)
                {
                    // Any exception while opening or reading the parent is reported as a missing
                    // site.
                    return string.Format("Error: Site Collection or Sub Site {0} does not exist.", parentUrl);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Every request read and write goes through this lookup. GetRequestsDataTable,
        /// GetRequestsFoldersDataTable and GetApprovedListItems4Processing check its result for
        /// null.
        /// </summary>
        private static IxcCPList GetRequestList()
        {
            return SPAccessC.GetCPConfigurationSite().GetListByName(RequestListName);
        }

        /// <summary>
        /// "Incomplete" (the list's root) and the names of the list's status folders.
        /// </summary>
        public static DataTable GetRequestsFoldersDataTable()
        {
            DataTable dt = new DataTable("RequestFolders");
            dt.Columns.Add("Title", typeof(string));
            // The root row always comes first, even when the list is missing.
            dt.Rows.Add(CPSiteProvisionManager.ROOT_FOLDER_NAME);
            IxcCPList list = GetRequestList();
            if (list != null)
            {
                foreach (IxcCPListItem folder in list.Folders)
                    dt.Rows.Add(folder.Name);
            }
            return dt;
        }

        /// <summary>
        /// The requests of one folder ("Incomplete" for the list's root); null when the list does
        /// not exist yet.
        /// </summary>
        public static DataTable GetRequestsDataTable(string folderFilter)
        {
            IxcCPList list = GetRequestList();
            if (list == null)
                return null;

            DataTable dt = GetProvisionListDefinition();
            IxcCPFolder folder = list.RootFolder;
            // An empty filter or the root name reads the root folder. A folder name that is not
            // found returns the empty table.
            if (!string.IsNullOrEmpty(folderFilter) && folderFilter != CPSiteProvisionManager.ROOT_FOLDER_NAME)
                folder = list.RootFolder.SubFolders.Cast<IxcCPFolder>().FirstOrDefault(f => f.Name == folderFilter);
            if (folder == null)
                return dt;

            IxcCPQuery query = new CPQuery();
            query.Folder = folder;
            foreach (IxcCPListItem item in list.GetItems(query))
            {
                // Folder items are skipped, so status folders do not show up as requests.
                if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
                    continue;
                DataRow row = dt.NewRow();
                row["ID"] = item.Id;
                foreach (string column in RequestColumns)
                    row[column] = item.GetValueAsString(column);
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// The requests the provisioning run works on: those in the list's root folder (approved,
        /// peer reviewed or being instantiated).
        /// </summary>
        public static IxcCPListItemCollection GetApprovedListItems4Processing()
        {
            IxcCPList list = GetRequestList();
            // With no request list the caller gets null rather than an empty collection.
            if (list == null)
                return null;
            IxcCPQuery query = new CPQuery();
            // CAML matches RequestStatus equal to Approved, PeerReviewed or Instantiation, as the
            // enum names print. Each Or takes exactly two conditions, hence the nesting.
            query.Query = "<Where><Or><Or><Eq><FieldRef Name='RequestStatus'/><Value Type='Text'>" + ProvisionStatus.Approved +
                "</Value></Eq><Eq><FieldRef Name='RequestStatus'/><Value Type='Text'>" + ProvisionStatus.PeerReviewed +
                "</Value></Eq></Or><Eq><FieldRef Name='RequestStatus'/><Value Type='Text'>" + ProvisionStatus.Instantiation +
                "</Value></Eq></Or></Where>";
            return list.GetItems(query);
        }

        public static bool UpdateItemStatus(IxcCPListItem item, ProvisionStatus status, string itemId)
        {
            try
            {
                // Only the status field changes; the item stays in its folder until it is moved.
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_STATUS, status.ToString());
                item.Update();
                return true;
            }
            catch (Exception ex)
            {
                // itemId is used only in the trace message.
                ProcessProvisionException("Error setting status " + status + " on provisioning request " + itemId + ": " + ex.ToString());
                return false;
            }
        }

        public static bool UpdateItemStatus(int itemId, ProvisionStatus status)
        {
            IxcCPList list = GetRequestList();
            // A missing list or item returns false without tracing anything.
            IxcCPListItem item = (list != null) ? list.GetItemById(itemId) : null;
            if (item == null)
                return false;
            return UpdateItemStatus(item, status, itemId.ToString());
        }

        public static bool UpdateProvisionRequest(int ID, string SiteName, string Description, string URL,
            string PrimaryUser, string PrimaryUserEmail, string SecondaryUser, string RequestType,
            string RequestStatus, string RequestorEmail)
        {
            try
            {
                // A missing list or item fails inside the try, so it is traced and returns false.
                IxcCPList list = GetRequestList();
                IxcCPListItem item = list.GetItemById(ID);
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_SiteName, SiteName);
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_Description, Description);
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_URL, URL);
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_PrimaryUser, PrimaryUser);
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_PrimaryUserEmail, PrimaryUserEmail);
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_SecondaryUser, SecondaryUser);
                // Type codes become Site Collection or Site. Anything RequestTypeName would call
                // List is stored as given, so other type text is kept.
                string typeName = RequestTypeName(RequestType);
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_RequestType, typeName == "List" ? RequestType : typeName);
                // The status text is stored as given; the item is not moved to another folder
                // here.
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_STATUS, RequestStatus);
                item.SetFieldValue(CPSiteProvisionManager.REQUEST_RequestorEmail, RequestorEmail);
                item.Update();
                return true;
            }
            catch (Exception ex)
            {
                ProcessProvisionException("Error updating provisioning request " + ID + ": " + ex.ToString());
                return false;
            }
        }

        public static bool DeleteRequest(int itemId)
        {
            try
            {
                // Any failure, including a missing list or item, is traced and returns false.
                IxcCPListItem item = GetRequestList().GetItemById(itemId);
                item.DeleteObject();
                return true;
            }
            catch (Exception ex)
            {
                ProcessProvisionException("Error deleting provisioning request " + itemId + ": " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Moves the request out of the folder of one status into the folder of another
        /// ("Incomplete" is the list's root).
        /// </summary>
        public static void MoveRequestListItemToProperFolder(IxcCPListItem item, string fromFolder, string toFolder)
        {
            // Equal folder names mean there is nothing to move.
            if (fromFolder == toFolder)
                return;
            // Under the client object model the provision manager moves the item. The rest works
            // only with the server object model and needs the item to be a CPListItem.
            IxcCPList list = item.ParentList ?? GetRequestList();
            if (SPAccessC.isClientOM)
            {
                CPSiteProvisionManager.MoveRequestItemToFolder(list, item, toFolder);
                return;
            }

            SPListItem spItem = ((CPListItem)item).GetItem();
            SPList spList = spItem.ParentList;
            spList.ParentWeb.AllowUnsafeUpdates = true;
            // The target starts as the root folder. Any other name is a subfolder of the root,
            // created first when missing.
            string folderUrl = spList.RootFolder.ServerRelativeUrl;
            if (toFolder != CPSiteProvisionManager.ROOT_FOLDER_NAME)
            {
                SPFolder folder = spList.RootFolder.SubFolders.Cast<SPFolder>().FirstOrDefault(f => f.Name == toFolder);
                if (folder == null)
                {
                    // The folder is added under the root folder and titled with its own name.
                    SPListItem folderItem = spList.Items.Add(spList.RootFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, toFolder);
                    folderItem["Title"] = toFolder;
                    folderItem.Update();
                }
                folderUrl = spList.RootFolder.ServerRelativeUrl.TrimEnd('/') + "/" + toFolder;
            }

            // The move is a copy followed by a delete: the new item is added in the target folder,
            // its fields are copied and saved, and only then is the original deleted. A failure
            // before the delete leaves the original where it was.
            SPListItem copy = spList.Items.Add(folderUrl, SPFileSystemObjectType.File, null);
            foreach (SPField field in spList.Fields)
            {
                // Read-only fields, the content type and the created and modified dates are not
                // copied; the other fields are copied by internal name.
                if (field.ReadOnlyField || field.InternalName == "ContentType" || field.InternalName == "Created" || field.InternalName == "Modified")
                    continue;
                copy[field.InternalName] = spItem[field.InternalName];
            }
            copy.Update();
            spItem.Delete();
        }

        /// <summary>
        /// Moves a finished request into the folder of its final status.
        /// </summary>
        public static void ArchiveRequestListItem(IxcCPListItem item, string status)
        {
            // Archiving always starts from the root folder, and the status text is the folder
            // name, so each final status gets its own folder.
            MoveRequestListItemToProperFolder(item, CPSiteProvisionManager.ROOT_FOLDER_NAME, status);
        }

        /// <summary>
        /// Records a message on the task details of the request (keyed by its request key).
        /// </summary>
        public static void SetProvisionTaskDetailInfo(string requestKey, string message, IxcCPListItem item, bool isError)
        {
            // A null item gives an empty site name in the message.
            string siteName = (item != null) ? item.GetValueAsString(CPSiteProvisionManager.REQUEST_SiteName) : "";
            // The message goes both to the policy task info and to the trace, at Error or Info
            // level according to isError.
            GovernancePolicy.SetTaskInfo("Provisioning request '" + siteName + "' (" + requestKey + "): " + message, "ProvisionRequest");
            LoggingUtil.WriteTrace(isError ? TraceLevel.Error : TraceLevel.Info, "Provisioning request " + requestKey + ": " + message, PolicyActions.PolicyTraceSwitch);
        }

        /// <summary>
        /// Starts the approval workflow (named by the WorkflowName setting) on a request.
        /// </summary>
        public static bool StartWorkflow(int cid)
        {
            try
            {
                // The workflow is matched by the WorkflowName app setting, ignoring case. When no
                // association on the request list has that name, false is returned without
                // tracing.
                string workflowName = CoreCommon.getAppSettings("WorkflowName");
                SPListItem item = ((CPListItem)GetRequestList().GetItemById(cid)).GetItem();
                SPWorkflowAssociation association = item.ParentList.WorkflowAssociations.Cast<SPWorkflowAssociation>()
                    .FirstOrDefault(a => string.Equals(a.Name, workflowName, StringComparison.OrdinalIgnoreCase));
                if (association == null)
                    return false;
                // The association's own data is passed as the start data.
                item.Web.Site.WorkflowManager.StartWorkflow(item, association, association.AssociationData);
                return true;
            }
            catch (Exception ex)
            {
                ProcessProvisionException("Error starting the workflow of provisioning request " + cid + ": " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The status page of the request's approval workflow, or empty when none runs.
        /// </summary>
        public static string GetItemWorkflowLink(int cid)
        {
            string workflowName = CoreCommon.getAppSettings("WorkflowName");
            SPListItem item = ((CPListItem)GetRequestList().GetItemById(cid)).GetItem();
            // The first workflow on the item whose association has the configured name gives the
            // link. The list id and the instance id are written in braces ("B" format).
            foreach (SPWorkflow wf in item.Workflows)
            {
                if (wf.ParentAssociation != null && string.Equals(wf.ParentAssociation.Name, workflowName, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Web.Url.TrimEnd('/') + "/_layouts/WrkStat.aspx?List=" + item.ParentList.ID.ToString("B") +
                        "&WorkflowInstanceID=" + wf.InstanceId.ToString("B");
                }
            }
            return string.Empty;
        }

        #endregion

        #region Creating sites

        private static DataRow GetTemplateRow(string templateId)
        {
            DataTable dt = GetProvisionTemplate(templateId);
            // An unknown template id throws, which the create methods catch and trace.
            if (dt.Rows.Count == 0)
                throw new ArgumentException("Provision template " + templateId + " does not exist");
            return dt.Rows[0];
        }

        private static void GetTenantAccount(out string account, out string password)
        {
            // With no tenant account saved, both values stay empty.
            account = "";
            password = "";
            DataTable dt = GetProvisioningSetup(0);
            if (dt.Rows.Count > 0)
            {
                // Only the first account of type 0 is used.
                account = CoreCommon.xc2string(dt.Rows[0]["AccountName"]);
                password = CoreCommon.xc2string(dt.Rows[0]["AccountPwd"]);
            }
        }

        private static uint TemplateLanguage(SPWeb web)
        {
            // Falls back to 1033 when there is no web.
            return (web != null) ? (uint)web.Language : 1033;
        }

        public static bool CreateSiteCollectionFromSPTemplate(string name, string description, string url,
            string PrimaryAdmin, string SecondaryAdmin, string PrimaryAdminEmail, string templateId, string requestKey,
            ref string siteGuid, ref string webGuid)
        {
            try
            {
                DataRow template = GetTemplateRow(templateId);
                string baseTemplate = CoreCommon.xc2string(template["BaseTemplate"]);
                // Client object model: the tenant account from the database creates the site
                // collection through the provision manager.
                if (SPAccessC.isClientOM)
                {
                    string account, password;
                    GetTenantAccount(out account, out password);
                    return CPSiteProvisionManager.CreateSiteCollectionFromSPTemplate(account, password, name, description, url, PrimaryAdmin, SecondaryAdmin,
                        PrimaryAdminEmail, baseTemplate, requestKey, ref siteGuid, ref webGuid);
                }

                // Server object model: the web application is found from the URL. The primary
                // administrator is passed as both owner login and owner name; the secondary one is
                // passed as null when empty.
                SPWebApplication wap = SPWebApplication.Lookup(new Uri(url));
                string secondaryLogin = string.IsNullOrEmpty(SecondaryAdmin) ? null : SecondaryAdmin;
                // The site collection takes the configuration root site's language and is disposed
                // once its ids have been copied into the ref parameters.
                using (SPSite site = wap.Sites.Add(url, name, description, TemplateLanguage(SPAccessC.GetCPConfigurationRootSite()), baseTemplate,
                    PrimaryAdmin, PrimaryAdmin, PrimaryAdminEmail, secondaryLogin, secondaryLogin, null))
                {
                    siteGuid = site.ID.ToString();
                    webGuid = site.RootWeb.ID.ToString();
                }
                return true;
            }
            catch (Exception ex)
            {
                ProcessProvisionException("Error creating site collection " + url + " for request " + requestKey + ": " + ex.ToString());
                return false;
            }
        }

        public static bool CreateSiteFromSPTemplate(string name, string description, string url, string templateId, string requestKey,
            ref string siteGuid, ref string webGuid)
        {
            try
            {
                DataRow template = GetTemplateRow(templateId);
                string baseTemplate = CoreCommon.xc2string(template["BaseTemplate"]);
                if (SPAccessC.isClientOM)
                {
                    // The client path reports failure as a non-empty message, which is traced here
                    // and turned into false.
                    string msg = CPSiteProvisionManager.CreateSiteFromSPTemplate(name, description, url, baseTemplate, requestKey, ref siteGuid, ref webGuid);
                    if (!string.IsNullOrEmpty(msg))
                        ProcessProvisionException(msg);
                    return string.IsNullOrEmpty(msg);
                }

                // The URL is split at its last slash after trailing slashes are removed:
                // "/sites/team/news" creates "news" under "/sites/team".
                url = url.TrimEnd('/');
                int pos = url.LastIndexOf('/');
                string parentUrl = url.Substring(0, pos);
                string leaf = url.Substring(pos + 1);
                using (SPSite site = new SPSite(parentUrl))
                using (SPWeb parent = site.OpenWeb())
                using (SPWeb web = parent.Webs.Add(leaf, name, description, TemplateLanguage(parent), baseTemplate, false, false))
                {
                    // siteGuid is the parent's site collection and webGuid the new web.
                    siteGuid = site.ID.ToString();
                    webGuid = web.ID.ToString();
                }
                return true;
            }
            catch (Exception ex)
            {
                ProcessProvisionException("Error creating site " + url + " for request " + requestKey + ": " + ex.ToString());
                return false;
            }
        }

        #endregion

        #region Jobs of a request

        /// <summary>
        /// The new site collection (SC) or site as the selection its jobs run on.
        /// </summary>
        public static List<PTTreeNode> CreateSelectionScopeObject(string siteGuid, string webGuid, string templatetype)
        {
            List<PTTreeNode> selection = new List<PTTreeNode>();
            // Site collection types make a SITE node keyed by the site collection id; every other
            // type makes a WEB node keyed by the web id.
            bool siteCollection = RequestTypeName(templatetype) == "Site Collection";
            Guid site = new Guid(siteGuid);
            // An empty webGuid becomes Guid.Empty; on the server path it is then replaced by the
            // id of the web actually opened.
            Guid web = string.IsNullOrEmpty(webGuid) ? Guid.Empty : new Guid(webGuid);
            string name = "";
            string url = "";
            // Only the server object model fills in the title, the URL and the real web id. Under
            // the client object model the name and URL stay empty.
            if (!SPAccessC.isClientOM)
            {
                using (SPSite spSite = new SPSite(site))
                using (SPWeb spWeb = siteCollection ? spSite.OpenWeb() : spSite.OpenWeb(web))
                {
                    name = spWeb.Title;
                    url = spWeb.Url;
                    web = spWeb.ID;
                }
            }
            PTTreeNode node = new PTTreeNode(0, siteCollection ? site : web, siteCollection ? "SITE" : "WEB", name, url, -1);
            node.FARMGUID = SPAccessC.GetFarmId();
            node.SITEGUID = site;
            node.WEBGUID = web;
            selection.Add(node);
            return selection;
        }

        public static string CreateSelectScopeXML(string siteGuid, string webGuid, string templatetype)
        {
            // The one-node selection is serialized into the XML that job scopes and policy scopes
            // take.
            return SelectionCommon.SerializeSelection(CreateSelectionScopeObject(siteGuid, webGuid, templatetype));
        }

        /// <summary>
        /// Schedules each property contract of the template once, now, on the new site; the jobs
        /// carry the request key so that the request can follow them.
        /// </summary>
        public static bool CreateProvisionTemplatePropertyJobs(int ProvisionTemplateId, string scopeXML, string uniqueRequestKey)
        {
            bool ok = true;
            // Every job is owned by the current user's id.
            int userId = CommonC.GetUserId(SPAccessC.GetUserName());
            foreach (KeyValuePair<string, string> contract in GetTemplateDataContracts(ProvisionTemplateId))
            {
                try
                {
                    // A contract that fails to deserialize or to insert is traced and makes the
                    // result false; the remaining contracts are still scheduled.
                    xcJobDataContract job = CoreCommon.DeserializeXMLToObject<xcJobDataContract>(contract.Value);
                    DateTime now = DateTime.Now;
                    Dictionary<string, object> ht = new Dictionary<string, object>();
                    ht.Add("@Parms", job.sParmXml);
                    ht.Add("@JobScope", scopeXML);
                    // A missing job type defaults to Action and a missing job code to the
                    // contract's key.
                    ht.Add("@JobType", string.IsNullOrEmpty(job.sJobType) ? "Action" : job.sJobType);
                    ht.Add("@JobCode", string.IsNullOrEmpty(job.sJobCode) ? contract.Key : job.sJobCode);
                    // Name and schedule text are the contract key and the request key joined by an
                    // underscore.
                    ht.Add("@JobName", contract.Key + "_" + uniqueRequestKey);
                    ht.Add("@ScheduleJobText", contract.Key + "_" + uniqueRequestKey);
                    ht.Add("@Recurring", 0);
                    ht.Add("@Active", 1);
                    ht.Add("@OutputFileName", job.sOutputFileName);
                    // Each job runs once: it is active, not recurring, and due now, inside a
                    // one-day window starting now.
                    ht.Add("@StartScheduleDt", now);
                    ht.Add("@EndScheduleDt", now.AddDays(1));
                    ht.Add("@NextRunDt", now);
                    ht.Add("@ScheduleStatus", "Pending");
                    ht.Add("@DistToAdmins", 0);
                    ht.Add("@DistToSiteCollAdmins", 0);
                    ht.Add("@RunByHierarchy", 0);
                    ht.Add("@ParentJobId", 0);
                    ht.Add("@UserId", userId);
                    ht.Add("@IncludeDateTimeStamp", 0);
                    ht.Add("@UseListVersioning", 0);
                    // The request key ties the jobs to CheckStatusOfProvisionedJobs.
                    ht.Add("@ProvisionRequestKey", uniqueRequestKey);
                    CommonC.InsertScheduleRow(ht);
                }
                catch (Exception ex)
                {
                    ProcessProvisionException("Error scheduling " + contract.Key + " for provisioning request " + uniqueRequestKey + ": " + ex.ToString());
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Applies each governance policy of the template to the new site: an instance scoped to it,
        /// named after the request key, is created and scheduled.
        /// </summary>
        public static bool CreateProvisionTemplatePolicyJobs(int ProvisionTemplateId, string scopeXML, string uniqueRequestKey)
        {
            bool ok = true;
            string user = SPAccessC.GetUserName();
            foreach (DataRow row in GetProvisionTemplatePolicies(ProvisionTemplateId).Rows)
            {
                int policyId = CoreCommon.xc2Int(row["xcGovernancePolicyId"]);
                // All policy instances of one request share this name, so GetInstanceId can find
                // each one by policy id and name.
                string instanceName = "Provisioning " + uniqueRequestKey;
                string msg = "";
                // A policy whose scope cannot be created is traced and skipped; the others still
                // go ahead, and the result becomes false.
                if (!GovernancePolicy.CreatePolicyScope(policyId, instanceName, scopeXML, user, ref msg))
                {
                    ProcessProvisionException("Error applying policy " + policyId + " for provisioning request " + uniqueRequestKey + ": " + msg);
                    ok = false;
                    continue;
                }
                int instanceId = GovernancePolicy.GetInstanceId(policyId, instanceName);
                // The new instance's data is read back and handed to the scheduler.
                GovernancePolicyData gpd = GovernancePolicy.GetPolicyInstanceData(instanceId, ref msg);
                if (!GovernancePolicy.SchedulePolicyInstance(policyId, instanceId, gpd, ref msg))
                {
                    ProcessProvisionException("Error scheduling policy " + policyId + " for provisioning request " + uniqueRequestKey + ": " + msg);
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Completed when every job scheduled for the request has run (the scheduler retires a
        /// one-time job after its run), else still Instantiation.
        /// </summary>
        public static ProvisionStatus CheckStatusOfProvisionedJobs(string uniqueId)
        {
            // The jobs counted are those carrying the request key.
            DataTable jobs = ReadTable("xcScheduledJob", "GET_PROVISION_REQUEST_JOBS", Parms("@ProvisionRequestKey", uniqueId));
            foreach (DataRow job in jobs.Rows)
            {
                // Any job whose status is not Retired, in any case, keeps the request in
                // Instantiation. A request with no jobs at all counts as Completed.
                if (!string.Equals(CoreCommon.xc2string(job["ScheduleStatus"]), "Retired", StringComparison.OrdinalIgnoreCase))
                    return ProvisionStatus.Instantiation;
            }
            return ProvisionStatus.Completed;
        }

        #endregion

        #region Governance policies

        /// <summary>
        /// The scoped instances of a governance policy.
        /// </summary>
        public static DataTable GetGovPolicyInstance(int xcGovernancePolicyId, WebDataManager dbMan, string connectionName)
        {
            // Runs on the given manager and connection name, so the read joins the caller's
            // transaction.
            return dbMan.GetDataTable("xcGovPolicyInstance", connectionName, dbMan.getSQL("SQL", "GET_GOVPOLICY_INSTANCES"),
                Parms("@xcGovernancePolicyId", xcGovernancePolicyId), true);
        }

        /// <summary>
        /// The rules (dynamic data contracts) of a governance policy.
        /// </summary>
        public static DataTable GetGovPolicyRules(int xcGovernancePolicyId, WebDataManager dbMan)
        {
            // Uses the class's connection name with the caller's manager.
            return dbMan.GetDataTable("xcDynamicDataContract", connName, dbMan.getSQL("SQL", "GET_GOVPOLICY_RULES"),
                Parms("@xcGovernancePolicyId", xcGovernancePolicyId), true);
        }

        /// <summary>
        /// Folds the instances of a policy into one, whose scope joins all their scopes (or is
        /// policyScope when given); returns its id, or -1 on error (the error is added to errors).
        /// Runs on the caller's connection and transaction.
        /// </summary>
        public static int ConsolidatePolicyInstances(int xcGovernancePolicyId, string policyName, string instanceName, WebDataManager dbMan,
            string policyScope, List<string> errors)
        {
            // Instances are read and written under this connection name on the caller's manager.
            string conn = "xcAdmin";
            try
            {
                DataTable instances = GetGovPolicyInstance(xcGovernancePolicyId, dbMan, conn);
                // No instances returns 0, which is neither a kept id nor the error value -1.
                if (instances.Rows.Count == 0)
                    return 0;

                if (string.IsNullOrEmpty(policyScope))
                {
                    // The joint scope is an Items element holding each instance scope's child
                    // elements once. Duplicates are found by identical OuterXml, so elements that
                    // differ only in attribute order are both kept.
                    XmlDocument scope = new XmlDocument();
                    XmlElement items = scope.CreateElement("Items");
                    scope.AppendChild(items);
                    foreach (DataRow row in instances.Rows)
                    {
                        string xml = CoreCommon.xc2string(row["PolicyScope"]);
                        // Instances with an empty scope add nothing. Malformed XML throws and
                        // takes the error path.
                        if (string.IsNullOrEmpty(xml))
                            continue;
                        XmlDocument part = new XmlDocument();
                        part.LoadXml(xml);
                        foreach (XmlNode node in part.DocumentElement.ChildNodes)
                        {
                            XmlNode imported = scope.ImportNode(node, true);
                            if (!items.ChildNodes.Cast<XmlNode>().Any(n => n.OuterXml == imported.OuterXml))
                                items.AppendChild(imported);
                        }
                    }
                    policyScope = scope.OuterXml;
                }

                // The first row returned is kept and takes the new name and scope; the name falls
                // back to policyName. All later rows are deleted, so rows 7, 9 and 12 in that
                // order keep 7 and delete 9 and 12.
                int keepId = CoreCommon.xc2Int(instances.Rows[0]["xcGovPolicyInstanceId"]);
                Dictionary<string, object> ht = Parms("@xcGovPolicyInstanceId", keepId,
                    "@InstanceName", string.IsNullOrEmpty(instanceName) ? policyName : instanceName, "@PolicyScope", policyScope);
                dbMan.ExecuteSQLWParams(conn, dbMan.getSQL("SQL", "UPDATE_GOVPOLICY_INSTANCE_SCOPE"), ht);
                for (int i = 1; i < instances.Rows.Count; i++)
                {
                    dbMan.ExecuteSQLWParams(conn, dbMan.getSQL("SQL", "DELETE_GOVPOLICY_INSTANCE"),
                        Parms("@xcGovPolicyInstanceId", CoreCommon.xc2Int(instances.Rows[i]["xcGovPolicyInstanceId"])));
                }
                return keepId;
            }
            catch (Exception ex)
            {
                string msg = "Error consolidating the instances of Governance Policy " + policyName + ": " + ex.Message;
                ProcessProvisionException(msg + " " + ex.ToString());
                // errors may be null. The short message goes there, and the full exception goes to
                // the trace.
                if (errors != null)
                    errors.Add(msg);
                return -1;
            }
        }

        /// <summary>
        /// Splits an old-format report contract (the data holder element holding its scheduling
        /// values) into the scheduling values and the remaining contract XML (key
        /// DataContractXml). Values missing from the XML get defaults: now, no end, once, the
        /// given output file name and report format.
        /// </summary>
        public static Dictionary<string, object> GetReportScheduleingInfo(string dataHolderName, string dataContractXml,
            string defaultOutputFileName, string defaultReportFormat, string contractCode)
        {
            // Defaults are set first; each is replaced only when the holder has a child element of
            // that name.
            Dictionary<string, object> info = new Dictionary<string, object>();
            info["StartDateTime"] = DateTime.Now;
            info["EndDateTime"] = DateTime.MaxValue;
            info["Interval"] = "0";
            info["Recurring"] = "False";
            info["EmailTo"] = "";
            info["EmailSubjectLine"] = "";
            info["EmailMessageText"] = "";
            info["IntervalType"] = "";
            // Without a default output file name, the contract code is used.
            info["OutputFileName"] = string.IsNullOrEmpty(defaultOutputFileName) ? contractCode : defaultOutputFileName;
            info["ReportFormat"] = defaultReportFormat;
            info["IncludeDateTimeStamp"] = "False";
            info["DataContractXml"] = dataContractXml;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(dataContractXml);
            // The holder is the root when it has that name, otherwise the first element with that
            // name, otherwise the root.
            XmlNode holder = (doc.DocumentElement.LocalName == dataHolderName) ? doc.DocumentElement
                : doc.GetElementsByTagName(dataHolderName).Cast<XmlNode>().FirstOrDefault() ?? doc.DocumentElement;

            // The keys are copied to a list first, because info is written to inside the loop.
            foreach (string key in info.Keys.Where(k => k != "DataContractXml").ToList())
            {
                // SelectSingleNode with the bare key looks only at direct children of the holder.
                XmlNode node = holder.SelectSingleNode(key);
                if (node == null)
                    continue;
                string value = node.InnerText;
                if (key == "StartDateTime" || key == "EndDateTime")
                {
                    DateTime dt;
                    // Dates parse with the invariant culture and keep their kind. An unparsable
                    // date keeps its default, but its element is still removed.
                    if (DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out dt))
                        info[key] = dt;
                }
                else if (!string.IsNullOrEmpty(value))
                {
                    // Empty text keeps the default value.
                    info[key] = value;
                }
                // Every matched element is removed, so the remaining XML holds only the contract.
                // Example: a holder with Interval 2 gives Interval "2" and XML without that
                // element.
                holder.RemoveChild(node);
            }
            // DataContractXml is written last, from the pruned document.
            info["DataContractXml"] = doc.OuterXml;
            return info;
        }

        #endregion
    }
}
